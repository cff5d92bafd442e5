using System;
using winBundle.Controllers;
using winBundle.Core;

namespace winBundle
{
    internal static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            SharedData.Init();
            LoggerProvider.Initialize(new FileLogger());
            LoggerProvider.Logger.Log("Starting " + SharedData.PRODUCT + " " + SharedData.VERSION + " installer with arguments [" + string.Join(" ", args) + "]");

            if (Array.Exists(args, arg => arg.Equals("-q", StringComparison.OrdinalIgnoreCase) || arg.Equals("-quiet", StringComparison.OrdinalIgnoreCase)))
            {
                return QuietInstaller.RunQuietInstallation();
            }
            return 0;
        }
    }
}
