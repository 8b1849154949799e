/*
 * Builds a one-line description of the running Windows version from a name, a service pack and a
 * bit width. Construction runs a WMI query on Win32_OperatingSystem to fill Base, ServicePack and
 * Arch. It falls back to Environment.OSVersion when WMI yields no name, and to the
 * ProgramFiles(x86) variable when no architecture was read. Version and ToString join the three
 * fields, and GetOsInfo is a one-call shortcut that builds a fresh instance.
 */
namespace Belrabex.Utilities
{
    using System;
    using System.Management;
    using System.Text.RegularExpressions;

    public class OSInfo
    {
        private string _base;

        private string servicePack;

        private string arch;

        /// <summary>
        /// Each new instance runs a fresh WMI query; nothing is cached between instances.
        /// </summary>
        public OSInfo()
        {
            GetOSVersion(this);
        }

        public string Base
        {
            get
            {
                return _base;
            }

            set
            {
                _base = value;
            }
        }

        public string Version
        {
            get
            {
                // Computed on each read from the current field values.
                return ToString();
            }
        }

        public string ServicePack
        {
            get
            {
                return servicePack;
            }

            set
            {
                servicePack = value;
            }
        }

        public string Arch
        {
            get
            {
                return arch;
            }

            set
            {
                arch = value;
            }
        }

        public override string ToString()
        {
            // Example: Base 'Windows 7 Professional', ServicePack 'Service Pack 1' and Arch
            // '64-Bit' give 'Windows 7 Professional SP Service Pack 1 64-Bit'.
            return Base + " SP " + ServicePack + " " + Arch;
        }

        public static string GetOsInfo()
        {
            OSInfo theObj = new OSInfo();
            return theObj.Version;
        }

        private static void GetOSVersion(OSInfo theObj)
        {
            const string query = "SELECT Caption,CSDVersion,OSArchitecture,ProductType FROM Win32_OperatingSystem";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            searcher.Options.Timeout = CommonHeimdalData.WmiConnectTimeout;

            string nameLocal = "";
            // 0 means not yet known; it changes only when WMI reports an OSArchitecture, and
            // otherwise the environment check below decides.
            int arch = 0;

            // Name
            try
            {
                // If several objects come back, each overwrites the fields, so the last one wins.
                foreach (ManagementObject obj in searcher.Get())
                {
                    object nameObj = obj.GetPropertyValue("Caption");
                    if (nameObj != null)
                    {
                        // Keeps only printable ASCII from space to tilde, so symbols such as ® and
                        // ™ are dropped from the caption.
                        string name = Regex.Replace(nameObj.ToString(), "[^ -~]", "");
                        if (name.StartsWith("hte"))
                            name = name.Substring(9);
                        // Tested on the trimmed text so that leading spaces do not hide the
                        // prefix; its seven characters are then cut.
                        if (name.Trim().StartsWith("rosoft "))
                            name = name.Trim().Substring(7);

                        nameLocal = name.Trim();
                        // Base is set even when the cleaned name is empty; in that case the
                        // environment fallback replaces it only if it recognises the version.
                        theObj.Base = nameLocal;

                        if (!string.IsNullOrEmpty(nameLocal))
                        {
                            object servicePackLocal = null;
                            try
                            {
                                servicePackLocal = obj.GetPropertyValue("CSDVersion");
                                // An empty CSDVersion, as on a system without a service pack,
                                // falls back to the environment value, which is itself empty for a
                                // blank or '0' service pack.
                                if (servicePackLocal != null && servicePackLocal.ToString() != "")
                                    theObj.ServicePack = servicePackLocal.ToString();
                                else
                                {
                                    string sp = GetServicePackViaSystemEnvironment();
                                    theObj.ServicePack = sp.Trim();
                                }
                            }
                            catch (Exception)
                            {
                                // A failed property read also uses the environment value instead
                                // of leaving ServicePack unset.
                                theObj.ServicePack = GetServicePackViaSystemEnvironment().Trim();
                            }
                        }

                        object platform = null;
                        try
                        {
                            platform = obj.GetPropertyValue("OSArchitecture");

                            if (platform != null)
                            {
                                string tmp = platform.ToString();
                                // Any text containing '64', such as '64-bit', counts as 64;
                                // anything else, such as '32-bit', counts as 32.
                                arch = tmp.Contains("64") ? 64 : 32;
                            }
                        }
                        catch
                        {
                            
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Use environment
            if (nameLocal == "")
                GetOSFromSystemEnvironment(theObj);

            // Reached when WMI failed, returned nothing or reported no architecture.
            if (arch == 0)
                arch = GetCpuArchViaSystemEnvironment();

            // Both paths set arch to 32 or 64, so Arch always ends up as '32-Bit' or '64-Bit'.
            theObj.Arch = arch + "-Bit";
        }

        private static void GetOSFromSystemEnvironment(OSInfo theObj)
        {
            var env = Environment.OSVersion;
            var ver = env.Version;
            string name = "";

            // Win9x family: the minor number separates 95 (0), 98 (10) and ME (90); any other
            // minor leaves the name empty.
            if (env.Platform == PlatformID.Win32Windows)
            {
                switch (ver.Minor)
                {
                    case 0:
                        name = "Win95";
                        break;
                    case 10:
                        name = ver.Revision.ToString() == "2222A" ? "Win98SE" : "Win98";
                        break;
                    case 90:
                        name = "WinME";
                        break;
                }
            }
            else if (env.Platform == PlatformID.Win32NT)
            {
                // NT family by major version; versions outside 3 to 6 leave the name empty, and in
                // 6.x only minor 0 is Vista, while 6.1 or 6.2 both give Win7.
                switch (ver.Major)
                {
                    case 3:
                        name = "WinNT 3.51";
                        break;
                    case 4:
                        name = "WinNT 4.0";
                        break;
                    case 5:
                        name = ver.Minor == 0 ? "Win2000" : "WinXP";
                        break;
                    case 6:
                        name = ver.Minor == 0 ? "WinVista" : "Win7";
                        break;
                }
            }

            // An unrecognised version leaves the object's fields as WMI left them.
            if (name == "") return;

            theObj.ServicePack = GetServicePackViaSystemEnvironment().Trim();
            theObj.Base = name;
        }

        private static string GetServicePackViaSystemEnvironment()
        {
            var sp = Environment.OSVersion.ServicePack;
            // '0' counts as no service pack; a real value comes back with a leading space, e.g.
            // 'Service Pack 1' becomes ' Service Pack 1', which callers trim.
            if (sp != null && sp.ToString() != "" && sp.ToString() != "0")
                return " " + sp.ToString();
            return "";
        }

        private static int GetCpuArchViaSystemEnvironment()
        {
            string value = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            // ProgramFiles(x86) is defined on 64-bit Windows, so a non-empty value that does not
            // start with 'x64' in any case counts as 64-bit; otherwise 32 is assumed.
            if (!string.IsNullOrEmpty(value) && string.Compare(value, 0, "x64", 0, 3, true) != 0)
            {
                return 64;
            }

            return 32;
        }


    }
}
