/*
 * Turns an XML file of air handling units into Revit families that are loaded into the project.
 * readAhuData fills m_ahuData with one CAHUData per Block element, each holding its native
 * geometry model and its duct connections. createFamilies then works through that list in order.
 * For each unit it opens a family document from the template and, in one transaction, adds the
 * body, the connectors and the type parameters. It saves the family to a temporary .rfa, closes
 * it, loads that file into the project in a second transaction and deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Creates the air handling unit families of a Novagg file (.nvcd) and loads them into the
    /// project. Each unit (a Block element) becomes a mechanical equipment family made from the
    /// template in the template folder: its body from the unit's geometry model, one rectangular
    /// duct connector per connection, and its product data as type parameters.
    /// </summary>
    /// <remarks>
    /// File layout: Novagg/Block, each with AppName, BlockId, QpdClass, ProductId, ProductCode,
    /// Description, UnitSize, SoundSurrounding, HexType, Geometry/CGmModel and
    /// DuctConnections/DuctConnection, each with ConnectionId, SystemType, Dimension_mm,
    /// Position_mm, Direction, Normal, Flow_ls, PressureDrop_pa, SoundGeneration and
    /// SoundAttenuation. Points and sizes are "x,y,z" in millimetres.
    /// </remarks>
    public partial class CAhuFamilyCreator
    {
        /// <summary>
        /// The template's file name; it is joined to the template folder with a backslash when each
        /// family document is opened.
        /// </summary>
        private const string TemplateName = "Metric Mechanical Equipment.rft";

        /// <summary>
        /// Units read from the file, in file order; each owns its native geometry model, which
        /// dispose releases through CAHUData.Dispose.
        /// </summary>
        private List<CAHUData> m_ahuData;

        /// <summary>
        /// Only stores its inputs; the file is not opened or read until CreateFamilies runs.
        /// </summary>
        public CAhuFamilyCreator(Application app, Document project, string templateFolder, string xmlFilePath)
        {
            m_app = app;
            m_project = project;
            m_templateFolder = templateFolder;
            m_xmlFilePath = xmlFilePath;
            m_xmlParser = new CXmlParser();
            m_ahuData = new List<CAHUData>();
        }

        /// <summary>
        /// Reads the file and creates and loads one family per unit. Returns the loaded family
        /// types, an empty list when the file has no units or a family could not be made.
        /// </summary>
        public List<FamilySymbol> CreateFamilies()
        {
            List<FamilySymbol> familySymbols = new List<FamilySymbol>();
            // The || short-circuits, so families are built only when at least one unit was read. A
            // failure part way through the units returns an empty list, even for families that
            // were already loaded.
            if (!readAhuData() || !createFamilies(familySymbols))
            {
                familySymbols.Clear();
            }
            return familySymbols;
        }

        /// <summary>
        /// Parses "x,y,z" into a point. Returns false when the text does not hold three numbers.
        /// </summary>
        public static bool convertStringToXYZ(string xyzString, ref XYZ xyz)
        {
            if (string.IsNullOrEmpty(xyzString))
            {
                return false;
            }
            // For example "100, 200, 0" splits into three parts, which are trimmed and parsed to
            // XYZ(100,200,0). "100,200" has two parts and is rejected, and xyz keeps its old
            // value.
            string[] parts = xyzString.Split(',');
            double[] values = new double[3];
            if (parts.Length != 3)
            {
                return false;
            }
            for (int i = 0; i < 3; i++)
            {
                if (!StaticUtils.StringToDouble(parts[i].Trim(), ref values[i]))
                {
                    return false;
                }
            }
            xyz = new XYZ(values[0], values[1], values[2]);
            return true;
        }

        private bool readAhuData()
        {
            if (!m_xmlParser.openXmlForRead(m_xmlFilePath))
            {
                return false;
            }
            // Each Block directly under the root element becomes one unit; other elements are
            // ignored.
            XPathNodeIterator blocks = m_xmlParser.navigator.Select("/Novagg/Block");
            while (blocks.MoveNext())
            {
                XPathNavigator block = blocks.Current;
                CAHUData unit = new CAHUData();
                unit.appName = childText(block, "AppName", unit.appName);
                unit.blockId = childText(block, "BlockId", unit.blockId);
                unit.qpdClass = childText(block, "QpdClass", unit.qpdClass);
                unit.productId = childText(block, "ProductId", unit.productId);
                unit.productCode = childText(block, "ProductCode", unit.productCode);
                unit.description = childText(block, "Description", unit.description);
                unit.unitSize = childText(block, "UnitSize", unit.unitSize);
                unit.soundSurrounding = childText(block, "SoundSurrounding", unit.soundSurrounding);
                unit.hexType = childText(block, "HexType", unit.hexType);

                // The whole CGmModel element, with its tags, is handed to the native reader. A
                // unit without geometry is still kept and gets no body.
                XPathNavigator geometry = block.SelectSingleNode("Geometry/CGmModel");
                if (geometry != null)
                {
                    unit.readGmModel(geometry.OuterXml);
                }

                XPathNodeIterator connections = block.Select("DuctConnections/DuctConnection");
                while (connections.MoveNext())
                {
                    XPathNavigator xmlConnection = connections.Current;
                    CAHUConnectionData connection = new CAHUConnectionData();
                    connection.connectionId = childText(xmlConnection, "ConnectionId", connection.connectionId);
                    connection.systemType = childText(xmlConnection, "SystemType", connection.systemType);
                    connection.dimension_mm = childText(xmlConnection, "Dimension_mm", connection.dimension_mm);
                    connection.position_mm = childText(xmlConnection, "Position_mm", connection.position_mm);
                    connection.direction = childText(xmlConnection, "Direction", connection.direction);
                    connection.normal = childText(xmlConnection, "Normal", connection.normal);
                    connection.flow_ls = childText(xmlConnection, "Flow_ls", connection.flow_ls);
                    connection.pressureDrop_pa = childText(xmlConnection, "PressureDrop_pa", connection.pressureDrop_pa);
                    connection.soundGeneration = childText(xmlConnection, "SoundGeneration", connection.soundGeneration);
                    connection.soundAttenuation = childText(xmlConnection, "SoundAttenuation", connection.soundAttenuation);
                    unit.ductConnections.Add(connection);
                }
                // A unit is added even when it has no connections.
                m_ahuData.Add(unit);
            }
            // False both when the file cannot be opened and when it has no Block elements.
            return m_ahuData.Count > 0;
        }

        private string childText(XPathNavigator parent, string childName, string defaultValue)
        {
            // The value starts as the default, so the field keeps its current value if
            // getChildValue leaves the ref untouched.
            string value = defaultValue;
            m_xmlParser.getChildValue(parent, childName, ref value);
            return value;
        }

        protected override bool createFamilies(List<FamilySymbol> familySymbols)
        {
            foreach (CAHUData unit in m_ahuData)
            {
                // The product code, stripped of characters that Revit and .rfa file names do not
                // allow, names the temporary file, and loading takes the family name from that
                // file name.
                string familyName = unit.productCode;
                StaticUtils.RemoveIllegalRevitCharacters(ref familyName);
                StaticUtils.RemoveIllegalRfaCharacters(ref familyName);
                string rfaPath = Path.Combine(Path.GetTempPath(), familyName + ".rfa");

                // Each unit gets a fresh family document made from the same template.
                Document familyDoc = m_app.NewFamilyDocument(m_templateFolder + "\\" + TemplateName);
                try
                {
                    using (Transaction transaction = new Transaction(familyDoc, "Create air handling unit"))
                    {
                        transaction.Start();
                        // The steps run in order and stop at the first failure. The rollback
                        // leaves the family document unchanged, and the finally block still closes
                        // it.
                        if (!createBody(familyDoc, unit) || !createConnectors(familyDoc, unit) || !setTypeParameters(familyDoc, unit))
                        {
                            transaction.RollBack();
                            return false;
                        }
                        transaction.Commit();
                    }
                    SaveAsOptions options = new SaveAsOptions();
                    options.OverwriteExistingFile = true;
                    // Overwriting is needed because the temporary file may remain from an earlier
                    // run, or another unit may have the same cleaned product code.
                    familyDoc.SaveAs(rfaPath, options);
                }
                finally
                {
                    // Closed without saving, since the family was already written with SaveAs;
                    // this also runs on the early return.
                    familyDoc.Close(false);
                }

                Family family = null;
                using (Transaction transaction = new Transaction(m_project, "Load air handling unit"))
                {
                    transaction.Start();
                    m_project.LoadFamily(rfaPath, new AutomaticFamilyLoadOptions(), out family);
                    transaction.Commit();
                }
                // The temporary file is deleted before the load result is checked, so no .rfa is
                // left behind on either path.
                StaticUtils.deleteDiskFile(rfaPath);
                if (family == null)
                {
                    return false;
                }
                // Every type of the loaded family is returned, not only the first one.
                foreach (ElementId symbolId in family.GetFamilySymbolIds())
                {
                    familySymbols.Add((FamilySymbol)m_project.GetElement(symbolId));
                }
            }
            return familySymbols.Count > 0;
        }

        private unsafe bool createBody(Document familyDoc, CAHUData unit)
        {
            // Without a geometry model the family keeps whatever the template holds, and that is
            // not a failure.
            if (unit.gmModel == null)
            {
                return true;
            }
            using (GmModelToRfa converter = new GmModelToRfa(m_app, familyDoc))
            {
                return converter.createGeometry(unit.gmModel);
            }
        }

        /// <summary>
        /// One rectangular duct connector per connection, on a work plane through its position that
        /// faces its direction, its height along the connection's normal. Supply and exhaust air
        /// leave the unit, outdoor and extract air enter it. The connection id and system type are
        /// kept in the connector's description, where getConnectorData reads them.
        /// </summary>
        private bool createConnectors(Document familyDoc, CAHUData unit)
        {
            foreach (CAHUConnectionData connection in unit.ductConnections)
            {
                XYZ position = connection.positionXYZ_mm;
                XYZ direction = null;
                XYZ normal = null;
                XYZ size = null;
                int systemType = 0;
                // The || stops at the first value that is missing or unreadable. Position comes
                // from the connection's own parsed property, while the other values are parsed
                // here from their strings.
                if (position == null || !convertStringToXYZ(connection.direction, ref direction) ||
                    !convertStringToXYZ(connection.normal, ref normal) || !convertStringToXYZ(connection.dimension_mm, ref size) ||
                    !int.TryParse(connection.systemType, out systemType))
                {
                    StaticUtils.traceError(m_app, "CAhuFamilyCreator::createConnectors: connection " + connection.connectionId + " has no valid position, direction, normal, size or system type");
                    return false;
                }

                // These defaults cover every system type code the switch does not list: supply air
                // leaving the unit.
                DuctSystemType ductSystemType = DuctSystemType.SupplyAir;
                FlowDirectionType flowDirection = FlowDirectionType.Out;
                switch (systemType)
                {
                    // Outdoor air keeps the SupplyAir classification and only its flow direction
                    // is reversed.
                    case 53: // outdoor air
                        flowDirection = FlowDirectionType.In;
                        break;
                    case 52: // return (extract) air
                        ductSystemType = DuctSystemType.ReturnAir;
                        flowDirection = FlowDirectionType.In;
                        break;
                    case 54: // exhaust air
                        ductSystemType = DuctSystemType.ExhaustAir;
                        break;
                }

                // The position is in millimetres and is scaled into Revit's internal feet. For
                // example, (1000,0,0) mm becomes about (3.281,0,0).
                XYZ origin = position.Multiply(UnitUtils.ConvertToInternalUnits(1.0, UnitTypeId.Millimeters));
                direction = direction.Normalize();
                normal = normal.Normalize();
                // The plane's x axis is normal × direction and its y axis is the normal, so its
                // own normal is direction when direction and normal are perpendicular. For
                // example, direction (1,0,0) and normal (0,0,1) give an x axis of (0,1,0), and the
                // plane faces (1,0,0).
                Plane plane = Plane.CreateByOriginAndBasis(origin, normal.CrossProduct(direction), normal);
                SketchPlane sketchPlane = SketchPlane.Create(familyDoc, plane);
                ConnectorElement connector = ConnectorElement.CreateDuctConnector(familyDoc, ductSystemType, ConnectorProfileType.Rectangular, sketchPlane.GetPlaneReference());
                // Dimension_mm gives width as X and height as Y, both in millimetres; Z is not
                // used.
                connector.Width = UnitUtils.ConvertToInternalUnits(size.X, UnitTypeId.Millimeters);
                connector.Height = UnitUtils.ConvertToInternalUnits(size.Y, UnitTypeId.Millimeters);

                using (CElementParameters connectorParams = new CElementParameters(connector))
                {
                    // The text is stored as "id;systemType", for example "3;53", and
                    // getConnectorData splits it back.
                    connectorParams.setValue(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION, connection.connectionId + ";" + connection.systemType);
                    connectorParams.setValue(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, (int)flowDirection);
                    // Flow is given in l/s and pressure drop in Pa; both are converted from these
                    // units to internal units when they are set.
                    connectorParams.setValue(BuiltInParameter.RBS_DUCT_FLOW_PARAM, StaticUtils.StringToDouble(connection.flow_ls), UnitTypeId.LitersPerSecond);
                    connectorParams.setValue(BuiltInParameter.RBS_PRESSURE_DROP, StaticUtils.StringToDouble(connection.pressureDrop_pa), UnitTypeId.Pascals);
                }
            }
            return true;
        }

        /// <summary>
        /// The product code, product id and unit size become shared type parameters; the
        /// description, model and manufacturer go to the template's own type parameters.
        /// </summary>
        private bool setTypeParameters(Document familyDoc, CAHUData unit)
        {
            FamilyManager familyManager = familyDoc.FamilyManager;
            CParameterManager parameterManager = new CParameterManager(familyDoc);
            // These three shared parameters are added to the mechanical equipment category. Each
            // family parameter returned is set at once for the current type.
            familyManager.Set(parameterManager.addSharedFamilyParameter(CSharedParamId.ProductCode, BuiltInCategory.OST_MechanicalEquipment, 0), unit.productCode);
            familyManager.Set(parameterManager.addSharedFamilyParameter(CSharedParamId.ProductId, BuiltInCategory.OST_MechanicalEquipment, 0), unit.productId);
            familyManager.Set(parameterManager.addSharedFamilyParameter(CSharedParamId.Size, BuiltInCategory.OST_MechanicalEquipment, 0), unit.unitSize);
            familyManager.Set(familyManager.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION), unit.description);
            // The product id is stored twice: once in the shared ProductId parameter and once in
            // the template's Model parameter.
            familyManager.Set(familyManager.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL), unit.productId);
            // The AppName text becomes the manufacturer.
            familyManager.Set(familyManager.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER), unit.appName);
            return true;
        }

        /// <summary>
        /// Releases every unit's native geometry model before the list is cleared, then releases
        /// the XML parser.
        /// </summary>
        private void dispose()
        {
            foreach (CAHUData unit in m_ahuData)
            {
                unit.Dispose();
            }
            m_ahuData.Clear();
            m_xmlParser.Dispose();
        }
    }
}
