/*
 * Decides whether installation may proceed and clears the way for it. CheckVersion compares the
 * registry versions found through RegistryHelper with SharedData.VERSION and returns a
 * CheckVersionState. StopApp first deletes two Task Scheduler folders with their tasks, then kills
 * every process whose executable sits under the organization folder in the user profile or in
 * Program Files. Both QuietInstaller and MSIInstaller call StopApp before the MSI runs, and all
 * outcomes are reported through LoggerProvider.Logger.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32.TaskScheduler;
using System.Management;
using System.Diagnostics;
using winBundle.Helpers;

namespace winBundle.Core
{
    internal class AppManager
    {
        /// <summary>
        /// Returns true when the folder is absent or has been cleared. It returns false only when
        /// the Task Scheduler service or task enumeration throws.
        /// </summary>
        private static bool RemoveTaskFolder(string folderName)
        {
            try
            {
                using (TaskService ts = new TaskService())
                {
                    // Task Scheduler folder paths are rooted at a backslash, so "Org" becomes
                    // "\Org".
                    string fullFolderName = "\\" + folderName;
                    TaskFolder targetFolder = ts.GetFolder(fullFolderName);
                    if (targetFolder == null)
                    {
                        LoggerProvider.Logger.Log("No task folder to remove for [" + folderName + "]");
                        return true; 
                    }
                    foreach (Microsoft.Win32.TaskScheduler.Task task in targetFolder.Tasks)
                    {
                        LoggerProvider.Logger.Log("Removing task [" + task.Name + "]...");
                        // A running task is stopped before its definition is deleted.
                        if (task.State == TaskState.Running)
                        {
                            task.Stop();
                        }
                        targetFolder.DeleteTask(task.Name, false);
                    }
                    try
                    {
                        // If deleting the now-empty folder throws, the error is logged and the
                        // method still returns true, so StopApp continues to the next step.
                        ts.RootFolder.DeleteFolder(fullFolderName, true);
                    }
                    catch (Exception ex)
                    {
                        LoggerProvider.Logger.Log("Error deleting folder '" + fullFolderName + "': " + ex.Message);
                        return true;
                    }
                    LoggerProvider.Logger.Log("Task folder removed!");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LoggerProvider.Logger.Log("Error removing tasks and folder: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Per-process failures are logged and skipped. The method returns false only if the WMI
        /// query itself fails.
        /// </summary>
        private static bool KillProcesses()
        {
            string userPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), SharedData.ORGANIZATION);
            string machinePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), SharedData.ORGANIZATION);

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    // Matches each Process to its WMI record by PID. WMI reports ProcessId as
                    // uint, hence the double cast. Processes that exit between the two snapshots
                    // fall out of the join.
                    var processInfoList = Process.GetProcesses()
                             .Join(collection.Cast<ManagementObject>(),
                                   p => p.Id,
                                   mo => (int)(uint)mo["ProcessId"],
                                   (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] });

                    foreach (var processInfo in processInfoList)
                    {
                        try
                        {
                            var processPath = processInfo.Path;
                            // WMI leaves ExecutablePath null for processes whose image path cannot
                            // be read, such as protected system processes, so those are never
                            // candidates.
                            if (processPath == null) continue;

                            string processDirectory = Path.GetDirectoryName(processPath);

                            // check application folder or setup path
                            if (processDirectory.StartsWith(userPath, StringComparison.OrdinalIgnoreCase)
                                || processDirectory.StartsWith(machinePath, StringComparison.OrdinalIgnoreCase)
                                )
                            {
                                LoggerProvider.Logger.Log(string.Format("Terminating process: [{0}] (PID: [{1}] - [{2}])",
                                    processInfo.Process.ProcessName, processInfo.Process.Id, processPath));
                                processInfo.Process.Kill();
                                // Waits for the process to actually end before continuing.
                                processInfo.Process.WaitForExit();
                                LoggerProvider.Logger.Log(string.Format("Task successfully terminated: {0}", processInfo.Process.Id));
                                processInfo.Process.Dispose();
                            }
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            LoggerProvider.Logger.Log("Error killing process: [" + ex.Message + "]");
                        }
                        catch (Exception ex)
                        {
                            LoggerProvider.Logger.Log("Error killing process: [" + ex.Message + "]");
                        }
                    }
                }
                // Reached even when some kills failed, because those errors were caught inside the
                // loop.
                return true;
            }
            catch (Exception ex)
            {
                LoggerProvider.Logger.Log("Error on stop running processes: [" + ex.Message + "]");
                return false;
            }
        }

        /// <summary>
        /// Chooses its rules by install scope. In a per-machine install, an equal or newer
        /// per-machine version blocks, and with no per-machine version any per-user entry in
        /// Uninstall blocks. In a per-user install, any per-machine version blocks, and so does an
        /// equal or newer per-user version whose executable still exists. A malformed version
        /// string makes the Version constructor throw.
        /// </summary>
        public static CheckVersionState CheckVersion()
        {
            LoggerProvider.Logger.Log("Checking version...");
            if(Utils.IsMachineInstallation())
            {
                var perMachineVersion = RegistryHelper.GetPerMachineVersion();
                if (!string.IsNullOrEmpty(perMachineVersion))
                {
                    // Installed "2.1.0" against installer "2.0.5" compares as 1, so the install is
                    // refused. Installed "1.9" compares as -1, so it proceeds and upgrades.
                    if (new Version(perMachineVersion).CompareTo(new Version(SharedData.VERSION)) >= 0)
                    {
                        LoggerProvider.Logger.Log("Found per machine installed version greater or equal to than the one associated with the current installer (" + perMachineVersion + "). Aborting...");
                        return CheckVersionState.ErrorPerMachineAlreadyInstalled;
                    }
                    LoggerProvider.Logger.Log("There is no greater per machine version of the application installed.");
                }
                else
                {
                    if (RegistryHelper.IsPerUserInstalled())
                    {
                        LoggerProvider.Logger.Log("Found per user installed version. Aborting...");
                        return CheckVersionState.ErrorOtherPerUserAlreadyInstalled;
                    }
                    LoggerProvider.Logger.Log("There is no per user version of the application installed.");
                }
            }
            else
            {
                var perMachineVersion = RegistryHelper.GetPerMachineVersion();
                if (!string.IsNullOrEmpty(perMachineVersion))
                {
                    LoggerProvider.Logger.Log("Found per machine installed version (" + perMachineVersion + "). Aborting...");
                    return CheckVersionState.ErrorPerMachineAlreadyInstalled;
                }
                var perUserVersion = RegistryHelper.GetPerUserVersion();
                // All three conditions must hold to block. A registry version with no executable
                // on disk is treated as a leftover and allows reinstalling.
                if (!string.IsNullOrEmpty(perUserVersion) && new Version(perUserVersion).CompareTo(new Version(SharedData.VERSION)) >= 0 && File.Exists(Utils.GetUserAppExecutablePath()))
                {
                    LoggerProvider.Logger.Log("Found per user installed version greater or equal to than the one associated with the current installer (" + perUserVersion + "). Aborting...");
                    return CheckVersionState.ErrorPerUserAlreadyInstalled;
                }
                LoggerProvider.Logger.Log("There is no greater per user version of the application installed.");
            }
            return CheckVersionState.Ok;
        }

        public static bool StopApp()
        {
            // The && chain stops at the first failure. If the ORGANIZATION task folder cannot be
            // cleared, the TASKS_FOLDER tasks and the processes are left untouched.
            return RemoveTaskFolder(SharedData.ORGANIZATION) 
                && RemoveTaskFolder(SharedData.TASKS_FOLDER)
                && KillProcesses();
        }
    }
}
