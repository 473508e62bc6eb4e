using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace BelviLix.Plugins.Models.CustomerData
{
    /// <summary>
    /// What a manufacturer's plug-in tells the framework about itself: names, ids, the configurator's addresses, where
    /// its data lives. The application creates it once (CreateCustomerData); the last one created is the current
    /// customer (CustomerSpecificData), which the platform parts read.
    /// </summary>
    public class CustomerData
    {
        public CustomerData()
        {
            DxfConverterSettings = new DxfConverterSettings();
            SchemaNames = new List<string>();
            SupportedDbProductClassIds = new List<uint>();
            SessionGuid = Guid.NewGuid();
        }

        /// <summary>The current customer: the one created last.</summary>
        public static CustomerData CustomerSpecificData { get; set; }

        public static CustomerData CreateCustomerData(string manufacturerName, string customerId, string applicationName,
            string pluginVersion, string applicationId, string dimensioningSoftwareName, string productKey, string clientId,
            string clientKey)
        {
            var customerData = new CustomerData
            {
                ManufacturerName = manufacturerName,
                ManufacturerId = customerId,
                ApplicationName = applicationName,
                ApplicationId = applicationId,
                DimensioningSoftwareName = dimensioningSoftwareName,
                ProductKey = productKey,
                ClientId = clientId,
                ClientKey = clientKey,
                ModuleId = applicationId,
                ModuleName = dimensioningSoftwareName,
                MessageBoxCaption = applicationName,
                XRecordApplicationName = applicationName,
                XRecordVariableName = applicationName + "Data",
            };
            customerData.PluginAppVersion = Version.TryParse(pluginVersion, out Version version) ? version : new Version(1, 0);
            CustomerSpecificData = customerData;
            return customerData;
        }

        public string ManufacturerName { get; set; }
        public string ManufacturerId { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationId { get; set; }
        public Version PluginAppVersion { get; set; }
        public string ApplicationNameAndVersion => ApplicationName + " " + PluginAppVersion;
        public string DimensioningSoftwareName { get; set; }
        public string ProductKey { get; set; }
        public string ClientId { get; set; }
        public string ClientKey { get; set; }
        public string CloudClientCryptoKey { get; set; }

        /// <summary>Ribbon panel and split button ids of the plug-in, the configurator's name.</summary>
        public string ModuleId { get; set; }
        public string ModuleName { get; set; }
        public string MessageBoxCaption { get; set; }

        /// <summary>Names under which the plug-in keeps its data in the drawing.</summary>
        public string XRecordApplicationName { get; set; }
        public string XRecordVariableName { get; set; }

        /// <summary>The user's session: the configurator's answers are kept in a folder of that name.</summary>
        public Guid SessionGuid { get; set; }

        public bool UseBelviLixDataSetDialog { get; set; }
        public bool UseNewInsertProductsView { get; set; }
        public bool AllowMultiBoundarySpaceSelection { get; set; }
        /// <summary>Products of the BelviLix database (not made by the plug-in) that the plug-in may pick.</summary>
        public bool SupportMcDatabaseProducts { get; set; }
        public List<uint> SupportedDbProductClassIds { get; set; }

        /// <summary>The manufacturer's logo (an image source of the platform's UI).</summary>
        public object DialogManufacturerImage { get; set; }
        public string ArrowRightSupply { get; set; }
        public string ArrowRightOutdoor { get; set; }
        public string ArrowRightExhaust { get; set; }
        public string ArrowRightExtract { get; set; }
        public List<string> SchemaNames { get; set; }
        public DxfConverterSettings DxfConverterSettings { get; set; }

        public string SharedParamFilename { get; set; }
        public string SharedParamGroupName { get; set; }
        public string SymbolDbPath { get; set; }

        /// <summary>The configurator: its address, where its answers are downloaded from, its log-out address.</summary>
        public string WebApplicationUrl { get; set; }
        public string XMLDownloadUrl { get; set; }
        public string LogOutAddress { get; set; }
        /// <summary>True when the configurator's server starts the plug-in UI itself (no "Continue").</summary>
        public bool? ServerInvokes { get; set; }

        /// <summary>Registry key (under HKEY_CURRENT_USER, else HKEY_LOCAL_MACHINE) that holds the configurator's addresses.</summary>
        public string RegistryFolder { get; set; }
        public string PluginRegistryKey { get; set; }
        public string ConfiguratorWebAppUrlRegValue { get; set; }
        public string ConfiguratorApiUrlRegValue { get; set; }

        /// <summary>The configurator's address from the registry value ConfiguratorWebAppUrlRegValue, else the given one.</summary>
        public string GetConfiguratorUrl(string defaultUrl)
        {
            if (string.IsNullOrEmpty(PluginRegistryKey) || string.IsNullOrEmpty(ConfiguratorWebAppUrlRegValue))
                return defaultUrl;

            foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey key = root.OpenSubKey(PluginRegistryKey))
                {
                    if (key?.GetValue(ConfiguratorWebAppUrlRegValue) is string url && !string.IsNullOrEmpty(url))
                        return url;
                }
            }
            return defaultUrl;
        }

        public bool IsDbProductSupportedByPlugin(string manufacturer, uint classId)
        {
            return string.Equals(manufacturer, ManufacturerName, StringComparison.OrdinalIgnoreCase) &&
                   SupportedDbProductClassIds.Contains(classId);
        }

        /// <summary>Path of a file in the plug-in's temporary folder (the folder itself for an empty name).</summary>
        public string GetApplicationTempFilePath(string fileName)
        {
            string folder = Path.Combine(Path.GetTempPath(), ApplicationName ?? "BelviLix");
            return string.IsNullOrEmpty(fileName) ? folder : Path.Combine(folder, fileName);
        }

        /// <summary>Deletes what the plug-in left in its temporary folder; files still in use stay.</summary>
        public void ApplicationTempFilesClear()
        {
            string folder = GetApplicationTempFilePath(string.Empty);
            if (!Directory.Exists(folder))
                return;

            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                try { File.Delete(file); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
            foreach (string dir in Directory.GetDirectories(folder))
            {
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }

    /// <summary>What the DXF drawings of a product are drawn with.</summary>
    public class DxfConverterSettings
    {
        public bool DrawInserts { get; set; } = true;
        public bool Draw3DFaces { get; set; } = true;
        public bool DrawSplines { get; set; } = true;
        public bool DrawLines { get; set; } = true;
        public bool DrawCircles { get; set; } = true;
    }
}
