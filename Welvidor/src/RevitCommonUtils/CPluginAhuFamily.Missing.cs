using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Welvidor.RevitCommonUtils.Plugins;

namespace Welvidor.RevitCommonUtils
{
    public partial class CPluginAhuFamily
    {
        /// <summary>
        /// The static family of one unit or component (unit) of the plug-in's AHU XML, xmlBlock being its
        /// element there. Its body and connectors are the unit's geometry model (GmModel: the model's XML
        /// form, base64; none leaves the family without geometry); it is named after the product code (else
        /// the name, else the id), mechanical equipment for a unit and a duct accessory for a component. The
        /// family parameters it gets: for a unit its pressure rises and its visible properties (air flows and
        /// pressures as numbers, other units as text "value unit"), for a component its visible properties
        /// as text; per connection the properties, named by CAhuConnection.getParameterName; the url
        /// documents (addDocumentToFamilyParams). Unit, property and connection values are instance
        /// parameters holding the XML's values.
        /// </summary>
        public unsafe CPluginAhuFamily(CPluginAhu unit, XPathNavigator xmlBlock)
        {
            m_unit = unit;
            m_xmlBlock = xmlBlock;
            m_connectorParamNames = new Dictionary<int, string>();
            bool isComponent = unit.isComponent || unit is CPluginAhuComponent;
            string name = !String.IsNullOrEmpty(unit.productCode) ? unit.productCode : !String.IsNullOrEmpty(unit.name) ? unit.name : unit.id;
            StaticUtils.RemoveIllegalRevitCharacters(ref name);
            m_productId = unit.productCode;
            m_familyName = name;
            m_symbolName = name;
            m_rfaCategory = (int)(isComponent ? BuiltInCategory.OST_DuctAccessory : BuiltInCategory.OST_MechanicalEquipment);
            m_familyGeometryType = (int)CFamilyGeometryType.Static;
            m_rfaConnectors = new List<CRevFamilyConnector>();
            m_rfaNonElectricalConnectors = new List<CRevFamilyConnector>();
            m_rfaElectricalConnectors = new List<CRevFamilyConnector>();
            m_builtInFamilyParams = new List<CParamDef>();
            m_familyParams = new List<CFamilyParamDef>();
            if (unit.gmModel != null && !String.IsNullOrEmpty(unit.gmModel.model))
            {
                m_gmModel = NativeXml.Read<CGmModel>(Encoding.UTF8.GetString(Convert.FromBase64String(unit.gmModel.model)));
            }

            if (!isComponent)
            {
                addValueParam("Pressure rise, supply", "Pa", unit.pressureRiseSupply.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
                addValueParam("Pressure rise, extract", "Pa", unit.pressureRiseExtract.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
            }
            if (unit.properties != null)
            {
                foreach (CAhuProperty prop in unit.properties)
                {
                    if (prop.visibility)
                    {
                        addValueParam(prop.description, prop.unit, prop.value, !isComponent);
                    }
                }
            }
            if (unit.connections != null)
            {
                foreach (CAhuConnection connection in unit.connections)
                {
                    addConnectionParams(connection);
                }
            }
            if (unit.documents != null)
            {
                foreach (CAhuDocument doc in unit.documents)
                {
                    addDocumentToFamilyParams(doc);
                }
            }
        }

        /// <summary>
        /// The parameters of a connection's properties; the one of its air flow (Qv_ls) is the flow of the
        /// connector of the connection's id (connectorParamNames). Connections with no numeric id of a
        /// system (e.g. 221) have none.
        /// </summary>
        private void addConnectionParams(CAhuConnection connection)
        {
            int id;
            if (connection.properties == null || connection.connectionId == null || connection.connectionId.Length < 3 || !int.TryParse(connection.connectionId, out id))
            {
                return;
            }
            foreach (CAhuProperty prop in connection.properties)
            {
                string name = addValueParam(connection.getParameterName(prop.description), prop.unit, prop.value, true);
                if (prop.id == "Qv_ls")
                {
                    m_connectorParamNames[id] = name;
                }
            }
        }

        /// <summary>
        /// Adds an instance parameter holding value: when numeric, an air flow for unit "l/s" and a pressure
        /// for "Pa" (the value in that unit, as CPluginAhuCreator.getPropertyValueFromParam reads them back);
        /// else text "value unit". Returns the parameter's name.
        /// </summary>
        private string addValueParam(string name, string unit, string value, bool numeric)
        {
            StaticUtils.RemoveIllegalRevitCharacters(ref name);
            ForgeTypeId valueUnit = null;
            string spec = "Text";
            switch (numeric ? unit : null)
            {
                case "l/s":
                    valueUnit = UnitTypeId.LitersPerSecond;
                    spec = "HVACAirflow";
                    break;
                case "Pa":
                    valueUnit = UnitTypeId.Pascals;
                    spec = "HVACPressure";
                    break;
            }
            double number = 0.0;
            CFamilyParamDef newParam = new CFamilyParamDef(name, FParameterType.GetId(spec), FBuiltInParameterGroup.GetId(valueUnit != null ? "PG_MECHANICAL_AIRFLOW" : "PG_DATA"));
            if (valueUnit != null && StaticUtils.StringToDouble(value, ref number))
            {
                newParam.categoryBindings.Add(new CCategoryBinding(builtInCategory, true, false, number, valueUnit, ""));
            }
            else
            {
                string text = String.IsNullOrEmpty(unit) ? value : value + " " + unit;
                newParam.categoryBindings.Add(new CCategoryBinding(builtInCategory, true, false, text ?? "", ""));
            }
            m_familyParams.Add(newParam);
            return name;
        }

        /// <summary>
        /// The plug-in's families have no product database record: the type gets the product code
        /// (shared parameter ProductCode) and the family parameters (familyParams) with their values, in
        /// the caller's transaction. False, traced, when a parameter can't be added.
        /// </summary>
        public override unsafe bool setFamilyTypeParameters(CQbase* qb, Document familyDocument, FamilyType familyType)
        {
            FamilyManager manager = familyDocument.FamilyManager;
            manager.CurrentType = familyType;
            bool result = true;
            using (CParameterManager parameterManager = new CParameterManager(familyDocument))
            {
                FamilyParameter productCode = parameterManager.addSharedFamilyParameter(CSharedParamId.ProductCode, builtInCategory, 0);
                if (productCode != null && m_unit.productCode != null)
                {
                    manager.Set(productCode, m_unit.productCode);
                }
                foreach (CFamilyParamDef def in m_familyParams)
                {
                    if (parameterManager.addFamilyParameter(def, null) == null)
                    {
                        StaticUtils.traceError(familyDocument.Application, "CPluginAhuFamily::setFamilyTypeParameters: parameter " + def.name + " not added");
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Ties the flow of each duct connector to the air flow parameter of its connection
        /// (connectorParamNames), in the caller's transaction.
        /// </summary>
        public override void setConnectorParams(Document doc)
        {
            foreach (CRevFamilyConnector connector in m_rfaNonElectricalConnectors)
            {
                string name;
                if (connector.connectorElement == null || connector.mepDiscipline != CMepDiscipline.mdDuct || !m_connectorParamNames.TryGetValue(connector.qmdTypeID, out name))
                {
                    continue;
                }
                FamilyParameter flow = doc.FamilyManager.get_Parameter(name);
                if (flow != null)
                {
                    doc.FamilyManager.AssociateElementParameterToFamilyParameter(connector.connectorElement.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM), flow);
                }
            }
        }
    }
}
