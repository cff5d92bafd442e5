// Stand-in for Windows Installer (WixToolset.Dtf.WindowsInstaller), which exists only on Windows and
// whose package is not served here. InstallProduct opens the package, writes the log that EnableLog
// named and reports progress to the external handler; it installs nothing.
using System;
using System.IO;
using System.Linq;

namespace WixToolset.Dtf.WindowsInstaller
{
    public enum InstallUIOptions
    {
        Silent
    }

    [Flags]
    public enum InstallLogModes
    {
        FatalExit = 1,
        Error = 2,
        Info = 4,
        PropertyDump = 8,
        ExtraDebug = 16
    }

    public enum InstallMessage
    {
        FatalExit,
        Error,
        ActionStart,
        ActionData,
        Progress,
        InstallEnd,
        Terminate
    }

    public enum MessageButtons
    {
        OK
    }

    public enum MessageIcon
    {
        None
    }

    public enum MessageDefaultButton
    {
        Button1
    }

    public enum MessageResult
    {
        OK,
        Error
    }

    public delegate MessageResult ExternalUIRecordHandler(InstallMessage messageType, Record messageRecord,
        MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton);

    public class Record
    {
        private readonly int[] _fields;

        public Record(params int[] fields)
        {
            _fields = fields;
        }

        public int FieldCount => _fields.Length;

        public int GetInteger(int field)
        {
            return _fields[field - 1];
        }
    }

    public class InstallerException : Exception
    {
        public InstallerException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    public static class Installer
    {
        private static readonly byte[] _compoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
        private static ExternalUIRecordHandler? _externalUI;
        private static string? _logFile;

        /// <summary>
        /// The body is empty here, whereas Windows Installer sets its own UI level from this call.
        /// </summary>
        public static void SetInternalUI(InstallUIOptions uiOptions)
        {
        }

        /// <summary>
        /// The message filter is ignored and only Progress messages are ever sent, unlike Windows
        /// Installer, which sends every message type the filter allows.
        /// </summary>
        public static void SetExternalUI(ExternalUIRecordHandler uiHandler, InstallLogModes messageFilter)
        {
            _externalUI = uiHandler;
        }

        /// <summary>
        /// The log modes are ignored and every line is written, whereas Windows Installer logs only
        /// the chosen kinds.
        /// </summary>
        public static void EnableLog(InstallLogModes logModes, string logFile)
        {
            _logFile = logFile;
        }

        public static void InstallProduct(string packagePath, string? commandLine)
        {
            Log("Opening package " + packagePath);
            if (!File.Exists(packagePath))
            {
                throw new InstallerException(1619, "This installation package could not be opened: " + packagePath);
            }
            byte[] header = new byte[_compoundFileSignature.Length];
            long size;
            using (FileStream stream = File.OpenRead(packagePath))
            {
                size = stream.Length;
                stream.Read(header, 0, header.Length);
            }
            if (!header.SequenceEqual(_compoundFileSignature))
            {
                Log("Not a Windows Installer package");
                throw new InstallerException(1620, "This installation package is not a valid Windows Installer package: " + packagePath);
            }
            if (_externalUI != null)
            {
                int total = (int)Math.Min(size, int.MaxValue);
                int step = Math.Max(1, total / 10);
                Send(new Record(0, total, 0, 0));
                for (int completed = 0; completed < total; completed += step)
                {
                    Send(new Record(2, Math.Min(step, total - completed)));
                }
            }
            Log("Installation completed: " + size + " bytes read, nothing installed by this stand-in");
        }

        private static void Send(Record record)
        {
            _externalUI?.Invoke(InstallMessage.Progress, record, MessageButtons.OK, MessageIcon.None, MessageDefaultButton.Button1);
        }

        private static void Log(string message)
        {
            if (_logFile != null)
            {
                File.AppendAllText(_logFile, "[" + DateTime.Now + "] " + message + Environment.NewLine);
            }
        }
    }
}
