/*
 * XML-mapped description of one fluid. Its id, name, description and a numeric fluid type are
 * attributes, and its temperature points are repeated Temperatures elements. The heat capacity
 * lookup matches fluids by Name and reads specific heat from these points.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit.Fluid
{
    [XmlRoot(ElementName = "FluidType")]
    public class McRevFluidType
    {
        [XmlElement(ElementName = "Temperatures")]
        public List<McRevFluidTemperatureItem> Temperatures;

        public McRevFluidType() { }
        public McRevFluidType(int id, string name, string descr) { }

        [XmlAttribute(AttributeName = "Id")]
        public int Id { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "Descr")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "FluidType")]
        public int FluidType { get; set; }
    }
}
