/*
 * Starts programs as, and reads details of, the user signed in to the first active Windows
 * session. GetDuplicateToken enumerates sessions, takes the first one in the active state, queries
 * its user token and duplicates it as a primary token. Launch pairs that token with the user's
 * environment block to start a command line as that user. UserSession's properties each fetch a
 * fresh token to read the user's name or SIDs, test Administrator membership, or read credentials
 * and proxy while impersonating. Each token belongs to whoever obtained it, and every caller here
 * closes it; WTSQueryUserToken succeeds only for callers holding the TCB privilege, such as a
 * LocalSystem service.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Net;
using log4net;



namespace Belrabex.Utilities
{
    public class UserProcess
	{
		/// <summary>
		/// Needed because CreateEnvironmentBlock produces a Unicode block; without this flag
		/// CreateProcessAsUser would read it as ANSI.
		/// </summary>
		private const UInt32 CREATE_UNICODE_ENVIRONMENT = 0x00000400;
		/// <summary>
		/// Shows the busy cursor while the new program starts up.
		/// </summary>
		private const int STARTF_FORCEONFEEDBACK = 0x00000040;
		private const int STARTF_USESHOWWINDOW = 0x00000001;
		/// <summary>
		/// Honoured only because STARTF_USESHOWWINDOW is set in dwFlags.
		/// </summary>
		private const Int16 SW_SHOW = 5;
		/// <summary>
		/// These three rights are requested on the duplicate: query lets WindowsIdentity read it,
		/// and assign-primary lets CreateProcessAsUser use it.
		/// </summary>
		private const UInt32 TOKEN_ASSIGN_PRIMARY = 0x0001;
		private const UInt32 TOKEN_DUPLICATE = 0x0002;
		private const UInt32 TOKEN_QUERY = 0x0008;

	    private static readonly ILog Log = LogManager.GetLogger(typeof (UserProcess));


        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CreateProcessAsUser(
            IntPtr hToken, string lpApplicationName, string lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment,
            string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool DuplicateTokenEx(
            IntPtr hExistingToken, uint dwDesiredAccess,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            int ImpersonationLevel, int dwTokenType,
            ref IntPtr phNewToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool OpenProcessToken(
            IntPtr ProcessHandle, // handle to process
            uint DesiredAccess, // desired access to process
            ref IntPtr TokenHandle // handle to open access token
        );

        [DllImport("userenv.dll", SetLastError = true)]
        static extern bool CreateEnvironmentBlock(
            ref IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hSnapshot);

        [DllImport("wtsapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool WTSQueryUserToken(int sessionId, ref IntPtr phToken);

        /// <summary>
        /// Returns nonzero on success; Version must be 1, and on failure the count stays as passed
        /// in.
        /// </summary>
        [DllImport("wtsapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int WTSEnumerateSessions(
            IntPtr hServer,
            [MarshalAs(UnmanagedType.U4)] int Reserved,
            [MarshalAs(UnmanagedType.U4)] int Version,
            ref IntPtr ppSessionInfo,
            [MarshalAs(UnmanagedType.U4)] ref int pCount);

        [DllImport("wtsapi32.dll", ExactSpelling = true)]
        static extern void WTSFreeMemory(IntPtr pMemory);

        /// <summary>
        /// With a null application name, the first token of appCmdLine is the program, so paths
        /// with spaces must be quoted. A null current directory makes the child use this process's.
        /// No handles are inherited, and the new process and thread handles are closed. A failure is
        /// only logged at Debug and returns false.
        /// </summary>
        private static bool LaunchProcess(string appCmdLine, IntPtr hUserToken, IntPtr lpEvironment)
        {
            PROCESS_INFORMATION pi;
            SECURITY_ATTRIBUTES saProcess = new SECURITY_ATTRIBUTES(), saThread = new SECURITY_ATTRIBUTES();
            saProcess.nLength = (uint)Marshal.SizeOf(saProcess);
            saThread.nLength = (uint)Marshal.SizeOf(saThread);
            STARTUPINFO si = new STARTUPINFO();
            // Each structure carries its own size so the API can check which layout it was given.
            si.cb = (uint)Marshal.SizeOf(si);
            si.dwFlags = STARTF_USESHOWWINDOW | STARTF_FORCEONFEEDBACK;
            si.wShowWindow = SW_SHOW;

            bool result = CreateProcessAsUser(hUserToken,
                                       null,
                                       appCmdLine,
                                       ref saProcess,
                                       ref saThread,
                                       false,
                                       CREATE_UNICODE_ENVIRONMENT,
                                       lpEvironment,
                                       null,
                                       ref si,
                                       out pi);

            if (!result)
            {
                // Meaningful only because the import sets SetLastError = true; the code is logged
                // at Debug, so it is hidden at higher log levels.
                int error = Marshal.GetLastWin32Error();
                string message = String.Format("CreateProcessAsUser Error: {0}", error);
				Log.DebugFormat(message);
            }
            else
            {
                // The handles are not kept, so the caller cannot wait for or stop the child, which
                // keeps running on its own.
                CloseHandle(pi.hProcess);
                CloseHandle(pi.hThread);
            }

            return result;
        }

        public static IntPtr GetDuplicateToken()
        {
            IntPtr currentToken = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;
            bool retVal = false;
            // A zero server handle means the local server in WTS calls.
            IntPtr hProcess = System.IntPtr.Zero;

			int sessionId = 0;
			IntPtr pSessionInfo = IntPtr.Zero;
			int sessionCount = 0;

			//  select active session
			WTSEnumerateSessions(hProcess, 0, 1, ref pSessionInfo, ref sessionCount);

			// The entries are laid out back to back, so each is read at base + i * size; Int64
			// arithmetic keeps 64-bit addresses intact.
			Int32 dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
			Int64 current = (Int64)pSessionInfo;

			for (int i = 0; i < sessionCount; i++)
			{
				WTS_SESSION_INFO si = (WTS_SESSION_INFO)Marshal.PtrToStructure(
												(System.IntPtr)current, typeof(WTS_SESSION_INFO));
				// The first active session wins, so with several signed-in users the others are
				// never picked. If none is active, sessionId stays 0.
				if (si.State == WTS_CONNECTSTATE_CLASS.WTSActive)
				{
					sessionId = si.SessionID;
					break;
				}
				current += dataSize;
			}

            //  free session infos
			WTSFreeMemory(pSessionInfo);

			if (WTSQueryUserToken(sessionId, ref currentToken))
            {
                SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                sa.nLength = (uint)Marshal.SizeOf(sa);

                // A primary token is what CreateProcessAsUser requires, while the impersonation
                // token from WTSQueryUserToken cannot be used there directly.
                retVal = DuplicateTokenEx(
                    currentToken,
                    TOKEN_QUERY | TOKEN_DUPLICATE | TOKEN_ASSIGN_PRIMARY,
                    ref sa,
                    (int)SECURITY_IMPERSONATION_LEVEL.SecurityIdentification,
                    (int)TOKEN_TYPE.TokenPrimary,
                    ref primaryToken);
                // The queried token is closed whether or not duplication succeeded; only the
                // duplicate leaves this method.
                CloseHandle(currentToken);
            }

            if (retVal)
            {
                return primaryToken;
            }

            // Zero signals every failure: no token for the session, or a failed duplication.
            return IntPtr.Zero;
        }

        private static IntPtr GetEnvironmentBlock(IntPtr hToken)
        {
            IntPtr lpEnvironment = IntPtr.Zero;

            // With bInherit false the block holds only the user's own variables, none inherited
            // from this process. On failure lpEnvironment stays zero.
            bool result = CreateEnvironmentBlock(
                ref lpEnvironment,
                hToken,
                false);

            if (!result)
            {
                string message = String.Format("CreateProcessAsUser Error: {0}", Marshal.GetLastWin32Error());
				Log.DebugFormat(message);
            }

            return lpEnvironment;
        }

        public static bool Launch(string appCmdLine)
        {
            bool ret = false;

            // Get the DuplicatedToken
            IntPtr hToken = UserProcess.GetDuplicateToken();
            if (hToken != IntPtr.Zero)
            {
                // A zero block is still passed on, and CreateProcessAsUser then gives the child
                // this process's environment instead of the user's.
                IntPtr envBlock = UserProcess.GetEnvironmentBlock(hToken);

                // Launch process
                ret = UserProcess.LaunchProcess(appCmdLine, hToken, envBlock);

                if (envBlock != IntPtr.Zero)
                {
                    // Destroyed only after launch, since CreateProcessAsUser copies the block into
                    // the new process.
                    DestroyEnvironmentBlock(envBlock);
                }

                CloseHandle(hToken);
            }

            return ret;
        }
	}


    /// <summary>
    /// Each property fetches and closes its own token, so every read repeats the session lookup.
    /// Two reads can describe different users if the active session changes in between. Each
    /// returns its empty value when no token is obtained.
    /// </summary>
    public class UserSession
    {
        /// <summary>
        /// Get the name of the user that's logged in
        /// </summary>
        public static string LoggedOnName
        {
            get
            {
                IntPtr hUserToken = UserProcess.GetDuplicateToken();

                string username = String.Empty;
                if (hUserToken != IntPtr.Zero)
                {
                    WindowsIdentity windowsIdentity = new WindowsIdentity(hUserToken);
                    username = windowsIdentity.Name;
                    windowsIdentity.Dispose();
                    UserProcess.CloseHandle(hUserToken);
                }

                return username;
            }
        }

        /// <summary>
        ///  Get the account domain SID of the user that's logged in.
        /// </summary>
        public static string ActiveSession
        {
            get
            {
                IntPtr hUserToken = UserProcess.GetDuplicateToken();

                string strSid = string.Empty;
                if (hUserToken != IntPtr.Zero)
                {
                    WindowsIdentity windowsIdentity = new WindowsIdentity(hUserToken);
                    // AccountDomainSid is the user SID without its last part: S-1-5-21-a-b-c-1001
                    // gives S-1-5-21-a-b-c.
                    strSid = windowsIdentity.User.AccountDomainSid.ToString();
                    windowsIdentity.Dispose();
                    UserProcess.CloseHandle(hUserToken);
                }

                return strSid;
            }
        }

        /// <summary>
        /// Gets the "HK Users" 1st level sub-folder to be mapped.
        /// </summary>
        public static string ActiveHKUMapString
        {
            get
            {
                IntPtr hUserToken = UserProcess.GetDuplicateToken();

                string strSid = string.Empty;
                if (hUserToken != IntPtr.Zero)
                {
                    WindowsIdentity windowsIdentity = new WindowsIdentity(hUserToken);
                    // The full user SID, which names that user's key under HKEY_USERS while their
                    // profile is loaded.
                    strSid = windowsIdentity.User.ToString();
                    windowsIdentity.Dispose();
                    UserProcess.CloseHandle(hUserToken);
                }

                return strSid;
            }
        }

        /// <summary>
        /// Gets if the current session is administrator role or not.
        /// </summary>
        public static bool IsAdmin
        {
            get
            {
                bool bResult = false;

                IntPtr hUserToken = UserProcess.GetDuplicateToken();
                if (hUserToken != IntPtr.Zero)
                {
                    WindowsIdentity windowsIdentity = new WindowsIdentity(hUserToken);
                    WindowsPrincipal principal = new WindowsPrincipal(windowsIdentity);
                    // Tests the groups recorded in the duplicated token; false when no token was
                    // obtained.
                    bResult = principal.IsInRole(WindowsBuiltInRole.Administrator);
                    windowsIdentity.Dispose();
                    UserProcess.CloseHandle(hUserToken);
                }

                return bResult;
            }
        }

        public static ICredentials DefaultNetworkCredentials
        {
            get
            {
                ICredentials credential = null;

                IntPtr hUserToken = UserProcess.GetDuplicateToken();

                if (hUserToken != IntPtr.Zero)
                {
                    WindowsIdentity windowsIdentity = new WindowsIdentity(hUserToken);
                    // Impersonation switches only the current thread's identity until Undo
                    // restores it; the token handle is closed only after that.
                    WindowsImpersonationContext context = windowsIdentity.Impersonate();

                    credential = CredentialCache.DefaultNetworkCredentials;

                    context.Undo();
                    windowsIdentity.Dispose();
                    UserProcess.CloseHandle(hUserToken);
                }

                return credential;
            }
        }

        public static IWebProxy DefaultProxy
        {
            get
            {
                IWebProxy proxy = null;

                IntPtr hUserToken = UserProcess.GetDuplicateToken();
                if (hUserToken != IntPtr.Zero)
                {
                    WindowsIdentity windowsIdentity = new WindowsIdentity(hUserToken);
                    WindowsImpersonationContext context = windowsIdentity.Impersonate();

                    // Read while impersonating the session user; null is returned when no
                    // active-session token exists.
                    proxy = WebRequest.DefaultWebProxy;

                    context.Undo();
                    windowsIdentity.Dispose();
                    UserProcess.CloseHandle(hUserToken);
                }

                return proxy;
            }
        }
    }
}
