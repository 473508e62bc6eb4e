using System.IO;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// Where the plug-in is installed: the folder of its assemblies, which holds FamilyTemplates.
    /// </summary>
    public class InstallationInfo
    {
        private static InstallationInfo instance;

        private InstallationInfo()
        {
        }

        public static InstallationInfo GetInstance()
        {
            return instance ?? (instance = new InstallationInfo());
        }

        public string GetInstallationDirectory()
        {
            return Path.GetDirectoryName(typeof(InstallationInfo).Assembly.Location);
        }
    }
}
