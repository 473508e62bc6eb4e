/*
 * Describes one product property as four XML attributes: name, value, unit and a type from
 * ProductPropertyTypeEnum. Every string starts empty and Type starts NotDefined, so a property
 * built without arguments still serializes with all four attributes present.
 */
using System.Xml.Serialization;

namespace BelviLix.Plugins.McRevClient
{
    public enum ProductPropertyTypeEnum
    {
        NotDefined,
        Flow,
        Power,
        PowerCooling,
        PressureDrop,
        PressureDropCooling,
        SystemTypeHeatingSupply,
        SystemTypeHeatingReturn,
        SystemTypeCoolingSupply,
        SystemTypeCoolingReturn,
        RoomTemperature,
        DesignHeatingLoad,
        ConnectionSize,
        FlowMinimum,
        FlowBoost
    }

    public class ProductProperty
    {
        [XmlAttribute("Name")]
        public string Name { get; set; } = string.Empty;

        [XmlAttribute("Value")]
        public string Value { get; set; } = string.Empty;

        [XmlAttribute("Unit")]
        public string Unit { get; set; } = string.Empty;

        [XmlAttribute("Type")]
        public ProductPropertyTypeEnum Type { get; set; } = ProductPropertyTypeEnum.NotDefined;
        

        public ProductProperty()
        {
        }

        /// <summary>
        /// Leaves Name and Unit empty; only the type and value are set.
        /// </summary>
        public ProductProperty(ProductPropertyTypeEnum type, string value)
        {
            Type = type;
            Value = value;
        }
    }
}
