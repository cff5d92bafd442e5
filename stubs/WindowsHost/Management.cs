// Stand-in for WMI (System.Management), which exists only on Windows. It answers the two queries that
// winBundle makes: Win32_Process, read from /proc, and Win32_OperatingSystem, one row for the
// Windows 10.0 that it stands in for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object?> _properties;

        internal ManagementObject(Dictionary<string, object?> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// A property that is not in the row throws KeyNotFoundException here, whereas WMI's
        /// indexer throws ManagementException.
        /// </summary>
        public object? this[string propertyName] => _properties[propertyName];
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _queryString;

        public ManagementObjectSearcher(string queryString)
        {
            _queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Only the class after the last FROM is read, so a WHERE clause or a property list is
            // ignored and every row comes back, unlike WMI, which filters.
            string className = _queryString.Substring(_queryString.LastIndexOf(" FROM ", StringComparison.OrdinalIgnoreCase) + 6).Trim();
            var objects = new List<ManagementObject>();
            if (className.Equals("Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
            {
                // This row carries only Version, while WMI's Win32_OperatingSystem has many more
                // properties.
                objects.Add(new ManagementObject(new Dictionary<string, object?> { ["Version"] = "10.0" }));
            }
            else if (className.Equals("Win32_Process", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string directory in Directory.GetDirectories("/proc"))
                {
                    if (uint.TryParse(Path.GetFileName(directory), out uint processId))
                    {
                        objects.Add(new ManagementObject(new Dictionary<string, object?>
                        {
                            ["ProcessId"] = processId,
                            ["ExecutablePath"] = ReadLink(Path.Combine(directory, "exe")),
                            ["CommandLine"] = ReadCommandLine(Path.Combine(directory, "cmdline")),
                        }));
                    }
                }
            }
            else
            {
                throw new NotSupportedException("This stand-in does not answer: " + _queryString);
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr readlink(string path, byte[] buffer, IntPtr size);

        private static string? ReadLink(string path)
        {
            byte[] buffer = new byte[4096];
            long length = readlink(path, buffer, (IntPtr)buffer.Length).ToInt64();
            return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, (int)length);
        }

        private static string? ReadCommandLine(string path)
        {
            try
            {
                return File.ReadAllText(path).Replace('\0', ' ').Trim();
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
