/*
 * Appends timestamped error entries to a monthly text file in a logs folder under the application
 * base directory. Both Error overloads lead to WriteLog, which takes a static lock and rebuilds
 * the cached file path when the month has changed before appending. The path and month are static
 * state shared by all callers.
 */
using System;
using System.Text;
using System.IO;

namespace GalsaVex.Resources
{
    public class LogHelper
    {
        public LogHelper()
        {

        }

        private static string _logFilePath = "";
        /// <summary>
        /// Zero matches no real month, so the first write always builds the path.
        /// </summary>
        private static int _curMonth = 0;
        //アセンブリ用のロックオブジェクト
        private static object _lock = new object();

        //ログファイル名を作成
        private static bool CreateLogFilePath(DateTime now)
        {
            try
            {
                _logFilePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "logs");
                if (!System.IO.Directory.Exists(_logFilePath)) System.IO.Directory.CreateDirectory(_logFilePath);
                _logFilePath = System.IO.Path.Combine(_logFilePath, now.ToString("yyyy_MM") + "_log.txt");
                if (!System.IO.File.Exists(_logFilePath)) System.IO.File.Create(_logFilePath).Close();

                // Only set on success, so a failed attempt is retried on the next write.
                _curMonth = now.Month;
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void WriteLog(string prefix, string text)
        {
            try
            {
                //一応排他制御
                lock (_lock)
                {
                    DateTime now = DateTime.Now;
                    //月が変わったか？
                    if (now.Month != _curMonth) LogHelper.CreateLogFilePath(now);

                    using (StreamWriter sw = new StreamWriter(_logFilePath, true, Encoding.UTF8))
                    {
                        // Each entry is the local time and prefix, then the text on its own line,
                        // then blank lines.
                        sw.WriteLine(now.ToString() + " - " + prefix + "\n " + text + "\n\n");
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        public static void Error(string message)
        {
            WriteLog("ERROR", message);
        }

        public static void Error(Exception ex, string prefix = "")
        {
            // Recurses to the innermost exception, so only its message and stack trace are logged,
            // with the prefix kept.
            if (ex.InnerException != null)
            {
                Error(ex.InnerException, prefix);
                return;
            }

            WriteLog("ERROR", prefix + ex.Message + "\n\t" + ex.StackTrace);
        }
    }
}
