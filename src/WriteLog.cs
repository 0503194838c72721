/*
 * Writes one message, stamped with the current time, to the log file, and sends the same severity,
 * source and text to LogHub.
 */
using System;
using ABB.Robotics.Paint.Logging;

namespace IPSOPC
{
    public class WriteLog
    {
        public static void ShowMsg(string nodePath, Log.Severity logSeverity, string logSource, string logMessage)
        {
            LogFile.ShowMsg(nodePath, DateTime.Now, logSeverity, logSource, logMessage);
            LogHub.Send(logSeverity, logSource, logMessage);
        }
    }
}
