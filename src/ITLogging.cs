using System;
using System.IO;

namespace InstallToolsLogging
{
    public class ITLogging
    {
        /// <summary>
        /// Appends the local date and time and strMessage as one line to
        /// &lt;strAppName&gt;.log in the temp folder, creating the file when it is missing.
        /// </summary>
        public void WriteLogString(string strMessage, string strAppName)
        {
            string strLogFile = Path.Combine(Path.GetTempPath(), strAppName + ".log");
            File.AppendAllText(strLogFile, string.Format("{0} {1}{2}",
                DateTime.Now, strMessage, Environment.NewLine));
        }
    }
}
