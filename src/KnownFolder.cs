/*
 * Looks up Windows shell folder paths by P/Invoke into shell32, either by known-folder GUID or by
 * legacy CSIDL number. Both lookups return a string instead of throwing, and the known-folder
 * lookup gives an empty string when the shell reports an error.
 */
namespace Belrabex.Utilities
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public static class KnownFolder
    {
        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags,
                                                       IntPtr hToken, out IntPtr pszPath);

        [DllImport("shell32.dll")]
        public static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags,
                                                 StringBuilder pszPath);

        public static string GetKnownFolderPath(Guid knownFolderID)
        {
            IntPtr pszPath;
            string path = string.Empty;
            // A return of 0 (S_OK) means success; any other result leaves path empty.
            if (SHGetKnownFolderPath(knownFolderID, 0, IntPtr.Zero, out pszPath) == 0)
            {
                path = Marshal.PtrToStringUni(pszPath);
            }
            // The shell allocates the returned string with the COM task allocator, so it must be
            // released with FreeCoTaskMem after copying, whether or not the call succeeded.
            Marshal.FreeCoTaskMem(pszPath);
            return path;
        }

        public static string GetCsidlFolderPath(CSIDL specialFolder)
        {
            // 260 characters is MAX_PATH, the buffer size SHGetFolderPath writes into; its return
            // code is not checked, so a failed call yields whatever the buffer holds.
            var sb = new StringBuilder(260);

            SHGetFolderPath(IntPtr.Zero, (int)specialFolder, IntPtr.Zero, 0, sb);

            return sb.ToString();
        }
    }
}
