using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// The plug-in's XML serialization (010's CXmlSerializeUtils) under the name the plug-in uses, with the forms it
    /// calls beside the two-argument ones.
    /// </summary>
    public class XmlSerializeUtils : CXmlSerializeUtils
    {
        public static string SerializeObject<T>(T obj)
        {
            return SerializeObject(obj, null);
        }

        public static T DeserializeObject<T>(string xmlContent)
        {
            return DeserializeObject<T>(xmlContent, null);
        }

        /// <summary>False, and the type's default, when the text is no XML of the type.</summary>
        public static bool TryDeserialize<T>(string xmlContent, Type[] extraTypes, out T result)
        {
            try
            {
                result = DeserializeObject<T>(xmlContent, extraTypes);
                return result != null;
            }
            catch (InvalidOperationException)
            {
                result = default(T);
                return false;
            }
        }

        /// <summary>Reads XML text as it is (the declaration may say UTF-16, as .NET strings write it).</summary>
        public static T DeserializeObjectUnicode<T>(string xmlContent)
        {
            using (var reader = new StringReader(xmlContent))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
