using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils.Trace;

namespace Welvidor.RevitCommonUtils
{
    public partial class CProductFamily
    {
        /// <summary>
        /// The Q-model build flags the family's geometry is converted with (set by initGeomBuildFlags, or from
        /// the CatalogueMode / RemoveInvisibleGeometry of a plug-in request).
        /// </summary>
        public QmodelGeometryBuildFalg qGeometryLevelForConversion
        {
            get { return m_qmodelGeometryFlag; }
            set { m_qmodelGeometryFlag = value; }
        }

        /// <summary>
        /// The product code of the family's type: the code of the product's size, or the product's own.
        /// </summary>
        public string qpdProductCode
        {
            get { return m_qpdProductCode; }
        }

        /// <summary>
        /// The Q-model parameter values ("name=value;…") the model is evaluated with for the family's type
        /// (NativeMethods.createQmodel with qpdProductQmodelStr): those of the product's size, with the
        /// overrides of overrideQModelParams.
        /// </summary>
        public string qmodelParamValues
        {
            get { return m_qmodelParamValues; }
        }

        /// <summary>
        /// The family's category (rfaCategory), by the product's part class.
        /// </summary>
        public BuiltInCategory builtInCategory
        {
            get { return (BuiltInCategory)m_rfaCategory; }
        }

        private string m_qpdProductCode;
        private string m_qmodelParamValues;

        /// <summary>
        /// The factory every public overload ends in: reads the product productId of part class partClassId
        /// from the product database qb and makes the CProductFamily subclass of that part class (duct
        /// components, fans, air terminals, radiators, pipe components and devices, pumps, shunts,
        /// manifolds, substations, water points and mixing valves, sewer items, gas devices, sprinklers,
        /// electrical items, distribution boxes, cooling beams, venturi valves; the plain CProductFamily for
        /// other classes). The family gets its product id, rfa (family) name, type (symbol) name, 2D symbol
        /// file name (twoDSymbolName, or the symbol models mcs2Dsymbol / mcsAdditional2Dsymbol, which stay the
        /// caller's), the size width × length (mm; the product's size of that width and length, 0 and 0 for
        /// the product's own first size) with its product code and Q-model parameter values, the rfa category,
        /// geometry type (familyGeometryType: parametric when the product has a Q-model, static when it has a
        /// geometry model), host type, QPD version, its Q-model text (qpdProductQmodelStr), its geometry model
        /// (m_gmModel) for static products, empty connector lists and connector info; then initFamilyParams
        /// (with no application), initBuiltInFamilyParams, initRfaParams and initGeomBuildFlags run. Null when
        /// the product is not in the database, is of another part class, has no such size or no model
        /// (traced).
        /// </summary>
        public static unsafe CProductFamily createProductFamily(CQbase* qb, int partClassId, string productId, short width, short length, string familyName, string symbolName, string twoDSymbolName, CMcSymbolModel* mcs2Dsymbol, CMcSymbolModel* mcsAdditional2Dsymbol)
        {
            CQbProduct* product = NativeMethods.QB_getProduct(qb, productId);
            if (product == null)
            {
                MTrace.WriteLine(MTrace.Error, "createProductFamily: product " + productId + " is not in the product database");
                return null;
            }
            CProductFamily family = null;
            try
            {
                if (QpdUtils.productPartClassId(product) != partClassId)
                {
                    MTrace.WriteLine(MTrace.Error, "createProductFamily: product " + productId + " is not of part class " + partClassId);
                    return null;
                }
                family = newFamilyOfPartClass(partClassId);
                family.m_partClassId = partClassId;
                family.m_productId = productId;
                family.m_familyName = familyName;
                family.m_symbolName = symbolName;
                family.m_twoDFilename = twoDSymbolName;
                if (!family.initProduct(qb, product, width, length))
                {
                    family.Dispose();
                    return null;
                }
                family.m_mcs2Dsymbol = mcs2Dsymbol;
                family.m_mcsAdditional2Dsymbol = mcsAdditional2Dsymbol;
                family.initFamilyParams(qb, null);
                family.initBuiltInFamilyParams();
                family.initRfaParams(qb);
                family.initGeomBuildFlags();
                family.m_initOk = true;
                return family;
            }
            finally
            {
                NativeXml.Free(product);
            }
        }

        /// <summary>
        /// The CProductFamily kind of the part class.
        /// </summary>
        private static CProductFamily newFamilyOfPartClass(int partClassId)
        {
            switch (partClassId)
            {
                case 201: case 202: case 207: case 208:
                    return new CAirTerminalFamily();
                case 203: case 204: case 205: case 206: case 209:
                    return new CDuctComponentFamily();
                case 210:
                    return new CFanFamily();
                case 401:
                    return new CCoolingBeamFamily();
                case 402: case 308:
                    return new CPipeDeviceFamily();
                case 301: case 302:
                    return new CRadiatorFamily();
                case 303: case 304: case 305: case 306: case 307: case 320: case 422: case 1300:
                    return new CPipeComponentFamily();
                case 1302:
                    return new CRadiatorConnectionSetFamily();
                case 1303:
                    return new CVenturiValveFamily();
                case 317:
                    return new CSubstationFamily();
                case 318:
                    return new CManifoldFamily();
                case 319:
                    return new CPumpFamily();
                case 330:
                    return new CPipeShuntFamily();
                case 309:
                    return new CWaterPointFamily();
                case 1301:
                    return new CWaterMixingValveFamily();
                case 310:
                    return new CSprinklerFamily();
                case 351:
                    return new CSewerPointFamily();
                case 352: case 353:
                    return new CSewerComponentFamily();
                case 421:
                    return new CGasDeviceFamily();
                case 508:
                    return new CDistributionBoxFamily();
                default:
                    if (partClassId > 500 && partClassId < 700)
                    {
                        return new CElectricalFamily();
                    }
                    return new CProductFamily();
            }
        }

        /// <summary>
        /// The Revit category of the part class's families.
        /// </summary>
        private static BuiltInCategory categoryOfPartClass(int partClassId)
        {
            switch (partClassId)
            {
                case 201: case 202: case 207: case 208:
                    return BuiltInCategory.OST_DuctTerminal;
                case 203: case 204: case 205: case 206: case 209:
                    return BuiltInCategory.OST_DuctAccessory;
                case 210: case 401: case 402: case 301: case 302: case 308: case 317: case 318: case 319: case 330:
                    return BuiltInCategory.OST_MechanicalEquipment;
                case 303: case 304: case 305: case 306: case 307: case 320: case 422: case 1300: case 1301: case 1302: case 1303:
                    return BuiltInCategory.OST_PipeAccessory;
                case 309: case 351: case 352: case 353: case 421:
                    return BuiltInCategory.OST_PlumbingFixtures;
                case 310:
                    return BuiltInCategory.OST_Sprinklers;
                case 504:
                    return BuiltInCategory.OST_LightingFixtures;
                case 508:
                    return BuiltInCategory.OST_ElectricalEquipment;
                default:
                    if (partClassId > 500 && partClassId < 700)
                    {
                        return BuiltInCategory.OST_ElectricalFixtures;
                    }
                    return BuiltInCategory.OST_GenericModel;
            }
        }

        /// <summary>
        /// Takes the product record's data: its size, product code, Q-model parameter values, category, host
        /// type, sizing mode, device type, the database's version, its Q-model or (static products) its geometry
        /// model, and starts the connector and parameter lists and an empty imported content set (the stand-in's
        /// database holds no operating areas). False, traced, when the product has no size of
        /// width × length or no model.
        /// </summary>
        private unsafe bool initProduct(CQbase* qb, CQbProduct* product, short width, short length)
        {
            CQbSize* size = null;
            for (int i = 0; i < product->sizesCount && size == null; i++)
            {
                if ((width == 0 && length == 0) || (product->sizes[i].width == width && product->sizes[i].length == length))
                {
                    size = product->sizes + i;
                }
            }
            if (size == null && (width != 0 || length != 0))
            {
                MTrace.WriteLine(MTrace.Error, "createProductFamily: product " + m_productId + " has no size " + width + " x " + length);
                return false;
            }
            m_qpdProductCode = size != null && size->productCode[0] != 0 ? new string(size->productCode) : new string(product->productCode);
            m_qmodelParamValues = size != null ? new string(size->@params) : "";
            m_rfaCategory = (int)categoryOfPartClass(m_partClassId);
            m_hostType = product->hostType;
            m_sizingMode = product->sizingMode;
            m_deviceType = new string(product->deviceType);
            m_qbVersionId = new string(qb->version);
            m_rfaConnectors = new List<CRevFamilyConnector>();
            m_rfaNonElectricalConnectors = new List<CRevFamilyConnector>();
            m_rfaElectricalConnectors = new List<CRevFamilyConnector>();
            m_connectorInfoArray = new CConnectorInfoArray();
            m_additionalDrainagePipeData = new List<CConnectorInfo>();
            m_builtInFamilyParams = new List<CParamDef>();
            m_familyParams = new List<CFamilyParamDef>();
            m_userSharedParameterSet = new List<CSharedParamDef>();
            m_ifcSharedParameterSet = new Dictionary<CSharedParamId, string>();
            importedContentInfoSet = new CProductImportedContentInfoSet();
            qpdProductQmodelStr = NativeMethods.QB_getProductItem(qb, m_productId, "CQmodel");
            if (qpdProductQmodelStr != null)
            {
                m_familyGeometryType = (int)CFamilyGeometryType.Parametric;
                return true;
            }
            m_familyGeometryType = (int)CFamilyGeometryType.Static;
            m_gmModel = NativeXml.New<CGmModel>();
            bool built;
            fixed (char* id = m_productId)
            {
                using (CGmModelBuilder builder = new CGmModelBuilder(qb))
                {
                    built = builder.buildGmModel((CQpd.partClassId)m_partClassId, id, m_gmModel, false);
                }
            }
            if (!built)
            {
                MTrace.WriteLine(MTrace.Error, "createProductFamily: product " + m_productId + " has no model");
            }
            return built;
        }

        /// <summary>
        /// Releases a native item read by readProductItem and clears the field that held it.
        /// </summary>
        protected static unsafe void freeProductItem<T>(ref T* item) where T : unmanaged
        {
            if (item != null)
            {
                NativeXml.Free(item);
                item = null;
            }
        }

        /// <summary>
        /// Releases a 2D symbol model the family holds and clears the field that held it.
        /// </summary>
        protected static unsafe void freeSymbolModel(ref CMcSymbolModel* symbol)
        {
            if (symbol != null)
            {
                NativeMethods.deleteSymbolModel(symbol, 1);
                symbol = null;
            }
        }

        /// <summary>
        /// The product's item T (its CQpdDuctSize, CQpdSize, CMcSymbolModel element) read from qb, owned by the
        /// family; a zeroed one when the product has none and orEmpty is set, else null.
        /// </summary>
        protected unsafe T* readProductItem<T>(CQbase* qb, bool orEmpty) where T : unmanaged
        {
            string xml = NativeMethods.QB_getProductItem(qb, m_productId, typeof(T).Name);
            if (xml != null)
            {
                return NativeXml.Read<T>(xml);
            }
            return orEmpty ? NativeXml.New<T>() : null;
        }

        /// <summary>
        /// Overrides Q-model parameter values of the product with those of qModelParams, the plug-in
        /// request's "name=value" list (separated by ';'), checked against the variables of the family's
        /// Q-model (qpdProductQmodelStr, read from qb); the values join qmodelParamValues, which the model is
        /// evaluated with for the family's types. False when the family has no Q-model, a name is not a model
        /// parameter or a value does not parse (traced); the values stay as they were then.
        /// </summary>
        public unsafe bool overrideQModelParams(CQbase* qb, string qModelParams)
        {
            CQmodel* qm = qpdProductQmodelStr == null ? null : NativeMethods.createQmodel(qpdProductQmodelStr, 0, null);
            if (qm == null)
            {
                MTrace.WriteLine(MTrace.Error, "overrideQModelParams: product " + m_productId + " has no Q-model");
                return false;
            }
            HashSet<string> names = new HashSet<string>();
            for (int i = 0; i < qm->rfa->variablesCount; i++)
            {
                names.Add(new string(qm->rfa->variables[i].name));
            }
            NativeMethods.destroyQmodel(qm);
            List<string> values = new List<string>(
                m_qmodelParamValues.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            foreach (string pair in qModelParams.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameValue = pair.Split('=');
                double value;
                if (nameValue.Length != 2 || !names.Contains(nameValue[0].Trim()) || !NativeMethods.QmodelValue(nameValue[1].Trim(), out value))
                {
                    MTrace.WriteLine(MTrace.Error, "overrideQModelParams: '" + pair + "' is not a value of a parameter of the Q-model of " + m_productId);
                    return false;
                }
                values.RemoveAll(v => v.Split('=')[0].Trim() == nameValue[0].Trim());
                values.Add(nameValue[0].Trim() + "=" + nameValue[1].Trim());
            }
            m_qmodelParamValues = string.Join(";", values);
            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Sets the values of the family type familyType (made current) in familyDocument, in the caller's open
        /// transaction, from the product database qb: the product code (ProductCode), the product id
        /// (ProductId) and the product's record values, each to the family parameter of its name: a shared
        /// parameter (added when its definition binds it to the family's category or part class), a built-in
        /// family parameter or a family parameter; values of lengths in mm. Names the family has no parameter
        /// for are left out. The connector data (connectorInfoArray) is kept in the family's settings. When
        /// typeCatalogDataSet is set, the values are collected there for the type catalog. False, traced, when
        /// the product is not in qb or a value does not fit its parameter.
        /// </summary>
        public virtual unsafe bool setFamilyTypeParameters(CQbase* qb, Document familyDocument, FamilyType familyType)
        {
            CQbProduct* product = NativeMethods.QB_getProduct(qb, m_productId);
            if (product == null)
            {
                StaticUtils.traceError(familyDocument.Application, "CProductFamily::setFamilyTypeParameters: product " + m_productId + " is not in the product database");
                return false;
            }
            List<string[]> values = new List<string[]>();
            values.Add(new[] { "ProductCode", m_qpdProductCode });
            values.Add(new[] { "ProductId", m_productId });
            for (int i = 0; i < product->valuesCount; i++)
            {
                values.Add(new[] { new string(product->values[i].name), new string(product->values[i].value) });
            }
            NativeXml.Free(product);
            familyDocument.FamilyManager.CurrentType = familyType;
            bool result = true;
            using (CParameterManager parameterManager = new CParameterManager(familyDocument))
            {
                foreach (string[] value in values)
                {
                    try
                    {
                        setFamilyTypeValue(familyDocument, parameterManager, value[0], value[1]);
                    }
                    catch (FormatException)
                    {
                        StaticUtils.traceError(familyDocument.Application, "CProductFamily::setFamilyTypeParameters: '" + value[1] + "' is no value of " + value[0]);
                        result = false;
                    }
                }
            }
            collectConnectorInfos();
            if (m_connectorInfoArray != null && m_connectorInfoArray.connectorInfoSet.Count > 0)
            {
                CFamilySettings settings = new CFamilySettings(familyDocument.OwnerFamily);
                settings.SetValue(CFamilySettingNames.QpdConnectorInfo, CXmlSerializeUtils.SerializeObject(m_connectorInfoArray, null));
                settings.SaveSettings();
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// The connector data of the family's connectors, in the order they were made (which is their index,
        /// Connector.Id, on the family's instances).
        /// </summary>
        private void collectConnectorInfos()
        {
            if (m_connectorInfoArray == null || m_rfaConnectors == null)
            {
                return;
            }
            m_connectorInfoArray.connectorInfoSet.Clear();
            for (int i = 0; i < m_rfaConnectors.Count; i++)
            {
                m_connectorInfoArray.connectorInfoSet.Add(connectorInfo(m_rfaConnectors[i], i));
            }
        }

        /// <summary>
        /// The connector data of one connector: its index and model connector type; on no circuit.
        /// </summary>
        protected virtual CConnectorInfo connectorInfo(CRevFamilyConnector rfaConnector, int connectorIndex)
        {
            return new CConnectorInfo { id = connectorIndex, qmdConnectorId = rfaConnector.qmdTypeID };
        }

        /// <summary>
        /// Sets one record value to the current type's family parameter of its name and collects it for the
        /// type catalog; nothing when the family has no such parameter.
        /// </summary>
        private void setFamilyTypeValue(Document familyDocument, CParameterManager parameterManager, string name, string value)
        {
            FamilyManager manager = familyDocument.FamilyManager;
            CSharedParamDef shared = CParamDefs.instance(familyDocument.Application).definition(name);
            BuiltInParameter builtIn;
            FamilyParameter familyParam;
            if (shared != null)
            {
                familyParam = manager.get_Parameter(shared.guid);
                if (familyParam == null && shared.parameterBinding(builtInCategory, m_partClassId) != null)
                {
                    familyParam = parameterManager.addSharedFamilyParameter((CSharedParamId)shared.paramId, builtInCategory, m_partClassId);
                }
            }
            else if (Enum.TryParse(name, out builtIn) && builtIn != BuiltInParameter.INVALID)
            {
                familyParam = manager.get_Parameter(builtIn);
            }
            else
            {
                familyParam = manager.get_Parameter(name);
            }
            if (familyParam == null)
            {
                return;
            }
            ForgeTypeId spec = familyParam.Definition.GetDataType();
            bool isLength = spec == SpecTypeId.Length || spec == SpecTypeId.DuctSize || spec == SpecTypeId.PipeSize;
            System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
            switch (familyParam.StorageType)
            {
                case StorageType.String:
                    CParameterManager.setFamilyTypeParameter(familyDocument, familyParam, value);
                    break;
                case StorageType.Integer:
                    CParameterManager.setFamilyTypeParameter(familyDocument, familyParam, int.Parse(value, invariant));
                    break;
                case StorageType.Double:
                    double number = double.Parse(value, invariant);
                    CParameterManager.setFamilyTypeParameter(familyDocument, familyParam, isLength ? UnitUtils.ConvertToInternalUnits(number, UnitTypeId.Millimeters) : number);
                    break;
                default:
                    return;
            }
            if (typeCatalogDataSet != null)
            {
                CFamilyParamDef paramDef = new CFamilyParamDef(familyParam.Definition.Name, spec, familyParam.Definition.GetGroupTypeId());
                paramDef.storageType = familyParam.StorageType;
                SortedDictionary<string, CFamilyParamDef> paramSet = typeCatalogDataSet;
                CTypeCatalogCreator.collectProductParameters((CQpd.partClassId)m_partClassId, new CTypeCatalogProductData(paramDef, isLength ? UnitTypeId.Millimeters : null, spec, value), ref paramSet, familyDocument);
                typeCatalogDataSet = paramSet;
            }
        }

        /// <summary>
        /// The explicit Dispose: releases the imported content info and then what dtorCProductFamilyRaw
        /// releases.
        /// </summary>
        private void dtorCProductFamily()
        {
            if (importedContentInfoSet_ != null)
            {
                importedContentInfoSet_.Dispose();
                importedContentInfoSet_ = null;
            }
            dtorCProductFamilyRaw();
        }

        /// <summary>
        /// The finalizer path: releases the static geometry model the family holds. The 2D symbol models
        /// stay the caller's (families that own theirs release them, as CSubstationFamily does).
        /// </summary>
        private unsafe void dtorCProductFamilyRaw()
        {
            if (m_gmModel != null)
            {
                NativeMethods.MTGM_destroy(m_gmModel);
                m_gmModel = null;
            }
        }
    }

    public partial class CFanFamily
    {
        /// <summary>
        /// Reads the fan's duct connection size from the product database.
        /// </summary>
        protected override unsafe void initRfaParams(CQbase* qb)
        {
            m_ductSize = readProductItem<CQpdDuctSize>(qb, true);
        }

        private void dtorCFanFamily()
        {
            dtorCFanFamilyRaw();
        }

        /// <summary>
        /// Releases the duct size the family holds (read for it from the product database).
        /// </summary>
        private unsafe void dtorCFanFamilyRaw()
        {
            freeProductItem(ref m_ductSize);
        }
    }

    public partial class CStdAhuFamily
    {
        private void dtorCStdAhuFamily()
        {
            dtorCStdAhuFamilyRaw();
        }

        private unsafe void dtorCStdAhuFamilyRaw()
        {
            freeProductItem(ref m_ductSize);
        }
    }

    public partial class CAirTerminalFamily
    {
        /// <summary>
        /// Reads the terminal's duct connection size and its air arrow symbol model (none when the product has
        /// no 2D symbol model) from the product database.
        /// </summary>
        protected override unsafe void initRfaParams(CQbase* qb)
        {
            m_ductSize = readProductItem<CQpdDuctSize>(qb, true);
            m_airArrowSymbol = readProductItem<CMcSymbolModel>(qb, false);
        }

        private void dtorCAirTerminalFamily()
        {
            dtorCAirTerminalFamilyRaw();
        }

        /// <summary>
        /// Releases the duct size and the air arrow symbol model the family holds.
        /// </summary>
        private unsafe void dtorCAirTerminalFamilyRaw()
        {
            freeProductItem(ref m_ductSize);
            freeSymbolModel(ref m_airArrowSymbol);
        }
    }

    public partial class CDuctComponentFamily
    {
        /// <summary>
        /// Reads the component's duct connection size and outer dimensions from the product database (zero
        /// when it has none; CPluginFamilyCreator sets the requested size into the duct size).
        /// </summary>
        protected override unsafe void initRfaParams(CQbase* qb)
        {
            m_ductSize = readProductItem<CQpdDuctSize>(qb, true);
            m_dimensions = readProductItem<CQpdSize>(qb, true);
        }

        private void dtorCDuctComponentFamily()
        {
            dtorCDuctComponentFamilyRaw();
        }

        private unsafe void dtorCDuctComponentFamilyRaw()
        {
            freeProductItem(ref m_ductSize);
            freeProductItem(ref m_dimensions);
        }
    }

    public partial class CRadiatorFamily
    {
        /// <summary>
        /// Takes the radiator's product code and its length, height and width (the outer dimensions in the
        /// product database, mm).
        /// </summary>
        protected override unsafe void initRfaParams(CQbase* qb)
        {
            m_productCode = qpdProductCode;
            CQpdSize* dimensions = readProductItem<CQpdSize>(qb, true);
            m_length = (short)dimensions->length;
            m_height = (short)dimensions->height;
            m_width = (short)dimensions->width;
            NativeXml.Free(dimensions);
        }

        /// <summary>
        /// A radiator family holds nothing to release.
        /// </summary>
        private void dtorCRadiatorFamily()
        {
        }
    }
}
