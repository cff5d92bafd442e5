/*
 * Appends log lines to a text file named after the run's start timestamp, inside the per-run
 * folder also used for the MSI.
 */
using System;
using System.IO;

namespace winBundle.Core
{
    internal class FileLogger : ILogger
    {
        /// <summary>
        /// Captured at construction, so SharedData.Init must run before this logger is created, or
        /// the path is null.
        /// </summary>
        public readonly string _path;

        public FileLogger()
        {
            _path = SharedData.GetLogPath();
        }

        /// <summary>
        /// Creating the folder here also prepares MSI_PATH for the downloaded package, because
        /// GetLogPath returns the same folder.
        /// </summary>
        public void Init()
        {
            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }
        }

        public void Log(string message)
        {
            try
            {
                // The file is opened and closed for every message, so earlier lines are kept even
                // if the process is killed.
                using (StreamWriter writer = File.AppendText(Path.Combine(_path, SharedData.START_TIMESTAMP + ".txt")))
                {
                    writer.WriteLine($"[{DateTime.Now}] {message}");
                }
            }
            catch (Exception ex)
            {
                // A failed write never throws to the caller; the error goes to the console
                // instead.
                Console.WriteLine("Failed to write to log file: " + ex.Message);
            }
        }
    }
}
