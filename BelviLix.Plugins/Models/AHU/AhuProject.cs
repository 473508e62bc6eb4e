using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// The units of one dimensioning project. The selection file the dimensioning software leaves is
    /// this project in the plug-in's model XML: &lt;AhuProject&gt;&lt;ID/&gt;&lt;Ahu xsi:type="BelviLixAhu"&gt;…
    /// </summary>
    public class AhuProject
    {
        public AhuProject()
        {
            ID = string.Empty;
            Ahus = new List<PluginAhu>();
        }

        public string ID { get; set; }

        [XmlElement("Ahu")]
        public List<PluginAhu> Ahus { get; set; }

        public static List<Type> GetKnownTypes()
        {
            var knownTypes = PluginAhu.GetKnownTypes();
            knownTypes.Add(typeof(AhuProject));
            return knownTypes;
        }

        /// <summary>
        /// Reads a project with its units and their components; the unit classes of the platform are
        /// given as known types.
        /// </summary>
        public static AhuProject DeserializeAhusAndComponents(string xmlData, List<Type> knownTypes)
        {
            var serializer = new XmlSerializer(typeof(AhuProject), knownTypes.Where(t => t != typeof(AhuProject)).Distinct().ToArray());
            using (var reader = new StringReader(xmlData))
            {
                return (AhuProject)serializer.Deserialize(reader);
            }
        }
    }
}
