using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils.Plugins;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Creates the families of an air handling unit of the plug-in (its AHU XML: a BelviLixAhu with its
    /// BelviLixAhuComponent components) and loads them into the project; keeps the unit's XML, and the
    /// ids of the instances that belong together, on the elements (extensible storage).
    /// </summary>
    public partial class CPluginAhuCreator
    {
        private const string ComponentIdsKey = "ComponentIds";
        private const string RelatedAhuIdKey = "RelatedAhuId";

        public CPluginAhuCreator(Application app, Document project, string templateFolder, string xmlData)
        {
            m_app = app;
            m_project = project;
            m_templateFolder = templateFolder;
            m_xmlData = xmlData;
        }

        /// <summary>
        /// The loaded family types: the unit's, then its components' (those with a geometry model each).
        /// Empty when the XML can't be read or a family could not be made (traced); nothing stays loaded then.
        /// </summary>
        public List<FamilySymbol> CreateFamilies()
        {
            List<FamilySymbol> familySymbols = new List<FamilySymbol>();
            if (!createFamilies(familySymbols))
            {
                familySymbols.Clear();
            }
            return familySymbols;
        }

        /// <summary>
        /// One CPluginAhuFamily per unit and component that has a geometry model, built by CFamilyCreator in
        /// one project transaction; each loaded family keeps its XML (getXmlData): the unit's family the
        /// whole XML, a component's family its element as a BelviLixAhuComponent.
        /// </summary>
        protected override bool createFamilies(List<FamilySymbol> familySymbols)
        {
            XPathNavigator root;
            CPluginAhu unit;
            try
            {
                root = new XPathDocument(new StringReader(m_xmlData)).CreateNavigator().SelectSingleNode("/*");
                unit = (CPluginAhu)new XmlSerializer(typeof(CPluginAhu), new[] { typeof(CPluginAhuComponent), typeof(CAhuConnection) }).Deserialize(root.ReadSubtree());
            }
            catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
            {
                StaticUtils.traceError(m_app, "CPluginAhuCreator::createFamilies: the AHU XML can't be read: " + ex.Message);
                return false;
            }
            List<CPluginAhuFamily> families = new List<CPluginAhuFamily>();
            List<string> xmlData = new List<string>();
            if (hasModel(unit))
            {
                families.Add(new CPluginAhuFamily(unit, root));
                xmlData.Add(m_xmlData);
            }
            XPathNodeIterator blocks = root.Select("Components");
            foreach (CPluginAhuComponent component in unit.components ?? new List<CPluginAhuComponent>())
            {
                blocks.MoveNext();
                if (hasModel(component))
                {
                    families.Add(new CPluginAhuFamily(component, blocks.Current.Clone()));
                    XElement block = XElement.Parse(blocks.Current.OuterXml);
                    block.Name = "BelviLixAhuComponent";
                    xmlData.Add(block.ToString());
                }
            }
            try
            {
                using (CFamilyCreator creator = new CFamilyCreator(m_app, m_project, m_templateFolder, "Consolas", 1.161))
                using (Transaction transaction = new Transaction(m_project, "Create AHU families"))
                {
                    transaction.Start();
                    for (int i = 0; i < families.Count; i++)
                    {
                        FamilySymbol symbol = creator.CreateFamily(families[i], transaction);
                        if (symbol == null)
                        {
                            transaction.RollBack();
                            return false;
                        }
                        setXmlData(symbol.Family, xmlData[i]);
                        familySymbols.Add(symbol);
                    }
                    transaction.Commit();
                }
            }
            finally
            {
                families.ForEach(f => f.Dispose());
            }
            return familySymbols.Count > 0;
        }

        private static bool hasModel(CPluginAhu unit)
        {
            return unit.gmModel != null && !String.IsNullOrEmpty(unit.gmModel.model);
        }

        private static void setXmlData(Element elem, string xml)
        {
            CMagiElementData data = new CMagiElementData(elem);
            if (data.isEmpty)
            {
                data.initBlank();
            }
            data.setValue(ElementDataField.MagiXML, xml);
            data.save();
        }

        /// <summary>
        /// The AHU XML kept for the element: an instance's own, else its family's; "" when there is none.
        /// </summary>
        public static string getXmlData(Element elem)
        {
            string xml = new CMagiElementData(elem).valueStr(ElementDataField.MagiXML);
            FamilyInstance instance = elem as FamilyInstance;
            if (String.IsNullOrEmpty(xml) && instance != null)
            {
                xml = new CMagiElementData(instance.Symbol.Family).valueStr(ElementDataField.MagiXML);
            }
            return xml;
        }

        /// <summary>
        /// Keeps the ids of the unit instance's component instances on it, in the caller's transaction.
        /// </summary>
        public static void setComponentIds(FamilyInstance ahuInstance, List<ElementId> componentIds)
        {
            setProperty(ahuInstance, ComponentIdsKey, String.Join(";", componentIds.Select(id => id.Value.ToString())));
        }

        /// <summary>
        /// Keeps the id of the unit instance that belongs with this one (e.g. the other half of a split
        /// unit) on it, in the caller's transaction.
        /// </summary>
        public static void setRelatedAhuId(FamilyInstance ahuInstance, ElementId relatedAhuId)
        {
            setProperty(ahuInstance, RelatedAhuIdKey, relatedAhuId.Value.ToString());
        }

        /// <summary>
        /// The instances kept with setRelatedAhuId and setComponentIds that are still in the document:
        /// relatedAhuId (left as it is when there is none) and componentIds (added to).
        /// </summary>
        public static void getRelatedInstanceIds(FamilyInstance ahuInstance, ref ElementId relatedAhuId, ref List<ElementId> componentIds)
        {
            IDictionary<string, string> properties = new CAhuExtStorage(ahuInstance).getFieldValue<IDictionary<string, string>>("properties");
            string value;
            foreach (ElementId id in existingIds(ahuInstance.Document, properties.TryGetValue(RelatedAhuIdKey, out value) ? value : ""))
            {
                relatedAhuId = id;
            }
            componentIds.AddRange(existingIds(ahuInstance.Document, properties.TryGetValue(ComponentIdsKey, out value) ? value : ""));
        }

        private static IEnumerable<ElementId> existingIds(Document doc, string ids)
        {
            return ids.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => new ElementId(long.Parse(id))).Where(id => doc.GetElement(id) != null);
        }

        /// <summary>
        /// Removes the documents kept on the element, in the caller's transaction.
        /// </summary>
        public static void clearDocuments(Element elem)
        {
            CAhuExtStorage storage = new CAhuExtStorage(elem);
            storage.setFieldValue<IDictionary<string, string>>("documents", new Dictionary<string, string>());
            storage.save();
        }

        /// <summary>
        /// Keeps a document of the unit (by its description: "type;content") on the element, in the
        /// caller's transaction.
        /// </summary>
        public static void addDocument(Element elem, string description, string type, string content)
        {
            CAhuExtStorage storage = new CAhuExtStorage(elem);
            IDictionary<string, string> documents = storage.getFieldValue<IDictionary<string, string>>("documents");
            documents[description] = type + ";" + content;
            storage.setFieldValue("documents", documents);
            storage.save();
        }

        private static void setProperty(Element elem, string key, string value)
        {
            CAhuExtStorage storage = new CAhuExtStorage(elem);
            IDictionary<string, string> properties = storage.getFieldValue<IDictionary<string, string>>("properties");
            properties[key] = value;
            storage.setFieldValue("properties", properties);
            storage.save();
        }
    }
}
