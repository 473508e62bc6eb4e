using System.Collections.Generic;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// A duct system found for one side of the unit, with the airflow and pressure drop read from
    /// the duct.
    /// </summary>
    public class AirSideSystem
    {
        public string SystemID { get; set; }
        public MagiDefines.EWA_SystemType SystemType { get; set; }
        public double AirFlow { get; set; }
        public double PressureDrop { get; set; }
    }

    /// <summary>
    /// The systems found on one side of the unit (supply: supply and outdoor air; extract: extract
    /// and exhaust air).
    /// </summary>
    public class AirSide
    {
        public List<AirSideSystem> Systems { get; } = new List<AirSideSystem>();

        public bool SystemFound(MagiDefines.EWA_SystemType systemType)
        {
            return Systems.Exists(s => s.SystemType == systemType);
        }

        public void ClearSystems()
        {
            Systems.Clear();
        }

        /// <summary>
        /// A system picked again (another duct of it) keeps the larger airflow and pressure drop.
        /// </summary>
        internal void AddSystem(string systemID, MagiDefines.EWA_SystemType systemType, double airFlow, double pressureDrop)
        {
            var system = Systems.Find(s => s.SystemID == systemID);
            if (system == null)
            {
                Systems.Add(new AirSideSystem { SystemID = systemID, SystemType = systemType, AirFlow = airFlow, PressureDrop = pressureDrop });
                return;
            }
            if (airFlow > system.AirFlow)
                system.AirFlow = airFlow;
            if (pressureDrop > system.PressureDrop)
                system.PressureDrop = pressureDrop;
        }

        /// <summary>
        /// The connection system type of a side's system: "supply", "outdoor", "extract", "exhaust".
        /// </summary>
        internal static string SystemTypeName(MagiDefines.EWA_SystemType systemType)
        {
            switch (systemType)
            {
                case MagiDefines.EWA_SystemType.EWAS_OutdoorAir:
                    return "outdoor";
                case MagiDefines.EWA_SystemType.EWAS_Extract:
                    return "extract";
                case MagiDefines.EWA_SystemType.EWAS_Exhaust:
                    return "exhaust";
                default:
                    return "supply";
            }
        }

        /// <summary>
        /// First connection number of the side: 221 supply, 231 outdoor, 241 extract, 251 exhaust.
        /// </summary>
        internal static int FirstSystemTypeID(MagiDefines.EWA_SystemType systemType)
        {
            switch (systemType)
            {
                case MagiDefines.EWA_SystemType.EWAS_OutdoorAir:
                    return 231;
                case MagiDefines.EWA_SystemType.EWAS_Extract:
                    return 241;
                case MagiDefines.EWA_SystemType.EWAS_Exhaust:
                    return 251;
                default:
                    return 221;
            }
        }
    }

    /// <summary>
    /// What the user picked from the ductwork for the unit, side by side.
    /// </summary>
    public class AirSides
    {
        public AirSide SupplyAirSide { get; } = new AirSide();
        public AirSide ExtractAirSide { get; } = new AirSide();

        /// <summary>
        /// Supply and outdoor air go to the supply side, extract and exhaust air to the extract side;
        /// other systems are not the unit's.
        /// </summary>
        public void AddSystem(string systemID, MagiDefines.EWA_SystemType systemType, double airFlow, double pressureDrop)
        {
            switch (systemType)
            {
                case MagiDefines.EWA_SystemType.EWAS_Supply:
                case MagiDefines.EWA_SystemType.EWAS_OutdoorAir:
                    SupplyAirSide.AddSystem(systemID, systemType, airFlow, pressureDrop);
                    break;
                case MagiDefines.EWA_SystemType.EWAS_Extract:
                case MagiDefines.EWA_SystemType.EWAS_Exhaust:
                    ExtractAirSide.AddSystem(systemID, systemType, airFlow, pressureDrop);
                    break;
            }
        }
    }
}
