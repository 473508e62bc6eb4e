using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System.Collections.Generic;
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
        /// Reads the template definition m_templateXMLFileName names (the "TemplatesXML" resource of
        /// CResourcesXMLManger when no file is given) for the part class m_partTypeID, host type m_hostType
        /// and geometry type m_geomType: the family category, the generic, nested and radial-array template
        /// names and the connector holder, and, through m_paramDef, the family, built-in and shared parameter
        /// definitions of that template into the three dictionaries. False when the template is not found.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool loadParametersToProperties()
        {
            throw new System.NotImplementedException("phase B: read the template definition into the properties");
        }
    }
}
