using System.Xml.Serialization;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>A climate beam variant: powers (W), the pipe systems of its coils and their dimension data.</summary>
    [XmlInclude(typeof(FanCoilVariant))]
    public class ClimateBeamVariant : AirDeviceVariant
    {
        public double HeatingPower { get; set; }
        public double CoolingPower { get; set; }
        public BelviLixProjectSystem HeatingSupplySystem { get; set; }
        public BelviLixProjectSystem HeatingReturnSystem { get; set; }
        public BelviLixProjectSystem CoolingSupplySystem { get; set; }
        public BelviLixProjectSystem CoolingReturnSystem { get; set; }
        public string DrainageSystemId { get; set; }
        /// <summary>Coil connection sizes; null when the unit has no heating (cooling) coil.</summary>
        public DeviceDimData HeatingDeviceDimData { get; set; }
        public DeviceDimData CoolingDeviceDimData { get; set; }
    }

    public class FanCoilVariant : ClimateBeamVariant
    {
    }
}
