using System;
using System.Diagnostics;
using System.Net;
using System.Xml.Linq;

namespace BelviLix.Plugins.Updater
{
    /// <summary>
    /// The plug-in's update check. The update server keeps, per platform and plug-in, a version file
    /// &lt;update version="1.2.0.0" url="…installer…"/&gt; at &lt;server&gt;/&lt;platform&gt;/&lt;plug-in name&gt;.xml. The server's
    /// address is the setting BELVILIX_UPDATE_SERVER (an environment variable pointing at this machine);
    /// without it there is nothing to ask and no update is found.
    /// </summary>
    public class Updater
    {
        public const string ServerSetting = "BELVILIX_UPDATE_SERVER";

        public Updater(string installationFolder, string platform, string pluginName, string customerName, bool silent)
        {
            InstallationFolder = installationFolder;
            Platform = platform;
            PluginName = pluginName;
            CustomerName = customerName;
            Silent = silent;
        }

        public string InstallationFolder { get; }
        public string Platform { get; }
        public string PluginName { get; }
        public string CustomerName { get; }

        /// <summary>
        /// A silent updater reports a newer version but does not offer to install it.
        /// </summary>
        public bool Silent { get; }

        /// <summary>
        /// The version of the installed plug-in, the framework's version that it ships with.
        /// </summary>
        public Version InstalledVersion()
        {
            return typeof(Updater).Assembly.GetName().Version;
        }

        /// <summary>
        /// Asks the update server for the latest version. Null when no server is set, it can't be
        /// reached or its answer can't be read.
        /// </summary>
        public UpdateInfo GetLatest()
        {
            var server = Environment.GetEnvironmentVariable(ServerSetting);
            if (string.IsNullOrEmpty(server))
                return null;
            try
            {
                var address = server.TrimEnd('/') + "/" + Uri.EscapeDataString(Platform) + "/" + Uri.EscapeDataString(PluginName) + ".xml";
                using (var client = new WebClient())
                {
                    var root = XElement.Parse(client.DownloadString(address));
                    return new UpdateInfo
                    {
                        Version = Version.Parse((string)root.Attribute("version")),
                        Url = (string)root.Attribute("url")
                    };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The newer version the server offers, or null when the installed one is the latest.
        /// </summary>
        public UpdateInfo FindUpdate()
        {
            var latest = GetLatest();
            return latest != null && latest.Version > InstalledVersion() ? latest : null;
        }

        /// <summary>
        /// Starts the installer of the given version (its address on the update server).
        /// </summary>
        public void StartUpdate(UpdateInfo update)
        {
            Process.Start(new ProcessStartInfo(update.Url) { UseShellExecute = true });
        }
    }

    public class UpdateInfo
    {
        public Version Version { get; set; }
        public string Url { get; set; }
    }
}
