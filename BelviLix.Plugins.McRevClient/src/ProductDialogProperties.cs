/*
 * XmlSerializer shape for a list of ProductProperty items under a named root and array element;
 * the constructor starts ItemSet empty, not null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelviLix.Plugins.McRevClient
{
    [XmlRoot("MCREVAPIProductProperties")]
    public class ProductDialogProperties
    {
        [XmlArray("MCREVAPIProductPropertiesItemArray")]
        [XmlArrayItem(typeof(ProductProperty), ElementName = "MCREVAPIProductPropertiesItem")]
        public List<ProductProperty> ItemSet { get; set; }

        public ProductDialogProperties()
        {
            ItemSet = new List<ProductProperty>();
        }
    }
}
