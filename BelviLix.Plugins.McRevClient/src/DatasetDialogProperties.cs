using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelviLix.Plugins.McRevClient
{
    /// <summary>
    /// This is used in Creating CRevDatasetAttribites in call "AddProductToDataset"
    /// </summary>
    [XmlRoot("CRevDatasetAttributeProductData")]
    public class DatasetDialogProperties
    {
        /// <summary>
        /// List of Attributes
        /// </summary>
        [XmlArray("CRevDatasetAttributeItemArray")]
        [XmlArrayItem(typeof(DatasetDialogProperty), ElementName="CRevDatasetAttributeItem")]
        public List<DatasetDialogProperty> ItemSet { get; set; }

        /// <summary>
        /// Constructor.
        /// Initializes the ItemSet
        /// </summary>
        public DatasetDialogProperties()
        {
            // The list starts empty rather than null, so callers can add items straight away and
            // an empty set still serializes as an empty array element.
            ItemSet = new List<DatasetDialogProperty>();
        }
    }
}
