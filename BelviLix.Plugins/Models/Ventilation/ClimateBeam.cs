using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>A heating/cooling ceiling unit (chilled beam); its variants are ClimateBeamVariants.</summary>
    [XmlInclude(typeof(FanCoil))]
    public class ClimateBeam : AirDevice
    {
    }

    /// <summary>A fan coil unit: a climate beam with a drainage connection.</summary>
    public class FanCoil : ClimateBeam
    {
    }
}
