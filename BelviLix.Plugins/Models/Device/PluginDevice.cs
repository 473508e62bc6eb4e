using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Device
{
    using CustomerData = BelviLix.Plugins.Models.CustomerData.CustomerData;

    /// <summary>
    /// A device that the configurator selects for a place in a duct: the product (ID, ClassName) in the product
    /// database it comes with (DatabaseFileName, DictionaryFileName), and the data of the place (Properties).
    /// The platform part installs it.
    /// </summary>
    public class PluginDevice
    {
        public string ID { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string ProductCode { get; set; } = string.Empty;
        public string ClassName { get; set; } = string.Empty;
        public string DatabaseFileName { get; set; } = string.Empty;
        public string DictionaryFileName { get; set; } = string.Empty;
        public string UserCode { get; set; } = string.Empty;
        public string SystemID { get; set; } = string.Empty;
        public DeviceProperties Properties { get; set; } = new DeviceProperties();

        [XmlIgnore]
        public CustomerData CustomerData { get; set; }

        /// <summary>The platform's element that the device replaces (the picked duct or bend).</summary>
        [XmlIgnore]
        public object ReplaceableElement { get; set; }

        /// <summary>Installs the device in the drawing; the platform's device does it.</summary>
        public virtual bool Install()
        {
            return false;
        }

        public virtual string GetPlatform()
        {
            return string.Empty;
        }

        public virtual string GetPlatformVersion()
        {
            return string.Empty;
        }
    }

    /// <summary>Named values of a device (Shape_ID, Diameter_mm, AirFlow_ls, …), kept as invariant text.</summary>
    public class DeviceProperties : List<DeviceProperty>
    {
        public void SetPropertyValue(string name, object value)
        {
            string text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            DeviceProperty property = Find(p => p.Name == name);
            if (property == null)
                Add(new DeviceProperty { Name = name, Value = text });
            else
                property.Value = text;
        }

        /// <summary>The value converted to T; T's default when the device has no such value.</summary>
        public T GetPropertyValue<T>(string name)
        {
            DeviceProperty property = Find(p => p.Name == name);
            if (property == null || string.IsNullOrEmpty(property.Value))
                return default(T);
            return (T)System.Convert.ChangeType(property.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class DeviceProperty
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
    }
}
