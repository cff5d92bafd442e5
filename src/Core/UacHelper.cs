/*
 * Tells whether the current process runs with a full administrator token by reading the token's
 * elevation type through Win32 calls. Any API failure counts as not elevated. The unmanaged buffer
 * and the token handle are always released in the finally block.
 */
using System;
using System.Runtime.InteropServices;

namespace winBundle.Core
{ 
    public static class UacHelper
    {
        private const int TokenQuery = 0x0008;
        private const int TokenElevationType = 18;

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, out IntPtr TokenHandle);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GetCurrentProcess();
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool GetTokenInformation(IntPtr TokenHandle, int TokenInformationClass, IntPtr TokenInformation, int TokenInformationLength, out int ReturnLength);

        private enum TOKEN_ELEVATION_TYPE
        {
            TokenElevationTypeDefault = 1,
            TokenElevationTypeFull,
            TokenElevationTypeLimited
        }

        /// <summary>
        /// Returns true only for the Full elevation type. Default, meaning no split token, and
        /// Limited, meaning an unelevated admin, both return false.
        /// </summary>
        public static bool IsProcessElevated()
        {
            IntPtr tokenHandle = IntPtr.Zero;
            IntPtr pTokenElevationType = IntPtr.Zero;

            try
            {
                if (!OpenProcessToken(GetCurrentProcess(), TokenQuery, out tokenHandle))
                {
                    return false;
                }
                // The elevation type is a 4-byte enum value, so an int-sized buffer holds it.
                int tokenInfoLength = Marshal.SizeOf(typeof(int));
                pTokenElevationType = Marshal.AllocHGlobal(tokenInfoLength);
                int returnLength;
                if (!GetTokenInformation(tokenHandle, TokenElevationType, pTokenElevationType, tokenInfoLength, out returnLength))
                {
                    return false;
                }
                // A length other than 4 means the value was not fully written, so the buffer is
                // not read.
                if (returnLength != tokenInfoLength)
                {
                    return false;
                }
                // With the enum values 1, 2 and 3, only a read value of 2 (Full) returns true.
                return Marshal.ReadInt32(pTokenElevationType) == (int)TOKEN_ELEVATION_TYPE.TokenElevationTypeFull;
            }
            finally
            {
                if (pTokenElevationType != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pTokenElevationType);
                }
                if (tokenHandle != IntPtr.Zero)
                {
                    CloseHandle(tokenHandle);
                }
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);
    }
}
