/*
 * Declares the interop types for process creation, session enumeration and token duplication.
 * Sequential layout keeps the fields in declaration order, matching the native structures, so a
 * field may not be reordered, added or removed without breaking the native calls.
 */
namespace Belrabex.Utilities
{
    using System;
    using System.Runtime.InteropServices;

    // Win32 structures and enumerations that UserProcess passes to advapi32, userenv and wtsapi32,
    // in the layouts and with the values that Win32 declares.

    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        /// <summary>
        /// Win32 requires nLength to hold the size of this structure before the call.
        /// </summary>
        public uint nLength;
        public IntPtr lpSecurityDescriptor;
        /// <summary>
        /// A C# bool is marshalled by default as the 4-byte Win32 BOOL, which keeps this field the
        /// native size.
        /// </summary>
        public bool bInheritHandle;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct STARTUPINFO
    {
        /// <summary>
        /// Win32 requires cb to hold the size of this structure before the call.
        /// </summary>
        public uint cb;
        public string lpReserved;
        public string lpDesktop;
        public string lpTitle;
        public uint dwX;
        public uint dwY;
        public uint dwXSize;
        public uint dwYSize;
        public uint dwXCountChars;
        public uint dwYCountChars;
        public uint dwFillAttribute;
        public uint dwFlags;
        public short wShowWindow;
        public short cbReserved2;
        public IntPtr lpReserved2;
        public IntPtr hStdInput;
        public IntPtr hStdOutput;
        public IntPtr hStdError;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }

    /// <summary>
    /// With CharSet.Auto, pWinStationName is marshalled as a Unicode string on current Windows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct WTS_SESSION_INFO
    {
        public int SessionID;
        public string pWinStationName;
        public WTS_CONNECTSTATE_CLASS State;
    }

    public enum WTS_CONNECTSTATE_CLASS
    {
        /// <summary>
        /// Declaration order gives these members the values 0 to 9 that Win32 uses for the session
        /// states, so reordering them would change what a state reads as.
        /// </summary>
        WTSActive,
        WTSConnected,
        WTSConnectQuery,
        WTSShadow,
        WTSDisconnected,
        WTSIdle,
        WTSListen,
        WTSReset,
        WTSDown,
        WTSInit
    }

    public enum SECURITY_IMPERSONATION_LEVEL
    {
        /// <summary>
        /// These members take the values 0 to 3 in this order, the same as the native enumeration.
        /// </summary>
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    public enum TOKEN_TYPE
    {
        /// <summary>
        /// Starts at 1 as the native type does, so TokenImpersonation is 2.
        /// </summary>
        TokenPrimary = 1,
        TokenImpersonation
    }

    /// <summary>
    /// Shell special folder numbers for KnownFolder.GetCsidlFolderPath.
    /// </summary>
    public enum CSIDL
    {
    }
}
