/*
 * Appends timestamped INFO and ERROR lines to a per-day file in the ServiceLog folder, named by
 * the caller's prefix followed by the date as yyyyMMdd, so prefix "Bank_" gives Bank_ plus that
 * date plus ".log". Both public methods go through Write, which tags each line with the calling
 * method's type and name and swallows every failure, including a folder that cannot be made.
 */
using System;
using System.IO;
using System.Reflection;

namespace Integration
{
    /// <summary>
    /// Writes the library's log lines to a daily file in the ServiceLog folder; logging never throws.
    /// </summary>
    public static class ABLogger
    {
        private static readonly object m_lock = new object();

        public static void LogInfo(MethodBase method, string message, string prefix)
        {
            Write("INFO", method, message, prefix);
        }

        public static void LogException(MethodBase method, Exception ex, string message, string prefix = "")
        {
            Write("ERROR", method, ex == null ? message : message + " :: " + ex, prefix);
        }

        private static void Write(string level, MethodBase method, string message, string prefix)
        {
            try
            {
                string file = Path.Combine(IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.ServiceLog, false), prefix + DateTime.Now.ToString("yyyyMMdd") + ".log");
                string where = method == null ? "" : (method.DeclaringType == null ? "" : method.DeclaringType.Name + ".") + method.Name;
                // One lock for all files stops appends from concurrent threads of this process
                // from interleaving.
                lock (m_lock)
                {
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + where + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
