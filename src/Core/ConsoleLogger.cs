/*
 * Writes log lines to standard output, each prefixed with the local time, and needs no setup.
 */
using System;

namespace winBundle.Core
{
    internal class ConsoleLogger : ILogger
    {
        public void Init()
        {
            // Nessuna inizializzazione necessaria per il logger console.
        }

        public void Log(string message)
        {
            Console.WriteLine($"[{DateTime.Now}] {message}");
        }
    }
}
