/*
 * Sorts the available project systems into four lists by system type and picks a starting system
 * for six roles. Supply air and extract air have a list each, while heating and cooling share one
 * supply list and one return list. Default picks each role's start from the defaults dictionary's
 * id for that role, falling back to the list's first system.
 */
using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// The project systems a room's products are connected to: ventilation supply and extract, heating and
    /// cooling supply and return. Each list holds the systems of that kind; the selection starts at the
    /// given default id, else at the first system of the list.
    /// </summary>
    public class VentilationSystemsSelectionViewModel
    {
        public VentilationSystemsSelectionViewModel(Dictionary<PluginSystemTypes, string> defaultSystemIds, List<BelviLixProjectSystem> availableSystems)
        {
            // A null list gives empty lists, and every selection then starts null.
            var systems = availableSystems ?? new List<BelviLixProjectSystem>();
            VentilationSupplySystems = systems.Where(s => SupplyAirTypes.Contains(s.SystemTypeID)).ToList();
            VentilationExtractSystems = systems.Where(s => ExtractAirTypes.Contains(s.SystemTypeID)).ToList();
            // Only the Heating_Supply and Heating_Return types fill the heating and cooling lists;
            // cooling has no type of its own here.
            HeatingAndCoolingSupplySystems = systems.Where(s => s.SystemTypeID == MagiDefines.EWA_SystemType.Heating_Supply).ToList();
            HeatingAndCoolingReturnSystems = systems.Where(s => s.SystemTypeID == MagiDefines.EWA_SystemType.Heating_Return).ToList();

            SelectedVentilationSupplySystem = Default(VentilationSupplySystems, PluginSystemTypes.Supply, defaultSystemIds);
            SelectedVentilationExtractSystem = Default(VentilationExtractSystems, PluginSystemTypes.Extract, defaultSystemIds);
            SelectedHeatingSupplySystem = Default(HeatingAndCoolingSupplySystems, PluginSystemTypes.HeatingSupply, defaultSystemIds);
            SelectedHeatingReturnSystem = Default(HeatingAndCoolingReturnSystems, PluginSystemTypes.HeatingReturn, defaultSystemIds);
            // Cooling picks from the same lists as heating under its own keys, so without defaults
            // both roles start on the first system of that list.
            SelectedCoolingSupplySystem = Default(HeatingAndCoolingSupplySystems, PluginSystemTypes.CoolingSupply, defaultSystemIds);
            SelectedCoolingReturnSystem = Default(HeatingAndCoolingReturnSystems, PluginSystemTypes.CoolingReturn, defaultSystemIds);
        }

        private static readonly MagiDefines.EWA_SystemType[] SupplyAirTypes =
            { MagiDefines.EWA_SystemType.SupplyAir, MagiDefines.EWA_SystemType.EWAS_Supply, MagiDefines.EWA_SystemType.System_AirSupply };
        /// <summary>
        /// Exhaust types count as extract here.
        /// </summary>
        private static readonly MagiDefines.EWA_SystemType[] ExtractAirTypes =
        {
            MagiDefines.EWA_SystemType.ExtractAir, MagiDefines.EWA_SystemType.Exhaust, MagiDefines.EWA_SystemType.EWAS_Extract,
            MagiDefines.EWA_SystemType.EWAS_Exhaust, MagiDefines.EWA_SystemType.System_AirExhaust
        };

        public List<BelviLixProjectSystem> VentilationSupplySystems { get; }
        public List<BelviLixProjectSystem> VentilationExtractSystems { get; }
        public List<BelviLixProjectSystem> HeatingAndCoolingSupplySystems { get; }
        public List<BelviLixProjectSystem> HeatingAndCoolingReturnSystems { get; }

        public BelviLixProjectSystem SelectedVentilationSupplySystem { get; set; }
        public BelviLixProjectSystem SelectedVentilationExtractSystem { get; set; }
        public BelviLixProjectSystem SelectedHeatingSupplySystem { get; set; }
        public BelviLixProjectSystem SelectedHeatingReturnSystem { get; set; }
        public BelviLixProjectSystem SelectedCoolingSupplySystem { get; set; }
        public BelviLixProjectSystem SelectedCoolingReturnSystem { get; set; }

        /// <summary>
        /// Example: defaults {Supply: "S2"} with the list [S1, S2] gives S2; a missing key or an id
        /// not in the list gives S1; an empty list gives null.
        /// </summary>
        private static BelviLixProjectSystem Default(List<BelviLixProjectSystem> systems, PluginSystemTypes type, Dictionary<PluginSystemTypes, string> defaultSystemIds)
        {
            string id = null;
            // With a null dictionary the call is skipped, and a missing key sets id to null, so
            // both fall back to the first system.
            defaultSystemIds?.TryGetValue(type, out id);
            return systems.Find(s => s.ID == id) ?? systems.FirstOrDefault();
        }
    }
}
