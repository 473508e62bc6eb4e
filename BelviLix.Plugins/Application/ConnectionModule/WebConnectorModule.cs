using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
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
        /// Runs the plug-in UI program on the configurator's address and waits for it. True when the user finished
        /// (exit code 1), false when not, null when the program can't be started.
        /// </summary>
        protected bool? RunPluginUi(string address, string downloadUri, string localDataFilePath)
        {
            string argument = CustomerSpecificData.ServerInvokes == true ? string.Empty : "Continue";
            var startInfo = new ProcessStartInfo
            {
                CreateNoWindow = false,
                UseShellExecute = false,
                FileName = GetPluginUiPath(),
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = "run" + " \"" + address + "\" \"" +
                    CustomerSpecificData.ApplicationNameAndVersion + "\" \"" + argument + "\" \"" +
                    downloadUri + "\" \"" + localDataFilePath +
                    "\" \"" + CustomerSpecificData.ManufacturerName + "\" \"" + "none" + "\" \"" + PlatformSettings.Get().PlatformVersion + "\""
            };

            try
            {
                using (var exeProcess = Process.Start(startInfo))
                {
                    exeProcess.WaitForExit();
                    return exeProcess.ExitCode == 1;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Hands the device project to the configurator (the device's place goes in the address) and reads the devices
        /// of the user's selection. Null when the user cancels or leaves no selection.
        /// </summary>
        public virtual DeviceProject OpenDeviceConfigurator(DeviceProject projectIn, out bool? retVal)
        {
            retVal = false;
            string uiPath = GetPluginUiPath();
            if (!File.Exists(uiPath))
                return null;

            string session = CustomerSpecificData.SessionGuid.ToString();
            string downloadUri = CustomerSpecificData.XMLDownloadUrl + session + ".xml";
            string query = string.Join("&", projectIn.Devices.First().Properties
                .Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            string address = string.IsNullOrEmpty(query)
                ? CustomerSpecificData.WebApplicationUrl
                : CustomerSpecificData.WebApplicationUrl + "?cadLogin=true&" + query;

            string sessionFolder = Path.Combine(CustomerSpecificData.GetApplicationTempFilePath(string.Empty), session);
            if (Directory.Exists(sessionFolder))
                Directory.Delete(sessionFolder, true);
            Directory.CreateDirectory(sessionFolder);
            string localDataFilePath = Path.Combine(sessionFolder, Path.GetFileName(downloadUri));

            retVal = RunPluginUi(address, downloadUri, localDataFilePath);
            string selectionFile = Directory.GetFiles(sessionFolder, "*.xml").FirstOrDefault();
            if (retVal != true || selectionFile == null)
                return null;

            DeviceProject project = DeviceProject.DeserializeDevices(File.ReadAllText(selectionFile, Encoding.UTF8), knownTypes);
            // The product database and dictionary came into the session folder beside the selection.
            foreach (PluginDevice device in project.Devices)
            {
                if (!string.IsNullOrEmpty(device.DatabaseFileName))
                    device.DatabaseFileName = Path.Combine(session, device.DatabaseFileName);
            }
            return project;
        }
    }
}
