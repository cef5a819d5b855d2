using System;
using System.IO;

namespace QCommon.Log
{
    /// <summary>
    /// Error log shared by the recording parts: each call appends the place and the exception
    /// to logs/ErrorLog_yyyy-MM-dd.log under the program's folder.
    /// </summary>
    public static class ErrorLog
    {
        private static readonly object m_Lock = new object();

        public static void WriteErrorLog(Exception ex, string place)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
                lock (m_Lock)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, "ErrorLog_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}{3}{2}", DateTime.Now, place, Environment.NewLine, ex));
                }
            }
            catch
            {
                // A log that cannot be written must not stop the caller.
            }
        }
    }
}
