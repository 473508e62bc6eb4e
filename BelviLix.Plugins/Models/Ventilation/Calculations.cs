using System;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>Water flows of heating and cooling coils.</summary>
    public static class Calculations
    {
        /// <summary>
        /// The flow (l/s) that carries the power (W) with the temperature difference of the supply and return
        /// (°C), for a fluid of the density (kg/m³) and specific heat capacity (kJ/(kg·K)); 0 when any of them
        /// is 0.
        /// </summary>
        public static double CalculateFlowForHeatingOrCoolingSystem(double power, double density, double supplyTemperature, double returnTemperature, double specificHeatCapacity)
        {
            double temperatureDifference = Math.Abs(supplyTemperature - returnTemperature);
            if (power == 0 || density == 0 || specificHeatCapacity == 0 || temperatureDifference == 0)
                return 0;
            return power / (density * specificHeatCapacity * temperatureDifference);
        }
    }
}
