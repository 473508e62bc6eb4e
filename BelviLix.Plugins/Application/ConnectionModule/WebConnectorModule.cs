using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Device;

namespace BelviLix.Plugins.Application.ConnectionModule
{
    /// <summary>
    /// The connection to the manufacturer's web configurator. The configurator runs in the plug-in UI program, which
    /// is started with the configurator's address and a data file path, and leaves the user's selection (an XML file,
    /// with the files it names) in the data file's folder. Exit code 1 = the user finished.
    /// </summary>
    public partial class WebConnectorModule
    {
        /// <summary>Environment variable holding the full path of the plug-in UI program.</summary>
        public const string PluginUiVariable = "BELVILIX_PLUGIN_UI";

        protected List<Type> knownTypes;

        public WebConnectorModule(List<Type> knownTypes)
        {
            this.knownTypes = knownTypes;
            CustomerSpecificData = CustomerData.CustomerSpecificData;
        }

        /// <summary>The customer whose configurator this is.</summary>
        public CustomerData CustomerSpecificData { get; set; }

        /// <summary>Path of the plug-in UI program: the setting BELVILIX_PLUGIN_UI, else PluginUi.exe beside this library.</summary>
        public string GetPluginUiPath()
        {
            string path = Environment.GetEnvironmentVariable(PluginUiVariable);
            if (!string.IsNullOrEmpty(path))
                return path;
            return Path.Combine(Path.GetDirectoryName(typeof(WebConnectorModule).Assembly.Location), "PluginUi.exe");
        }

        /// <summary>
        /// Runs the plug-in UI program on the configurator's address and waits for it (the user's session goes on with
        /// continueSession even when the configurator's server starts the program). The user's selection is left in the
        /// session folder (temp path/SessionGuid), with the data file named dataFileName. Returns the selection file's
        /// path; null when the program is missing, the user cancels (exit code other than 1) or leaves no XML file.
        /// </summary>
        public string OpenConfigurator(string address, string dataFileName, bool continueSession, out bool? retVal)
        {
            retVal = false;
            string uiPath = GetPluginUiPath();
            if (!File.Exists(uiPath))
                return null;

            string sessionFolder = Path.Combine(CustomerSpecificData.GetApplicationTempFilePath(string.Empty),
                CustomerSpecificData.SessionGuid.ToString());
            if (Directory.Exists(sessionFolder))
                Directory.Delete(sessionFolder, true);
            Directory.CreateDirectory(sessionFolder);
            string localDataFilePath = Path.Combine(sessionFolder, dataFileName);

            string argument = continueSession || CustomerSpecificData.ServerInvokes != true ? "Continue" : string.Empty;
            var startInfo = new ProcessStartInfo
            {
                CreateNoWindow = false,
                UseShellExecute = false,
                FileName = uiPath,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = "run" + " \"" + address + "\" \"" +
                    CustomerSpecificData.ApplicationNameAndVersion + "\" \"" + argument + "\" \"" +
                    CustomerSpecificData.XMLDownloadUrl + dataFileName + "\" \"" + localDataFilePath +
                    "\" \"" + CustomerSpecificData.ManufacturerName + "\" \"" + "none" + "\" \"" + PlatformSettings.Get().PlatformVersion + "\""
            };

            try
            {
                using (var exeProcess = Process.Start(startInfo))
                {
                    exeProcess.WaitForExit();
                    retVal = exeProcess.ExitCode == 1;
                }
            }
            catch (Exception)
            {
                return null;
            }

            return retVal == true ? Directory.GetFiles(sessionFolder, "*.xml").FirstOrDefault() : null;
        }

        /// <summary>
        /// Hands the device project to the configurator (the device's place goes in the address) and reads the devices
        /// of the user's selection. Null when the user cancels or leaves no selection.
        /// </summary>
        public virtual DeviceProject OpenDeviceConfigurator(DeviceProject projectIn, out bool? retVal)
        {
            string session = CustomerSpecificData.SessionGuid.ToString();
            string query = string.Join("&", projectIn.Devices.First().Properties
                .Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            string address = string.IsNullOrEmpty(query)
                ? CustomerSpecificData.WebApplicationUrl
                : CustomerSpecificData.WebApplicationUrl + "?cadLogin=true&" + query;

            string selectionFile = OpenConfigurator(address, session + ".xml", false, out retVal);
            if (selectionFile == null)
                return null;

            DeviceProject project = DeviceProject.DeserializeDevices(File.ReadAllText(selectionFile, Encoding.UTF8), knownTypes);
            // The product database came into the session folder beside the selection.
            foreach (PluginDevice device in project.Devices)
            {
                if (!string.IsNullOrEmpty(device.DatabaseFileName))
                    device.DatabaseFileName = Path.Combine(session, device.DatabaseFileName);
            }
            return project;
        }
    }
}
