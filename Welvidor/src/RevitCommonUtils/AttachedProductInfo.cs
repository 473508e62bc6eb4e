/*
 * Describes a product list as XML for XmlSerializer. CAttahedProducts becomes the AttachedProducts
 * root with App and Form attributes, and each CAttahedProduct in its list becomes a Product child
 * with Id, PcId and ProductId attributes. Every property is a plain get/set over its backing
 * field, with no checks.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    [XmlRoot("AttachedProducts")]
    public class CAttahedProducts
    {
        private string m_application;
        private string m_format;
        private List<CAttahedProduct> m_attachedProducts;

        /// <summary>
        /// New instances start with App "MRV" and Form "201". The serializer builds objects through
        /// this constructor, so these values remain unless the XML being read carries its own App
        /// or Form attribute.
        /// </summary>
        public CAttahedProducts()
        {
            application = "MRV";
            format = "201";
        }

        [XmlAttribute(AttributeName = "App")]
        public string application
        {
            get { return this.m_application; }
            set { this.m_application = value; }
        }

        [XmlAttribute(AttributeName = "Form")]
        public string format
        {
            get { return this.m_format; }
            set { this.m_format = value; }
        }

        [XmlElement(ElementName = "Product")]
        public List<CAttahedProduct> attachedProducts
        {
            get { return this.m_attachedProducts; }
            set { this.m_attachedProducts = value; }
        }
    }

    public class CAttahedProduct
    {
        private int m_id;
        private int m_pcId;
        private string m_productId;

        [XmlAttribute(AttributeName = "Id")]
        public int id
        {
            get { return this.m_id; }
            set { this.m_id = value; }
        }

        [XmlAttribute(AttributeName = "PcId")]
        public int pcId
        {
            get { return this.m_pcId; }
            set { this.m_pcId = value; }
        }

        [XmlAttribute(AttributeName = "ProductId")]
        public string productId
        {
            get { return this.m_productId; }
            set { this.m_productId = value; }
        }
    }
}
