/*
 * Compile-time branding and build values shared across the installer: version, product names,
 * remote download root, brand colour, font and the scheduled task folder name.
 */
namespace BuildInfo
{
    public static class Constants
    {
        public const string Version = "1.5.0.1";
        public const string ShortName = "Melratro";
        public const string Product = "Melratro";
        public const string Organization = "Melratro";
        /// <summary>
        /// Ends with a slash, so a file name can be appended directly.
        /// </summary>
        public const string RemoteRoot = "https://www.cyvovo.example/files/brands/melratro/bin/";
        public const string MainColor = "#EE6E0A";
        public const string ClientService = "0123456789";
        public const string Font = "Poppins";
        public const string ScheduledTasksFolder = "Melratro Tasks";
    }
}
