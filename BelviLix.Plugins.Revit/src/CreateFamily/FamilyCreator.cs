/*
 * Defines the shape of an XML payload for XmlSerializer: a CreateFamily record whose child
 * elements carry a class name, a product id, two file references, a template folder, model
 * parameters and an output file name. Each nested type wraps a single string, so that value sits
 * in its own child element.
 */
using Autodesk.Revit.DB;
using System.Xml;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Revit.CreateFamily
{
    /// <summary>
    /// Provides functionality to create Revit component.
    /// </summary>
    [XmlType("CreateFamily")]
    public class CreateFamily
    {
        [XmlElement("QPDClass")]
        public QpdClass QpdClass { get; set; }
        [XmlElement("ProductID")]
        public string ProductId { get; set; }
        [XmlElement("QPD")]
        public QpdFile QpdFile { get; set; }
        [XmlElement("DDQ")]
        public DdqFile DdqFile { get; set; }
        [XmlElement("TemplateFolder")]
        public string TemplateFolder { get; set; }
        [XmlElement("QModelParams")]
        public string QmodelParams { get; set; }
        [XmlElement("RfaName")]
        public string RfaName { get; set; }
    }

    public class QpdClass
    {
        [XmlElement("Name")]
        public string Name { get; set; }
    }

    public class QpdFile
    {
        /// <summary>
        /// Both file wrappers map to a child element named Filename, so QPD and DDQ entries differ
        /// only by their parent element.
        /// </summary>
        [XmlElement("Filename")]
        public string FileName { get; set; }
    }

    public class DdqFile
    {
        [XmlElement("Filename")]
        public string FileName { get; set; }
    }
}
