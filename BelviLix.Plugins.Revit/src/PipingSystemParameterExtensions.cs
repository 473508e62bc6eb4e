/*
 * Reads fluid properties from a piping system type and converts them from Revit internal units to
 * a unit the caller chooses, defaulting to kilograms per cubic metre for density and Celsius for
 * temperature. Both public methods report failure through the status out parameter and return 0
 * instead of throwing. Density goes through a generic helper that looks the value up with
 * CParameterManager.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit
{
    public static class PipingSystemParameterExtensions
    {
        /// <summary>
        /// Built-in parameter id used for the density lookup; the cast lets a raw id be passed
        /// where a BuiltInParameter is expected.
        /// </summary>
        private const BuiltInParameter BasePlumbingDensity = (BuiltInParameter)(-1140214);

        public static double GetFluidDensity(this PipingSystemType systemType, Document document, out bool status, ForgeTypeId unit = null)
        {
            return GetParameterValue<BuiltInParameter>(document,
                                                       systemType,
                                                       BasePlumbingDensity,
                                                       out status,
                                                       unit == null ? UnitTypeId.KilogramsPerCubicMeter : unit);
        }

        public static double GetFluidTemperature(this PipingSystemType systemType, out bool status, ForgeTypeId unit = null)
        {
            status = true;

            try
            {
                return UnitUtils.ConvertFromInternalUnits(systemType.FluidTemperature, unit == null ? UnitTypeId.Celsius : unit);
            }
            catch
            {
                status = false;
                return 0.0;
            }
        }

        /// <summary>
        /// The type argument T, not the runtime type of parameterId, picks the lookup branch. If T
        /// is neither CSharedParamId nor BuiltInParameter, value stays 0 and is returned with
        /// status still true.
        /// </summary>
        private static double GetParameterValue<T>(Document document,
                                                   PipingSystemType systemType,
                                                   object parameterId,
                                                   out bool status,
                                                   ForgeTypeId unit)
        {
            status = true;
            var value = 0.0;

            try
            {
                var mgr = new CParameterManager(document);

                if (typeof(T) == typeof(CSharedParamId))
                {
                    value = mgr.parameter((CSharedParamId) parameterId, systemType).asDouble();
                }

                if (typeof(T) == typeof(BuiltInParameter))
                {
                    value = mgr.parameter((BuiltInParameter) parameterId, systemType).asDouble();
                }

                // Parameter doubles are held in Revit internal units, so they must be converted.
                // Any exception from the lookup or the conversion yields 0 with status false.
                return UnitUtils.ConvertFromInternalUnits(value, unit);
            }
            catch
            {
                status = false;
                return 0;
            }
        }
    }
}
