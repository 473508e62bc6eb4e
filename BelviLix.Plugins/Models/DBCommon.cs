using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// What every product of the product database (QPD) has: its id and class, codes, descriptions, 2D symbols and the
    /// database itself. The configurator's selection names the database file (QpdFileName); the application makes the
    /// name a full path under the session folder, and QpdMemoryStream reads it from there.
    /// </summary>
    public class DBCommon
    {
        private MemoryStream qpdMemoryStream;

        public string ID { get; set; }
        /// <summary>Part class id: three ASCII letters, the first in the low byte (0x444541 = "AED").</summary>
        public uint ClassId { get; set; }
        public string ProductCodeAll { get; set; }
        public string DeviceType { get; set; }
        public string NationalCode { get; set; }
        public List<string> Descriptions { get; set; } = new List<string>();
        public List<string> WebLinks { get; set; } = new List<string>();
        /// <summary>The five product variables QPDPRODUCTVAR1…5.</summary>
        public List<string> ProductVariables { get; set; } = new List<string> { "", "", "", "", "" };
        public Symbol2D Symbol2D { get; set; } = new Symbol2D();
        public Symbol2D AdditionalSymbol2D { get; set; } = new Symbol2D();
        /// <summary>How the product family is sized; -1 = as the database says.</summary>
        public short SizingMode { get; set; } = -1;
        public string QpdFileName { get; set; }

        [XmlIgnore]
        public MemoryStream QpdMemoryStream
        {
            get
            {
                if (qpdMemoryStream == null && !string.IsNullOrEmpty(QpdFileName) && File.Exists(QpdFileName))
                    qpdMemoryStream = new MemoryStream(File.ReadAllBytes(QpdFileName));
                return qpdMemoryStream;
            }
            set { qpdMemoryStream = value; }
        }

        public string GetDescriptionAll()
        {
            return string.Join(" ", Descriptions);
        }

        public string GetWebLinkAll()
        {
            return string.Join(" ", WebLinks);
        }
    }

    /// <summary>A 2D symbol of a product: its id, and the family file of a series that is downloaded for it.</summary>
    public class Symbol2D
    {
        public string Id { get; set; } = string.Empty;
        public string RfaFilename { get; set; } = string.Empty;
        public string SeriesId { get; set; } = string.Empty;
    }
}
