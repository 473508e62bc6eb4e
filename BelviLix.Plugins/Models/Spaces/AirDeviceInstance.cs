using System.Collections.Generic;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>An air device in a space with its own airflow (l/s) and pressure drop (Pa).</summary>
    public class AirDeviceInstance : ProductInstance
    {
        public float AirFlow { get; set; }
        public float PressureDrop { get; set; }
        public bool LockDp { get; set; }
        public List<KeyValueItem> AdditionalProperties { get; set; } = new List<KeyValueItem>();
    }

    /// <summary>A climate beam in a space with its powers (W) and the pipe systems of its coils.</summary>
    public class ClimateBeamInstance : AirDeviceInstance
    {
        public double HeatingPower { get; set; }
        public double CoolingPower { get; set; }
        public BelviLixProjectSystem HeatingSystem { get; set; }
        public BelviLixProjectSystem HeatingRetSystem { get; set; }
        public BelviLixProjectSystem CoolingSystem { get; set; }
        public BelviLixProjectSystem CoolinRetSystem { get; set; }
    }
}
