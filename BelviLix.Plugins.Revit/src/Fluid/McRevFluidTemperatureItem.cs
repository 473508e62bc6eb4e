/*
 * XML-mapped record of one temperature point of a fluid, holding temperature, specific heat
 * capacity, density and dynamic viscosity as attributes. Some attribute names differ from the
 * property names, such as Specificheat and Viscosity.
 */
using System.Xml.Serialization;

namespace BelviLix.Plugins.Revit.Fluid
{
    [XmlRoot(ElementName = "CRevFluidTemperatureItem")]
    public class McRevFluidTemperatureItem
    {
        public McRevFluidTemperatureItem() { }
        public McRevFluidTemperatureItem(double temperature, double specificheat, double density, double dynviscosity) { }

        [XmlAttribute(AttributeName = "Temperature")]
        public double Temperature { get; set; }

        [XmlAttribute(AttributeName = "Specificheat")]
        public double SpecificHeatCapacity { get; set; }

        [XmlAttribute(AttributeName = "Density")]
        public double Density { get; set; }

        [XmlAttribute(AttributeName = "Viscosity")]
        public double DynViscosity { get; set; }
    }
}
