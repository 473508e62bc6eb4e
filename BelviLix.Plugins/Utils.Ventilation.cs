using System;
using BelviLix.Plugins.Models.Ventilation;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins
{
    public partial class Utils
    {
        /// <summary>The device (climate beam, fan coil, silencer keep their kind) as the plug-in's model XML, as stored on its family.</summary>
        public static string SerializeProductToXml(AirDevice product)
        {
            return CXmlSerializeUtils.SerializeObject<AirDevice>(product, null);
        }

        /// <summary>The device stored by SerializeProductToXml; null when the XML is not an air device.</summary>
        public static AirDevice DeserializeToProduct(string xml)
        {
            try
            {
                return CXmlSerializeUtils.DeserializeObject<AirDevice>(xml, null);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
