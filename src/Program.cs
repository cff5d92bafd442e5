/*
 * Starts the installer. Shared data and the file logger are set up first so that both paths can
 * log. A -q or -quiet argument, in any letter case and at any position, runs the quiet
 * installation instead of the window, and its result becomes the exit code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using winBundle.Controllers;
using winBundle.Core;
using winBundle.MVVM.View;
using winBundle.MVVM.ViewModel;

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
            return RunWindow();
        }

        // Kept out of Main and never inlined, so that the quiet start runs where WPF can't be loaded.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int RunWindow()
        {
            // Application.Run returns the exit code the application shuts down with, which Main
            // passes on.
            return new Application().Run(new MainWindow { DataContext = new InstallViewModel() });
        }
    }
}
