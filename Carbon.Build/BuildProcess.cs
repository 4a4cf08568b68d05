using System;
using System.Runtime.CompilerServices;

using Carbon.Core;

namespace Carbon.Build
{
	/// <summary>
	/// An abstract base class for any arbitrary build process desired. Can be a platform specific
	///  build for a Unity project, a full build script, an installer, a data pipeline process, etc...
	///  any process that can potentially require to be ran before/after a build task, so its knowledge
	///  is abstract.
	/// </summary>
	public abstract class BuildProcess
	{
		#region Log Delegate
		
		/// <summary>
		/// Sink for all build log output; when it is null, messages are dropped silently.
		/// </summary>
		public static Action<LogType, string> sOnLog;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected static void Log(string message)
		{
			Log(LogType.Info, message);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected static void Log(LogType logType, string message)
		{
			// Copied to a local so a handler removed on another thread between the null check and
			// the call cannot cause a null reference.
			Action<LogType, string> log = sOnLog;
			if (log != null)
			{
				log(logType, message);
			}
		}
		
		#endregion Log Delegate

		#region Abstract Methods

		/// <summary>
		/// Perform the build process. The code that actually calls this function
		///  intends WaitForExit.
		/// </summary>
		public abstract int RunProcess();

        #endregion Abstract Methods

        public enum LogType
		{
			Info,
			Error,
		}
	}
}
