using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Resources;
using winBundle.resources.i18n;
using System.Collections.Concurrent;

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
            PRODUCT = "Melratro";
            PRODUCT_SHORTNAME = "Melratro";
            VERSION = "1.5.0.1";
            ORGANIZATION = "Melratro";
            REMOTE_ROOT = "https://www.cyvovo.example/files/vucc/brands/melratro/bin/";
            MAIN_COLOR = "#EE6E0A";
            CONTACT_NUMBER = "0123456789";
            FONT = "Poppins";
            TASKS_FOLDER = "Melratro Tasks";
            PACKAGE_NAME = "setup" + PRODUCT_SHORTNAME + ".msi";
            START_TIMESTAMP = DateTime.Now.ToString("yyyyMMddHHmmss");
            MSI_PATH = Path.Combine(Path.GetTempPath(), PRODUCT, START_TIMESTAMP);
            DATA_FOLDERS = new Dictionary<string, string>();
        }

        public static string GetLogPath()
        {
            return MSI_PATH;
        }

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
