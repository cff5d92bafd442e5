/*
 * Holds the run-wide configuration as static properties. Init fills them from the build-time
 * Constants and derives the package file name, a start timestamp and a per-run temp folder. The
 * temp folder holds both the downloaded MSI and the log files. Every property is null until Init
 * runs. RegistryHelper's static paths, FileLogger's path and the download URL all read these
 * values, so Init must come first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Resources;
using winBundle.resources.i18n;
using System.Collections.Concurrent;
using BuildInfo;

namespace winBundle.Core
{
    public static class SharedData
    {
        private static readonly ReaderWriterLockSlim lockSlim = new ReaderWriterLockSlim();
        public static string PRODUCT { get; set; }
        public static string PRODUCT_SHORTNAME { get; set; }
        public static string VERSION { get; set; }
        public static string ORGANIZATION { get; set; }
        public static string REMOTE_ROOT { get; set; }
        public static string MAIN_COLOR { get; set; }
        public static string CONTACT_NUMBER { get; set; }
        public static string FONT { get; set; }
        public static string PACKAGE_NAME { get; set; }
        public static string START_TIMESTAMP { get; set; }
        public static string MSI_PATH { get; set; }
        public static string TASKS_FOLDER { get; set; }
        public static Dictionary<string,string> DATA_FOLDERS { get; set; }

        public static void Init()
        {
            PRODUCT = Constants.Product;
            PRODUCT_SHORTNAME = Constants.ShortName;
            VERSION = Constants.Version;
            ORGANIZATION = Constants.Organization;
            REMOTE_ROOT = Constants.RemoteRoot;
            MAIN_COLOR = Constants.MainColor;
            CONTACT_NUMBER = Constants.ClientService;
            FONT = Constants.Font;
            TASKS_FOLDER = Constants.ScheduledTasksFolder;
            // For example, a short name "App" gives "setupApp.msi", which is the local file name
            // that both download and install use.
            PACKAGE_NAME = "setup" + PRODUCT_SHORTNAME + ".msi";
            // The 14-digit year-to-second stamp names the run folder, the text log and the MSI
            // log, so one run's files share it.
            START_TIMESTAMP = DateTime.Now.ToString("yyyyMMddHHmmss");
            // Gives %TEMP%\<PRODUCT>\<timestamp>. A new folder per run keeps earlier downloads and
            // logs apart.
            MSI_PATH = Path.Combine(Path.GetTempPath(), PRODUCT, START_TIMESTAMP);
            DATA_FOLDERS = new Dictionary<string, string>();
        }

        /// <summary>
        /// The log folder is the same folder as the MSI download.
        /// </summary>
        public static string GetLogPath()
        {
            return MSI_PATH;
        }

        /// <summary>
        /// Returns an empty string when the assembly lacks the attribute; otherwise it returns the
        /// value chosen by valueSelector.
        /// </summary>
        private static string GetAttributeValue<T>(Assembly assembly, Func<T, string> valueSelector) where T : Attribute
        {
            T? attribute = assembly.GetCustomAttribute<T>();
            if (attribute == null)
            {
                return String.Empty;
            }
            return valueSelector(attribute);
        }
    }
}
