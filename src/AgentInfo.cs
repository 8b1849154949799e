/*
 * Reports identifying details of the running library: its assembly version, its file product
 * version, and an activation key fixed at construction.
 */
namespace Belrabex.Utilities
{
    using System.Reflection;
    using System.Diagnostics;


    public class AgentInfo
    {
        private readonly string activationKey;

        public AgentInfo()
        {
        }

        public AgentInfo(string activationKey)
        {
            // Stored once and never changed; the parameterless constructor leaves it null.
            this.activationKey = activationKey;
        }

        public string Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string ActivationKey
        {
            get { return this.activationKey; }
        }

        public static string FileVersion
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // Reads the version resource of the assembly file on disk, so the result can
                // differ from Version, which comes from assembly metadata.
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
                return fvi.ProductVersion;
            }
        }
    }
}
