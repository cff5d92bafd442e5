/*
 * Checks AppManager and RegistryHelper against real state that the tests create: the product's
 * per-user registry key, an uninstall entry, a task folder in the temp task store, and running
 * processes. Each test removes what it made in finally, because the collection shares the registry
 * and the temp folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using winBundle.Core;
using winBundle.Helpers;
using Xunit;

namespace winBundle.Tests
{
    [Collection("winBundle")]
    public class AppManagerTests
    {
        [Fact]
        public void CheckVersionAbortsOnlyForASameOrNewerPerUserInstallThatExists()
        {
            string appPath = Path.GetTempFileName();
            try
            {
                // With no per-user key, CheckVersion must pass.
                Assert.Equal(CheckVersionState.Ok, AppManager.CheckVersion());

                TestEnvironment.SetPerUserInstall("1.4.9.9", appPath);
                Assert.Equal(CheckVersionState.Ok, AppManager.CheckVersion());

                TestEnvironment.SetPerUserInstall("1.6", appPath);
                Assert.Equal(CheckVersionState.ErrorPerUserAlreadyInstalled, AppManager.CheckVersion());

                // A matching version blocks only when ApplicationPath names a file that exists,
                // and the .missing suffix points at none.
                TestEnvironment.SetPerUserInstall(SharedData.VERSION, appPath + ".missing");
                Assert.Equal(CheckVersionState.Ok, AppManager.CheckVersion());
            }
            finally
            {
                TestEnvironment.RemovePerUserInstall();
                File.Delete(appPath);
            }
        }

        [Fact]
        public void PerUserInstallIsFoundInTheCurrentUsersUninstallList()
        {
            // The subkey name is arbitrary; only DisplayName is set to the product, and the test
            // expects that alone to be enough.
            string uninstallEntry = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\winBundleTest";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(uninstallEntry))
            {
                key.SetValue("DisplayName", SharedData.PRODUCT);
            }
            try
            {
                Assert.True(RegistryHelper.IsPerUserInstalled());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(uninstallEntry, false);
            }
        }

        [Fact]
        public void StopAppRemovesTheTaskFoldersAndKillsOnlyTheProductsProcesses()
        {
            string taskStore = Path.Combine(Path.GetTempPath(), "TaskScheduler");
            string taskFolder = Path.Combine(taskStore, SharedData.TASKS_FOLDER);
            Directory.CreateDirectory(taskFolder);
            File.WriteAllText(Path.Combine(taskFolder, "Update"), "Running");
            File.WriteAllText(Path.Combine(taskFolder, "Sync"), "Ready");

            string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), SharedData.ORGANIZATION);
            // This copy of sleep sits under the user profile's organization and product folders,
            // so its executable path is the only difference from the second sleep.
            string appExecutable = Path.Combine(appFolder, SharedData.PRODUCT, "sleep");
            Directory.CreateDirectory(Path.GetDirectoryName(appExecutable));
            File.Copy("/bin/sleep", appExecutable, true);
            Process app = Process.Start(new ProcessStartInfo(appExecutable, "60") { UseShellExecute = false });
            Process other = Process.Start(new ProcessStartInfo("/bin/sleep", "60") { UseShellExecute = false });
            try
            {
                Assert.True(AppManager.StopApp());

                Assert.False(Directory.Exists(taskFolder));
                // Waits up to five seconds for the product's copy to exit, while the plain sleep
                // must still be running.
                Assert.True(app.WaitForExit(5000));
                Assert.False(other.HasExited);
            }
            finally
            {
                if (!app.HasExited)
                {
                    app.Kill();
                }
                other.Kill();
                Directory.Delete(appFolder, true);
            }
        }
    }
}
