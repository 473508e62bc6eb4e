using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Revit's system kinds as the plug-in's. Duct connectors are seen from the device on the system (an air
    /// terminal): supply air into it is supply, supply air out of it (an intake) is outdoor air, return air is extract
    /// and exhaust air exhaust.
    /// </summary>
    public static class SystemTypeConverter
    {
        public static MagiDefines.EWA_SystemType ConvertDuctSystemTypeToEWASystemType(DuctSystemType ductSystemType, FlowDirectionType flowDirection)
        {
            switch (ductSystemType)
            {
                case DuctSystemType.SupplyAir:
                    return flowDirection == FlowDirectionType.In ? MagiDefines.EWA_SystemType.EWAS_Supply : MagiDefines.EWA_SystemType.EWAS_OutdoorAir;
                case DuctSystemType.ReturnAir:
                    return MagiDefines.EWA_SystemType.EWAS_Extract;
                case DuctSystemType.ExhaustAir:
                    return MagiDefines.EWA_SystemType.EWAS_Exhaust;
                default:
                    return MagiDefines.EWA_SystemType.Undefined;
            }
        }

        public static MagiDefines.EWA_SystemType ConvertPipingSystemTypeToEWASystemType(PipingSystem pipingSystem)
        {
            switch (pipingSystem.SystemType)
            {
                case PipeSystemType.SupplyHydronic:
                    return MagiDefines.EWA_SystemType.Heating_Supply;
                case PipeSystemType.ReturnHydronic:
                    return MagiDefines.EWA_SystemType.Heating_Return;
                case PipeSystemType.DomesticHotWater:
                    return MagiDefines.EWA_SystemType.DomesticHotWater;
                case PipeSystemType.DomesticColdWater:
                    return MagiDefines.EWA_SystemType.DomesticColdWater;
                case PipeSystemType.Sanitary:
                    return MagiDefines.EWA_SystemType.Drainage;
                default:
                    return MagiDefines.EWA_SystemType.Undefined;
            }
        }
    }
}
