using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.Models.Piping;

namespace BelviLix.Plugins.QPD
{
    /// <summary>
    /// The product database (QPD) work of the product services, over the native stand-in's QPD form (see
    /// QpdStreamReaders): a temporary database per insert that the families are made from, the records of a
    /// configured product, and the combination of a valve's database with its actuator's. Other areas add
    /// their records in partial files (QPDManager.&lt;Area&gt;.cs).
    /// </summary>
    public partial class QPDManager
    {
        private const string EmptyDatabase = "<QPD dictionary=\"Magi\" version=\"1.0\"/>";

        private readonly string dictionaryFileName;
        private readonly string databaseFileName;

        /// <summary>The open database and the file it is kept in.</summary>
        private XElement database;
        private string databaseFile;
        private XElement fetchedRecord;

        public QPDManager()
        {
        }

        /// <summary>A manager of the database databaseFileName written against the dictionary dictionaryFileName.</summary>
        public QPDManager(string dictionaryFileName, string databaseFileName)
        {
            this.dictionaryFileName = dictionaryFileName;
            this.databaseFileName = databaseFileName;
        }

        #region Database of a product

        /// <summary>Opens the database given to the constructor; false when it can't be read or is not written
        /// against its dictionary.</summary>
        public bool OpenDatabase()
        {
            try
            {
                XElement ddq = XDocument.Load(dictionaryFileName).Root;
                XElement qpd = XDocument.Load(databaseFileName).Root;
                if (ddq.Name != "DDQ" || qpd.Name != "QPD" || (string)qpd.Attribute("dictionary") != (string)ddq.Attribute("name"))
                    return false;
                database = qpd;
                databaseFile = databaseFileName;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Fetches the record of the product id whose part class is classId (a part class id); false when
        /// the database has none.</summary>
        public bool FetchEqualRec(uint classId, string id)
        {
            fetchedRecord = database == null ? null : QpdStreamReaders.Products(database).FirstOrDefault(product =>
                (string)product.Attribute("id") == id && Welvidor.RevitCommonUtils.QpdUtils.partClassNameToId((string)product.Attribute("partClass")) == classId);
            return fetchedRecord != null;
        }

        /// <summary>The class id of the fetched record: its part class's three letters (CID) as a number, the first
        /// letter in the low byte; 0 when no record is fetched.</summary>
        public void GetClassId(ref uint classId)
        {
            if (fetchedRecord == null)
            {
                classId = 0;
                return;
            }
            classId = Welvidor.RevitCommonUtils.QpdUtils.partClassNameToId((string)fetchedRecord.Attribute("partClass")).ToQpdDictionaryClassId();
        }

        public bool CloseDatabase()
        {
            if (database == null)
                return false;
            database = null;
            fetchedRecord = null;
            return true;
        }

        #endregion Database of a product

        #region Temporary database

        /// <summary>Opens a new temporary database holding the pump's product database (empty when it has none).</summary>
        public bool OpenTempDb(ref Pump pump)
        {
            pump.QpdTempFileName = OpenTempDb(pump.QpdMemoryStream == null ? null : QpdStreamReaders.Load(pump.QpdMemoryStream));
            return true;
        }

        /// <summary>Opens a new empty temporary database for the hood's devices, written against the dictionary of
        /// the hood's own database when it has one.</summary>
        public bool OpenTempDb(ref Hood hood)
        {
            XElement root = hood.DatabaseExistent ? XDocument.Load(hood.DatabaseFileName).Root : null;
            hood.QpdTempFileName = OpenTempDb(root == null ? null : new XElement(root.Name, root.Attributes()));
            return true;
        }

        /// <summary>
        /// Writes the record of the pump's selected variant: the series' record values (e.g. its manufacturer), its
        /// id, product code and description, its weight and product page (URL), one size with its Q-model parameters, and the models of the pump series (the family
        /// record of the database, its familyId, else its first product) with the variant's parameters; the pump
        /// then holds the database.
        /// </summary>
        public void CreatePumpRecords(Pump pump)
        {
            PumpVariant variant = pump.GetSelectedVariant();
            XElement family = QpdStreamReaders.Variant(database, (string)database.Attribute("familyId")) ?? QpdStreamReaders.Products(database).FirstOrDefault();
            string partClass = (string)database.Attribute("partClass") ?? (string)family?.Attribute("partClass") ?? "hPumpType";

            var record = new XElement("CQbProduct",
                new XAttribute("id", variant.ID),
                new XAttribute("partClass", partClass),
                new XAttribute("name", variant.GetDescriptionAll()),
                new XAttribute("productCode", variant.ProductCodeAll ?? string.Empty));
            if (family?.Attribute("qmodelVersion") != null)
                record.Add(new XAttribute(family.Attribute("qmodelVersion")));
            if (family != null)
                record.Add(family.Elements("CQbValue").Select(value => new XElement(value)));
            QpdStreamReaders.SetValue(record, QpdStreamReaders.DescriptionValue, variant.GetDescriptionAll());
            QpdStreamReaders.SetValue(record, QpdStreamReaders.WeightValue, variant.Weight.ToString(CultureInfo.InvariantCulture));
            if (variant.WebLinks.Count > 0)
                QpdStreamReaders.SetValue(record, QpdStreamReaders.UrlValue, variant.GetWebLinkAll());

            var size = new XElement("CQbSize", new XAttribute("id", variant.ID), new XAttribute("productCode", variant.ProductCodeAll ?? string.Empty));
            XElement familySize = family?.Element("CQbSize");
            foreach (string dimension in new[] { "width", "height", "length", "diameter" })
                if (familySize?.Attribute(dimension) != null)
                    size.Add(new XAttribute(familySize.Attribute(dimension)));
            size.Add(new XAttribute("params", variant.GeometryModelParams ?? string.Empty));
            record.Add(size);

            if (family != null)
                record.Add(family.Elements().Where(item => item.Name != "CQbValue" && item.Name != "CQbSize").Select(item => new XElement(item)));
            SetModelVariables(record, ParseParams(variant.GeometryModelParams));

            QpdStreamReaders.Products(database).Where(product => (string)product.Attribute("id") == variant.ID).Remove();
            database.Add(record);
            pump.QpdMemoryStream = QpdStreamReaders.ToStream(database);
        }

        /// <summary>
        /// Copies the records of the hood modules' extract and supply devices from the hood's database into the
        /// temporary one, and gives the hood the Q-models of its (first module's) extract and supply devices.
        /// </summary>
        public void CopyHoodRecords(ref Hood hood)
        {
            XElement source = XDocument.Load(hood.DatabaseFileName).Root;
            var deviceIds = hood.HoodModules.SelectMany(module => new[] { module.ExtractDeviceId, module.SupplyDeviceId })
                                            .Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
            foreach (string id in deviceIds)
            {
                XElement product = QpdStreamReaders.Variant(source, id);
                if (product != null && QpdStreamReaders.Variant(database, id) == null)
                    database.Add(new XElement(product));
            }

            HoodModule first = hood.HoodModules.FirstOrDefault();
            hood.ExtractModelStream = ModelStream(QpdStreamReaders.Variant(database, first?.ExtractDeviceId));
            hood.SupplyModelStream = ModelStream(QpdStreamReaders.Variant(database, first?.SupplyDeviceId));
        }

        /// <summary>Writes the open temporary database to its file and closes it.</summary>
        public void CloseDB()
        {
            if (database == null)
                return;
            new XDocument(new XDeclaration("1.0", "utf-8", null), database).Save(databaseFile);
            database = null;
        }

        /// <summary>Deletes a temporary database file.</summary>
        public void DeleteDB(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                File.Delete(fileName);
        }

        private string OpenTempDb(XElement root)
        {
            string folder = Path.Combine(Path.GetTempPath(), "BelviLixQpd");
            Directory.CreateDirectory(folder);
            databaseFile = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".qpd");
            database = root ?? XElement.Parse(EmptyDatabase);
            new XDocument(new XDeclaration("1.0", "utf-8", null), database).Save(databaseFile);
            return databaseFile;
        }

        #endregion Temporary database

        #region Valve and actuator combination

        /// <summary>
        /// The product's database with every variant's id (and the family record's) set to its product code; the
        /// product's variants (and its selected one) take the same ids.
        /// </summary>
        public static MemoryStream SetFamilyAndVariantIdsWithProductCodeAll(DBCommon product)
        {
            XElement root = QpdStreamReaders.Load(product.QpdMemoryStream);

            var variants = product is Valve valve ? valve.Variants.Cast<ProductVariant>().ToList()
                         : product is Actuator actuator ? actuator.Variants.Cast<ProductVariant>().ToList()
                         : new List<ProductVariant>();
            string selectedId = product is Valve v ? v.GetSelectedVariant()?.ID : (product as Actuator)?.GetSelectedVariantId();

            foreach (XElement record in QpdStreamReaders.Products(root))
            {
                string id = (string)record.Attribute("id");
                string code = (string)record.Attribute("productCode");
                if (string.IsNullOrEmpty(code))
                    continue;
                record.SetAttributeValue("id", code);
                if ((string)root.Attribute("familyId") == id)
                    root.SetAttributeValue("familyId", code);
                foreach (XElement size in record.Elements("CQbSize").Where(s => (string)s.Attribute("id") == id))
                    size.SetAttributeValue("id", code);
                foreach (ProductVariant variant in variants.Where(item => item.ID == id))
                    variant.ID = code;
                if (id == selectedId)
                {
                    if (product is Valve selectedValve) selectedValve.SelectedVariantId = code;
                    if (product is Actuator selectedActuator) selectedActuator.SelectedVariantId = code;
                }
            }
            return QpdStreamReaders.ToStream(root);
        }

        /// <summary>The Q-model parameters of the variant (its size's "name=value;…"); false when the database has
        /// no such variant.</summary>
        public static bool GetGeometryModelParameters(MemoryStream qpd, string variantId, out Dictionary<string, string> parameters)
        {
            XElement record = QpdStreamReaders.Variant(QpdStreamReaders.Load(qpd), variantId);
            parameters = ParseParams((string)record?.Element("CQbSize")?.Attribute("params"));
            return record != null;
        }

        /// <summary>
        /// The target database with the source variant's Q-model parameters written to every target variant under
        /// the names the map gives (source name → target name): the sizes' parameters and the Q-models' variables.
        /// </summary>
        public static MemoryStream CopyGeometryModelParameterValues(Dictionary<string, string> map, MemoryStream source, string sourceId, MemoryStream target)
        {
            GetGeometryModelParameters(source, sourceId, out var sourceParams);
            var values = map.Where(pair => sourceParams.ContainsKey(pair.Key)).ToDictionary(pair => pair.Value, pair => sourceParams[pair.Key]);

            XElement root = QpdStreamReaders.Load(target);
            foreach (XElement record in QpdStreamReaders.Products(root))
            {
                foreach (XElement size in record.Elements("CQbSize"))
                {
                    var parameters = ParseParams((string)size.Attribute("params"));
                    foreach (var value in values)
                        parameters[value.Key] = value.Value;
                    size.SetAttributeValue("params", string.Join(";", parameters.Select(pair => pair.Key + "=" + pair.Value)));
                }
                SetModelVariables(record, values);
            }
            return QpdStreamReaders.ToStream(root);
        }

        /// <summary>The database with the Q-model given as every variant's model (in place of its own) under the
        /// new model id.</summary>
        public static MemoryStream SetGeometryModelToFamily(MemoryStream model, MemoryStream qpd, string modelId)
        {
            XElement qmodel = XDocument.Load(new MemoryStream(model.ToArray())).Root;
            XElement root = QpdStreamReaders.Load(qpd);
            root.SetAttributeValue("geometryModelId", modelId);
            foreach (XElement record in QpdStreamReaders.Products(root))
            {
                record.Elements("CQmodel").Remove();
                record.Elements("CGmModel").Remove();
                record.Add(new XElement(qmodel));
            }
            return QpdStreamReaders.ToStream(root);
        }

        /// <summary>
        /// The target database whose electrical connection targetConnectionId (a new one when the variants have
        /// none) takes the data of the source variant's first electrical connection.
        /// </summary>
        public static MemoryStream CopyElectricalConnectorData(MemoryStream source, string sourceId, MemoryStream target, int targetConnectionId)
        {
            XElement sourceConnection = QpdStreamReaders.Variant(QpdStreamReaders.Load(source), sourceId)?.Element(QpdStreamReaders.ElectricalConnection);
            XElement root = QpdStreamReaders.Load(target);
            if (sourceConnection == null)
                return QpdStreamReaders.ToStream(root);

            int connectionId = targetConnectionId >= 0 ? targetConnectionId : 1;
            foreach (XElement record in QpdStreamReaders.Products(root))
            {
                XElement connection = record.Elements(QpdStreamReaders.ElectricalConnection).FirstOrDefault(c => (int)c.Attribute("ConnId") == connectionId);
                if (connection == null)
                {
                    connection = new XElement(QpdStreamReaders.ElectricalConnection, new XAttribute("ConnId", connectionId));
                    record.Add(connection);
                }
                foreach (XAttribute attribute in sourceConnection.Attributes().Where(a => a.Name != "ConnId"))
                    connection.SetAttributeValue(attribute.Name, attribute.Value);
            }
            return QpdStreamReaders.ToStream(root);
        }

        /// <summary>The target database whose every variant weighs the source variant's weight more.</summary>
        public static MemoryStream CombineWeights(MemoryStream source, string sourceId, MemoryStream target)
        {
            double added = Number(QpdStreamReaders.GetValue(QpdStreamReaders.Variant(QpdStreamReaders.Load(source), sourceId), QpdStreamReaders.WeightValue));
            XElement root = QpdStreamReaders.Load(target);
            foreach (XElement record in QpdStreamReaders.Products(root))
            {
                double weight = Number(QpdStreamReaders.GetValue(record, QpdStreamReaders.WeightValue)) + added;
                QpdStreamReaders.SetValue(record, QpdStreamReaders.WeightValue, weight.ToString(CultureInfo.InvariantCulture));
            }
            return QpdStreamReaders.ToStream(root);
        }

        /// <summary>The target database whose family and variant product codes (and their sizes') are joined with
        /// the source's: "valve+actuator".</summary>
        public static MemoryStream CombineProductCodes(MemoryStream source, string sourceId, MemoryStream target)
        {
            XElement sourceRoot = QpdStreamReaders.Load(source);
            string variantCode = (string)QpdStreamReaders.Variant(sourceRoot, sourceId)?.Attribute("productCode") ?? string.Empty;
            string familyCode = (string)sourceRoot.Attribute("productCode") ?? variantCode;

            XElement root = QpdStreamReaders.Load(target);
            if (root.Attribute("productCode") != null)
                root.SetAttributeValue("productCode", Join((string)root.Attribute("productCode"), familyCode));
            foreach (XElement record in QpdStreamReaders.Products(root))
            {
                record.SetAttributeValue("productCode", Join((string)record.Attribute("productCode"), variantCode));
                foreach (XElement size in record.Elements("CQbSize"))
                    size.SetAttributeValue("productCode", Join((string)size.Attribute("productCode"), variantCode));
            }
            return QpdStreamReaders.ToStream(root);
        }

        /// <summary>The target database whose family description is followed by the source family's.</summary>
        public static MemoryStream CombineFamilyDescriptions(MemoryStream source, MemoryStream target)
        {
            string added = string.Join(" ", source.GetFamilyDescriptions());
            XElement root = QpdStreamReaders.Load(target);
            string description = (string)root.Attribute("description") ?? string.Empty;
            if (!string.IsNullOrEmpty(added))
                root.SetAttributeValue("description", string.IsNullOrEmpty(description) ? added : description + ", " + added);
            return QpdStreamReaders.ToStream(root);
        }

        /// <summary>
        /// Fits the product's database to the BelviLix add-in version: a Q-model newer than the add-in reads
        /// (version 1 before 2025, 2 from 2025 on) is left out. False when the product has no database or the
        /// database holds no product.
        /// </summary>
        public static bool FixDbForMcApi(int belviLixVersion, DBCommon product)
        {
            if (product?.QpdMemoryStream == null)
                return false;
            XElement root = QpdStreamReaders.Load(product.QpdMemoryStream);
            if (!QpdStreamReaders.Products(root).Any())
                return false;

            int maxQmodelVersion = belviLixVersion >= 2025 ? 2 : 1;
            foreach (XElement record in QpdStreamReaders.Products(root).Where(r => (int?)r.Attribute("qmodelVersion") > maxQmodelVersion))
                record.Elements("CQmodel").Remove();
            product.QpdMemoryStream = QpdStreamReaders.ToStream(root);
            return true;
        }

        #endregion Valve and actuator combination

        #region Helpers

        /// <summary>"name=value;…" as a dictionary (in order); empty for none.</summary>
        internal static Dictionary<string, string> ParseParams(string parameters)
        {
            var result = new Dictionary<string, string>();
            foreach (string item in (parameters ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = item.IndexOf('=');
                if (equals > 0)
                    result[item.Substring(0, equals).Trim()] = item.Substring(equals + 1).Trim();
            }
            return result;
        }

        /// <summary>Sets the values of the record's Q-model variables named in values.</summary>
        private static void SetModelVariables(XElement record, Dictionary<string, string> values)
        {
            foreach (XElement variable in record.Descendants("CQmrVariable"))
                if (values.TryGetValue((string)variable.Attribute("name") ?? string.Empty, out string value))
                    variable.SetAttributeValue("value", value);
        }

        private static MemoryStream ModelStream(XElement record)
        {
            XElement model = record?.Element("CQmodel");
            return model == null ? null : new MemoryStream(System.Text.Encoding.UTF8.GetBytes(model.ToString()));
        }

        private static double Number(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;
        }

        private static string Join(string code, string added)
        {
            return string.IsNullOrEmpty(added) ? code : code + "+" + added;
        }

        #endregion Helpers
    }
}
