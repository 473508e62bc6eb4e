/*
 * Reads and writes a fixed set of product properties for a Revit family, family symbol or element
 * type. Values live either in element parameters (the legacy format) or in an extensible-storage
 * record plus a named settings store. Every read goes through readValue, which consults a
 * per-instance string cache and then picks parameters or extensible storage for the property.
 * Every write goes through setValue, which first migrates legacy data to extensible storage when
 * needed and updates the cache only when the write succeeds. commitOnChange decides whether each
 * write opens and commits its own Transaction or relies on one the caller already has open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Welvidor.RevitAPI;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitAPI.Parameter;

namespace Welvidor.RevitCommonUtils
{
    public partial class CMagiProductData
    {
        /// <summary>
        /// When true, each write starts, commits or rolls back its own Transaction. When false,
        /// writes run inside whatever transaction the caller has open, since Revit rejects model
        /// changes made outside one.
        /// </summary>
        private bool m_commitOnChange;

        /// <summary>
        /// The Family or ElementType host. It stays null when the object was built from a
        /// FamilySymbol alone.
        /// </summary>
        private Element m_elem;

        /// <summary>
        /// The FamilySymbol host, the symbol passed with a Family, or a symbol that familySymbol
        /// looks up lazily for a Family host.
        /// </summary>
        private FamilySymbol m_fSymbol;

        /// <summary>
        /// The extensible-storage record of the host. When it is empty, the data is treated as
        /// legacy and property values come from parameters instead.
        /// </summary>
        private CMagiElementData m_extsData;

        /// <summary>
        /// The named string settings store. It holds only AttachmentsXML, LinkedSizesXML and
        /// DatasetHeaderRecordData, under the names from getSettingsPropertyName.
        /// </summary>
        private CFamilySettings m_famSettings;

        private ProductDataHostType m_hostType;

        /// <summary>
        /// Holds the string form of each property once it has been read or successfully written, so
        /// later reads skip Revit. Only reset clears it, so changes made to the element elsewhere
        /// are not seen until then.
        /// </summary>
        private readonly Dictionary<MagiProductProperty, object> m_dataCache;

        /// <summary>
        /// The parsed Qpd data, built lazily by readQData. The qpdHex setter and reset drop it.
        /// </summary>
        private CQbDataConverter m_qData;

        /// <summary>
        /// Caches IsFamilyDocument of the host's document after the first query.
        /// </summary>
        private bool? m_isFamilyDocument;

        /// <summary>
        /// Builds the object for a non-symbol element type; parameters and storage are then read
        /// from this element itself. The cache is created before validation, and the checks reject
        /// null, deleted, or FamilySymbol-typed arguments.
        /// </summary>
        public CMagiProductData(ElementType eType)
        {
            m_elem = eType;
            m_dataCache = new Dictionary<MagiProductProperty, object>();
            if (m_elem == null)
            {
                throw new ArgumentNullException(nameof(eType));
            }
            if (!m_elem.IsValidObject)
            {
                throw new InvalidOperationException("Element type is not a valid.");
            }
            // This test holds when the runtime type is FamilySymbol or any subclass of it.
            if (typeof(FamilySymbol).IsAssignableFrom(eType.GetType()))
            {
                throw new ArgumentException("Invalid constructor overload for FamilySymbol.", nameof(eType));
            }

            // New instances never commit on their own until a caller sets commitOnChange.
            commitOnChange = false;
            m_extsData = new CMagiElementData(m_elem);
            m_famSettings = new CFamilySettings(m_elem);
            m_hostType = ProductDataHostType.ElementType;
        }

        /// <summary>
        /// Builds the object for a family symbol. m_elem stays null here, so isFamilyDocument,
        /// clear and getParameterSourceElement fall back to m_fSymbol.
        /// </summary>
        public CMagiProductData(FamilySymbol fs)
        {
            m_fSymbol = fs;
            m_dataCache = new Dictionary<MagiProductProperty, object>();
            if (m_fSymbol == null)
            {
                throw new ArgumentNullException(nameof(fs));
            }
            if (!m_fSymbol.IsValidObject)
            {
                throw new InvalidOperationException("Family symbol is not a valid element.");
            }
            commitOnChange = false;
            m_extsData = new CMagiElementData(m_fSymbol);
            m_famSettings = new CFamilySettings(m_fSymbol);
            m_hostType = ProductDataHostType.FamilySymbol;
        }

        /// <summary>
        /// Runs the Family constructor first, so the host type stays Family and storage is attached
        /// to the family. The given symbol only replaces the lazy lookup in familySymbol.
        /// </summary>
        public CMagiProductData(Family fam, FamilySymbol fs) : this(fam)
        {
            m_fSymbol = fs;
        }

        /// <summary>
        /// Builds the object for a family. Extensible storage and settings attach to the family,
        /// while parameter reads use familySymbol.
        /// </summary>
        public CMagiProductData(Family fam)
        {
            m_elem = fam;
            m_dataCache = new Dictionary<MagiProductProperty, object>();
            if (m_elem == null)
            {
                throw new ArgumentNullException("elem");
            }
            if (!m_elem.IsValidObject)
            {
                throw new InvalidOperationException("Element is not a valid.");
            }
            commitOnChange = false;
            m_extsData = new CMagiElementData(m_elem);
            m_famSettings = new CFamilySettings(m_elem);
            m_hostType = ProductDataHostType.Family;
        }

        /// <summary>
        /// Returns the explicit symbol when there is one. For a Family host in a project document,
        /// it looks up a symbol once and caches it, throwing if the family has none. For an
        /// ElementType host, or a Family inside a family document, the result is null.
        /// </summary>
        public FamilySymbol familySymbol
        {
            get
            {
                Family fam = null;
                if (m_fSymbol == null)
                {
                    fam = m_elem as Family;
                    // The lookup is skipped inside a family document, which leaves m_fSymbol null
                    // there.
                    if (fam != null && !isFamilyDocument)
                    {
                        m_fSymbol = FamilyExtension.LookupSymbol(fam);
                        if (m_fSymbol == null)
                        {
                            throw new InvalidOperationException("Family without symbols");
                        }
                    }
                }
                FamilySymbol result = m_fSymbol;
                return result;
            }
        }

        public string additionalSymbolId
        {
            get
            {
                string result = this.readValue(MagiProductProperty.AdditionalSymbolId);
                return result;
            }
            set
            {
                this.setValue(MagiProductProperty.AdditionalSymbolId, value);
            }
        }

        /// <summary>
        /// An empty, missing or non-numeric stored value parses to 0. For example, "12" gives 12,
        /// while "" or "abc" gives 0.
        /// </summary>
        public int flags
        {
            get
            {
                String strVal = null;

                strVal = readValue(MagiProductProperty.Flags);

                int result;
                int retVal = 0;

                Int32.TryParse(strVal, out retVal);

                GC.KeepAlive(this);
                result = retVal;

                return result;
            }
            set
            {
                setValue(MagiProductProperty.Flags, value);
            }
        }

        /// <summary>
        /// PartTypeId is the one parameter-based property, so it is always read from and written to
        /// the magiPartTypeId parameter, whatever the storage format. Unparsable text yields 0.
        /// </summary>
        public int partTypeId
        {
            get
            {
                String strVal = null;

                strVal = readValue(MagiProductProperty.PartTypeId);

                int result;
                int retVal = 0;

                Int32.TryParse(strVal, out retVal);

                GC.KeepAlive(this);
                result = retVal;

                return result;
            }
            set
            {
                setValue(MagiProductProperty.PartTypeId, value);
            }
        }

        public string productFamilyId
        {
            get
            {
                string result = this.readValue(MagiProductProperty.ProductFamilyId);
                return result;
            }
            set
            {
                this.setValue(MagiProductProperty.ProductFamilyId, value);
            }
        }

        /// <summary>
        /// The getter formats the cached converter, while the setter writes a raw string. The
        /// setter drops m_qData so the next read rebuilds it.
        /// </summary>
        public string qpdHex
        {
            get
            {
                readQData();

                string strValue;
                if (m_qData != null)
                {
                    strValue = m_qData.ToString();
                }
                else
                {
                    strValue = String.Empty;
                }

                GC.KeepAlive(this);

                string result = strValue;
                return result;
            }
            set
            {
                setValue(MagiProductProperty.Qpd, value);
                m_qData = null;
            }
        }

        /// <summary>
        /// May return null when there is no hex value, when legacy data is read inside a family
        /// document, or when extensible storage is empty and the legacy path does not apply.
        /// </summary>
        public CQbDataConverter qpdData
        {
            get
            {
                readQData();

                CQbDataConverter result = m_qData;
                return result;
            }
        }

        public string symbolFileName
        {
            get
            {
                string result = readValue(MagiProductProperty.SymbolFile);
                return result;
            }
            set
            {
                setValue(MagiProductProperty.SymbolFile, value);
            }
        }

        public string symbolId
        {
            get
            {
                string result = readValue(MagiProductProperty.SymbolId);
                return result;
            }
            set
            {
                setValue(MagiProductProperty.SymbolId, value);
            }
        }

        public string XML
        {
            get
            {
                string result = readValue(MagiProductProperty.XML);
                return result;
            }
            set
            {
                setValue(MagiProductProperty.XML, value);
            }
        }

        public string AttachmentsXML
        {
            get
            {
                string result = readValue(MagiProductProperty.AttachmentsXML);
                return result;
            }
            set
            {
                setValue(MagiProductProperty.AttachmentsXML, value);
            }
        }

        public string LinkedSizesXML
        {
            get
            {
                string result = readValue(MagiProductProperty.LinkedSizesXML);
                return result;
            }
            set
            {
                setValue(MagiProductProperty.LinkedSizesXML, value);
            }
        }

        public string DatasetHeaderRecordData
        {
            get
            {
                string result = readValue(MagiProductProperty.DatasetHeaderRecordData);
                return result;
            }
            set
            {
                setValue(MagiProductProperty.DatasetHeaderRecordData, value);
            }
        }

        public bool commitOnChange
        {
            get
            {
                bool result = m_commitOnChange;
                return result;
            }
            set
            {
                m_commitOnChange = value;
            }
        }

        /// <summary>
        /// True when the extensible-storage record is empty. In that case, non-settings properties
        /// are read from element parameters.
        /// </summary>
        public bool dataInLegacyFormat
        {
            get
            {
                bool result;

                bool isEmpty = m_extsData.isEmpty;
                GC.KeepAlive(this);
                result = isEmpty;

                return result;
            }
        }

        /// <summary>
        /// The result comes from m_elem's document, falling back to m_fSymbol's, and is computed
        /// once. If neither gives a document, the nullable stays unset and Value throws
        /// InvalidOperationException.
        /// </summary>
        public bool isFamilyDocument
        {
            get
            {
                Document doc = null;
                if (!m_isFamilyDocument.HasValue)
                {
                    doc = null;
                    if (m_elem != null)
                    {
                        doc = m_elem.Document;
                    }
                    else if (m_fSymbol != null)
                    {
                        doc = m_fSymbol.Document;
                    }
                    if (doc != null)
                    {
                        m_isFamilyDocument = doc.IsFamilyDocument;
                    }
                }
                bool value = m_isFamilyDocument.Value;
                GC.KeepAlive(this);
                bool result = value;
                return result;
            }
        }

        /// <summary>
        /// The containing family
        /// </summary>
        public Family family
        {
            // A Family host returns itself. Other hosts go through familySymbol, so an ElementType
            // host yields null and a FamilySymbol host yields its own Family.
            get
            {
                Family result;
                if (m_hostType == ProductDataHostType.Family)
                {
                    result = (Family)m_elem;
                }
                else if (familySymbol != null)
                {
                    var fam = familySymbol.Family;
                    GC.KeepAlive(this);
                    result = fam;
                }
                else
                {
                    GC.KeepAlive(this);
                    result = null;
                }
                return result;
            }
        }

        public ProductDataHostType hostType
        {
            get
            {
                ProductDataHostType result = m_hostType;
                return result;
            }
        }

        /// <summary>
        /// Moves legacy parameter data into extensible storage, and returns at once when the data
        /// is already in that format. PartTypeId and the three settings properties are not copied,
        /// because they never move between storages.
        /// </summary>
        public void convertFromLegacyFormat()
        {
            string strVal = null;
            string productFamilyIdValue = null;
            string qpdValue = null;
            string symbolFileNameValue = null;
            string symbolIdValue = null;
            string xmlValue = null;
            FamilySymbol fs = null;

            if (!dataInLegacyFormat)
            {
                return;
            }
            // All values must be captured before reset, because reset clears the cache and
            // m_qData, and initBlank makes the data non-legacy, so later reads would no longer see
            // the parameters.
            strVal = this.additionalSymbolId;
            int intValue = this.flags;
            productFamilyIdValue = this.productFamilyId;
            qpdValue = this.qpdHex;
            symbolFileNameValue = this.symbolFileName;
            symbolIdValue = this.symbolId;
            xmlValue = this.XML;
            // Clears the current state, then prepares a blank extensible-storage record to receive
            // the values written back below.
            this.reset();
            m_extsData.initBlank();
            // Each assignment goes through setValue, which writes the value to extensible storage
            // or family settings and re-caches it.
            this.additionalSymbolId = strVal;
            this.flags = intValue;
            this.productFamilyId = productFamilyIdValue;
            this.qpdHex = qpdValue;
            this.symbolFileName = symbolFileNameValue;
            this.symbolId = symbolIdValue;
            this.XML = xmlValue;
            // In a project document, the old parameters on every symbol of the family are blanked
            // with resetParameters, so they no longer duplicate the migrated data.
            if (this.hostType == ProductDataHostType.Family && !this.isFamilyDocument)
            {
                foreach (FamilySymbol item in this.family.Symbols())
                {
                    fs = item;
                    resetParameters(fs);
                }
            }
        }

        /// <summary>
        /// Drops the cached converter and clears both stores when they hold data. Emptying the
        /// cache forces the next read back to Revit.
        /// </summary>
        public void reset()
        {
            // m_qData is disposed only in legacy mode, where readQData built it here from
            // parameter hex. In the other mode it is m_extsData.qbData, and m_extsData is left to
            // manage it.
            if (m_qData != null)
            {
                if (m_extsData.isEmpty)
                {
                    IDisposable dispObj = m_qData as IDisposable;
                    if (dispObj != null)
                    {
                        dispObj.Dispose();
                    }
                }
                m_qData = null;
            }
            if (m_extsData != null && !m_extsData.isEmpty)
            {
                m_extsData.reset();
            }
            if (m_famSettings != null && !m_famSettings.IsEmpty)
            {
                m_famSettings.Reset();
            }
            m_dataCache.Clear();
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Builds a multi-line debug summary of each property. Reading the properties fills the
        /// cache as a side effect.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = null;

            sb = new StringBuilder();

            sb.Append("Data in legacy format: ");

            string retVal;
            if (dataInLegacyFormat)
            {
                retVal = "Yes";
            }
            else
            {
                retVal = "No";
            }

            sb.AppendLine(retVal);

            sb.Append("Additional symbol: ");
            sb.AppendLine(additionalSymbolId);

            sb.Append("Flags: ");
            int val = this.flags;

            sb.AppendLine(val.ToString());

            sb.Append("Part type: ");

            int partTypeId = this.partTypeId;
            sb.AppendLine(partTypeId.ToString());

            sb.Append("Family id: ");
            sb.AppendLine(productFamilyId);

            sb.Append("Hex: ");

            // Hex and XML values longer than 20 characters are cut to their first 20 plus "..."; a
            // 30-character value prints as 20 characters and "...". Shorter values are written as
            // an empty line.
            if (qpdHex.Length > 20)
            {
                sb.AppendLine(qpdHex.Substring(0, 20) + "...");
            }
            else
            {
                sb.AppendLine(String.Empty);
            }

            sb.Append("2d Symbol file: ");
            sb.AppendLine(symbolFileName);

            sb.Append("Symbol id: ");
            sb.AppendLine(symbolId);

            sb.Append("XML: ");
            if (XML.Length > 20)
            {
                sb.AppendLine(XML.Substring(0, 20) + "...");
            }
            else
            {
                sb.AppendLine(String.Empty);
            }

            string result = sb.ToString();

            GC.KeepAlive(this);

            return result;
        }

        /// <summary>
        /// Works only in a family document. In one transaction, it removes the product family
        /// parameters and the shared product-code parameter, and deletes a settings entity from the
        /// host element. Unlike the property setters, it always opens and commits its own
        /// Transaction, whatever commitOnChange says.
        /// </summary>
        public void clear()
        {
            Document doc = null;
            List<CParamId> reqProductData = null;
            Transaction tr = null;
            List<CSharedParamId> reqSharedProductData = null;
            CParamDef paramDefinition = null;
            string definitionName = null;
            FamilyParameter familyParam = null;
            ExternalDefinition familyExtDef = null;
            CSharedParamDef paramSharedDefinition = null;
            FamilyParameter familyParamExtDef = null;
            Schema magiElementSettingsSchema = null;

            // In a project document this does nothing.
            if (!isFamilyDocument)
            {
                return;

            }
            doc = (m_elem ?? m_fSymbol).Document;
            // The fixed id of the settings schema whose entity is deleted below.
            Guid magiElementSettingsSchemaId = new Guid("4D6A1378-F081-4F5B-83AF-EF9D49BE0001");

            using (tr = new Transaction(doc, "Erase EStorage"))
            {
                tr.Start();
                reqProductData = new List<CParamId>();
                reqProductData.Add(CParamId.PartTypeId);
                reqProductData.Add(CParamId.ProductId);
                reqProductData.Add(CParamId.ProductFamilyId);

                // A definition or family parameter that cannot be found is skipped, so running
                // clear twice, or on a family that lacks some parameters, still succeeds.
                foreach (var item in reqProductData)
                {
                    paramDefinition = CParamDefs.instance(doc.Application).definition(item);
                    if (paramDefinition == null)
                    {
                        continue;
                    }
                    definitionName = paramDefinition.name;
                    familyParam = doc.FamilyManager.get_Parameter(definitionName);
                    if (familyParam == null)
                    {
                        continue;

                    }
                    doc.FamilyManager.RemoveParameter(familyParam);
                }
                reqSharedProductData = new List<CSharedParamId>();
                reqSharedProductData.Add(CSharedParamId.ProductCode);
                // Shared parameters are matched through their external definition rather than by
                // name.
                foreach (var item in reqSharedProductData)
                {
                    paramSharedDefinition = CParamDefs.instance(doc.Application).definition(item);
                    familyExtDef = paramSharedDefinition.externalDefinition;
                    if (familyExtDef == null)
                    {
                        continue;
                    }
                    familyParamExtDef = doc.FamilyManager.get_Parameter(familyExtDef);
                    if (familyParamExtDef == null)
                    {
                        continue;
                    }
                    doc.FamilyManager.RemoveParameter(familyParamExtDef);
                }
                // Schema.Lookup returns null when the schema is not registered in this session,
                // and then there is no entity to delete.
                magiElementSettingsSchema = Schema.Lookup(magiElementSettingsSchemaId);
                if (magiElementSettingsSchema != null)
                {
                    (m_elem ?? m_fSymbol).DeleteEntity(magiElementSettingsSchema);

                }
                tr.Commit();
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Maps a property to the name of its legacy parameter; for example, Flags maps to
        /// "magiFlags".
        /// </summary>
        private static string parameterByProperty(MagiProductProperty prop)
        {
            string result;
            switch (prop)
            {
                case MagiProductProperty.AdditionalSymbolId:
                    {
                        result = "magi_additionalSymbolId";
                        break;
                    }
                case MagiProductProperty.Flags:
                    {
                        result = "magiFlags";
                        break;
                    }
                case MagiProductProperty.PartTypeId:
                    {
                        result = "magiPartTypeId";
                        break;
                    }
                case MagiProductProperty.ProductFamilyId:
                    {
                        result = "magiProductFamilyId";
                        break;
                    }
                case MagiProductProperty.Qpd:
                    {
                        result = "magiQPD";
                        break;
                    }
                case MagiProductProperty.SymbolFile:
                    {
                        result = "magi2DFilename";
                        break;
                    }
                case MagiProductProperty.SymbolId:
                    {
                        result = "magi_symbolId";
                        break;
                    }
                case MagiProductProperty.XML:
                    {
                        result = "magiXML";
                        break;
                    }
                // The three settings properties have no parameter and end up here, so callers must
                // filter them out with isSettingsProperty first.
                default:
                    {
                        throw new ArgumentException("Unknown property identifier");
                    }
            }
            return result;
        }

        /// <summary>
        /// Maps a property to its field in the extensible-storage record.
        /// </summary>
        private static ElementDataField extFieldByProperty(MagiProductProperty prop)
        {
            ElementDataField result;
            switch (prop)
            {
                case MagiProductProperty.AdditionalSymbolId:
                    {
                        result = ElementDataField.MagiAdditionalSymbolId;
                        break;
                    }
                case MagiProductProperty.Flags:
                    {
                        result = ElementDataField.MagiFlags;
                        break;
                    }
                // PartTypeId is stored only as a parameter, so it has no storage field.
                case MagiProductProperty.PartTypeId:
                    {
                        throw new ArgumentException("Unknown property identifier");
                    }
                case MagiProductProperty.ProductFamilyId:
                    {
                        result = ElementDataField.MagiProductFamilyId;
                        break;
                    }
                case MagiProductProperty.Qpd:
                    {
                        result = ElementDataField.MagiQpd;
                        break;
                    }
                case MagiProductProperty.SymbolFile:
                    {
                        result = ElementDataField.Magi2DSymbolFile;
                        break;
                    }
                case MagiProductProperty.SymbolId:
                    {
                        result = ElementDataField.MagiSymbolId;
                        break;
                    }
                case MagiProductProperty.XML:
                    {
                        result = ElementDataField.MagiXML;
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("Unknown property identifier");
                    }
            }
            return result;
        }

        /// <summary>
        /// Returns null when the element has no parameter with that name. It throws when the
        /// parameter exists but stores a different type, so, for example, an integer write to a
        /// string parameter fails loudly instead of silently.
        /// </summary>
        private Parameter getParameter(Element e, string paramName, StorageType type)
        {
            Parameter param = null;

            if (String.IsNullOrEmpty(paramName))
            {
                throw new ArgumentException("Parameter name null or empty", "paramName");
            }

            param = e.LookupParameter(paramName);
            if (param != null && param.StorageType != type)
            {
                throw new InvalidOperationException("Invalid storage type in asked parameter.");
            }
            GC.KeepAlive(this);
            Parameter result = param;
            return result;
        }

        /// <summary>
        /// Chooses where parameters are read and written: the element type itself, or the symbol
        /// for Family and FamilySymbol hosts. The result can be null for a Family inside a family
        /// document.
        /// </summary>
        private Element getParameterSourceElement()
        {
            Element result = null;
            result = m_elem;
            if (m_hostType != ProductDataHostType.ElementType)
            {
                result = this.familySymbol;
            }
            return result;
        }
        /// <summary>
        /// Returns the cached string when present. Otherwise, it routes the read by property kind
        /// and caches whatever comes back.
        /// </summary>
        private string readValue(MagiProductProperty prop)
        {
            string result = null;

            if (m_dataCache.ContainsKey(prop))
            {
                string cacheVal = m_dataCache[prop].ToString();
                GC.KeepAlive(this);
                result = cacheVal;

                return result;
            }
            result = null;
            // Settings properties always come from family settings. PartTypeId always comes from a
            // parameter. The other properties come from parameters in legacy format and from the
            // storage record otherwise.
            if (!isSettingsProperty(prop) && (isPropertyParameterBased(prop) || dataInLegacyFormat))
            {
                result = readParameterValue(getParameterSourceElement(), parameterByProperty(prop));
            }
            else
            {
                result = readExtStorageValue(prop);
            }
            // Empty results are cached too, so a missing parameter is not looked up again.
            m_dataCache[prop] = result;
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Converts a parameter's value to text. Inside a family document, a missing parameter, a
        /// null string, or a storage type other than String, Integer or Double all give an empty
        /// string.
        /// </summary>
        private string readParameterValue(Element e, string paramName)
        {
            Parameter param = null;
            string result = null;

            if (String.IsNullOrEmpty(paramName))
            {
                throw new ArgumentException("Parameter name null or empty", "paramName");
            }

            // Inside a family document the result is empty before any lookup is made.
            if (isFamilyDocument)
            {
                return string.Empty; 
            }

            param = e.LookupParameter(paramName);
            if (param == null)
            {
                GC.KeepAlive(this);
                return string.Empty;
            }

            result = null;
            
            if (param.StorageType == StorageType.String)
            {
                result = param.AsString();
            }
            else if (param.StorageType == StorageType.Integer)
            {
                int val = param.AsInteger();
                result = val.ToString();
            }
            else if (param.StorageType == StorageType.Double)
            {
                double val = param.AsDouble();
                // The invariant culture keeps a dot as the decimal separator, so 1.5 reads as
                // "1.5" on any system locale.
                result = val.ToString(CultureInfo.InvariantCulture);
            }

            if (result == null)
            {
                result = String.Empty;
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Settings properties are read by setting name from m_famSettings. Other properties are
        /// read by field from the storage record, which throws for PartTypeId.
        /// </summary>
        private string readExtStorageValue(MagiProductProperty prop)
        {
            string extSetting = null;
            string extSettingName = null;
            extSettingName = null;
            extSetting = string.Empty;
            if (getSettingsPropertyName(prop, out extSettingName) && !string.IsNullOrEmpty(extSettingName))
            {
                extSetting = m_famSettings.GetValue(extSettingName);
            }
            else
            {
                ElementDataField field = extFieldByProperty(prop);
                extSetting = m_extsData.valueStr(field);
            }
            GC.KeepAlive(this);
            return extSetting;
        }

        /// <summary>
        /// Builds m_qData at most once per reset. In legacy format in a project document, a Family
        /// host delegates to collectFamilyQData, while other hosts parse the Qpd parameter's hex
        /// text. Otherwise, the converter comes from non-empty extensible storage.
        /// </summary>
        private void readQData()
        {
            string hex = null;

            if (m_qData != null)
            {
                return;
            }
            
            // Legacy data inside a family document is not read, so m_qData stays null there.
            if (dataInLegacyFormat && !isFamilyDocument)
            {
                if (m_hostType == ProductDataHostType.Family)
                {
                    collectFamilyQData();
                }
                else
                {
                    hex = readValue(MagiProductProperty.Qpd);
                    if (!String.IsNullOrEmpty(hex))
                    {
                        // An empty hex string leaves m_qData null, so qpdHex then returns an empty
                        // string.
                        m_qData = new CQbDataConverter(hex);
                    }
                }
            }
            else if (!m_extsData.isEmpty)
            {
                // The converter is taken straight from the storage record, not built here, which
                // is why reset does not dispose it in this mode.
                m_qData = m_extsData.qbData;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Blanks the legacy parameters on one symbol. String parameters are set to "", ElementId
        /// parameters to InvalidElementId, and others to 0. PartTypeId and settings properties are
        /// left alone, and absent parameters are skipped.
        /// </summary>
        private bool resetParameters(FamilySymbol fs)
        {
            bool fieldSetSuccess = false;
            Parameter parameter = null;
            Transaction trans = null;

            using (trans = new Transaction(fs.Document, "Reset MC element parameter data"))
            {
                // Without commitOnChange, the caller must already have a transaction open, and the
                // unstarted local one is only disposed.
                if (commitOnChange)
                {
                    trans.Start();
                }
                fieldSetSuccess = true;
                foreach (MagiProductProperty item in Enum.GetValues(typeof(MagiProductProperty)))
                {
                    if (item == MagiProductProperty.PartTypeId)
                    {
                        continue;
                    }

                    if (isSettingsProperty(item))
                    {
                        continue;
                    }

                    parameter = fs.LookupParameter(parameterByProperty(item));
                    if (parameter == null)
                    {
                        continue;
                    }

                    if (parameter.StorageType == StorageType.String)
                    {
                        // The &= keeps the result true only if every Set call succeeds. One
                        // failure makes the whole call report false.
                        fieldSetSuccess &= parameter.Set("");
                    }
                    else if (parameter.StorageType == StorageType.ElementId)
                    {
                        fieldSetSuccess &= parameter.Set(ElementId.InvalidElementId);
                    }
                    else
                    {
                        fieldSetSuccess &= parameter.Set(0);
                    }
                }

                // With commitOnChange, all the changes are committed together or rolled back
                // together.
                if (fieldSetSuccess && commitOnChange)
                {
                    trans.Commit();
                }
                else if (commitOnChange)
                {
                    trans.RollBack();
                }
                GC.KeepAlive(this);
                bool result = fieldSetSuccess;
                return result;
            }
        }

        /// <summary>
        /// Writes both the storage record and the settings store within one optional transaction,
        /// on the settings element's document. It reports true whenever no exception is thrown.
        /// </summary>
        private bool saveChanges()
        {
            Transaction trans = null;

            using (trans = new Transaction(m_famSettings.Elem.Document, "Save MC element Extensible data"))
            {
                if (commitOnChange)
                {
                    trans.Start();
                }
                m_extsData.save();
                m_famSettings.saveWithoutCommit();
                if (commitOnChange)
                {
                    trans.Commit();
                }
                GC.KeepAlive(this);
                bool result = true;
                return result;
            }
        }

        /// <summary>
        /// Writes an integer property. PartTypeId goes to its parameter. Other properties first
        /// trigger a legacy migration if one is needed, then go to extensible storage.
        /// </summary>
        private bool setValue(MagiProductProperty prop, int val)
        {
            bool setValSuccess = false;
            if (isPropertyParameterBased(prop))
            {
                setValSuccess = setParameterValue(getParameterSourceElement(), parameterByProperty(prop), val);
            }
            else
            {
                // Migrating first keeps the other legacy values from being lost once the storage
                // record stops being empty.
                if (dataInLegacyFormat)
                {
                    convertFromLegacyFormat();
                }

                setValSuccess = setExtStorageValue(prop, val);
            }

            if (setValSuccess)
            {
                // The value is cached as text to match what reads return; for example, 5 is cached
                // as "5".
                m_dataCache[prop] = val.ToString();
            }
            GC.KeepAlive(this);
            bool result = setValSuccess;

            return result;
        }

        /// <summary>
        /// Same routing as the integer overload. For a settings property, setExtStorageValue sends
        /// the value to family settings by name.
        /// </summary>
        private bool setValue(MagiProductProperty prop, string val)
        {
            bool setValSuccess = false;
            if (isPropertyParameterBased(prop))
            {
                setValSuccess = setParameterValue(getParameterSourceElement(), parameterByProperty(prop), val);
            }
            else
            {
                if (dataInLegacyFormat)
                {
                    convertFromLegacyFormat();
                }

                setValSuccess = setExtStorageValue(prop, val);
            }

            if (setValSuccess)
            {
                // On a failed write the old cached value stays, so reads do not report a value
                // that was never stored.
                m_dataCache[prop] = val;
            }

            GC.KeepAlive(this);

            bool result = setValSuccess;

            return result;
        }

        /// <summary>
        /// Returns false when there is no source element or no such parameter. Otherwise, it sets
        /// the value, optionally inside its own transaction that is rolled back if Set fails.
        /// </summary>
        private bool setParameterValue(Element e, string paramName, int val)
        {
            Transaction trans = null;
            Parameter parameter = null;

            if (e == null)
            {
                return false;
            }

            parameter = getParameter(e, paramName, StorageType.Integer);

            if (parameter == null)
            {
                return false;
            }
            bool setValSuccess;
            using (trans = new Transaction(e.Document, "Save MC element parameter data"))
            {
                if (commitOnChange)
                {
                    trans.Start();
                }

                setValSuccess = parameter.Set(val);

                if (setValSuccess && commitOnChange)
                {
                    trans.Commit();
                }
                else if (commitOnChange)
                {
                    trans.RollBack();
                }
                GC.KeepAlive(this);
                bool result = setValSuccess;
                return result;
            }
        }

        /// <summary>
        /// String counterpart of the integer overload. getParameter makes it throw when the named
        /// parameter is not of String storage type.
        /// </summary>
        private bool setParameterValue(Element e, string paramName, string val)
        {
            Transaction trans = null;
            Parameter parameter = null;

            parameter = getParameter(e, paramName, StorageType.String);
            if (parameter == null)
            {
                return false;
            }
            bool setValSuccess;
            using (trans = new Transaction(e.Document, "Save MC element parameter data"))
            {
                if (commitOnChange)
                {
                    trans.Start();
                }

                setValSuccess = parameter.Set(val);

                if (setValSuccess && commitOnChange)
                {
                    trans.Commit();
                }
                else if (commitOnChange)
                {
                    trans.RollBack();
                }
                GC.KeepAlive(this);
                bool result = setValSuccess;
                return result;
            }
        }

        /// <summary>
        /// Integer writes go only to storage record fields, since the settings store holds strings
        /// only.
        /// </summary>
        private bool setExtStorageValue(MagiProductProperty prop, int val)
        {
            if (isSettingsProperty(prop))
            {
                throw new InvalidOperationException("No setting properties for integer supported.");
            }

            ElementDataField field = extFieldByProperty(prop);
            m_extsData.setValue(field, val);
            GC.KeepAlive(this);
            return this.saveChanges();
        }

        /// <summary>
        /// Settings properties are written by name to m_famSettings, and others by field to the
        /// storage record. Both are then persisted through saveChanges.
        /// </summary>
        private bool setExtStorageValue(MagiProductProperty prop, string val)
        {
            string extSettingName = null;

            extSettingName = null;
            if (getSettingsPropertyName(prop, out extSettingName) && !string.IsNullOrEmpty(extSettingName))
            {
                m_famSettings.SetValue(extSettingName, val);
            }
            else
            {
                ElementDataField field = extFieldByProperty(prop);
                m_extsData.setValue(field, val);
            }
            GC.KeepAlive(this);
            return this.saveChanges();
        }

        /// <summary>
        /// Only PartTypeId is parameter-based in every format.
        /// </summary>
        private static bool isPropertyParameterBased(MagiProductProperty prop)
        {
            if (prop == MagiProductProperty.PartTypeId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// These three XML properties live in the family settings store, not in parameters or
        /// storage record fields.
        /// </summary>
        private static bool isSettingsProperty(MagiProductProperty prop)
        {
            if (prop == MagiProductProperty.AttachmentsXML || prop == MagiProductProperty.LinkedSizesXML || prop == MagiProductProperty.DatasetHeaderRecordData)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the settings name for the three settings properties and returns true. For any
        /// other property it returns false with an empty name.
        /// </summary>
        private static bool getSettingsPropertyName(MagiProductProperty prop, out string name)
        {
            name = string.Empty;
            switch (prop)
            {
                case MagiProductProperty.AttachmentsXML:
                    name = CFamilySettingNames.ProductAttachmentsXML;
                    return true;
                case MagiProductProperty.LinkedSizesXML:
                    name = CFamilySettingNames.LinkedSizesXML;
                    return true;
                case MagiProductProperty.DatasetHeaderRecordData:
                    name = CFamilySettingNames.DatasetHeaderRecordData;
                    return true;
            }
            return false;
        }
    }
}
