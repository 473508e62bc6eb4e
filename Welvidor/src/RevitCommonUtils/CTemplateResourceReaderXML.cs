using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.Runtime.InteropServices;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Exposes the template definitions read from XML; isValid always reports true, so it gives
    /// callers no real check.
    /// </summary>
    public class CTemplateResourceReaderXML : ITemplateResourceReader
    {
        private Dictionary<string, CFamilyParamDef> m_familyParams;
        private Dictionary<string, CParamDef> m_familyCateParams;
        private Dictionary<string, CSharedParamDef> m_familyShiredParams;
        private string m_genaricTempName;
        private string m_familyCategory;
        private string m_templateXMLFileName;
        private string m_connectorHolder;
        private int m_templateID;
        private int m_partTypeID;
        private int m_hostType;
        private int m_geomType;
        private CParamDefs m_paramDef;
        private parameterValidity m_paramValidity;
        private string m_genericNestedTempName;
        private string m_genericRadialArrayTempName;

        /// <summary>
        /// Marshalled as a one-byte bool so the value keeps its layout when it crosses a native
        /// boundary.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isValid()
        {
            bool result = true;
            return result;
        }

        public string FamilyCategory
        {
            get
            {
                string result = m_familyCategory;
                return result;
            }
        }

        /// <summary>
        /// The name is spelt as the field is; callers bind to this spelling, so renaming it breaks
        /// them.
        /// </summary>
        public string GenaricTemplateName
        {
            get
            {
                string result = m_genaricTempName;
                return result;
            }
        }

        public string ConnectorHolder
        {
            get
            {
                string result = m_connectorHolder;
                return result;
            }
        }

        /// <summary>
        /// Return family parameters as dictionary.
        /// </summary>
        public Dictionary<string, CFamilyParamDef> FamilyParams
        {
            get
            {
                Dictionary<string, CFamilyParamDef> result = m_familyParams;
                return result;
            }
        }

        /// <summary>
        /// Holds category (built-in) parameter definitions and is backed by m_familyCateParams.
        /// </summary>
        public Dictionary<string, CParamDef> BuiltInParameters
        {
            get
            {
                Dictionary<string, CParamDef> result = m_familyCateParams;
                return result;
            }
        }

        /// <summary>
        /// Backed by m_familyShiredParams; these entries are keyed by name, like the other two
        /// dictionaries.
        /// </summary>
        public Dictionary<string, CSharedParamDef> FamilySharedParameters
        {
            get
            {
                Dictionary<string, CSharedParamDef> result = m_familyShiredParams;
                return result;
            }
        }

        public string GenericNestedTemplateName
        {
            get
            {
                string result = m_genericNestedTempName;
                return result;
            }
        }

        public string GenericRadialArrayTemplateName
        {
            get
            {
                string result = m_genericRadialArrayTempName;
                return result;
            }
        }

        /// <summary>
        /// The template definition of a part class, host type, geometry type and family category: read from
        /// the file templateXMLFileName, or from the "TemplatesXML" resource when it is null.
        /// </summary>
        public CTemplateResourceReaderXML(Application app, int partTypeID, int hostType, int geomType, BuiltInCategory category, string templateXMLFileName = null)
        {
            m_paramDef = CParamDefs.instance(app);
            m_partTypeID = partTypeID;
            m_hostType = hostType;
            m_geomType = geomType;
            m_familyCategory = category.ToString();
            m_templateXMLFileName = templateXMLFileName;
            m_familyParams = new Dictionary<string, CFamilyParamDef>();
            m_familyCateParams = new Dictionary<string, CParamDef>();
            m_familyShiredParams = new Dictionary<string, CSharedParamDef>();
        }

        /// <summary>
        /// Reads the template definition m_templateXMLFileName names (the "TemplatesXML" resource of
        /// CResourcesXMLManger when no file is given) for the part class m_partTypeID, host type m_hostType,
        /// geometry type m_geomType and category: the family template (Name) whose PartClassIds hold the part
        /// class, else the one whose BuiltInCategories hold the category, else the first without part classes
        /// (HostType and GeomType 0 or missing fit any); the family category (the given one when the template
        /// lists it, else the template's first), the generic, nested and radial-array template names and the
        /// connector holder; through m_paramDef, the family and shared parameter definitions bound to that
        /// category or part class into their dictionaries; the built-in parameter values (Parameter elements)
        /// bound to them go to BuiltInParameters. False when no template fits.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool loadParametersToProperties()
        {
            using (CXmlParser xml = new CXmlParser())
            {
                bool opened = m_templateXMLFileName != null ? xml.openXmlForRead(m_templateXMLFileName) : xml.openXmlForRead(CResourcesXMLManger.TemplateXML);
                if (!opened)
                {
                    return false;
                }
                string byClass = "PartClassIds/PartClassId[@PartClassId='" + m_partTypeID + "']";
                string byCategory = "BuiltInCategories/BuiltInCategory[@BuiltInCategory='" + m_familyCategory + "']";
                XPathNavigator template = null;
                foreach (string fit in new[] { byClass, byCategory, "not(PartClassIds/PartClassId)" })
                {
                    XPathNodeIterator templates = xml.navigator.Select("/Templates/Template[" + fit + "]");
                    while (template == null && templates.MoveNext())
                    {
                        if (fitsType(templates.Current, "HostType", m_hostType) && fitsType(templates.Current, "GeomType", m_geomType))
                        {
                            template = templates.Current.Clone();
                            m_templateID = templates.CurrentPosition;
                        }
                    }
                    if (template != null)
                    {
                        break;
                    }
                }
                if (template == null)
                {
                    return false;
                }
                m_genaricTempName = template.SelectSingleNode("Name").Value;
                XPathNavigator holder = template.SelectSingleNode("ConnectorHolder");
                m_connectorHolder = holder == null ? null : holder.Value;
                if (template.SelectSingleNode(byCategory) == null)
                {
                    m_familyCategory = template.SelectSingleNode("BuiltInCategories/BuiltInCategory/@BuiltInCategory").Value;
                }
                xml.queryStringValue("/Templates/@NestedTemplate", ref m_genericNestedTempName);
                xml.queryStringValue("/Templates/@RadialArrayTemplate", ref m_genericRadialArrayTempName);

                BuiltInCategory category = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), m_familyCategory);
                foreach (CFamilyParamDef def in m_paramDef.getFamilyParameters(category, false).Concat(m_paramDef.getFamilyParameters(m_partTypeID, false)))
                {
                    m_familyParams[def.name] = def;
                }
                foreach (CSharedParamDef def in m_paramDef.getSharedParameters(category, false).Concat(m_paramDef.getSharedParameters(m_partTypeID, false)))
                {
                    m_familyShiredParams[def.name] = def;
                }
                XPathNodeIterator parameters = xml.navigator.Select("/Templates/Parameter[BuiltInCategories/BuiltInCategory[@BuiltInCategory='" + m_familyCategory + "'] or " + byClass + "]");
                while (parameters.MoveNext())
                {
                    CParamDef def = new CParamDef();
                    def.name = parameters.Current.SelectSingleNode("BuiltInParameter").Value;
                    XPathNavigator value = parameters.Current.SelectSingleNode("DefaultValue");
                    def.categoryBindings.Add(new CCategoryBinding(category, false, false, value == null ? "" : value.Value, ""));
                    m_familyCateParams[def.name] = def;
                }
            }
            return true;
        }

        /// <summary>
        /// Whether the template's host or geometry type element (0 or missing for any) fits the value.
        /// </summary>
        private static bool fitsType(XPathNavigator template, string element, int value)
        {
            XPathNavigator node = template.SelectSingleNode(element);
            return node == null || node.ValueAsInt == 0 || node.ValueAsInt == value;
        }
    }
}
