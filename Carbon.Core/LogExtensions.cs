using System;

namespace Carbon.Core
{
	public static class LogExtensions
	{
		/// <summary>
		/// Prints the message on standard output.
		/// </summary>
		public static void Log(this string message)
		{
			Console.Out.WriteLine(message);
		}

		/// <summary>
		/// Prints the message on standard error.
		/// </summary>
		public static void Error(this string message)
		{
			Console.Error.WriteLine(message);
		}
	}
}
