using System;
using BelviLix.Plugins.Models.Ventilation;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Pipe system kinds of the plug-in and the product XML that is stored on the air device families.
    /// </summary>
    public static class Utils
    {
        public enum PipeSystemType
        {
            Undefined,
            Undefined_PST,
            HydronicWater,
            HeatingHydronic,
            ChilledWater,
            Supply,
            ONEPIPESYSTEM,
            TWOPIPESYSTEM,
            FOURPIPESYSTEM,
            FOURPIPECOAXIALSYSTEM
        }

        /// <summary>The device (climate beam, fan coil, silencer keep their kind) as the plug-in's model XML.</summary>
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
