/*
 * Waits a bounded time for the process that started this one to exit, then starts the file named
 * by the first command-line argument with a fixed argument string. Main calls WaitForParentToClose
 * before LaunchFile. Each of those methods catches its own exceptions, traces them and writes them
 * to the log, so a failed wait still leads to a launch attempt.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using InstallToolsLogging;

namespace LaunchAfterParentCloses
{
    class LaunchAfterParent
    {
        private const string MSG_MISSING_FILE_TITLE = "Required File Missing";
        private const string MSG_MISSING_FILE = "File not found :\n{0}";
        private const string strAppName = "LaunchAfterParentCloses";
        ITLogging logging = new ITLogging();

        private const string strMsgTitle = "Params Passed";
        private const string strMsg = "No Params Passed";
        /// <summary>
        /// These two values bound the wait: 10 passes of 1000 ms each, so about ten seconds at
        /// most.
        /// </summary>
        private const int MAX_EXIT_LOOP = 10;
        private const int EXIT_LOOP_SLEEP = 1000;

        private static string strFileToLaunch;

        static void Main(string[] args)
        {
            // With no argument, a message box is shown and nothing is launched.
            if (args.Length < 1)
            {
                MessageBox.Show(strMsg, strMsgTitle);
                return;
            }

            strFileToLaunch = args[0];

            Trace.WriteLine(string.Format("Main --> File to launch: {0}.",
                strFileToLaunch));

            LaunchAfterParent launcher = new LaunchAfterParent();

            launcher.WaitForParentToClose();
            launcher.LaunchFile(strFileToLaunch);
        }

        public void WaitForParentToClose()
        {
            try
            {
                // The current process name serves as the performance-counter instance, whose raw
                // value is read as the creating process's ID.
                string procName = Process.GetCurrentProcess().ProcessName;

                Trace.WriteLine(string.Format("Current Process: {0}",
                    procName));

                using PerformanceCounter myParentID = new PerformanceCounter("Process",
                    "Creating Process ID", procName);
                Trace.WriteLine(
                    "After PerformanceCounter myParentID = new PerformanceCounter(Process, Creating Process ID, procName)");

                using Process proc = Process.GetProcessById((int) myParentID.RawValue);
                Trace.WriteLine("After Process proc = Process.GetProcessById((int)myParentID.RawValue)");

                string ParentName = proc.ProcessName;
                Trace.WriteLine(string.Format("Parent Process: {0}",
                    ParentName));

                int countDown = MAX_EXIT_LOOP;

                // A parent named "cmd" sets the countdown to zero, so the loop below is skipped
                // and the launch follows at once.
                if (ParentName.Equals("cmd"))
                    countDown = 0;

                // The loop ends when the parent exits or the countdown runs out. For example, a
                // parent that exits after 2.5 s is seen at the check after the third sleep.
                while (!proc.HasExited && countDown > 0)
                {
                    Trace.WriteLine("In Wait for Exit Loop");
                    Thread.Sleep(EXIT_LOOP_SLEEP);
                    countDown--;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                logging.WriteLogString(e.Message, strAppName);
            }
        }

        public void LaunchFile(string strFileToLaunch)
        {
            Process myProcess = new Process();
            try
            {
                // A missing file raises an exception that the catch below logs, so no process is
                // started.
                if (File.Exists(strFileToLaunch))
                {
                    Trace.WriteLine(string.Format("LaunchFile --> File to launch: {0}.",
                        strFileToLaunch));

                    string cmdLine = @"/s /v""LAUNCH_AFTER=1""";
                    Trace.WriteLine(string.Format("CmdLine = {0}.",
                        cmdLine));

                    myProcess.StartInfo.FileName = strFileToLaunch;
                    myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    myProcess.StartInfo.Arguments = cmdLine;
                    // With UseShellExecute false, FileName must be an executable run directly, not
                    // a document opened through a file association.
                    myProcess.StartInfo.UseShellExecute = false;
                    myProcess.StartInfo.CreateNoWindow = true;
                    myProcess.StartInfo.ErrorDialog = true;
                    myProcess.Start();

                    Trace.WriteLine(string.Format("LaunchFile --> Process: {0} has been started.",
                        strFileToLaunch));
                }
                else
                {
                    throw new Exception(string.Format(MSG_MISSING_FILE,
                        strFileToLaunch));
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                logging.WriteLogString(e.Message, strAppName);
                // On failure the unused Process object is disposed.
                myProcess.Dispose();
            }
        }
    }
}
