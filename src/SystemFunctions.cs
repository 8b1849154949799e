/*
 * Windows host helpers for checks and actions: Active Directory group lookup, finding the
 * interactive and admin user, OS name, service pack and architecture, hardware and disk thresholds
 * read through WMI, file, directory, mutex and checksum checks on placeholder paths, service and
 * process control, restart, tooltip wrapping, and turning object lists into DataTables. Every
 * member is static. The only shared state is the logger and an architecture string that
 * GetOSArchitecture caches on its first call. CheckOS builds on GetOSName, GetOSArchitecture and
 * GetOSServicePack, and RestartPC on GetOSName. GetGroups calls two lookup helpers that append to
 * one list through one domain context.
 */
using System;
using System.Collections.Generic;

using log4net;

using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.DirectoryServices.AccountManagement;

namespace Belrabex.Utilities
{
    /// <summary>
    /// Static holder for all helpers. Instance state is impossible, so anything remembered between
    /// calls lives in static fields.
    /// </summary>
    public static class SystemFunctions
    {
        /// <summary>
        /// Log4net instance for user interface logging usage only.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Gets the logged user.
        /// </summary>
        /// <returns>Return logged user name.</returns>
        public static String GetLoggedUser()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Cache for GetOSArchitecture. It stays null until the first call, then holds "32" or "64"
        /// for the life of the process. The WMI query therefore runs at most once per successful
        /// cache fill.
        /// </summary>
        private static String operatingSystemArchitecture = null;

        /// <summary>
        /// Gets the groups.
        /// </summary>
        /// <returns>Return the group names.</returns>
        public static List<String> GetGroups(String userName, String machine)
        {
            // One list is shared by both lookups. User groups are appended first, then machine
            // groups. Nothing removes duplicates, so a group holding both accounts appears twice
            // in the result.
            var groups = new List<GroupPrincipal>();
            // Creating the context rethrows on failure, so GetGroups lets that exception through
            // rather than reporting ADLookupFailed.
            var context = CreateNewPrincipalContextBasedOnParameters(userName, machine);
            var getUsersGroupsResult = GroupsFromAccountOfTypeUser(userName, groups, context);
            // Both lookups always run. A failure in the user lookup does not stop the machine
            // lookup.
            var getMachinesGroupsResult = GroupsFromAccountOfTypeMachine(machine, groups, context);

            // Throws only when neither lookup succeeded. An empty name makes its helper return
            // false, so passing null or empty for both userName and machine always ends here.
            if (!getMachinesGroupsResult && !getUsersGroupsResult)
            {
                throw new ADLookupFailed("Unable to get list of groups for account, SSO active: " + false + ", and machine, SSO active: " + false);
            }

            // Only the group names leave this method; the GroupPrincipal objects are dropped.
            return groups.Select(a => a.Name).ToList();
        }

        /// <summary>
        /// Binds to the domain of the current machine or user. The parameters are used only in the
        /// log message, so a failure can be traced to the request that caused it.
        /// </summary>
        private static PrincipalContext CreateNewPrincipalContextBasedOnParameters(String userName, String machine)
        {
            PrincipalContext context = null;

            try
            {
                context = new PrincipalContext(ContextType.Domain);
            }
            catch (Exception e)
            {
                SystemFunctions.Logger.ErrorFormat("Unable to create domain context with user name: {0}, machine: {1}", userName, machine);
                // Rethrows after logging so the caller sees the original exception and stack.
                throw;
            }

            return context;
        }

        /// <summary>
        /// Appends the groups of a computer account to result. Returns true when the lookup
        /// finished, even if no such computer was found. Returns false on an empty name or any
        /// exception.
        /// </summary>
        static bool GroupsFromAccountOfTypeMachine(String machineName, List<GroupPrincipal> result, PrincipalContext context)
        {
            bool getMachinesGroupsResult = false;

            if (!String.IsNullOrEmpty(machineName))
            {
                try
                {
                    // A null return means the identity was not found. That case is logged at debug
                    // level and still counts as success below.
                    var machine = ComputerPrincipal.FindByIdentity(context, machineName);

                    if (machine != null)
                    {
                        // GetGroups on a principal returns only its direct group memberships.
                        var groups = machine.GetGroups();

                        // OfType skips principals that are not GroupPrincipal and any null
                        // entries.
                        result.AddRange(groups.OfType<GroupPrincipal>());
                    }
                    else
                    {
                        SystemFunctions.Logger.DebugFormat("Unable to locate the machine account by name {0}", machineName);
                    }

                    getMachinesGroupsResult = true;
                }
                catch (PrincipalOperationException pe)
                {
                    SystemFunctions.Logger.ErrorFormat("Unable to locate the machine specified by the user: {0}", machineName);

                    getMachinesGroupsResult = false;
                }
                catch (Exception e)
                {
                    SystemFunctions.Logger.Error("Unable to get the list of groups for the machine.", e);

                    getMachinesGroupsResult = false;
                }
            }

            return getMachinesGroupsResult;
        }

        /// <summary>
        /// Same contract as the machine helper, for a user account: true when the lookup finished,
        /// false on an empty name or exception. Groups found are appended to result.
        /// </summary>
        static bool GroupsFromAccountOfTypeUser(String userName, List<GroupPrincipal> result, PrincipalContext context)
        {
            bool getUsersGroupsResult = false;

            if (!String.IsNullOrEmpty(userName))
            {
                try
                {
                    var user = UserPrincipal.FindByIdentity(context, userName);

                    if (user != null)
                    {
                        // GetAuthorizationGroups returns security groups, including ones reached
                        // through nesting, unlike the direct membership list used for machines.
                        // Enumerating it in the next line can throw, and the catch blocks below
                        // handle that.
                        var groups = user.GetAuthorizationGroups();
                        
                        result.AddRange(groups.OfType<GroupPrincipal>());
                    }
                    else
                    {
                        SystemFunctions.Logger.DebugFormat("Unable to locate the user account with account name {0}", userName);
                    }

                    // Set after a not-found result as well, so "no such user" is not treated as a
                    // lookup failure.
                    getUsersGroupsResult = true;
                }
                catch (PrincipalOperationException pe)
                {
                    SystemFunctions.Logger.ErrorFormat("Unable to locate the user account with name {0}.", userName);

                    getUsersGroupsResult = false;
                }
                catch (Exception e)
                {
                    SystemFunctions.Logger.Error("Unable to get the list of groups for the account.", e);

                    getUsersGroupsResult = false;
                }
            }
            return getUsersGroupsResult;
        }

        /// <summary>
        /// Gets the explorer user.
        /// </summary>
        /// <returns>Return the user which manage the explorer session.</returns>
        public static String GetExplorerUser()
        {
            // Stays empty when no explorer process exists, when the WMI owner query fails, or when
            // GetOwner returns a nonzero code.
            string Username = string.Empty;
            int PID = -1;

            try
            {
                // Takes whichever explorer process the enumeration yields first. With several
                // sessions signed in, it is not fixed which session's owner is returned.
                foreach (Process p in Process.GetProcessesByName("explorer"))
                {
                    PID = p.Id;
                    break;
                }
                
                if (PID != -1)
                {
                    // PID is an int, so the concatenated WQL holds only digits after the equals
                    // sign.
                    string q = "Select * from Win32_Process Where ProcessID = " + PID;
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(q);
                    ManagementObjectCollection objCollection = searcher.Get();

                    foreach(ManagementObject obj in objCollection)
                    {	
                        String[] o = new String[2];
                        // GetOwner fills the array in place: index 0 gets the user name and index
                        // 1 the domain. It returns 0 on success. For a domain "CORP" and user
                        // "ana" the result below becomes "CORP\ana".
                        int RC = Convert.ToInt32(obj.InvokeMethod("GetOwner", o));

                        if (RC == 0)
                        {
                            Username = o[1] + "\\" + o[0];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged at debug level, and the empty default is returned.
                SystemFunctions.Logger.Debug(ex.Message);
            }
            return Username;
        }

        /// <summary>
        /// Knows if the user is administrator or not.
        /// </summary>
        /// <returns><c>true</c> if user is administrator; otherwise, <c>false</c>.</returns>
        public static bool IsUserAdministrator()
        {
            // Every failure path, including an unauthorized one, yields false. A caller cannot
            // tell "not an admin" from "could not check".
            bool isAdmin;

            try
            {
                // The token comes from UserProcess.GetDuplicateToken, and its role membership is
                // checked instead of the current thread's.
                IntPtr userToken = UserProcess.GetDuplicateToken();
                WindowsIdentity user = new WindowsIdentity(userToken);

                WindowsPrincipal wp = new WindowsPrincipal(user);
                // IsInRole checks membership of the built-in Administrators group in the token
                // wrapped above.
                isAdmin = wp.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                isAdmin = false;
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            return isAdmin;
        }

        public static String GetRunningAssemblyDiretory()
        {
            // Uses the file location of the assembly holding this code, not the entry executable.
            // For a library loaded from another folder, that folder is returned.
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Check is our computer is configured with the right locale
        /// </summary>
        /// <returns>
        /// Return true when we have the right one.
        /// </returns>
        public static bool IsRightComputerProfile(String languageCode)
        {
            // Compares the caller's code with the CountryCode property that WMI reports for the
            // operating system.
            bool result = false;
            String countryCode = String.Empty;

            // The searcher is not wrapped in try, so a WMI failure propagates to the caller.
            ManagementObjectSearcher wmis = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                        
            // The return here should only have 1 item in the collection therefore
            // comparing the CountryID will be done only once.
            foreach (ManagementObject wmi in wmis.Get())
            {
                // Takes the first OS instance with a CountryCode. If none has one, countryCode
                // stays empty and only the special code below can match.
                if (wmi["CountryCode"] != null)
                {
                    countryCode = wmi["CountryCode"].ToString();
                    break;
                }
            }

            // Equals is exact and case-sensitive, and a null languageCode throws here.
            if (languageCode.Equals("360"))
            {
                // If "360", means that the county doesn't exits in windows, 
                // because we have a old ISO.
                result = true;
            }
            else
            {
                // For example, languageCode "351" matches only when WMI reports "351" exactly.
                result = languageCode.Equals(countryCode);
            }

            return result;
        }


        /// <summary>
        /// Normalizes the name of the application.
        /// </summary>
        /// <param name="appName">Name of the app.</param>
        /// <returns></returns>
        public static String NormalizeAppName(String appName)
        {
            // The second argument false tells the culture to ignore user overrides from the
            // control panel, so the result does not depend on the machine's regional settings.
            CultureInfo myCI = new CultureInfo("pt-PT", false);

            TextInfo myTI = myCI.TextInfo;

            // Capitalizes the first letter of each word and lowers the rest, so "meu programa"
            // becomes "Meu Programa". ToTitleCase leaves words that are entirely upper case as
            // they are.
            return myTI.ToTitleCase(appName);
        }

        /// <summary>
        /// Copies the files on the the provided directory.
        /// </summary>
        /// <param name="source">The source directory.</param>
        /// <param name="target">The target directory.</param>
        public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            // Recurses before copying files, so the whole subtree is mirrored depth first.
            // CreateSubdirectory also succeeds when the folder already exists, so repeated runs
            // merge into the target.
            foreach (DirectoryInfo dir in source.GetDirectories())
                SystemFunctions.CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));

            foreach (FileInfo file in source.GetFiles())
            {
                try
                {
                    // Overwrites existing target files. A file that fails to copy is skipped
                    // silently, while errors listing source folders still propagate.
                    file.CopyTo(Path.Combine(target.FullName, file.Name), true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Finds the and kill process.
        /// </summary>
        /// <param name="name">The process name.</param>
        /// <returns></returns>
        public static bool FindAndKillProcess(String name)
        {
            // Only the first process whose name matches is killed, and true is returned at once.
            // Other instances with the same name keep running.
            foreach (Process clsProcess in Process.GetProcesses())
            {
                // ProcessName has no ".exe" suffix, so name must be given without it. The
                // comparison ignores case, and a null name throws.
                if (clsProcess.ProcessName.ToLower().Equals(name.ToLower()))
                {
                    clsProcess.Kill();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Restarts the PC.
        /// </summary>
        /// <param name="timeOut">Time out.</param>
        public static void RestartPC(int timeOut)
        {
            // The OS name only decides the UseShellExecute flag; the shutdown arguments are the
            // same on every version.
            var osName = SystemFunctions.GetOSName();

            ProcessStartInfo processInfo = new ProcessStartInfo("shutdown.exe");

            // GetOSName returns "Windows Vista" or "Windows 7", which lower to the strings
            // compared here.
            bool runningVistaWin7 = osName.ToLower().Equals("windows vista") || osName.ToLower().Equals("windows 7");

            // Go with forced restart.

            processInfo.Arguments = "/r /f /t " + timeOut;
            // The "runas" verb, which asks for elevation, takes effect only when UseShellExecute
            // is true, so it applies only on the two versions matched above.
            processInfo.Verb = "runas";
            processInfo.UseShellExecute = runningVistaWin7;

            // With timeOut 30 this runs "shutdown.exe /r /f /t 30": restart, force applications
            // closed, after 30 seconds. Process.Start throws if shutdown.exe cannot be started.
            Process.Start(processInfo);
        }

        /// <summary>
        /// Returns true only when this call stopped a running service. A service that was already
        /// stopped, pending, missing or not stoppable gives false, because every exception is
        /// swallowed.
        /// </summary>
        public static bool StopService(String serviceName)
        {
            // Constructing the controller does not check that the service exists. The first Status
            // read inside the try is where a bad name fails.
            ServiceController controller = new ServiceController(serviceName);
            Boolean operationSucess = false;
            try
            {
                // "." names the local machine.
                controller.MachineName = ".";
                if (controller.Status.Equals(ServiceControllerStatus.Running)) //if service is in Running state, attempt to stop it 
                {
                    controller.Stop();   // attempting to stop the service
                    // WaitForStatus without a timeout blocks until the service reports Stopped. A
                    // service that hangs while stopping keeps the caller waiting.
                    controller.WaitForStatus(ServiceControllerStatus.Stopped);  // Wait until its stopped
                    operationSucess = true;
                }
                //  else it was not running or stop pending etc.
            }
            catch { }
            finally
            {
                controller.Dispose();
            }
            return operationSucess;
        }
        /// <summary>
        /// Returns true only when this call started the service. Already running gives false. Any
        /// failure to start, for example from a pending state, is swallowed and also gives false.
        /// </summary>
        public static bool StartService(String serviceName)
        {
            ServiceController controller = new ServiceController(serviceName);
            Boolean operationSucess = false;
            try
            {
                controller.MachineName = ".";
                if (!controller.Status.Equals(ServiceControllerStatus.Running)) //if service is not in Running state, attempt to start it 
                {
                    controller.Start();   // attempting to Start the service
                    // Blocks with no timeout until the service reports Running.
                    controller.WaitForStatus(ServiceControllerStatus.Running);  // Wait until its started
                    operationSucess = true;
                }
                // else it was already running
            }
            catch { }
            finally
            {
                controller.Dispose();
            }
            return operationSucess;
        }

        /// <summary>
        /// Splits the string into a max length tokens.
        /// </summary>
        /// <param name="strOrig">The original string.</param>
        /// <returns></returns>
        public static String SplitToolTipText(String strOrig)
        {
            // Only single spaces split tokens. Consecutive spaces give empty tokens, which each
            // add one extra space to the output.
            char[] _delimitadors = { ' ' };
            // A line is broken only after it passes this length. Lines therefore exceed 70
            // characters by up to one word plus a space.
            const int _MAX_LENGHT = 70;
            string _stringAux = string.Empty;
            string _stringRet = string.Empty;
            // A null strOrig throws here.
            String[] _tokensString = strOrig.Split(_delimitadors); // The contet of the InfoToolTip
            string newLine = Environment.NewLine;

            foreach (string s in _tokensString)
            {
                // Each word keeps a trailing space, so every line, including the last, ends with a
                // space.
                _stringAux += s + ' ';

                // Example: with ten-letter words, each token adds 11 characters. After seven words
                // the buffer is 77 long (more than 70), so it is flushed with a newline and a new
                // line begins.
                if (_stringAux.Length > _MAX_LENGHT)
                {
                    _stringRet += _stringAux + newLine;

                    _stringAux = string.Empty;
                }
            }

            // Whatever is left after the last flush forms the final line, without a trailing
            // newline.
            _stringRet += _stringAux;

            return _stringRet;
        }

        /// <summary>
        /// Checks the binaries.
        /// </summary>
        /// <returns></returns>
        public static bool CheckBinaries(String fileName, String md5, String parentDir)
        {
            // True only when a file was found at the resolved path or the parentDir fallback and
            // its checksum matches md5, ignoring case.
            bool result = false;

            string progFiles = string.Empty;

            // The 32-bit program folder is chosen when the process is 64-bit or the
            // ProgramFiles(x86) variable exists. Otherwise the normal program folder is used.
            if (8 == IntPtr.Size || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles(x86)")))
            {
                progFiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            else
            {
                progFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }


            string fullFile = string.Empty;

            // Each prefix is a placeholder that is replaced by a real folder. Replace changes
            // every occurrence in the string, not only the leading one.
            if (fileName.StartsWith(@"%SysArchive%\"))
            {
                fullFile = fileName.Replace(@"%SysArchive%", Environment.GetFolderPath(Environment.SpecialFolder.System));
            }
            else if (fileName.StartsWith(@"%SysArchiveWin32%\"))
            {
                fullFile = fileName.Replace(@"%SysArchiveWin32%", Environment.GetFolderPath(Environment.SpecialFolder.System));
            }
            else if (fileName.StartsWith(@"%SysArchinve%\"))
            {
                fullFile = fileName.Replace(@"%SysArchinve%", Environment.GetFolderPath(Environment.SpecialFolder.System));
            }
            else if (fileName.StartsWith(@"%TempFolder%\"))
            {
                // The trailing backslash is part of the replaced text because GetTempPath already
                // ends with one. "%TempFolder%\a.tmp" becomes the temp path followed by "a.tmp".
                fullFile = fileName.Replace(@"%TempFolder%\", Path.GetTempPath());
            }
            else if (fileName.StartsWith(@"%HOMEPATH%\"))
            {
                fullFile = fileName.Replace(@"%HOMEPATH%", Environment.GetEnvironmentVariable("HOMEPATH"));
            }
            else if (fileName.StartsWith(@"%HKEY_LOCAL_MACHINE%\"))
            {
                fullFile = fileName.Replace(@"%HKEY_LOCAL_MACHINE%", Environment.GetEnvironmentVariable("HOMEPATH"));
            }
            else if (fileName.StartsWith(@"%APPDATA%\"))
            {
                fullFile = fileName.Replace(@"%APPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }
            else if (fileName.StartsWith(@"%WinDir%"))
            {
                // This prefix is matched without a trailing backslash, unlike most others.
                fullFile = fileName.Replace(@"%WinDir%", Environment.GetEnvironmentVariable("WINDIR"));
            }
            else if (fileName.StartsWith( @"%ProgFiles%\" ))
            {
                // For example, with progFiles "C:\Program Files (x86)", "%ProgFiles%\App\x.dll"
                // becomes "C:\Program Files (x86)\App\x.dll".
                fullFile = fileName.Replace(@"%ProgFiles%", progFiles);
            }
            else
            {
                // Both branches do the same thing. A name with no placeholder is appended straight
                // to progFiles, so it must start with a backslash to form a valid path.
                if (8 == IntPtr.Size || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles(x86)")))
                {
                    fullFile = progFiles + fileName;
                }
                else
                {
                    fullFile = progFiles + fileName;
                }
            }

            // fullFile is empty only when a replacement value was empty, for example an unset
            // environment variable.
            if (!string.IsNullOrEmpty(fullFile))
            {
                if (!File.Exists(fullFile))
                {
                    // Fallback: the part of fileName from its first backslash after index 0 is
                    // joined to parentDir. This needs a backslash after the first character of
                    // fileName, or Substring throws.
                    if (!string.IsNullOrEmpty(parentDir))
                    {
                        if (parentDir.EndsWith("\\"))
                        {
                            // Removes the trailing backslash so the join below does not double it.
                            // "D:\Tools\" becomes "D:\Tools", and with "%ProgFiles%\App\x.dll" the
                            // result is "D:\Tools\App\x.dll".
                            parentDir = parentDir.Substring(0, parentDir.LastIndexOf("\\"));
                        }

                        //Check the path on the folder
                        fullFile = parentDir + fileName.Substring(fileName.IndexOf("\\", 1));
                    }
                }

                if (File.Exists(fullFile))
                {
                    // The checksum comes from SecurityUtility.CalculateChecksum. Only its string
                    // form is compared.
                    String recMD5 = SecurityUtility.CalculateChecksum(fullFile);

                    result = recMD5.ToLower() == md5.ToLower();
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the OS.
        /// </summary>
        /// <param name="oSName">Name of the OS.</param>
        /// <param name="oSArchitecture">The OS architecture.</param>
        /// <param name="oSServicePack">The OS service pack.</param>
        /// <returns></returns>
        public static bool CheckOS(String oSName, String oSArchitecture, String oSServicePack)
        {
            // All three conditions must hold for true. Each one can be waived with its wildcard
            // value.
            bool isItRight = false;
            bool hasArch = false;
            bool hasServPack = false;

            // "all" is an exact, case-sensitive wildcard for the OS name.
            if (oSName == "all")
            {
                isItRight = true;
            }
            else
            {
                // Matches case-insensitively against GetOSName. "windows xp" matches "Windows XP".
                isItRight = GetOSName().ToLower().CompareTo(oSName.ToLower()) == 0;


                if (!isItRight)
                {
                    // Second try with "windows " put in front of the detected name. GetOSName
                    // already starts with "Windows", so this matches inputs that repeat the word,
                    // such as "Windows Windows 7".
                    isItRight = ("windows " + GetOSName()).ToLower().Equals(oSName.ToLower());
                }
            }

            if (oSArchitecture == "all")
            {
                hasArch = true;
            }
            else
            {
                // GetOSArchitecture returns only "32" or "64", so oSArchitecture must be one of
                // these, or "all".
                hasArch = GetOSArchitecture().ToLower().CompareTo(oSArchitecture.ToLower()) == 0;
            }

            // "0" waives the service pack check. It also equals what GetOSServicePack returns when
            // no pack is installed.
            if (oSServicePack == "0")
            {
                hasServPack = true;
            }
            else
            {
                // GetOSServicePack returns "1", "2", "3", "0" or an empty string, so oSServicePack
                // is compared against that short form.
                hasServPack = GetOSServicePack().ToLower().CompareTo(oSServicePack.ToLower()) == 0;
            }

            if (isItRight)
            {
                if (hasArch)
                {
                    return hasServPack;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the CPU.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool CheckCPU(String value)
        {
            // Any exception, including a bad value or a missing WMI property, makes the result
            // false.
            bool result = false;
            int actual = 0;
            int min = 0;

            try
            {
                ManagementObjectSearcher wmis = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                foreach (ManagementObject wmi in wmis.Get())
                {
                    // With several processors, the value from the last one returned wins. The
                    // property is MaxClockSpeed, which WMI reports in MHz.
                    actual = Convert.ToInt32(wmi["MaxClockSpeed"].ToString());
                }

                min = Convert.ToInt32(value);
                // True when the actual speed is at least the minimum: 2400 against "2000" gives
                // true, 1800 gives false.
                result = (actual < min) ? false : true;
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (Exception) { }

            return result;
        }

        /// <summary>
        /// Checks the RAM.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool CheckRAM(String value)
        {
            // Same pattern as CheckCPU: false on any exception, otherwise true when the reported
            // value is not below value.
            bool result = false;
            int actual = 0;
            int min = 0;

            try
            {
                ManagementObjectSearcher wmis = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemoryArray");
                foreach (ManagementObject wmi in wmis.Get())
                {
                    // Uses MaxCapacity from the last memory array WMI returns. A value too large
                    // for Int32 raises OverflowException, which the catches turn into false.
                    actual = Convert.ToInt32(wmi["MaxCapacity"].ToString());
                }

                min = Convert.ToInt32(value);
                result = (actual < min) ? false : true;
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (Exception) { }

            return result;
        }

        public static bool CheckDiskSpace(String value)
        {
            // Stays 0 if the query fails, so the comparison below then passes only for a required
            // size of 0 or less.
            long actual = 0;

            try
            {
                // Only boot partitions are summed. Partitions of unknown type or network
                // connections are excluded.
                ManagementObjectSearcher wmis = new ManagementObjectSearcher("SELECT Size FROM Win32_DiskPartition Where Type != 'Unknown' And Type != 'Network Connection' And BootPartition = TRUE");

                foreach (ManagementObject wmi in wmis.Get())
                {
                    // Converts bytes to MiB before adding. A 500 GiB partition, 536870912000
                    // bytes, adds 512000.
                    actual = actual + Convert.ToInt64(wmi["Size"].ToString()) / (1024 * 1024);
                }

            }
            catch (System.Exception e)
            {
                SystemFunctions.Logger.Debug(e.ToString());
            }

            // value is in MiB. It is parsed outside the try, so a non-numeric value throws to the
            // caller instead of returning false.
            if (actual < Convert.ToInt64(value))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Checks if a directory exists
        /// </summary>
        /// <param name="dirPath">The directory path.</param>
        /// <returns>true if exits, false otherwise</returns>
        public static bool CheckDirectory(String dirPath)
        {
            string tempDir = string.Empty;

            // %SysArchive% is the only placeholder expanded here. Any other path is checked
            // exactly as given.
            if (dirPath.StartsWith(@"%SysArchive%"))
            {
                tempDir = dirPath.Replace(@"%SysArchive%", Environment.GetFolderPath(Environment.SpecialFolder.System));
            }
            else
            {
                tempDir = dirPath;
            }

            return Directory.Exists(tempDir);
        }


        /// <summary>
        /// Checks the infection.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="md5">The MD5.</param>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static bool CheckInfection(String fileName, String md5, out String location)
        {
            // Resolves fileName with a set of placeholders that differs from CheckBinaries.
            // Reports whether the file exists, and on success sets location to the resolved path.
            bool result = false;
            location = string.Empty;
            string progFiles = string.Empty;


            // Chooses the program folder with the same rule as CheckBinaries.
            if (8 == IntPtr.Size || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles(x86)")))
            {
                progFiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            else
            {
                progFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            string fullFile = string.Empty;
            if (fileName.StartsWith(@"%SysArchive%\"))
            {
                fullFile = fileName.Replace(@"%SysArchive%", Environment.GetFolderPath(Environment.SpecialFolder.System));
            }
            else if (fileName.StartsWith(@"%SysArchiveWin32%\"))
            {
                fullFile = fileName.Replace(@"%SysArchiveWin32%", Environment.GetFolderPath(Environment.SpecialFolder.System));
            }
            else if (fileName.StartsWith(@"%SysArchinve%\"))
            {
                fullFile = fileName.Replace(@"%SysArchinve%", Environment.GetFolderPath(Environment.SpecialFolder.System));
            }
            else if (fileName.StartsWith(@"%TempFolder%\"))
            {
                fullFile = fileName.Replace(@"%TempFolder%\", Path.GetTempPath());
            }
            else if (fileName.StartsWith(@"%HKEY_LOCAL_MACHINE%\"))
            {
                // Looks up an environment variable of this name. If it is unset, Replace gets null
                // and deletes the placeholder.
                fullFile = fileName.Replace(@"%HKEY_LOCAL_MACHINE%", Environment.GetEnvironmentVariable(@"HKEY_LOCAL_MACHINE"));
            }
            else if (fileName.StartsWith(@"%HomeDrive%"))
            {
                fullFile = fileName.Replace(@"%HomeDrive%", Environment.GetEnvironmentVariable(@"HomeDrive"));
            }
            else if (fileName.StartsWith(@"%APPDATA%"))
            {
                fullFile = fileName.Replace(@"%APPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }
            else if (fileName.StartsWith(@"%HOMEPATH%"))
            {
                fullFile = fileName.Replace(@"%HOMEPATH%", Environment.GetEnvironmentVariable(@"HOMEPATH"));
            }
            else if (fileName.StartsWith(@"%PROGRAMFILES%\"))
            {
                fullFile = fileName.Replace(@"%PROGRAMFILES%", progFiles);
            }

            // A fileName with no known prefix leaves fullFile empty. File.Exists returns false for
            // an empty path, so the result is false.
            if (File.Exists(fullFile))
            {
                location = fullFile;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Checks the mutex.
        /// </summary>
        /// <param name="mutexName">Name of the mutex.</param>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static bool CheckMutex(String mutexName, out String location)
        {
            // Returns true when a mutex with this name exists, even one this user cannot open, and
            // puts a readable note in location.
            bool result = false;
            location = string.Empty;
            Mutex mut = null;
            bool doIt = false;
            try
            {
                //Try open only the "read" one                  
                mut = Mutex.OpenExisting(mutexName);

                //Return obv true.. exists
                result = true;
                location = "Mutex name: " + mutexName;
            }
            catch (WaitHandleCannotBeOpenedException e)
            {
                // This exception means no mutex with that name exists. Other exceptions, such as
                // an invalid name, are not caught and reach the caller.
                result = false;
            }
            catch (UnauthorizedAccessException e)
            {
                //It already exists..
                //so we try to open read and change the permissions
                SystemFunctions.Logger.Debug("CheckMutexReading: " + e);
                // The mutex exists, but the default open was refused. The block below tries again
                // with only the rights needed to read and edit its access list.
                doIt = true;
            }

            if (doIt)
            {
                try
                {
                    // Opens only the right to read and change permissions, which may be granted
                    // when synchronize access is not.
                    mut = Mutex.OpenExisting(mutexName, MutexRights.ReadPermissions | MutexRights.ChangePermissions);
                    MutexSecurity security = mut.GetAccessControl();
                    string userDomain = Environment.UserDomainName + @"\" + Environment.UserName;
                    // Removes any deny entry for this user covering Modify and Synchronize, then
                    // adds an allow entry for the same rights. The allow entry is what lets the
                    // plain reopen below succeed.
                    MutexAccessRule myRule = new MutexAccessRule(userDomain, MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Deny);
                    security.RemoveAccessRule(myRule);
                    myRule = new MutexAccessRule(userDomain, MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
                    security.AddAccessRule(myRule);
                    mut.SetAccessControl(security);
                    //Reopen..
                    mut.Dispose();
                    mut = Mutex.OpenExisting(mutexName);
                    result = true;
                    location = "Mutex name: " + mutexName;
                }
                catch (WaitHandleCannotBeOpenedException e)
                {
                    //Doesn't exists...
                    result = false;
                }
                catch (UnauthorizedAccessException e)
                {
                    //It already exists..
                    result = true;
                    // The mutex exists, but its access list could not be read or changed. That
                    // still counts as found, and location says so.
                    location = "It exists with wrong permissions. Mutex name: " + mutexName;
                }
            }
            // Releases whichever handle the successful path left open. Nothing else uses the mutex
            // after this check.
            if (mut != null)
                mut.Dispose();
            return result;
        }

        /// <summary>
        /// Gets the name of the OS.
        /// </summary>
        /// <returns></returns>
        public static string GetOSName()
        {
            // The name comes from the platform and the version numbers the runtime reports.
            // Unknown combinations give an empty string.
            OperatingSystem osInfo = Environment.OSVersion;
            System.Version version = osInfo.Version;
            string osName = string.Empty;

            if (osInfo.Platform == PlatformID.Win32Windows)
            {
                // On the 9x platform family the minor version tells the releases apart: 0, 10 and
                // 90.
                switch (version.Minor)
                {
                    case 0:
                        osName = "windows 95";
                        break;
                    case 10:
                        if (version.Revision.ToString() == "2222A")
                        {
                            osName = "Windows 98SE";
                            break;
                        }
                        else
                        {
                            osName = "Windows 98";
                            break;
                        }
                    case 90:
                        osName = "Windows ME";
                        break;
                    default:
                        break;
                }
            }
            else if (osInfo.Platform == PlatformID.Win32NT)
            {
                // On the NT family the major version decides. Major 5 splits into 2000 (minor 0)
                // and XP (any other minor).
                switch (version.Major)
                {
                    case 3:
                        osName = "Windows NT 3.51";
                        break;
                    case 4:
                        osName = "Windows NT 4.0";
                        break;
                    case 5:
                        if (version.Minor == 0)
                        {
                            osName = "Windows 2000";
                        }
                        else
                        {
                            osName = "Windows XP";
                        }
                        break;
                    case 6:
                        // Version 6.0 maps to Vista, and every other 6.x minor maps to "Windows
                        // 7". Major versions above 6 fall to the default and return empty.
                        if (version.Minor == 0)
                        {
                            osName = "Windows Vista";
                        }
                        else
                        {
                            osName = "Windows 7";
                        }
                        break;
                    default:
                        break;
                }
            }

            return osName;
        }


        /// <summary>
        /// Gets the OS service pack.
        /// </summary>
        /// <returns></returns>
        public static string GetOSServicePack()
        {
            // Reduces the service pack text to a short code that CheckOS compares against.
            string servicePack = Environment.OSVersion.ServicePack;

            // No service pack text at all maps to "0". Packs 1 to 3 map to their digit, and any
            // other text falls through to an empty string.
            if (servicePack != null && servicePack != String.Empty)
            {
                if (servicePack.CompareTo("Service Pack 1") == 0)
                {
                    return "1";
                }
                else if (servicePack.CompareTo("Service Pack 2") == 0)
                {
                    return "2";
                }
                else if (servicePack.CompareTo("Service Pack 3") == 0)
                {
                    return "3";
                }
            }
            else
            {
                return "0";
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the OS architecture.
        /// </summary>
        /// <returns></returns>
        public static string GetOSArchitecture()
        {
            // Default used when the WMI query fails or returns no instance. That fallback is also
            // cached below.
            String result = "32";

            // The cache is filled once. Later calls return it without querying WMI again.
            if (operatingSystemArchitecture == null)
            {
                try
                {
                    ManagementObjectSearcher wmis = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

                    foreach (ManagementObject wmi in wmis.Get())
                    {
                        // Reads OSArchitecture from the first OS instance, a string such as
                        // "64-bit" or "32-bit".
                        result = wmi["OSArchitecture"].ToString();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    SystemFunctions.Logger.Debug("GetOSArchitecture: " + ex.ToString());
                }

                // Reduces the WMI text to "64" or "32". "64-bit" contains 64 and becomes "64".
                // "32-bit" contains neither pattern and becomes "32".
                result = Regex.IsMatch(result, ".*(64|8).*", RegexOptions.IgnoreCase) ? "64" : "32";

                SystemFunctions.operatingSystemArchitecture = result;
            }
            else
            {
                result = SystemFunctions.operatingSystemArchitecture;
            }

            return result;
        }

        /// <summary>
        /// Converts to data table.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public static DataTable ConvertToDataTable<T>(List<T> list)
        {
            // Columns come from the public properties of the first element's runtime type. An
            // empty list gives a table with no columns and no rows.
            DataTable table = new DataTable();

            //fill table with headers (column names) taken from object properties
            if (list.Count > 0)
            {
                // A null first element throws here. Later elements of another type still get the
                // same columns, with null where a property is missing.
                PropertyInfo[] properties = list[0].GetType().GetProperties();
                List<string> columns = new List<string>();

                foreach (PropertyInfo info in properties)
                {
                    // Columns are added by name only, so each one gets the DataTable default type,
                    // string. Row values are stored in that type.
                    table.Columns.Add(info.Name);
                    columns.Add(info.Name);
                }

                foreach (T p in list)
                {
                    // Looks up each column by name again on each element, so derived or different
                    // types are handled one value at a time.
                    object[] values = GetPropertyValues(columns, p);

                    table.Rows.Add(values);
                }
            }

            return table;
        }
            
        /// <summary>
        /// Converts to data table.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public static DataTable ConvertToDataTable<T>(T[] list)
        {
            // Array overload with the same rules as the List version: columns come from the first
            // element, and an empty array gives an empty table.
            DataTable table = new DataTable();

            //fill table with headers (column names) taken from object properties
            if (list.Length > 0)
            {
                // A null first element throws here, as in the List overload.
                PropertyInfo[] properties = list[0].GetType().GetProperties();
                
                List<string> columns = new List<string>();

                foreach (PropertyInfo info in properties)
                {
                    table.Columns.Add(info.Name);
                    columns.Add(info.Name);
                }

                foreach (T p in list)
                {
                    object[] values = GetPropertyValues(columns, p);

                    table.Rows.Add(values);
                }
            }

            return table;
        }

        /// <summary>
        /// Returns one value per column name, in column order. If a property is missing or its
        /// getter throws, that slot is left null instead of the method failing.
        /// </summary>
        private static object[] GetPropertyValues(List<String> columns, object p)
        {
            object[] values = new object[columns.Count];
            PropertyInfo propInfo = null;
            Object val = null;

            for (int i = 0; i < values.Length; i++)
            {
                try
                {
                    // Each name is looked up on the runtime type of p. A missing property returns
                    // null, and calling GetValue on it throws into the catch below.
                    propInfo = p.GetType().GetProperty(columns[i]);
                    val = propInfo.GetValue(p, null);
                }
                catch
                {
                    // Skips to the next column so the slot keeps its default null. Without the
                    // continue, the previous column's value would be stored again.
                    continue;
                }

                values[i] = val;
            }

            return values;
        }

        /// <summary>
        /// Checks if a specific process is running.
        /// </summary>
        /// <param name="processName"></param>
        /// <returns>true if running, false otherwise</returns>
        public static bool IsProcessRunning(String processName)
        {
            // GetProcessesByName takes the name without ".exe". It returns an empty array when
            // nothing matches, giving false.
            Process[] localByNameCorr = Process.GetProcessesByName(processName);
            return (localByNameCorr.Length > 0);
        }
    }
}
