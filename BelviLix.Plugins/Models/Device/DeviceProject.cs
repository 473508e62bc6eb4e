using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Device
{
    /// <summary>The devices handed to the configurator and back; its selection file is this class in XML.</summary>
    public class DeviceProject
    {
        public string ID { get; set; } = string.Empty;
        public List<PluginDevice> Devices { get; set; } = new List<PluginDevice>();

        /// <summary>Reads a selection file's text; knownTypes are the platform's device classes it may hold.</summary>
        public static DeviceProject DeserializeDevices(string xml, List<Type> knownTypes)
        {
            var serializer = new XmlSerializer(typeof(DeviceProject), knownTypes.Where(t => t != typeof(DeviceProject)).ToArray());
            using (var reader = new StringReader(xml))
            {
                return (DeviceProject)serializer.Deserialize(reader);
            }
        }
    }
}
