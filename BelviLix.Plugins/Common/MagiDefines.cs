namespace BelviLix.Plugins.Common
{
    /// <summary>The system kinds of the BelviLix model that the plug-ins hand on.</summary>
    public class MagiDefines
    {
        public enum EWA_SystemType
        {
            Undefined = 0,
            System_Undefined = 1,
            // A project's supply and exhaust air systems are the kinds a device's connector on them has.
            System_AirSupply = EWAS_Supply,
            System_AirExhaust = EWAS_Exhaust,
            System_Heating = 4,
            System_DomesticColdWater = 5,
            System_DomesticHotWater = 6,
            System_FireProtection = 7,
            SupplyAir = 10,
            ExtractAir = 11,
            OutdoorAir = 12,
            Exhaust = 13,
            Heating_Supply = 20,
            Heating_Return = 21,
            DomesticColdWater = 30,
            DomesticHotWater = 31,
            Drainage = 32,
            Sprinkler = 33,
            EWAS_Supply = 51,
            EWAS_Extract = 52,
            EWAS_OutdoorAir = 53,
            EWAS_Exhaust = 54,
        }

        /// <summary>The primary (heating) circuit of a shunt group, in the system kinds above.</summary>
        public static class NORVETRA_SystemType
        {
            public const EWA_SystemType SystemType_SupplyPrimary = EWA_SystemType.Heating_Supply;
            public const EWA_SystemType SystemType_ReturnPrimary = EWA_SystemType.Heating_Return;
        }
    }
}
