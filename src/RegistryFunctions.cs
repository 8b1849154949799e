using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using log4net;
using Belrabex.Utilities.Configuration.DebugFlags;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Principal;

namespace Belrabex.Utilities
{
    /// <summary>
    /// Class containing common operations against the Windows registry.
    /// </summary>
    public class RegistryFunctions
    {
        /// <summary>
        /// Log object, available to all methods
        /// </summary>
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Check the registry for a specified key and value.
        /// </summary>
        /// <param name="regPath">The path in the registry</param>
        /// <param name="regValue">The value of the registry</param>
        /// <returns>Returns a bool value depending whether the key exists within the registry.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool CheckRegistry(string regPath, string regValue)
        {
            bool result = false;
            RegistryKey masterKey = null;
            string hive = "";
            string valueName = "";
            string keyName = "";
            try // Catch
            {
                // get the hive and valuename
                if (regPath.IndexOf("\\") >= 0)
                {
                    hive = regPath.Substring(0, regPath.IndexOf("\\"));
                }
                if (regPath.IndexOf("\\") >= 0)
                {
                    valueName = regPath.Substring(regPath.LastIndexOf("\\") + 1);
                }
                if (regPath.IndexOf("\\") >= 0)
                {
                    // keyName is what lies between the hive and the value name.
                    // HKLM\Software\X\Ver (19 characters) gives hive HKLM, value name Ver and
                    // length 19 - 3 - 4 - 2 = 10, which is Software\X. With only one backslash the
                    // length is negative, Substring throws and the catch returns false.
                    keyName = regPath.Substring(regPath.IndexOf("\\") + 1, regPath.Length - valueName.Length - hive.Length - 2);
                }

                // get the registry starting point
                switch (hive.ToUpper())
                {
                    case "HKLM":
                    case "HKEY_LOCAL_MACHINE":
                        masterKey = Registry.LocalMachine.OpenSubKey(keyName);
                        break;
                    case "HKU":
                    case "HKEY_USERS":
                        masterKey = Registry.Users.OpenSubKey(keyName);
                        break;
                    case "HKCC":
                    case "HKEY_CURRENT_CONFIG":
                        masterKey = Registry.CurrentConfig.OpenSubKey(keyName);
                        break;
                    case "HKCU":
                    case "HKEY_CURRENT_USER":
                        string HKUKeyNameToCheck = ResolveRegPathFromHKCUtoHKUFormat(regPath, out masterKey);
                        // The resolved path is HKU\{map}\key\value; as for keyName, the key to open
                        // lies between its hive and the value name.
                        masterKey = Registry.Users.OpenSubKey(HKUKeyNameToCheck.Substring(HKUKeyNameToCheck.IndexOf("\\") + 1,
                            HKUKeyNameToCheck.Length - valueName.Length - HKUKeyNameToCheck.IndexOf("\\") - 2));
                        break;
                    case "HKCR":
                    case "HKEY_CLASSES_ROOT":
                        masterKey = Registry.ClassesRoot.OpenSubKey(keyName);
                        break;
                }

                // double check the key is in fact valid
                if (masterKey != null)
                {
                    // A trailing backslash leaves the value name empty; then only the expected
                    // value .* counts as a match.
                    if (valueName == "")
                    {
                        // simple key/folder check
                        result = (regValue == ".*"); // if passed .* in the endpoint OS arrays then its a simple junk row to get a data fragment so just say true
                    }
                    else if (valueName == "*")
                    {
                        // A value name of * tests every value of the key and stops at the first
                        // one whose data matches.
                        foreach (string vn in masterKey.GetValueNames()) // get all value names in the master key
                        {
                            object regValueData = masterKey.GetValue(vn);
                            if (regValueData != null) // due to a defect found in BehaviorAVHealthCheck
                            {
                                result = (regValue == ".*" || string.Equals(regValueData.ToString().Trim(), regValue.Trim(), StringComparison.OrdinalIgnoreCase)); // if passed .* in the endpoint OS arrays then its a simple junk row to get a data fragment so just say true
                            }
                            // check against regvalue
                            if (result)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // check if key has a valuename to check
                        object regValueData = masterKey.GetValue(valueName);
                        if (regValueData != null)
                        {
                            // check if its the key-only case OR if there is a value check
                            result = (regValue == ".*" || string.Equals(regValueData.ToString().Trim(), regValue.Trim(), StringComparison.OrdinalIgnoreCase)); // if passed .* in the endpoint OS arrays then its a simple junk row to get a data fragment so just say true
                            if (!result) // only if not a match
                            {
                                DebugFlagsCtrl.AssumeSet(CommonHeimdalData.Registry.DumpMatcherInformation, () => log.DebugFormat("masterKey = {0}, valueName = {1}, regValueData = {2}, regValue = {3}", masterKey, valueName, regValueData.ToString().Trim(), regValue.Trim()));
                            }
                        }
                        else
                        {
                            // the registry value in question is null (==Garbage data) so fail the matching but post the event for debug
                            DebugFlagsCtrl.AssumeSet(CommonHeimdalData.Registry.DumpMatcherInformation, () => log.DebugFormat("masterKey = {0}, valueName = {1}", masterKey, valueName));
                        }
                    }

                    masterKey.Close();
                }
                else
                {
                    // no valid key, debug info
                    DebugFlagsCtrl.AssumeSet(CommonHeimdalData.Registry.DumpMatcherInformation,
                        () => log.DebugFormat("regPath = {0}", regPath));
                }

            }
            catch (Exception ex) // Catch
            {
                // Any failure, such as a key without read access, is logged and reported as no
                // match.
                log.Debug("Exception: " + ex);
            }
            return result;
        }

        /// <summary>
        /// Check the registry for a specified key and value.
        /// </summary>
        /// <param name="registryPath">The path in the registry</param>
        /// <param name="registryValue">The value of the registry</param>
        /// <returns>Returns a bool value depending whether the key exists within the registry.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool CheckRegistry(string registryPath, string registryValue, bool useRegexMatch, out Dictionary<string, string> namedMatches, out string location)
        {
            bool result = false;
            // A path without a backslash is treated as a bare hive name.
            string hive = registryPath;
            RegistryKey masterKey = null;
            namedMatches = new Dictionary<string, string>();
            location = String.Empty;
            // Tracing is reset on every call and is turned on only for the short HKCU form.
            RegistryTrace.EnableTrace = false;

            if (registryPath.IndexOf("\\") >= 0)
            {
                hive = registryPath.Substring(0, registryPath.IndexOf("\\"));
            }

            switch (hive.ToUpper())
            {
                case "HKEY_LOCAL_MACHINE":
                    masterKey = Registry.LocalMachine;
                    break;
                case "HKLM":
                    masterKey = Registry.LocalMachine;
                    break;
                case "HKEY_USERS":
                    masterKey = Registry.Users;
                    break;
                case "HKU":
                    masterKey = Registry.Users;
                    break;
                case "HKEY_CURRENT_CONFIG":
                    masterKey = Registry.CurrentConfig;
                    break;
                case "HKCC":
                    masterKey = Registry.CurrentConfig;
                    break;
                case "HKEY_CURRENT_USER":
                    registryPath = ResolveRegPathFromHKCUtoHKUFormat(registryPath, out masterKey);
                    break;
                case "HKCU":
                    RegistryTrace.EnableTrace = true;
                    registryPath = ResolveRegPathFromHKCUtoHKUFormat(registryPath, out masterKey);
                    break;
                case "HKEY_CLASSES_ROOT":
                    masterKey = Registry.ClassesRoot;
                    break;
                case "HKCR":
                    masterKey = Registry.ClassesRoot;
                    break;
            }

            // For HKCU the path has already been rewritten to HKU form, so the non-regex overload
            // parses it again as an HKU path. An unknown hive leaves masterKey null, and both
            // branches then return false.
            if (useRegexMatch)
                result = MatchRegexRegistry(masterKey, registryPath, registryValue, ref namedMatches, ref location);
            else
                result = CheckRegistry(registryPath, registryValue);

            return result;

        }


        /// <summary>
        /// Parses one registry data value and does super specific regular expressions
        /// to handle that data.  The methodology is that each parameter is processed if
        /// it has tags and then passed on until it either matches or doesn't.
        /// 
        /// Since each section is Regex processed, there's a lot of wasted code.  There's a 
        /// small cost for the Regex.IsMatch of each non-regex segment and that could be skipped
        /// with the right logic.  
        /// 
        /// We also use a string buildup to find the actual found value in the registry and store that for fragment
        /// extraction.  There's probably an easier way to do that.
        /// </summary>
        /// <param name="key">The registry key to match against.  Will end up a recursed subkey for many cases</param>
        /// <param name="regValueToMatch">The definition being passed from the endpointos</param>
        /// <param name="regValueActual">The actual value in the registry at this time, if it exists, or string.empty</param>
        /// <param name="namedMatches">Named Groups that will be returned to scanner for storing in results</param>
        /// <param name="matchLocation">Continual build up of the location string to the found registry value</param>
        /// <returns>MatchFound bool</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static private bool MatchRegexRegistry(RegistryKey key, string regValueToMatch, string regValueActual, ref Dictionary<string, string> namedMatches, ref string matchLocation)
        {
            bool match = false;
            bool isDataRegex = false;
            string subKeyNameToSearchWithin = null;
            string valueOrData = "";
            string regexToMatch = "";
            string searchResult = "";

            // Strip out the Hive from the front of the path if it exists.  Hive was already processed and is being passed in as the key param
            if (regValueToMatch.IndexOf(@"\") >= 0)
            {
                // Each call drops the leading segment, which the key passed in already stands for,
                // so the path shrinks by one level per recursion. For HKLM\Software\Foo\Val the
                // calls see Software\Foo\Val, then Foo\Val, then Val, and only that last call
                // reaches the value search.
                regValueToMatch = regValueToMatch.Substring(regValueToMatch.IndexOf(@"\") + 1);
            }

            // Key is sorted out.  Get just the subkeyname if we have more path left that are searchable
            if (regValueToMatch.IndexOf(@"\") >= 0)
            {
                subKeyNameToSearchWithin = regValueToMatch.Substring(0, regValueToMatch.IndexOf(@"\"));
            }

            // Walk the key tree
            // When we get to the exact point we can start looking at values we can exit the recursion
            RegistryTrace.WriteLine("Key obtained is: " + key);
            if (key != null)
            {
                // Store the actual key name and then also get the named matches
                matchLocation = key.Name;

                // If we have actual path left to search for then enter this switch
                if (subKeyNameToSearchWithin != null)
                {
                    // This walks the subkeys by default.
                    foreach (string subKeyName in key.GetSubKeyNames())
                    {
                        RegistryTrace.WriteLine(@"---- " + subKeyName);

                        isDataRegex = BreakApartTagsAndResult(subKeyNameToSearchWithin, out regexToMatch, RegexTags.NamedRegexRegistryData_OpenTag, RegexTags.NamedRegexRegistryData_CloseTag, out valueOrData);

                        // A segment without tags is still used as a regular expression, unanchored
                        // and case-insensitive, so Foo also matches a subkey named FooBar, and
                        // characters such as a dot keep their regex meaning.
                        if (Regex.IsMatch(subKeyName, regexToMatch, RegexOptions.IgnoreCase))
                        {
                            if (isDataRegex)
                            {
                                Match m = Regex.Match(subKeyName, regexToMatch, RegexOptions.IgnoreCase);
                                searchResult = m.Groups[0].Value;
                            }
                            // Sweet Match in Data, Go Deeper!!  Get new sub-key
                            RegistryKey newKey = key.OpenSubKey(subKeyName);
                            if ((newKey != null) && (regValueToMatch.Length > 0))
                                match = MatchRegexRegistry(newKey, regValueToMatch, regValueActual, ref namedMatches, ref matchLocation);
                            if (newKey != null)
                                newKey.Close();

                            // The first subkey whose subtree matches ends the search; otherwise
                            // the next matching subkey is tried.
                            if (match)
                                break;
                        }
                    }   // No Match in Data.  Continue loop to next subkey
                }   // End of reachday subkey loop
                else  // Landmine - We have run out of subkeys.  Therefore we are at the bottom of the tree.  Search Values.
                {
                    List<string> namedValueMatches = new List<string>();
                    isDataRegex = BreakApartTagsAndResult(regValueToMatch, out regexToMatch, RegexTags.NamedRegexValue_OpenTag, RegexTags.NamedRegexValue_CloseTag, out valueOrData);

                    // Are we regex matching against valuenames?
                    if (isDataRegex)
                    {
                        // All value names matching the pattern are collected first, each only
                        // once, and are then tested in order until one has matching data.
                        foreach (string currValueName in key.GetValueNames())
                        {
                            // Check for match against valuename
                            if (Regex.IsMatch(currValueName, regexToMatch, RegexOptions.IgnoreCase))
                            {
                                // Store the matching value                                           
                                searchResult = Regex.Match(currValueName, regexToMatch, RegexOptions.IgnoreCase).Groups[0].ToString();

                                // Store the Regex expectation 'regValueToMatch'.  May be unused depending on the key type.  It's just the result of the stringbuilder
                                if (!namedValueMatches.Contains(currValueName))
                                    namedValueMatches.Add(currValueName);
                            }
                        }
                        foreach (string value in namedValueMatches)
                        {
                            match = EndpointOSItemMatching(key, value, regValueActual, isDataRegex);
                            if (match)
                                break;
                        }
                    }
                    else if (String.IsNullOrEmpty(regValueToMatch))   // Null path arrives when accessing the registry from windows server 2008 R2.  Match is found any time there is a key
                    {
                        match = true;
                    }
                    else  // This is actual text to match against
                    {
                        match = EndpointOSItemMatching(key, regValueToMatch, regValueActual, isDataRegex);
                    }


                }   // End Else Final Switch

                // Finalization.  Store the match if it exists and continue back up the tree.
                if (match && !searchResult.Equals(String.Empty) && !valueOrData.Equals(String.Empty))
                {
                    if (!namedMatches.ContainsKey(valueOrData))  // This IF statement could result in a lack of correct final tag out if we have multiple keys that match into a constricted tag
                        namedMatches.Add(valueOrData, searchResult);
                    else
                        namedMatches[valueOrData] = searchResult;
                }
            }   // End Null Key Check

            return (match);
        }

        /// <summary>
        /// Tests one value of key against the expected data. The value must exist; an empty
        /// expected string or .* then accepts any data.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static private bool EndpointOSItemMatching(RegistryKey key, string regValueToMatch, string regValueActual, bool isDataRegex)
        {
            bool match = false;
            string regValueData = "";
            string regSearchData = "";
            string searchKey = "";
            string restOfRegValueToMatch = "";
            string matchedData = "";

            if (key.GetValue(regValueToMatch) != null)
            {
                string actualValue = (key.GetValue(regValueToMatch)).ToString();

                if ((regValueActual == String.Empty) || (regValueActual == ".*"))
                {
                    match = true;
                }
                else if (isDataRegex && BreakApartTagsAndResult(regValueActual, out searchKey, RegexTags.NamedRegexData_OpenTag, RegexTags.NamedRegexData_CloseTag, out matchedData))
                {
                    if (Regex.IsMatch(actualValue, searchKey, RegexOptions.IgnoreCase))
                    {
                        regSearchData = Regex.Match(actualValue, searchKey, RegexOptions.IgnoreCase).Groups[0].ToString();
                        regValueActual = actualValue;
                        // The tag and the text found, which the comparison below requires.
                        regValueData = matchedData;
                        restOfRegValueToMatch = regSearchData;
                    }

                    // Cut both strings at their first NUL so that a terminator carried in registry
                    // data does not take part in the comparison.
                    if (restOfRegValueToMatch.IndexOf("\0") >= 0)
                        restOfRegValueToMatch = restOfRegValueToMatch.Remove(restOfRegValueToMatch.IndexOf("\0"));
                    if (regSearchData.IndexOf("\0") >= 0)
                        regSearchData = regSearchData.Remove(regSearchData.IndexOf("\0"));

                    if (regValueData.ToLower().Equals(matchedData.ToLower()) && restOfRegValueToMatch.ToLower().Equals(regSearchData.ToLower()))
                    {
                        match = true;
                    }
                }
                else
                {
                    // The plain comparison trims both sides but is case-sensitive, unlike the
                    // case-insensitive comparison in CheckRegistry(string, string).
                    if (actualValue != null)
                        match = actualValue.Trim().Equals(regValueActual.Trim());
                }
            }
            return (match);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool CheckRegistryForMSPatch(string subKeyName, string kBName)
        {
            bool result = false;
            // The subkey path is relative to HKLM. The patch counts as installed when a value
            // named kBName exists there, whatever its data.
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(subKeyName);

            if (registryKey != null)
            {
                if (registryKey.GetValue(kBName) != null)
                {
                    result = true;
                }
                registryKey.Close();
            }
            return result;
        }

        /// <summary>
        /// Splits a tagged segment into a tag name and a pattern. The name is the text between the
        /// last open tag and the last close tag, and the pattern is everything after the last close
        /// tag. For the open tag, Ver, the close tag and then \d+, result is Ver and data is \d+.
        /// Without both tags, data is the whole input, result is empty and the method returns
        /// false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static private bool BreakApartTagsAndResult(string reg, out string data, string tagOpen, string tagClose, out string result)
        {
            bool retVal = false;
            result = "";
            data = reg;

            if ((reg.IndexOf(tagOpen) >= 0) && (reg.IndexOf(tagClose) >= 0))
            {
                result = reg.Substring(reg.LastIndexOf(tagOpen) + tagOpen.Length);
                result = result.Remove(result.LastIndexOf(tagClose));

                data = reg.Substring(reg.LastIndexOf(tagClose) + tagClose.Length);
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Converts an HKCU-rooted local4 or policy4 registry path into the HKU-rooted 
        /// format for the found user context.  HKU-rooted paths are context aware on the Endpoint,
        /// and HKCU-rooted paths are not and will always default to the next root key in the path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static private string ResolveRegPathFromHKCUtoHKUFormat(String RegPath, out RegistryKey userHive)
        {
            // The returned key is always HKU; the user is chosen by putting the active session's
            // map string into the path, so HKCU\Software\X becomes HKU\{map}\Software\X.
            // Registry.CurrentUser would open the hive of the account this process runs under, not
            // the session user's. If the map is empty or reading it throws, the path comes back
            // unchanged.
            userHive = Registry.Users;
            try
            {
                string map = UserSession.ActiveHKUMapString;
                if (map != String.Empty)
                {
                    if (RegPath.IndexOf(@"\") >= 0)
                    {
                        RegPath = RegPath.Substring(RegPath.IndexOf(@"\") + 1);
                    }

                    RegPath = @"HKU\" + map + @"\" + RegPath; // clients local4 or policy4 data
                }
            }
            catch (Exception ex)
            {
                log.Debug("Exception: " + ex);
            }
            return RegPath;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool DeleteInstallawareRegKey()
        {
            // Opens the key for writing in the hive of the account this process runs under.
            // Returns true only when the value existed and was deleted; a missing key, a missing
            // value or a failed delete all give false.
            RegistryKey installawareKey = Registry.CurrentUser.OpenSubKey(@"Software\zenlelix\Class\Heimdal\Installaware", true);
            if (installawareKey != null)
            {
                try
                {
                    object installawareData = installawareKey.GetValue(@"ReStart_After_Install");
                    if (installawareData != null)
                    {
                        installawareKey.DeleteValue(@"ReStart_After_Install");
                        return true;
                    }
                }
                catch (Exception)
                {
                    log.Debug("Unable to remove value from registry");
                }
                finally
                {
                    installawareKey.Close();
                }
            }

            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RegisterProtocol(string protocolName, string protocol, string associatedApplicationPath, string associatedIconPath)
        {
            try
            {
                log.Debug("Registry: Protocol Registering zenlelix protocol: " + protocolName);
                // CreateSubKey also opens an existing key, so registering again overwrites the
                // values. A failure part way through leaves the keys already written in place, and
                // errors are only logged.
                RegistryKey ProtocolRootKey = Registry.ClassesRoot.CreateSubKey(protocolName);
                ProtocolRootKey.SetValue("", protocol);
                // An empty "URL Protocol" value is what marks the key as a URL scheme handler for
                // Windows.
                ProtocolRootKey.SetValue("URL Protocol", "");
                ProtocolRootKey.Close();

                ProtocolRootKey = Registry.ClassesRoot.CreateSubKey(protocolName + @"\DefaultIcon");
                // ",1" selects the icon at index 1 within that file.
                ProtocolRootKey.SetValue("", associatedApplicationPath + ",1");
                ProtocolRootKey.Close();

                ProtocolRootKey = Registry.ClassesRoot.CreateSubKey(protocolName + @"\Shell\Open\Command");
                ProtocolRootKey.SetValue("", associatedIconPath);

                ProtocolRootKey.Close();
                log.Debug("Registry: Protocol Registering zenlelix protocol: " + protocolName + " ==== OK");
            }
            catch (Exception ex)
            {
                log.Debug("Registry: Registration failed with ex; " + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RegisterExtension(string extension, string description, string associatedApplicationPath, string associatedIconPath)
        {
            try
            {
                log.Debug("Registry: Extension Registering zenlelix extension: " + extension);
                // Same layout as RegisterProtocol, but without the URL Protocol value.
                RegistryKey registeredExtension = Registry.ClassesRoot.CreateSubKey(extension);
                registeredExtension.SetValue("", description);
                registeredExtension.Close();

                registeredExtension = Registry.ClassesRoot.CreateSubKey(extension + @"\DefaultIcon");
                registeredExtension.SetValue("", associatedApplicationPath + ",1");
                registeredExtension.Close();

                registeredExtension = Registry.ClassesRoot.CreateSubKey(extension + @"\Shell\Open\Command");
                registeredExtension.SetValue("", associatedIconPath);
                registeredExtension.Close();
                log.Debug("Registry: Extension Registering zenlelix extension: " + extension + " ==== OK");
            }
            catch (Exception ex)
            {
                log.Debug("Registry: Registration failed with ex; " + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String NameServers2RegistryObject(List<IPAddress> backup)
        {
            if (!backup.Any())
                return string.Empty;

            return string.Join(@" ", backup);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<IPAddress> RegistryObject2NameServerList(Object nameServer)
        {
            if ((nameServer != null) && (!nameServer.ToString().Equals(string.Empty)))
            {
                var addresses = nameServer.ToString().Split(new Char[] { ',' }).SelectMany(v => v.Split(new Char[] { ' ' })).Where(v => !string.IsNullOrEmpty(v)).Select(ipAddress =>
                {
                    IPAddress result;
                    var val = ipAddress.Trim();
                    // Tokens that are not addresses are logged and left out, rather than failing
                    // the whole list.
                    if (!IPAddress.TryParse(val, out result))
                    {
                        log.DebugFormat("Could not convert '{0}' to a IPAddress from {1} object of type {2}", val, nameServer, nameServer.GetType());
                        return null;
                    }

                    return result;
                }).Where(ipAddress => ipAddress != null).ToList();

                return addresses;
            }

            // Null or empty input gives an empty list, never null.
            return new List<IPAddress>();
        }
    }
}
