/*
 * Downloads the product's MSI package and installs it silently, with no user interface, and
 * reports the outcome as a process exit code. RunQuietInstallation runs four stages in a fixed
 * order: a version check, the download, stopping the running application, and the MSI
 * installation. The first stage that fails ends the run. The download and the install both use the
 * same file path, built from SharedData.MSI_PATH and SharedData.PACKAGE_NAME, so SharedData.Init
 * must have run before any stage.
 */
using System;
using System.IO;
using System.Net;
using winBundle.Core;
using WixToolset.Dtf.WindowsInstaller;

namespace winBundle.Controllers
{
    internal static class QuietInstaller
    {
        /// <summary>
        /// Exit codes: 0 means success, 1 means a version conflict, 2 a failed download, 3 a
        /// failure to stop the app, and 4 a failed MSI install. Because the stages short-circuit, a
        /// failed download never stops processes or touches the installed product.
        /// </summary>
        public static int RunQuietInstallation()
        {
            if (AppManager.CheckVersion() != CheckVersionState.Ok)
            {
                return 1;
            }
            if (!DownLoadFile())
            {
                return 2;
            }
            if (!PrepareInstallation())
            {
                return 3;
            }
            if (!InstallMsi())
            {
                return 4;
            }
            return 0;
        }

        /// <summary>
        /// Saves the remote package under the local name PACKAGE_NAME inside MSI_PATH. WebClient
        /// does not create missing folders, so MSI_PATH must already exist; FileLogger.Init creates
        /// it because GetLogPath returns MSI_PATH. Every exception is logged and turned into false,
        /// so this method never throws.
        /// </summary>
        internal static bool DownLoadFile()
        {
            // No separator is inserted after REMOTE_ROOT, so it must end with one. For example,
            // ORGANIZATION "Org" and VERSION "1.2.3" request "Org-1.2.3.msi".
            string url = SharedData.REMOTE_ROOT + SharedData.ORGANIZATION + "-" + SharedData.VERSION + ".msi";
            LoggerProvider.Logger.Log("Start downloading setup from " + url + " to " + SharedData.MSI_PATH + ")");
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, Path.Combine(SharedData.MSI_PATH, SharedData.PACKAGE_NAME));
                }
                LoggerProvider.Logger.Log("Download completed successfully.");
                return true;
            }
            catch (WebException ex)
            {
                LoggerProvider.Logger.Log("Download failed: " + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                LoggerProvider.Logger.Log("Unexpected error during download: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Wraps AppManager.StopApp with logging. A false result here makes RunQuietInstallation
        /// return 3.
        /// </summary>
        private static bool PrepareInstallation()
        {
            LoggerProvider.Logger.Log("Stopping all running processes...");
            if (!AppManager.StopApp())
            {
                LoggerProvider.Logger.Log("Failed to stop all running processes.");
                return false;
            }
            LoggerProvider.Logger.Log("All running processes stopped! Proceed with the installation...");
            return true;
        }

        private static bool InstallMsi()
        {
            try
            {
                // Silent internal UI means Windows Installer shows no dialogs. The verbose log
                // goes next to the downloaded package, named msi_<START_TIMESTAMP>.log.
                Installer.SetInternalUI(InstallUIOptions.Silent);
                Installer.EnableLog(
                    InstallLogModes.FatalExit | InstallLogModes.Error | InstallLogModes.Info |
                    InstallLogModes.PropertyDump | InstallLogModes.ExtraDebug,
                    Path.Combine(SharedData.GetLogPath(), "msi_" + SharedData.START_TIMESTAMP + ".log"));
                // A null command line installs with the package's default properties. Failures
                // arrive as exceptions, which is why success is simply returning true afterwards.
                Installer.InstallProduct(Path.Combine(SharedData.MSI_PATH, SharedData.PACKAGE_NAME), null);
                return true;
            }
            catch (InstallerException ex)
            {
                LoggerProvider.Logger.Log(string.Format("MSI operation failed. Error: ({0} - {1})", ex.ErrorCode, ex.Message));
                return false;
            }
            catch (Exception ex)
            {
                LoggerProvider.Logger.Log("MSI operation failed. Generic error: " + ex.Message);
                return false;
            }
        }
    }
}
