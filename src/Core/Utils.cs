/*
 * Static helpers for the installer that check privileges, install mode and OS version, delete
 * folders and launch the installed app. Install mode comes from command-line flags. It picks
 * between the Program Files path, which includes a version subfolder, and the user-profile path.
 * Executable paths come from RegistryHelper first, with a fixed profile path as the per-user
 * fallback.
 */
using winBundle.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows;
using WixToolset.Dtf.WindowsInstaller;

namespace winBundle.Core
{
	public static class Utils
	{
		/// <summary>
		/// Throws FileNotFoundException when the file is missing. Disposing the returned Process
		/// releases only the handle, and the started app keeps running.
		/// </summary>
		private static void OpenApp(string appFileName)
		{
			if (File.Exists(appFileName))
			{
				Process.Start(appFileName)?.Dispose();
			}
			else
			{
				throw new FileNotFoundException("The application file does not exist at the specified path.", appFileName);
			}
		}

        /// <summary>
        /// True only when the current Windows token is in the built-in Administrators role.
        /// </summary>
        public static bool CurrentUserHasAdministratorPrivileges()
        {
            using (WindowsIdentity user = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(user);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Scans every raw argument, the executable path included, for "-m" or "-machineInstaller"
        /// in any letter case.
        /// </summary>
        public static bool IsMachineInstallation()
        {
            return Array.Exists(Environment.GetCommandLineArgs(), arg =>
                arg.Equals("-m", StringComparison.OrdinalIgnoreCase) || arg.Equals("-machineInstaller", StringComparison.OrdinalIgnoreCase));
        }

		/// <summary>
		/// Only the first WMI result is checked, and no results means false. For example,
		/// "10.0.19045" is at least 10.0 and passes, while "6.3.9600" fails.
		/// </summary>
		public static bool isSupportedOS()
		{
			using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
			using var collection = searcher.Get();

			foreach (ManagementObject os in collection.OfType<ManagementObject>())
			{
				return Version.Parse(os["Version"] as string) >= new Version("10.0");
			}

			return false;
		}

		/// <summary>
		/// A folder that doesn't exist counts as success. Any exception during the recursive delete
		/// is swallowed and reported as false.
		/// </summary>
		public static bool DeleteFolder(string path)
		{
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Arguments are joined with single spaces without added quoting. An empty list gives an
		/// empty argument string.
		/// </summary>
		public static void OpenApp(List<string> argumentsList)
		{
			string folderPath = string.Empty;
            string executableName = SharedData.PRODUCT_SHORTNAME + ".exe";

            if (IsMachineInstallation())
			{
				folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), SharedData.ORGANIZATION, SharedData.PRODUCT, SharedData.VERSION);
			}
            else
			{
				folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), SharedData.ORGANIZATION, SharedData.PRODUCT);
			}

            var startInfo = new ProcessStartInfo
            {
                WorkingDirectory = folderPath,
                FileName = Path.Combine(folderPath, executableName),
                Arguments = argumentsList.Count > 0 ? string.Join(" ", argumentsList) : ""
            };

            using var process = new Process { StartInfo = startInfo };
            process.Start();
        }

        public static void OpenPerUserApp()
        {
            OpenApp(GetUserAppExecutablePath());
        }

        public static void OpenPerMachineApp()
        {
            // A null or missing registry path makes File.Exists false, so OpenApp throws.
            OpenApp(RegistryHelper.GetPerMachineApplicationPath());
        }

        /// <summary>
        /// A null or empty registry value falls back to
        /// UserProfile\Organization\Product\ShortName.exe.
        /// </summary>
        public static string GetUserAppExecutablePath()
        {
            string userInstallPath = RegistryHelper.GetPerUserApplicationPath();

            if (string.IsNullOrEmpty(userInstallPath))
            {
                userInstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), SharedData.ORGANIZATION, SharedData.PRODUCT, SharedData.PRODUCT_SHORTNAME + ".exe");
            }

            return userInstallPath;
        }
    }
}
