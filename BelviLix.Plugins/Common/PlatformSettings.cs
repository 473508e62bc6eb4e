namespace BelviLix.Plugins.Common
{
    /// <summary>
    /// The platform the plug-in runs in (CAD program, its version, the BelviLix add-in beside it, the project's units).
    /// The application reads it from the platform and keeps the current one for every part of the plug-in (Set / Get).
    /// </summary>
    public class PlatformSettings
    {
        private static PlatformSettings current = new PlatformSettings();

        public PlatformSettings()
        {
            Language = new Language();
            AirFlowUnit = new FlowUnit();
            PipingLiquidFlowUnit = new FlowUnit();
            PipingLiquidPressureUnit = new PressureUnit();
            PipingLiquidTemperatureUnit = new TemperatureUnit();
            WaterLiquidFlowUnit = new FlowUnit();
            WaterLiquidPressureUnit = new PressureUnit();
            WaterLiquidTemperatureUnit = new TemperatureUnit();
            SprinklerLiquidFlowUnit = new FlowUnit();
            SprinklerLiquidPressureUnit = new PressureUnit();
            SprinklerLiquidTemperatureUnit = new TemperatureUnit();
        }

        /// <summary>Makes the given settings the current ones and returns them.</summary>
        public static PlatformSettings Set(PlatformSettings settings)
        {
            current = settings ?? new PlatformSettings();
            return current;
        }

        /// <summary>The current settings (the last ones set).</summary>
        public static PlatformSettings Get()
        {
            return current;
        }

        /// <summary>Name of the platform, e.g. "Revit".</summary>
        public string Platform { get; set; }
        public string PlatformVersion { get; set; }
        public string PlatformVersionBuild { get; set; }

        /// <summary>True when the BelviLix add-in runs in the platform and granted its API.</summary>
        public bool BelviLix { get; set; }
        public int BelviLixVersion { get; set; }

        public bool IsRevitWithMc => Platform == "Revit" && BelviLix;
        public bool IsRevitWithoutMc => Platform == "Revit" && !BelviLix;

        public Language Language { get; set; }
        public FlowUnit AirFlowUnit { get; set; }
        public FlowUnit PipingLiquidFlowUnit { get; set; }
        public PressureUnit PipingLiquidPressureUnit { get; set; }
        public TemperatureUnit PipingLiquidTemperatureUnit { get; set; }
        public FlowUnit WaterLiquidFlowUnit { get; set; }
        public PressureUnit WaterLiquidPressureUnit { get; set; }
        public TemperatureUnit WaterLiquidTemperatureUnit { get; set; }
        public FlowUnit SprinklerLiquidFlowUnit { get; set; }
        public PressureUnit SprinklerLiquidPressureUnit { get; set; }
        public TemperatureUnit SprinklerLiquidTemperatureUnit { get; set; }
    }

    /// <summary>Language code of the platform, e.g. "en".</summary>
    public class Language
    {
        public string Value { get; set; }
    }

    /// <summary>A unit of the project: Value is its symbol ("l/s"), Name its label ("Liters per second").</summary>
    public class FlowUnit
    {
        public string Value { get; set; }
        public string Name { get; set; }
    }

    public class PressureUnit
    {
        public string Value { get; set; }
        public string Name { get; set; }
    }

    public class TemperatureUnit
    {
        public string Value { get; set; }
        public string Name { get; set; }
    }
}
