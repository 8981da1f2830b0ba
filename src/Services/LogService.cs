/*
 * Appends error reports to a log file while suppressing repeats: a message identical to the last
 * one recorded is dropped, and a timer clears that remembered message every ten minutes so the
 * same error can be logged again later. Any exception while logging is swallowed, so callers never
 * see one from it.
 */
using System;
using System.IO;
using System.Timers;

namespace BrinoRix.Services
{
    public class LogService
    {
        private static string lastMessageHeader = string.Empty;
        private static Timer messageHeaderExpiryTimer;
        /// <summary>
        /// Guards against creating a second timer; it is set once the first entry has been written
        /// and never cleared.
        /// </summary>
        private static bool IsTimerStarted = false;

        public static void WriteToErrorLog(string className, string functionName, string message, string stackTrace)
        {
            try
            {
                createDefaultDirectory();

                // The message is remembered before the file is opened, so if the write below
                // throws, the next identical message is still skipped.
                if (IsLastMessageHeader(message))
                {
                    return;
                }

                // Opening with OpenOrCreate and closing at once makes sure the file exists without
                // touching its contents.
                FileStream fs = new FileStream(GlobalData.DefaultBrinoRixErrorLogFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                StreamWriter sw = new StreamWriter(fs);
                sw.Close();
                fs.Close();
                // The using declarations close the log file even when a write throws.
                using FileStream logFile = new FileStream(GlobalData.DefaultBrinoRixErrorLogFilePath, FileMode.Append, FileAccess.Write);
                using StreamWriter sWriter = new StreamWriter(logFile);
                sWriter.WriteLine("Product: GALRETIA Protocol v" + GlobalData.SoftwareVersion);
                sWriter.WriteLine("Date/Time: " + DateTime.Now.ToString(GlobalData.DefaultDateTimeFormat));
                sWriter.WriteLine("Class: " + className);
                sWriter.WriteLine("FunctionName: " + functionName);
                sWriter.WriteLine("Message: " + message);
                sWriter.WriteLine("StackTrace: " + stackTrace);
                sWriter.WriteLine("============================================");
                sWriter.Close();
                logFile.Close();
                if(!IsTimerStarted)
                {
                    StartTimer();
                }
            }
            catch (Exception)
            {
            }
        }

        private static void StartTimer()
        {
            // 600000 ms is ten minutes; the timer repeats, so the remembered message is cleared on
            // each interval, not ten minutes after each write.
            messageHeaderExpiryTimer = new Timer(600000);
            messageHeaderExpiryTimer.Elapsed += MessageHeaderExpiryTimer_Elapsed;
            messageHeaderExpiryTimer.Start();
            IsTimerStarted = true;
        }

        private static void MessageHeaderExpiryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lastMessageHeader = string.Empty;
        }

        /// <summary>
        /// A null message is never suppressed and does not replace the remembered one; for example
        /// logging "A", "A", "B", "A" writes the first, third and fourth.
        /// </summary>
        private static bool IsLastMessageHeader(string msg)
        {
            if(msg == null)
            {
                return false;
            }

            if(lastMessageHeader.Equals(msg))
            {
                return true;
            }

            lastMessageHeader = msg;
            return false;
        }

        private static void createDefaultDirectory()
        {
            if(!Directory.Exists(GlobalData.DefaultGALRETIAErrorLogFileDirectory))
            {
               Directory.CreateDirectory(GlobalData.DefaultGALRETIAErrorLogFileDirectory);
            }
        }
    }
}
