using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Carbon.Core
{
	/// <summary>
	/// Follows a log file that another process writes: each new line is handed to the handler on a
	/// background thread until the token is cancelled. Cancelling waits until every line written
	/// so far has been handed on, so the reader is free again once Cancel returns.
	/// </summary>
	public class StreamLogDrainer
	{
		private const int kPollMilliseconds = 50;

		private readonly StreamReader mReader;
		private readonly string mPath;
		private readonly CancellationToken mToken;
		private readonly DataReceivedEventHandler mHandler;
		private readonly Thread mThread;

		public StreamLogDrainer(StreamReader reader, string path, CancellationToken token, DataReceivedEventHandler handler)
		{
			mReader = reader;
			mPath = path;
			mToken = token;
			mHandler = handler;
			mThread = new Thread(Drain) { IsBackground = true, Name = $"Log drainer {path}" };
			mThread.Start();
			token.Register(() => mThread.Join());
		}

		private void Drain()
		{
			while (true)
			{
				string line = mReader.ReadLine();
				if (line != null)
				{
					// DataReceivedEventArgs has no public constructor.
					var args = (DataReceivedEventArgs)Activator.CreateInstance(typeof(DataReceivedEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { line }, null);
					mHandler(this, args);
				}
				else if (mToken.IsCancellationRequested)
				{
					return;
				}
				else
				{
					// A log that the process truncated and writes anew is read from its start again.
					if (File.Exists(mPath) && new FileInfo(mPath).Length < mReader.BaseStream.Position)
					{
						mReader.BaseStream.Position = 0;
						mReader.DiscardBufferedData();
					}
					mToken.WaitHandle.WaitOne(kPollMilliseconds);
				}
			}
		}
	}
}
