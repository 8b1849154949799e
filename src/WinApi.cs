/*
 * Static P/Invoke wrappers over kernel32 that set the DLL search directory and switch WOW64
 * file-system redirection off and back on for the calling thread.
 */
namespace Belrabex.Utilities
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public class WinApi
    {
        [DllImport("kernel32.dll", EntryPoint="SetDllDirectory", SetLastError=true)]
        private static extern bool SetDllDirectory(string p0);
        /// <summary>
        /// Disable writes the previous redirection state into oldValue, and passing that same value
        /// to Revert restores it.
        /// </summary>
        [DllImport("kernel32", EntryPoint="Wow64DisableWow64FsRedirection", CharSet=CharSet.Unicode, SetLastError=true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr oldValue);
        [DllImport("kernel32", EntryPoint="Wow64RevertWow64FsRedirection", CharSet=CharSet.Unicode, SetLastError=true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);
        /// <summary>
        /// Returns false on failure, and because SetLastError is on, Marshal.GetLastWin32Error then
        /// gives the error code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SetDLLDirectory(string lpPathnName)
        {
            return SetDllDirectory(lpPathnName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WinApi()
        {
        }
    }
}
