using System;
using System.IO;

namespace UpdaterV4.Helpers
{
    /// <summary>
    /// The updater's two logs, each a text file in the Logs folder beside the program: the work log
    /// (start and close) and the error log.
    /// </summary>
    public static class Log
    {
        private static readonly object kilit = new object();

        public static void CalismaLogu(string message, string source)
        {
            Yaz("CalismaLogu.txt", message, source);
        }

        public static void HataLoguYaz(string message, string source)
        {
            Yaz("HataLogu.txt", message, source);
        }

        // One timestamped line with its source appended to the named file.
        private static void Yaz(string dosyaAdi, string message, string source)
        {
            string klasor = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            lock (kilit)
            {
                Directory.CreateDirectory(klasor);
                File.AppendAllText(Path.Combine(klasor, dosyaAdi),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + source + "] " + message + Environment.NewLine);
            }
        }
    }
}
