using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// One property of a unit, component or connection as the configurator writes it:
    /// &lt;prop id="" d="" v="" u="" visibility=""/&gt;.
    /// </summary>
    public class ModelProperty
    {
        [XmlAttribute("id")]
        public string ID { get; set; }

        [XmlAttribute("d")]
        public string Description { get; set; }

        [XmlAttribute("v")]
        public string Value { get; set; }

        [XmlAttribute("u")]
        public string Unit { get; set; }

        [XmlAttribute("visibility")]
        public string Visibility { get; set; }

        /// <summary>
        /// The value in invariant culture; a number that does not parse gives 0.
        /// </summary>
        public T GetValue<T>()
        {
            if (typeof(T) == typeof(string))
                return (T)(object)(Value ?? string.Empty);
            if (typeof(T) == typeof(double))
            {
                double.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var number);
                return (T)(object)number;
            }
            return (T)Convert.ChangeType(Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ModelProperties : List<ModelProperty>
    {
        public ModelProperty GetProperty(string id) => Find(p => p.ID == id);

        /// <summary>
        /// A property is shown unless it says visibility="false"; a missing property is not shown.
        /// </summary>
        public bool GetVisibility(string id)
        {
            var property = GetProperty(id);
            return property != null && !string.Equals(property.Visibility, "false", StringComparison.OrdinalIgnoreCase);
        }

        public void SetPropertyValue(string id, string description, double value, string unit)
        {
            var property = GetProperty(id);
            if (property == null)
            {
                property = new ModelProperty { ID = id, Description = description, Unit = unit, Visibility = "true" };
                Add(property);
            }
            property.Value = value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A document of a unit: &lt;Document d="" documenttype=""&gt;content&lt;/Document&gt;.
    /// </summary>
    public class DocumentProperty
    {
        [XmlAttribute("d")]
        public string Description { get; set; }

        [XmlAttribute("documenttype")]
        public string Type { get; set; }

        [XmlText]
        public string Content { get; set; }
    }

    public class DocumentProperties : List<DocumentProperty>
    {
    }
}
