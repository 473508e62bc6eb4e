using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Application.Telemetry;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Services;
using BelviLix.Plugins.Statistics;
using CustomerDataModel = BelviLix.Plugins.Models.CustomerData.CustomerData;

namespace BelviLix.Plugins.Application.AHU
{
    /// <summary>
    /// The air handling unit commands without a platform: import of a selection file, pairing and
    /// updating of units after the dimensioning software, validation, install with statistics and the
    /// update check. The platform application (Revit) derives from it and supplies the picks, the
    /// dialogs and the drawing.
    /// </summary>
    public abstract class AhuPluginApplication : BasePluginApplication
    {
        /// <summary>
        /// The dimensioning software's connector the commands use.
        /// </summary>
        public static WebConnectorModule ConnectorModule { get; set; }

        public static AhuService AhuService { get; set; }

        public abstract AhuProject CommandInsertAhu(ref bool validateSystems, CustomerDataModel customerData, bool separateInletAndOutlet);

        public abstract void CommandViewAhu(CustomerDataModel customerData);

        /// <summary>
        /// Shows the changed units for the user to confirm and replaces them; true when confirmed.
        /// </summary>
        public abstract bool OpenUpdateDialog(List<PluginAhu> originalAhus, AhuProject projectOut, CustomerDataModel customerData);

        /// <summary>
        /// Takes the new unit's data over to the placed unit; true when it must be installed again.
        /// </summary>
        protected abstract bool MapComponentsToAhu(PluginAhu selectedAhu, PluginAhu newAhu);

        /// <summary>
        /// Asks for a selection file the dimensioning software saved and reads the units from it; null
        /// when the user cancels.
        /// </summary>
        public virtual AhuProject CommandImportAhu(CustomerDataModel customerData, List<Type> knownTypes)
        {
            using (var dialog = new OpenFileDialog
                   {
                       Title = "Import " + customerData.ManufacturerName + " air handling unit",
                       Filter = "Air handling unit selection (*.xml)|*.xml|All files (*.*)|*.*"
                   })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return null;
                return ReadSelectionFile(dialog.FileName, customerData, knownTypes);
            }
        }

        /// <summary>
        /// Reads a selection file: the project and its units, given the customer's data; the drawings
        /// the units name beside the file are copied to the session's temp folder, where the install
        /// finds them.
        /// </summary>
        public static AhuProject ReadSelectionFile(string fileName, CustomerDataModel customerData, List<Type> knownTypes)
        {
            var project = AhuProject.DeserializeAhusAndComponents(File.ReadAllText(fileName), knownTypes);
            if (string.IsNullOrEmpty(project.ID))
                project.ID = Path.GetFileNameWithoutExtension(fileName);
            var session = customerData.SessionGuid.ToString();
            foreach (var ahu in project.Ahus)
            {
                foreach (var unit in new[] { ahu }.Concat(ahu.Childs))
                {
                    unit.CustomerData = customerData;
                    unit.Vendor = customerData.ManufacturerName;
                    if (string.IsNullOrEmpty(unit.DxfFileName))
                        continue;
                    var name = Path.GetFileName(unit.DxfFileName);
                    var drawing = Path.Combine(Path.GetDirectoryName(fileName), unit.DxfFileName);
                    var target = customerData.GetApplicationTempFilePath(Path.Combine(session, name));
                    unit.DxfFileName = session + "\\" + name;
                    if (File.Exists(drawing) && !File.Exists(target))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(drawing, target);
                    }
                }
                ahu.CalculateDpMinMaxLimits();
            }
            return project;
        }

        /// <summary>
        /// After the dimensioning software: each unit sent is paired with the unit that came back. An
        /// unchanged unit takes the new data in place; changed ones (and ones whose components must be
        /// placed again) go to the update dialog.
        /// </summary>
        public void CommandUpdateAhuPost(AhuProject projectIn, AhuProject projectOut, CustomerDataModel customerData)
        {
            var changed = new List<PluginAhu>();
            foreach (var original in projectIn.Ahus)
            {
                var updated = FindPairBySystemType(original, projectOut.Ahus);
                if (updated == null)
                    continue;
                if (original.Compare(updated))
                {
                    original.UpdateData(updated);
                    if (MapComponentsToAhu(original, updated))
                        changed.Add(original);
                }
                else
                {
                    updated.UpdateAction = UpdateActions.Modify;
                    updated.Selected = true;
                    changed.Add(original);
                }
            }
            if (changed.Count > 0)
                OpenUpdateDialog(changed, projectOut, customerData);
        }

        /// <summary>
        /// The unit of the list that serves the same air streams as the given one: the most of its
        /// duct connection system types (supply, outdoor, extract, exhaust) in common; with no
        /// connections to compare, a lone unit. Null when none fits.
        /// </summary>
        public static PluginAhu FindPairBySystemType(PluginAhu ahu, List<PluginAhu> ahus)
        {
            var types = ahu.Connections.Where(c => c.ConnectionType == "duct").Select(c => c.GetSystemTypeEWA()).Distinct().ToList();
            if (types.Count == 0)
                return ahus.Count == 1 ? ahus[0] : null;
            PluginAhu best = null;
            var bestCount = 0;
            foreach (var candidate in ahus)
            {
                var count = candidate.Connections.Where(c => c.ConnectionType == "duct").Select(c => c.GetSystemTypeEWA())
                    .Distinct().Count(types.Contains);
                if (count > bestCount)
                {
                    best = candidate;
                    bestCount = count;
                }
            }
            return best;
        }

        /// <summary>
        /// Checks the units against their ductwork before they are dimensioned again: true when no unit
        /// gives a warning. With useBelviLixParam the ducts' values are read again first.
        /// </summary>
        public virtual bool ValidateAhu(AhuProject project, CustomerDataModel customerData, bool useBelviLixParam = false)
        {
            var valid = true;
            foreach (var ahu in project.Ahus)
            {
                if (useBelviLixParam)
                    ahu.GetDataFromConnections(true);
                if (ahu.Validate(customerData, true).Count > 0)
                    valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Installs a unit or component in the drawing and counts it; a failure is shown and gives false.
        /// </summary>
        public bool InstallProduct(PluginAhu ahu)
        {
            try
            {
                if (!ahu.Install())
                    return false;
                UpdateStatistics(ahu);
                return true;
            }
            catch (Exception ex)
            {
                ShowException(ex);
                return false;
            }
        }

        /// <summary>
        /// Takes the components that are products of the BelviLix database (their property
        /// "McDatabaseProduct" holds the product) out of the unit, as air devices to insert on their
        /// own; none when the customer's plug-in does not support database products.
        /// </summary>
        public List<AirDevice> CreateMcDatabaseComponentList(PluginAhu ahu)
        {
            var airDevices = new List<AirDevice>();
            if (ahu.CustomerData == null || !ahu.CustomerData.SupportMcDatabaseProducts)
                return airDevices;
            foreach (var component in ahu.Childs.ToList())
            {
                var product = component.Properties.GetProperty("McDatabaseProduct");
                if (product == null || string.IsNullOrEmpty(product.Value))
                    continue;
                airDevices.Add(Utils.DeserializeToProduct(product.Value));
                ahu.Childs.Remove(component);
            }
            return airDevices;
        }

        /// <summary>
        /// Counts an installed unit or component in the usage statistics, by its statistics classes.
        /// </summary>
        public void UpdateStatistics(PluginAhu ahu)
        {
            IStatistics statistics = ahu;
            TelemetryFactory.GetTelemetryClient(CustomerData).AddEvent("BELVILIXPLUGIN_INSERT_PRODUCT", new
            {
                ProductClass = statistics.StatisticsProductClass(),
                CustomClass = statistics.StatisticsCustomClass(),
                Manufacturer = CustomerData?.ManufacturerName,
                Application = CustomerData?.ApplicationName,
                Platform = PlatformSettings?.Platform
            });
        }

        /// <summary>
        /// The version of the add-in's assembly (the one of T).
        /// </summary>
        public string GetAssemblyPluginVersion<T>()
        {
            return typeof(T).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// The add-in's application id: its assembly's GUID, else the stable GUID of T.
        /// </summary>
        public string GetApplicationId<T>()
        {
            return typeof(T).Assembly.GetCustomAttribute<GuidAttribute>()?.Value ?? typeof(T).GUID.ToString();
        }

        /// <summary>
        /// The add-in's telemetry client id, as its assembly's metadata "ClientId" gives it (null without).
        /// </summary>
        public string GetClientId<T>()
        {
            return Metadata<T>("ClientId");
        }

        /// <summary>
        /// The add-in's telemetry client key, as its assembly's metadata "ClientKey" gives it (null without).
        /// </summary>
        public string GetClientKey<T>()
        {
            return Metadata<T>("ClientKey");
        }

        private static string Metadata<T>(string key)
        {
            return typeof(T).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == key)?.Value;
        }

        /// <summary>
        /// Asks the update server whether a newer plug-in exists. When it does and the user chooses to
        /// install it, the installer starts and true is returned: the command stops.
        /// </summary>
        public bool CheckForUpdates(Updater.Updater updater)
        {
            var update = updater.FindUpdate();
            if (update == null)
                return false;
            if (updater.Silent)
                return false;
            var answer = MessageBox.Show(
                $"Version {update.Version} of {updater.PluginName} is available. Install it now?",
                updater.PluginName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (answer != DialogResult.Yes)
                return false;
            updater.StartUpdate(update);
            return true;
        }
    }
}
