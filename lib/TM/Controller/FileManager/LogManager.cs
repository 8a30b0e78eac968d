/*
 * Appends a timestamped exception record to the file named by appSettings LogFile.
 */
using System;
using System.Configuration;
using System.IO;

namespace TM.Controller.FileManager
{
    public static class LogManager
    {
        /// <summary>將例外附加寫入 Web.config appSettings「LogFile」所指的記錄檔。</summary>
        public static void SaveLogInfo(Exception ex)
        {
            string path = ConfigurationManager.AppSettings["LogFile"];
            // Each entry holds the local time, the exception's ToString with its stack trace, and
            // a blank line. A missing setting or an unwritable path throws from here.
            File.AppendAllText(path, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + Environment.NewLine + ex + Environment.NewLine + Environment.NewLine);
        }
    }
}
