/*
 * Log used by MainForm: each call appends one line with the time, the level and the message to
 * PelmeviaDBInstaller.log in the current directory, the folder the installer works in.
 */
using System;
using System.IO;

namespace Pelmevia.Utility
{
    public enum WtLogLevel
    {
        DEBUG,
        ERROR
    }

    public static class PelmeviaLogger
    {
        private const string LOG_FILE = "PelmeviaDBInstaller.log";

        public static void Log(WtLogLevel level, string sMessage)
        {
            File.AppendAllText(LOG_FILE, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + sMessage + Environment.NewLine);
        }
    }
}
