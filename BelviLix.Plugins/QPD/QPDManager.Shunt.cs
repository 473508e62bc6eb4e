using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace BelviLix.Plugins.QPD
{
    /// <summary>
    /// The shunt's records in the temporary product database: the shunt station the configurator chose, from the
    /// product database it gave with the shunt, under the configured product code.
    /// </summary>
    public partial class QPDManager
    {
        /// <summary>Opens a new empty temporary database written against the dictionary of the shunt's product
        /// database (the content the shunt keeps).</summary>
        public bool OpenTempDb(ref Models.Shunt.Shunt shunt)
        {
            XElement root = XElement.Parse(shunt.Qpd);
            shunt.QpdTempFileName = OpenTempDb(new XElement(root.Name, root.Attributes()));
            return true;
        }

        /// <summary>
        /// Writes the record of the shunt's product (its id, with its sizes and models) from the shunt's product
        /// database, with the configured product code (the record's and its sizes'), description and sizing mode.
        /// </summary>
        public void CreateShuntRecords(Models.Shunt.Shunt shunt)
        {
            XElement product = QpdStreamReaders.Variant(XElement.Parse(shunt.Qpd), shunt.ProductId)
                ?? throw new InvalidOperationException($"The shunt {shunt.ProductId} is not in its product database {shunt.QpdFileName}.");
            var record = new XElement(product);
            if (!string.IsNullOrEmpty(shunt.ProductCode))
            {
                record.SetAttributeValue("productCode", shunt.ProductCode);
                foreach (XElement size in record.Elements("CQbSize"))
                    size.SetAttributeValue("productCode", shunt.ProductCode);
            }
            if (!string.IsNullOrEmpty(shunt.Description))
            {
                record.SetAttributeValue("name", shunt.Description);
                QpdStreamReaders.SetValue(record, QpdStreamReaders.DescriptionValue, shunt.Description);
            }
            record.SetAttributeValue("sizingMode", shunt.SizingMode.ToString(CultureInfo.InvariantCulture));

            QpdStreamReaders.Products(database).Where(item => (string)item.Attribute("id") == shunt.ProductId).Remove();
            database.Add(record);
        }

        /// <summary>The shunt takes the temporary database as its product database stream.</summary>
        public void SetDatabaseStream(ref Models.Shunt.Shunt shunt)
        {
            shunt.QpdMemoryStream = QpdStreamReaders.ToStream(database);
        }
    }
}
