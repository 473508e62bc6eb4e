using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace BelviLix.Plugins.QPD
{
    /// <summary>
    /// Reads a product database (QPD) held in a stream: the native stand-in's form (stubs/Native/Qbase.cs), one
    /// CQbProduct per product variant (its id the variant id, its first CQbSize the variant's size and Q-model
    /// parameters), the product family (series) they belong to in the attributes of the QPD element: familyId,
    /// productCode, partClass, description and geometryModelId.
    /// </summary>
    public static class QpdStreamReaders
    {
        public const string DescriptionValue = "description_short";
        public const string WeightValue = "weight";
        /// <summary>The product page; the family type's URL.</summary>
        public const string UrlValue = "URL";
        public const string ElectricalConnection = "ElectricalConnection";

        public static List<string> GetVariantIds(this MemoryStream qpd)
        {
            return Products(Load(qpd)).Select(product => (string)product.Attribute("id")).ToList();
        }

        public static string GetFamilyProductCodeAll(this MemoryStream qpd)
        {
            return (string)Load(qpd).Attribute("productCode") ?? string.Empty;
        }

        public static List<string> GetFamilyDescriptions(this MemoryStream qpd)
        {
            return Texts((string)Load(qpd).Attribute("description"));
        }

        /// <summary>The family's part class: the QPD's, else its first product's.</summary>
        public static string GetFamilyClassName(this MemoryStream qpd)
        {
            XElement root = Load(qpd);
            return (string)root.Attribute("partClass") ?? (string)Products(root).FirstOrDefault()?.Attribute("partClass") ?? string.Empty;
        }

        /// <summary>The family's Q-model (the CQmodel of its family record, familyId, else of its first product
        /// that has one) and its id; null when no product has one.</summary>
        public static MemoryStream GetFamilyModelStream(this MemoryStream qpd, out string modelId)
        {
            XElement root = Load(qpd);
            modelId = (string)root.Attribute("geometryModelId") ?? string.Empty;
            XElement model = Variant(root, (string)root.Attribute("familyId"))?.Element("CQmodel")
                          ?? Products(root).Select(product => product.Element("CQmodel")).FirstOrDefault(m => m != null);
            return model == null ? null : new MemoryStream(Encoding.UTF8.GetBytes(model.ToString()));
        }

        public static string GetVariantProductCodeAll(this MemoryStream qpd, string variantId)
        {
            return (string)Variant(qpd, variantId)?.Attribute("productCode") ?? string.Empty;
        }

        public static List<string> GetVariantDescriptions(this MemoryStream qpd, string variantId)
        {
            return Texts(GetValue(Variant(qpd, variantId), DescriptionValue));
        }

        /// <summary>The Q-model variable values of the variant: the params of its first size.</summary>
        public static string GetVariantGeometryModelParams(this MemoryStream qpd, string variantId)
        {
            return (string)Variant(qpd, variantId)?.Element("CQbSize")?.Attribute("params") ?? string.Empty;
        }

        /// <summary>The id of the first electrical connection of the family's first product; -1 for none.</summary>
        public static int GetFirstElectricalConnectionId(this MemoryStream qpd)
        {
            XElement connection = Products(Load(qpd)).SelectMany(product => product.Elements(ElectricalConnection)).FirstOrDefault();
            return connection == null ? -1 : (int)connection.Attribute("ConnId");
        }

        /// <summary>A new Q-model id made of the guid (32 upper-case hex digits).</summary>
        public static string ToQmdId(this Guid guid)
        {
            return guid.ToString("N").ToUpperInvariant();
        }

        /// <summary>The QPD element of the database in the stream.</summary>
        internal static XElement Load(MemoryStream qpd)
        {
            return XDocument.Load(new MemoryStream(qpd.ToArray())).Root;
        }

        /// <summary>A new stream of the database.</summary>
        internal static MemoryStream ToStream(XElement root)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(new XDocument(new XDeclaration("1.0", "utf-8", null), root).ToString()));
        }

        internal static IEnumerable<XElement> Products(XElement root)
        {
            return root.Elements("CQbProduct");
        }

        internal static XElement Variant(XElement root, string variantId)
        {
            return Products(root).FirstOrDefault(product => (string)product.Attribute("id") == variantId);
        }

        internal static string GetValue(XElement product, string name)
        {
            return (string)product?.Elements("CQbValue").FirstOrDefault(value => (string)value.Attribute("name") == name)?.Attribute("value") ?? string.Empty;
        }

        /// <summary>Sets the record value name of the product (a CQbValue before its sizes).</summary>
        internal static void SetValue(XElement product, string name, string value)
        {
            XElement item = product.Elements("CQbValue").FirstOrDefault(v => (string)v.Attribute("name") == name);
            if (item != null)
            {
                item.SetAttributeValue("value", value);
                return;
            }
            item = new XElement("CQbValue", new XAttribute("name", name), new XAttribute("value", value));
            XElement last = product.Elements("CQbValue").LastOrDefault();
            if (last != null) last.AddAfterSelf(item);
            else product.AddFirst(item);
        }

        private static List<string> Texts(string text)
        {
            return string.IsNullOrEmpty(text) ? new List<string>() : new List<string> { text };
        }

        private static XElement Variant(MemoryStream qpd, string variantId)
        {
            return Variant(Load(qpd), variantId);
        }
    }

    public static partial class QpdExtensions
    {
        /// <summary>The sizing mode of the family in the product database: its family record's (familyId, else its
        /// first product's); 0 when it gives none.</summary>
        public static short GetFamilySizingMode(MemoryStream qpd)
        {
            XElement root = QpdStreamReaders.Load(qpd);
            XElement family = QpdStreamReaders.Variant(root, (string)root.Attribute("familyId")) ?? QpdStreamReaders.Products(root).FirstOrDefault();
            return (short?)(int?)family?.Attribute("sizingMode") ?? 0;
        }
    }
}
