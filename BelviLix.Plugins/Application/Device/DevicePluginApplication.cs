using System.Linq;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Device;

namespace BelviLix.Plugins.Application.Device
{
    /// <summary>
    /// The device plug-in: the platform part gives the device's place (CommandInsertDevice), the configurator selects
    /// the device for it (ConnectorModule), and the device that comes back installs itself there.
    /// </summary>
    public class DevicePluginApplication : BasePluginApplication
    {
        /// <summary>The manufacturer's configurator; the customer's plug-in creates it with its device classes.</summary>
        public WebConnectorModule ConnectorModule { get; set; }

        /// <summary>The device project that goes to the configurator: one device with the customer's data.</summary>
        public virtual DeviceProject CommandInsertDevice(ref bool validateSystems, CustomerData customerData)
        {
            var deviceProject = new DeviceProject();
            deviceProject.Devices.Add(new PluginDevice { CustomerData = customerData });
            return deviceProject;
        }

        /// <summary>
        /// The insert-device job. False when the user cancels (no place, no selection) or the installation fails.
        /// </summary>
        public bool CommandInsertDevice()
        {
            try
            {
                bool validateSystems = true;
                DeviceProject deviceProject = CommandInsertDevice(ref validateSystems, CustomerData);
                if (deviceProject == null)
                    return false;

                ConnectorModule.CustomerSpecificData = CustomerData;
                DeviceProject selected = ConnectorModule.OpenDeviceConfigurator(deviceProject, out bool? retVal);
                if (retVal != true || selected == null || selected.Devices.Count == 0)
                    return false;

                bool installed = true;
                foreach (PluginDevice device in selected.Devices)
                {
                    device.CustomerData = CustomerData;
                    // The configurator's device goes where the user's device was picked.
                    device.ReplaceableElement = deviceProject.Devices.First().ReplaceableElement;
                    installed &= InstallDevice(device);
                }
                return installed;
            }
            catch (ApplicationException e)
            {
                ShowException(e);
                return false;
            }
        }

        /// <summary>Installs one device that the configurator selected; the platform part gives it what it needs.</summary>
        protected virtual bool InstallDevice(PluginDevice device)
        {
            return device.Install();
        }
    }
}
