/*
 * Runs an external executable with its window hidden and both output streams redirected, passing
 * each line to the base class Log. It can also follow a log file that the child writes. The caller
 * constructs it, may call SetMonitorLogFile, and then calls RunProcess. RunProcess blocks until
 * the child exits, logs what is left of the followed file, and stores the exit code in ExitCode as
 * well as returning it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;

using Carbon.Core;

namespace Carbon.Build
{
    public partial class CommandLineBuildProcess : BuildProcess
    {
        public string ExecutablePath;
        public string Args;
        /// <summary>
        /// Null or empty means no file is followed; RunProcess reads it once on entry, so it has to
        /// be set before that call.
        /// </summary>
        string LogFileToMonitor;
        public int ExitCode;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommandLineBuildProcess(string exepath, string args)
        {
            ExecutablePath = exepath;
            Args = args;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMonitorLogFile(string fileToMonitor)
        {
            LogFileToMonitor = fileToMonitor;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int RunProcess()
        {
            using Process process = new Process
            {
                EnableRaisingEvents = true,
                StartInfo = new ProcessStartInfo
                {
                    FileName = ExecutablePath,
                    Arguments = Args,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                }
            };

            // File.Exists checks only the path as given, with relative paths resolved against the
            // current directory, so a bare command name that only a PATH search would find is
            // rejected.
            if (!File.Exists(process.StartInfo.FileName))
            {
                throw new FileNotFoundException($"Unable to locate executable to launch! Path:{process.StartInfo.FileName}");
            }

            // Both streams share one handler, so lines the child writes to standard error are
            // logged as Info, not Error.
            process.OutputDataReceived += OnOutput;
            process.ErrorDataReceived += OnOutput;

            var logStreamSource = new CancellationTokenSource();
            StreamReader sr = null;

            if(!string.IsNullOrEmpty(LogFileToMonitor))
            {
                // The file is opened, or created empty if missing, before the child starts. It
                // shares ReadWrite and Delete so the child can still write to it or replace it
                // while this reader holds it open.
                var fs = new FileStream(LogFileToMonitor, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                $"Created Logfile @ {LogFileToMonitor}".Log();
                sr = new StreamReader(fs);
                var tracker = new StreamLogDrainer(sr, LogFileToMonitor, logStreamSource.Token, OnOutput);
            }

            bool started = false;
            try
            {
                started = process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            catch (Exception)
            {
                // A failure to start is thrown on once the log is closed. A failure after Start is
                // swallowed here; WaitForExit and ExitCode below then run on the process that was
                // killed.
                if (!started)
                {
                    logStreamSource.Cancel();
                    sr?.Close();
                    throw;
                }
                process.CancelOutputRead();
                process.OutputDataReceived -= OnOutput;
                process.Kill();
            }

            process.WaitForExit();

            // The token passed to StreamLogDrainer is cancelled only after the child has exited.
            // PrintFromLog then logs, as one message, whatever the reader has not yet consumed.
            logStreamSource.Cancel();
            if(sr != null)
            {
                PrintFromLog(sr);
                sr.Close();
            }
            
            this.ExitCode = process.ExitCode;
            return this.ExitCode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PrintFromLog(StreamReader logStream)
        {
            if(logStream == null)
            {
                return;
            }

            string line = logStream.ReadToEnd();
            Log(LogType.Info, line);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void OnOutput(object sender, DataReceivedEventArgs args)
        {
            // When a redirected stream closes, its last event carries null Data, which is passed
            // to Log unchanged.
            Log(args.Data);
        }
    }
}
