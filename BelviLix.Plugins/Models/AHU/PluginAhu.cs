using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.MainPart;
using BelviLix.Plugins.Statistics;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// An air handling unit, or one of its duct components, as the dimensioning software returns it
    /// (the plug-in's model XML, read with XmlSerializer). The platform classes derive from it and
    /// place it in the drawing; here it holds the data and the rules that need no drawing.
    /// </summary>
    public class PluginAhu : IStatistics
    {
        /// <summary>
        /// Two values closer than this count as equal (mm, l/s).
        /// </summary>
        private const double Tolerance = 0.5;

        public PluginAhu()
        {
            ID = string.Empty;
            Name = string.Empty;
            ProductCode = string.Empty;
            ParentID = string.Empty;
            SystemID = string.Empty;
            DxfFileName = string.Empty;
            Properties = new ModelProperties();
            Documents = new DocumentProperties();
            Connections = new List<AhuConnection>();
            Childs = new List<PluginAhu>();
            GmModel = new GmModel();
            AdditionalParams = new List<KeyValueItem>();
            CustomerData = new global::BelviLix.Plugins.Models.CustomerData.CustomerData();
            UpdateAction = UpdateActions.NoUpdate;
            Selected = true;
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string ModelParameters { get; set; }

        [XmlElement("prop")]
        public ModelProperties Properties { get; set; }

        public string ProductCode { get; set; }
        public string ParentID { get; set; }
        public string Vendor { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        public string Manufacturer { get; set; }

        [XmlElement("Document")]
        public DocumentProperties Documents { get; set; }

        [XmlElement("Connection")]
        public List<AhuConnection> Connections { get; set; }

        /// <summary>
        /// The project system the unit belongs to.
        /// </summary>
        public string SystemID { get; set; }

        public EWA_SystemType SystemTypeID { get; set; }
        public GmModel GmModel { get; set; }

        [XmlElement("Components")]
        public List<PluginAhu> Childs { get; set; }

        public bool IsComponent { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Length { get; set; }
        public double Weight { get; set; }
        public double PressureRiseSupply { get; set; }
        public double PressureRiseExtract { get; set; }
        public double InstallationHeightMm { get; set; }

        /// <summary>
        /// The unit's drawing, relative to the application's temp folder.
        /// </summary>
        public string DxfFileName { get; set; }

        [XmlElement("AdditionalParam")]
        public List<KeyValueItem> AdditionalParams { get; set; }

        [XmlIgnore]
        public UpdateActions UpdateAction { get; set; }

        [XmlIgnore]
        public bool Selected { get; set; }

        [XmlIgnore]
        public global::BelviLix.Plugins.Models.CustomerData.CustomerData CustomerData { get; set; }

        [XmlIgnore]
        public bool GmModelExists => !string.IsNullOrEmpty(GmModel?.Model);

        public static List<Type> GetKnownTypes()
        {
            return new List<Type> { typeof(PluginAhu), typeof(AhuConnection) };
        }

        public string StatisticsProductClass()
        {
            return IsComponent ? "AHU component" : "AHU";
        }

        public string StatisticsCustomClass()
        {
            return Name;
        }

        #region Platform hooks

        public virtual bool Install()
        {
            // A unit without a platform has no drawing to go into.
            return false;
        }

        public virtual void UpdateData(PluginAhu copyFrom)
        {
            copyFrom.UpdateAction = UpdateAction;
        }

        public virtual bool Replace(PluginAhu newAhu)
        {
            newAhu.UpdateAction = UpdateActions.Replace;
            newAhu.Selected = true;
            return true;
        }

        public virtual bool PreReplace(PluginAhu newAhu)
        {
            newAhu.UpdateAction = UpdateActions.Replace;
            return true;
        }

        public virtual bool Remove()
        {
            return true;
        }

        public virtual void SaveAhu()
        {
        }

        public virtual void SetRelatedAhuId(PluginAhu relatedAhu)
        {
        }

        /// <summary>
        /// Airflow of the duct at the connection; without a drawing, the connection's own value.
        /// </summary>
        public virtual double GetAirflowFromDuct(AhuConnection connection)
        {
            return connection.Qv_ls;
        }

        /// <summary>
        /// Pressure drop of the duct at the connection, never below the given value.
        /// </summary>
        public virtual double GetPressureDropFromDuct(AhuConnection connection, double pressureDrop)
        {
            return Math.Max(pressureDrop, Math.Abs(connection.Dp_Pa));
        }

        /// <summary>
        /// Takes over the project systems of another unit, connection by connection (same
        /// SystemTypeID). Returns false when a connection has no counterpart.
        /// </summary>
        public virtual bool CopyConnectionSystems(PluginAhu copyFromAhu)
        {
            var statusOk = true;
            SystemID = copyFromAhu.SystemID;
            foreach (var connection in Connections)
            {
                var connectionFrom = copyFromAhu.Connections.Find(c => c.SystemTypeID == connection.SystemTypeID);
                if (connectionFrom != null)
                {
                    connection.SystemID = connectionFrom.SystemID;
                    connection.ConnectionStatus = connectionFrom.ConnectionStatus;
                }
                else
                {
                    connection.SystemID = string.Empty;
                    statusOk = false;
                }
            }
            SetComponentSystemSelections();
            CopyPipeConnectionSystemsForComponents(copyFromAhu);
            return statusOk;
        }

        public virtual void CopyPipeConnectionSystemsForComponents(PluginAhu copyFromAhu)
        {
            foreach (var connection in copyFromAhu.Childs.SelectMany(c => c.Connections).Where(c => c.ConnectionType == "pipe"))
            {
                foreach (var component in Childs)
                {
                    component.Connections.FindAll(c => c.SystemType == connection.SystemType)
                        .ForEach(c => c.SystemID = connection.SystemID);
                }
            }
        }

        public virtual bool Compare(PluginAhu ahu)
        {
            return Name == ahu.Name && CompareMainDimensions(ahu) && CompareConnections(ahu);
        }

        #endregion

        /// <summary>
        /// Same outer size (width, height, length) within half a millimetre.
        /// </summary>
        public bool CompareMainDimensions(PluginAhu ahu)
        {
            return Math.Abs(Width - ahu.Width) < Tolerance && Math.Abs(Height - ahu.Height) < Tolerance &&
                   Math.Abs(Length - ahu.Length) < Tolerance;
        }

        /// <summary>
        /// Same connections: each one has a counterpart with the same SystemTypeID, size and position.
        /// </summary>
        public bool CompareConnections(PluginAhu ahu)
        {
            if (Connections.Count != ahu.Connections.Count)
                return false;
            return Connections.All(c => ahu.Connections.Any(o => o.SystemTypeID == c.SystemTypeID &&
                                                                  o.ConnectionType == c.ConnectionType &&
                                                                  Math.Abs(o.Dimension1 - c.Dimension1) < Tolerance &&
                                                                  Math.Abs(o.Dimension2 - c.Dimension2) < Tolerance &&
                                                                  (o.PositionInMainPartCS - c.PositionInMainPartCS).Length < Tolerance));
        }

        /// <summary>
        /// The duct connections in SystemTypeID order (supply, outdoor, extract, exhaust; then by number).
        /// </summary>
        public List<AhuConnection> SortDuctConnections()
        {
            return Connections.Where(c => c.ConnectionType == "duct").OrderBy(c => c.SystemTypeID, StringComparer.Ordinal).ToList();
        }

        public List<AhuConnection> GetSupplyAndOutdoorConnections()
        {
            return Connections.FindAll(c => c.GetSystemTypeEWA() == EWA_SystemType.Supply || c.GetSystemTypeEWA() == EWA_SystemType.OutdoorAir);
        }

        public List<AhuConnection> GetExhaustAndExtractConnections()
        {
            return Connections.FindAll(c => c.GetSystemTypeEWA() == EWA_SystemType.Extract || c.GetSystemTypeEWA() == EWA_SystemType.Exhaust);
        }

        /// <summary>
        /// Each component connection joins the system of the unit connection with the same system
        /// type.
        /// </summary>
        public void SetComponentSystemSelections()
        {
            foreach (var component in Childs)
            {
                foreach (var connection in component.Connections.Where(c => c.ConnectionType == "duct"))
                {
                    var unitConnection = Connections.FirstOrDefault(c => c.SystemType == connection.SystemType && !string.IsNullOrEmpty(c.SystemID));
                    if (unitConnection != null)
                        connection.SystemID = unitConnection.SystemID;
                }
            }
        }

        /// <summary>
        /// Components read with the unit take its customer data, vendor and id as parent.
        /// </summary>
        public void ReadChildComponents()
        {
            foreach (var child in Childs)
            {
                child.IsComponent = true;
                child.ParentID = ID;
                child.Vendor = Vendor;
                child.CustomerData = CustomerData;
            }
        }

        /// <summary>
        /// Reads the airflow and pressure drop of the ducts at each connected duct connection into
        /// the connection.
        /// </summary>
        public void GetDataFromConnections(bool separateInletAndOutlet)
        {
            foreach (var connection in Connections.Where(c => c.ConnectionType == "duct").ToList())
            {
                connection.Qv_ls = GetAirflowFromDuct(connection);
                connection.Dp_Pa = GetPressureDropFromDuct(connection, 0.0);
            }
            if (!separateInletAndOutlet)
                CombineSides();
        }

        /// <summary>
        /// The unit's duct connections from the ductwork the user picked: one per system found, with
        /// its airflow and pressure drop. Without separate inlet and outlet, outdoor air counts on the
        /// supply side and exhaust on the extract side.
        /// </summary>
        public void SetConfiguratorInputValues(AirSides airSides, bool separateInletAndOutlet)
        {
            Connections.RemoveAll(c => c.ConnectionType == "duct");
            AddSideConnections(airSides.SupplyAirSide);
            AddSideConnections(airSides.ExtractAirSide);
            if (!separateInletAndOutlet)
                CombineSides();
        }

        /// <summary>
        /// Fills in the limits of the external pressure drop the selection may leave out: from 0 up to
        /// the pressure rise of the unit's side.
        /// </summary>
        public void CalculateDpMinMaxLimits()
        {
            foreach (var connection in Connections.Where(c => c.ConnectionType == "duct"))
            {
                var side = connection.GetSystemTypeEWA();
                var rise = side == EWA_SystemType.Supply || side == EWA_SystemType.OutdoorAir ? PressureRiseSupply : PressureRiseExtract;
                if (connection.Properties.GetProperty("DpMin_pa") == null)
                    connection.Properties.SetPropertyValue("DpMin_pa", "Pressure drop min", 0.0, "Pa");
                if (connection.Properties.GetProperty("DpMax_pa") == null)
                    connection.Properties.SetPropertyValue("DpMax_pa", "Pressure drop max", Math.Max(rise, connection.Dp_Pa), "Pa");
            }
            Childs.ForEach(c => c.CalculateDpMinMaxLimits());
        }

        /// <summary>
        /// Compares the ductwork with what the unit takes and returns one text per difference: the
        /// airflow of each connection against the unit's range (AirFlowMin_ls…AirFlowMax_ls), and the
        /// external pressure drop per connection against DpMin_pa…DpMax_pa (separate inlet and outlet)
        /// or per side against the unit's pressure rise.
        /// </summary>
        public List<string> Validate(global::BelviLix.Plugins.Models.CustomerData.CustomerData customerData, bool separateAndOutletValidation)
        {
            var warnings = new List<string>();
            var ducts = Connections.Where(c => c.ConnectionType == "duct" && !c.IsPlug() &&
                                               c.GetSystemTypeEWA() != EWA_SystemType.Related_AHU).ToList();
            foreach (var connection in ducts)
            {
                var ductFlow = GetAirflowFromDuct(connection);
                var minFlow = connection.Properties.GetProperty("AirFlowMin_ls")?.GetValue<double>();
                var maxFlow = connection.Properties.GetProperty("AirFlowMax_ls")?.GetValue<double>();
                if ((minFlow.HasValue && ductFlow < minFlow.Value - Tolerance) || (maxFlow.HasValue && ductFlow > maxFlow.Value + Tolerance))
                    warnings.Add(string.Format(CultureInfo.InvariantCulture,
                        "{0}: the ductwork airflow {1:0.#} l/s is outside {2:0.#}…{3:0.#} l/s of the unit {4}.",
                        Describe(connection), ductFlow, minFlow ?? 0.0, maxFlow ?? 0.0, Name));

                if (!separateAndOutletValidation)
                    continue;
                var pressureDrop = GetPressureDropFromDuct(connection, 0.0);
                var min = connection.Properties.GetProperty("DpMin_pa")?.GetValue<double>();
                var max = connection.Properties.GetProperty("DpMax_pa")?.GetValue<double>();
                if ((min.HasValue && pressureDrop < min.Value) || (max.HasValue && pressureDrop > max.Value))
                    warnings.Add(string.Format(CultureInfo.InvariantCulture,
                        "{0}: the ductwork pressure drop {1:0.#} Pa is outside {2:0.#}…{3:0.#} Pa of the unit {4}.",
                        Describe(connection), pressureDrop, min ?? 0.0, max ?? 0.0, Name));
            }

            if (!separateAndOutletValidation)
            {
                CheckSide(warnings, "supply", ducts.Where(c => c.GetSystemTypeEWA() == EWA_SystemType.Supply || c.GetSystemTypeEWA() == EWA_SystemType.OutdoorAir), PressureRiseSupply);
                CheckSide(warnings, "extract", ducts.Where(c => c.GetSystemTypeEWA() == EWA_SystemType.Extract || c.GetSystemTypeEWA() == EWA_SystemType.Exhaust), PressureRiseExtract);
            }
            return warnings;
        }

        private void CheckSide(List<string> warnings, string side, IEnumerable<AhuConnection> connections, double pressureRise)
        {
            var list = connections.ToList();
            if (list.Count == 0)
                return;
            var pressureDrop = list.Sum(c => GetPressureDropFromDuct(c, 0.0));
            if (pressureDrop > pressureRise + Tolerance)
                warnings.Add(string.Format(CultureInfo.InvariantCulture,
                    "The {0} side ductwork needs {1:0.#} Pa, the unit {2} gives {3:0.#} Pa.", side, pressureDrop, Name, pressureRise));
        }

        private static string Describe(AhuConnection connection)
        {
            if (!string.IsNullOrEmpty(connection.SystemDescription))
                return connection.SystemDescription;
            var type = connection.SystemType ?? string.Empty;
            return type.Length == 0 ? connection.SystemTypeID : char.ToUpper(type[0]) + type.Substring(1) + " " + connection.SystemTypeID;
        }

        private void AddSideConnections(AirSide side)
        {
            foreach (var system in side.Systems)
            {
                var systemType = AirSide.SystemTypeName(system.SystemType);
                var first = AirSide.FirstSystemTypeID(system.SystemType);
                var index = Connections.Count(c => c.SystemType == systemType);
                var connection = new AhuConnection(system.SystemID)
                {
                    SystemType = systemType,
                    SystemID = system.SystemID,
                    SystemTypeID = (first + index).ToString(CultureInfo.InvariantCulture),
                    ConnectionType = "duct",
                    ConnectionStatus = true
                };
                connection.Qv_ls = system.AirFlow;
                connection.Dp_Pa = system.PressureDrop;
                Connections.Add(connection);
            }
        }

        /// <summary>
        /// Outdoor pressure drops move onto the supply connections, exhaust onto extract; the outdoor
        /// and exhaust connections keep their airflow with no pressure drop of their own.
        /// </summary>
        private void CombineSides()
        {
            MoveDrop(EWA_SystemType.OutdoorAir, EWA_SystemType.Supply);
            MoveDrop(EWA_SystemType.Exhaust, EWA_SystemType.Extract);
        }

        private void MoveDrop(EWA_SystemType from, EWA_SystemType to)
        {
            var targets = Connections.FindAll(c => c.ConnectionType == "duct" && c.GetSystemTypeEWA() == to);
            if (targets.Count == 0)
                return;
            foreach (var source in Connections.FindAll(c => c.ConnectionType == "duct" && c.GetSystemTypeEWA() == from))
            {
                targets.ForEach(t => t.Dp_Pa += source.Dp_Pa);
                source.Dp_Pa = 0.0;
            }
        }
    }
}
