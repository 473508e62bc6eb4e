using System.Xml.Serialization;

namespace BelviLix.Plugins.MainPart
{
    /// <summary>
    /// The unit's static geometry: base64 text of the model with its node count,
    /// &lt;GmModel nNodes="3"&gt;text&lt;/GmModel&gt;.
    /// </summary>
    public class GmModel
    {
        [XmlAttribute("nNodes")]
        public int nNodes { get; set; }

        [XmlText]
        public string Model { get; set; }
    }
}
