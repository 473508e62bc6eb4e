using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BelviLix.Plugins.Application.Download;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Models.AHU;
using CustomerDataModel = BelviLix.Plugins.Models.CustomerData.CustomerData;

namespace BelviLix.Plugins.Application.ConnectionModule
{
    /// <summary>
    /// The air handling unit run of the dimensioning software: the unit's airflows and pressure drops go
    /// to the web application through the plug-in UI program, and the selection it leaves comes back
    /// as the project's units, joined to the systems of the unit that was sent.
    /// </summary>
    public partial class WebConnectorModule
    {
        protected ConnectionMode connectionMode;

        /// <summary>
        /// Null when the user cancels in the dimensioning software or no selection comes back.
        /// </summary>
        public virtual AhuProject OpenDimensioningSoftware(AhuProject projectIn, ConnectionMode mode, out bool? retVal,
            string specialName = "", string specialValue = "", string downloadExtension = ".xml")
        {
            connectionMode = mode;
            var open = mode == ConnectionMode.Open;
            var unit = projectIn?.Ahus.FirstOrDefault();
            GetFlowAndPressureDropValues(projectIn, out var airFlowSupply, out var airFlowExtract, out var pressureDropSupply,
                out var pressureDropExtract, out var pressureDropOutdoor, out var pressureDropExhaust);
            var viewModel = new WebApplicationViewModel
            {
                DownloadUri = CustomerSpecificData.XMLDownloadUrl + CustomerSpecificData.SessionGuid + downloadExtension,
                SpecialName = specialName,
                SpecialValue = specialValue,
                AirFlowSupply_ls = airFlowSupply,
                AirFlowExtract_ls = airFlowExtract,
                PressureDropSupply_Pa = pressureDropSupply,
                PressureDropExtract_Pa = pressureDropExtract,
                PressureDropOutdoor_Pa = pressureDropOutdoor,
                PressureDropExhaust_Pa = pressureDropExhaust,
                PostAction = open ? "open" : mode == ConnectionMode.New ? "new" : string.Empty,
                ProjectID = open ? unit?.ParentID : string.Empty,
                AhuID = open ? unit?.ID : string.Empty
            };
            var query = Encoding.UTF8.GetString(viewModel.GetPostData(false));
            viewModel.Address = CustomerSpecificData.WebApplicationUrl + (string.IsNullOrEmpty(query) ? string.Empty : "?" + query);

            var selectionFile = OpenConfigurator(viewModel.Address, Path.GetFileName(viewModel.DownloadUri), false, out retVal);
            if (retVal != true || selectionFile == null)
                return null;
            return ReadDimensioningResult(File.ReadAllText(selectionFile), projectIn);
        }

        /// <summary>
        /// The units of a selection: drawings relative to the session folder, the systems of the unit
        /// that was sent, the customer's data and the pressure drop limits left out.
        /// </summary>
        protected AhuProject ReadDimensioningResult(string selection, AhuProject projectIn)
        {
            var project = AhuProject.DeserializeAhusAndComponents(selection, knownTypes);
            var session = CustomerSpecificData.SessionGuid + "\\";
            var projectFileName = project.ID;
            ConfirmProjectFileSaving(Path.GetFileName(project.ID), CustomerSpecificData, ref projectFileName);
            project.ID = projectFileName;
            foreach (var ahu in project.Ahus)
            {
                foreach (var unit in new[] { ahu }.Concat(ahu.Childs))
                {
                    unit.DxfFileName = string.IsNullOrEmpty(unit.DxfFileName) ? string.Empty : session + unit.DxfFileName;
                    unit.CustomerData = CustomerSpecificData;
                    unit.Vendor = CustomerSpecificData.ManufacturerName;
                }
                if (projectIn?.Ahus?.Count > 0)
                {
                    ahu.CopyConnectionSystems(projectIn.Ahus[0]);
                    ahu.ParentID = projectFileName;
                }
                ahu.CalculateDpMinMaxLimits();
            }
            new DownLoadingAssistant
            {
                DownloadUri = CustomerSpecificData.XMLDownloadUrl,
                DownloadPath = CustomerSpecificData.GetApplicationTempFilePath(string.Empty),
                Project = project
            }.RunDownload();
            return project;
        }

        /// <summary>
        /// The first unit's airflows (l/s, summed over the side's connections) and pressure drops (Pa,
        /// the largest of the side) as the web application takes them; empty where the unit has no
        /// such connection.
        /// </summary>
        protected void GetFlowAndPressureDropValues(AhuProject projectIn, out string airFlowSupply_ls, out string airFlowExtract_ls,
            out string pressureDropSupply_Pa, out string pressureDropExtract_Pa, out string pressureDropOutdoor_Pa, out string pressureDropExhaust_Pa)
        {
            var connections = projectIn?.Ahus.FirstOrDefault()?.Connections.Where(c => c.ConnectionType == "duct").ToList()
                              ?? new System.Collections.Generic.List<AhuConnection>();

            string Value(EWA_SystemType type, Func<AhuConnection, double> value, bool sum)
            {
                var values = connections.Where(c => c.GetSystemTypeEWA() == type).Select(value).ToList();
                if (values.Count == 0)
                    return string.Empty;
                return (sum ? values.Sum() : values.Max()).ToString("0.##", CultureInfo.InvariantCulture);
            }

            airFlowSupply_ls = Value(EWA_SystemType.Supply, c => c.Qv_ls, true);
            airFlowExtract_ls = Value(EWA_SystemType.Extract, c => c.Qv_ls, true);
            pressureDropSupply_Pa = Value(EWA_SystemType.Supply, c => c.Dp_Pa, false);
            pressureDropExtract_Pa = Value(EWA_SystemType.Extract, c => c.Dp_Pa, false);
            pressureDropOutdoor_Pa = Value(EWA_SystemType.OutdoorAir, c => c.Dp_Pa, false);
            pressureDropExhaust_Pa = Value(EWA_SystemType.Exhaust, c => c.Dp_Pa, false);
        }

        /// <summary>
        /// The name the dimensioning project is kept under: the file name without its extension and
        /// without characters a file name can't hold; without one, the manufacturer's project.
        /// </summary>
        protected void ConfirmProjectFileSaving(string fileName, CustomerDataModel customerData, ref string projectFileName)
        {
            var name = Path.GetFileNameWithoutExtension(fileName ?? string.Empty);
            name = new string(name.Where(c => !Path.GetInvalidFileNameChars().Contains(c) && c != '\\').ToArray()).Trim();
            projectFileName = name.Length > 0 ? name : customerData.ManufacturerName + " project";
        }
    }
}
