/*
 * Appends a timestamped, tab-separated line to a daily LogyyyyMMdd.txt under App_Data/Log,
 * creating the folder when absent. Write failures are swallowed. Mapping the path needs
 * HttpContext.Current, and errors there or in creating the folder reach the caller.
 */
using System;
using System.IO;
using System.Web;

namespace NormeNo
{
    public static class Util
    {
        public static void WriteLog(string methodName, string logMessage)
        {
            string logFolderPath = Path.Combine(HttpContext.Current.Server.MapPath("~/App_Data"), "Log");
            if (!Directory.Exists(logFolderPath))
            {
                Directory.CreateDirectory(logFolderPath);
            }

            StreamWriter stream = null;
            try
            {
                stream = new StreamWriter(Path.Combine(logFolderPath, $"Log{DateTime.Today:yyyyMMdd}.txt"), true);
                stream.WriteLine($"{DateTime.Now:dd.MM.yyyy HH:mm:ss}\t{methodName}\t{logMessage}");
            }
            catch
            {
                // ignored
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }
    }
}
