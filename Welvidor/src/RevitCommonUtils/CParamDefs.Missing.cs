using System;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace Welvidor.RevitCommonUtils
{
    public partial class CParamDefs
    {
        /// <summary>
        /// File name of the shared parameter file shipped beside this assembly.
        /// </summary>
        public const string SharedParamFileName = "BelviLixSharedParameters.txt";

        /// <summary>
        /// The definitions, read on first use: the embedded "ParameterDefinitions" XML and the shared
        /// parameter file (defaultSharedParamFilePath). Throws EParamHandlingException when either is
        /// invalid, and then reads them again on the next call.
        /// </summary>
        public static CParamDefs instance(Autodesk.Revit.ApplicationServices.Application app)
        {
            if (sm_instance == null)
            {
                CParamDefs paramDefs = new CParamDefs(app);
                using (CXmlParser xml = new CXmlParser())
                {
                    if (!xml.openXmlForRead(CResourcesXMLManger.ParameterDefinitionsXML))
                        throw new EParamHandlingException(ParamHandlingStatus.InternalDefinitionFileInvalid, xml.errorDesc());
                    paramDefs.readXML(xml);
                }
                paramDefs.readExternalDefinitions();
                sm_instance = paramDefs;
            }
            return sm_instance;
        }

        /// <summary>
        /// Shared parameter file path: the registry value "SharedParameterFile" of the product's key, or
        /// else the file shipped beside this assembly.
        /// </summary>
        public string defaultSharedParamFilePath
        {
            get
            {
                if (m_defaultSharedParamFilePath == null)
                {
                    string path = null;
                    string key = MagiRevitVersionInformation.getBelvilixRegistryKeyName() + MagiRevitVersionInformation.getAppRegKey();
                    if (!StaticUtils.readStringFromRegistry(key, "SharedParameterFile", ref path))
                        path = Path.Combine(Path.GetDirectoryName(typeof(CParamDefs).Assembly.Location), SharedParamFileName);
                    m_defaultSharedParamFilePath = path;
                }
                return m_defaultSharedParamFilePath;
            }
        }

        /// <summary>
        /// Storage type that holds values of the type: int, double, string or ElementId; None for others.
        /// </summary>
        public static StorageType ValueTypeToStorageType(Type type)
        {
            if (type == typeof(int))
                return StorageType.Integer;
            if (type == typeof(double))
                return StorageType.Double;
            if (type == typeof(string))
                return StorageType.String;
            if (type == typeof(ElementId))
                return StorageType.ElementId;
            return StorageType.None;
        }

        /// <summary>
        /// Reads a SharedParameter element, in the form writeSharedParam writes. The valid project
        /// categories are those of its project bindings. Null for an element without children.
        /// </summary>
        protected CSharedParamDef readSharedParamDefinition(XPathNavigator nav)
        {
            CSharedParamDef sharedDef = new CSharedParamDef();
            CParamDef def = sharedDef;
            XPathNavigator goTo = nav.CreateNavigator();
            if (!goTo.MoveToFirstChild())
                return null;

            do
            {
                if (readParamValue(goTo, ref def))
                    continue;
                if (goTo.LocalName.Equals("Guid"))
                    sharedDef.guid = new Guid(goTo.Value);
                else if (goTo.LocalName.Equals("Group"))
                    sharedDef.sharedParamGroup = goTo.Value;
                else if (goTo.LocalName.Equals("Visible"))
                    sharedDef.isVisible = goTo.ValueAsBoolean;
                else if (goTo.LocalName.Equals("UserModifiable"))
                    sharedDef.isUserModifiable = goTo.ValueAsBoolean;
                else if (goTo.LocalName.Equals("ToolTip"))
                    sharedDef.toolTip = goTo.Value;
            } while (goTo.MoveToNext());

            sharedDef.validProjectCategories = sharedDef.categoryBindings.Where(b => b.isProject).Select(b => b.category).ToList();
            return sharedDef;
        }

        /// <summary>
        /// Reads a FamilyParameter element, in the form writeFamilyParam writes. Null for an element
        /// without children.
        /// </summary>
        protected CFamilyParamDef readFamilyParamDefinition(XPathNavigator nav)
        {
            CParamDef def = new CFamilyParamDef();
            XPathNavigator goTo = nav.CreateNavigator();
            if (!goTo.MoveToFirstChild())
                return null;

            do
            {
                readParamValue(goTo, ref def);
            } while (goTo.MoveToNext());

            return (CFamilyParamDef)def;
        }

        /// <summary>
        /// Reads one child element that writeParam, writeParamValidity or writeCategories writes.
        /// False for other elements.
        /// </summary>
        private bool readParamValue(XPathNavigator goTo, ref CParamDef def)
        {
            string value = goTo.Value;
            switch (goTo.LocalName)
            {
                case "Name":
                    def.name = value;
                    break;
                case "Description":
                    def.description = value;
                    break;
                case "Discipline":
                    def.discipline = value;
                    break;
                case "DataType":
                    def.parameterType = FParameterType.GetId(value);
                    break;
                case "BuiltInParameterGroup":
                    def.group = FBuiltInParameterGroup.GetId(value);
                    break;
                case "ReleaseFirst":
                    def.firstRelease = value;
                    break;
                case "ReleaseUpdated":
                    def.updatedRelease = value;
                    break;
                case "MagiParameter":
                    def.paramId = goTo.ValueAsInt;
                    break;
                case "AssociatedElementParameter":
                    CAssociatedParam associated = new CAssociatedParam();
                    associated.name = value;
                    readAssociatedParameter(goTo, ref associated);
                    def.associateParm = associated;
                    break;
                case "ParameterValidity":
                    readParameterValidity(goTo, ref def);
                    break;
                case "BuiltInCategories":
                    readCategories(goTo, ref def);
                    break;
                case "PartClassIds":
                    readPartClasses(goTo, ref def);
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
