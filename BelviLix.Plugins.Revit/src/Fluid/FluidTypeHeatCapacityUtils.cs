/*
 * Looks up a fluid's specific heat capacity at a given temperature. It first scans the document's
 * fluid table for an entry named like the fluid type with a temperature point within 0.001 of the
 * request. Failing that, it reads minimum and maximum temperatures and heat capacities from the
 * fluid type's own settings and interpolates linearly between them. Missing, unparsable or
 * degenerate data yields 0.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Welvidor.RevitAPI;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit.Fluid
{
    public class FluidTypeHeatCapacityUtils
    {
        public static double ReadFluidSpecificHeatCapacity(FluidType fluidType, double fluidTemperature)
        {
            if (fluidType == null)
                return 0;


            var fluidSettings = McRevFluidTypes.GetFluidTypes(fluidType.Document);
            if (fluidSettings.Itemlist != null)
            {
                foreach (var fluidTypeItem in fluidSettings.Itemlist)
                {
                    // The name match is ordinal and case-sensitive. A matching entry with no close
                    // temperature point still falls through to the settings below.
                    if (fluidType.Name.Equals(fluidTypeItem.Name))
                    {
                        foreach (var temp in fluidTypeItem.Temperatures)
                        {
                            double tempDif = fluidTemperature - temp.Temperature;
                            // Table points are matched within a 0.001 tolerance, and no
                            // interpolation is done between them.
                            if (Math.Abs(tempDif) < 0.001)
                            {
                                return temp.SpecificHeatCapacity;
                            }
                        }
                    }
                }
            }

            //If we got here, then there was no data in the FluidType family.
            //We assume old data was given with MinTemp, MinTempValue, MaxTemp and MaxTempValue attributes.
            var custom_settings = new ElementSettings(fluidType,CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings));
            string minimumTemperature = custom_settings.GetValue("MinTemp");
            string minimumTemperatureSpecificHeatCapacity = custom_settings.GetValue("MinTempValue");
            string maximumTemperature = custom_settings.GetValue("MaxTemp");
            string maximumTemperatureSpecificHeatCapacity = custom_settings.GetValue("MaxTempValue");

            if (string.IsNullOrEmpty(minimumTemperature) || string.IsNullOrEmpty(minimumTemperatureSpecificHeatCapacity) || string.IsNullOrEmpty(maximumTemperature) || string.IsNullOrEmpty(maximumTemperatureSpecificHeatCapacity))
            {
                return 0;
            }
            else
            {
                double minT = 0;
                double maxT = 0;
                double minCp = 0;
                double maxCp = 0;

                // Values are parsed with the invariant culture, so stored numbers must use a dot
                // as the decimal separator.
                if (!double.TryParse(minimumTemperature, NumberStyles.Float, CultureInfo.InvariantCulture, out minT)) return 0;
                if (!double.TryParse(maximumTemperature, NumberStyles.Float, CultureInfo.InvariantCulture, out maxT)) return 0;
                if (!double.TryParse(minimumTemperatureSpecificHeatCapacity, NumberStyles.Float, CultureInfo.InvariantCulture, out minCp)) return 0;
                if (!double.TryParse(maximumTemperatureSpecificHeatCapacity, NumberStyles.Float, CultureInfo.InvariantCulture, out maxCp)) return 0;

                var dT = maxT - minT;
                // Equal end temperatures would make the gradient divide by zero.
                if (dT == 0) return 0;

                var dCp = maxCp - minCp;

                if (dCp == 0) return minCp;

                double gradient = dCp / dT;
                double fluidHeatmCap = 0;

                // Together with the negation this gives maxCp - (maxT - T) * gradient, the line
                // through both end points. For example, minT 0, minCp 4.2, maxT 100, maxCp 4.0 at
                // T 50 gives 4.0 - 50 * -0.002 = 4.1. Temperatures outside the range are
                // extrapolated, not clamped.
                fluidHeatmCap = (maxT - fluidTemperature) * gradient - maxCp;
                fluidHeatmCap *= -1;

                return fluidHeatmCap;
            }
        }
    }
}
