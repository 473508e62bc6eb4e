using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welvidor.TemplateUtils
{
    /// <summary>
    /// Serializable class for Built In Categories, which are the classes associated with Parameter definitions
    /// </summary>
    [Serializable]
    [XmlType("BuiltInCategory")]
    public class CBuiltInCategoryBinding
    {
        /// <summary>
        /// represents a BuiltInCategory for a parameter implmentation in the xml Template file
        /// </summary>

        /// <summary>
        /// built in category
        /// </summary>
        private string m_builtInCategory;
        /// <summary>
        /// Get or Set the Built In Category
        /// </summary>
        [XmlAttribute("BuiltInCategory")]
        public String BuiltInCategory
        {
            get { return m_builtInCategory; }
            set { m_builtInCategory = value; }
        }


        private string m_defaultValue;
        /// <summary>
        /// a default value
        /// </summary>
        [XmlAttribute("DefaultValue")]
        public String DefaultValue
        {
            get { return m_defaultValue; }
            set { m_defaultValue = value; }
        }
        private String m_connectorHolder;
        /// <summary>
        /// connector holder primary use for StorageType String
        /// </summary>
        [XmlAttribute("ConnectorHolder")]
        public String ConnectorHolder
        {
            get { return m_connectorHolder; }
            set { m_connectorHolder = value; }
        }

        /// <summary>
        /// initializes a new instance of this element.
        /// Parameter to connect defineable CParamDef params,
        /// takes the built in parameter and the parameters default value,
        /// </summary>
        /// <param name="builtInCategory">Built In Category</param>
        /// <param name="defaultValue">Default Value</param>
        public CBuiltInCategoryBinding(String builtInCategory, String defaultValue)
        {
            m_builtInCategory = builtInCategory;
            m_defaultValue = defaultValue;
        }

        /// <summary>
        /// Constructor for XML serialization only
        /// </summary>
        /// 
        [Obsolete("For XML Serialization Only", true)]
        public CBuiltInCategoryBinding() {}
    }
    /// <summary>
    /// Serializable class for Part Class IDs, which are the classes associated with Parameter definitions
    /// </summary>
    [Serializable]
    [XmlType("PartClassId")]
    public class CPartClassIdBinding
    {
        /// <summary>
        /// represents a PartClassId for a parameter implmentation in the xml Template file
        /// </summary>

        /// <summary>
        /// Part Class Id
        /// </summary>
        private int m_partClassId;
        /// <summary>
        /// Get or Set the PartClass ID
        /// </summary>
        [XmlAttribute("PartClassId")]
        public int PartClassID
        {
            get { return m_partClassId; }
            set { m_partClassId = value; }
        }


        private string m_defaultValue;
        /// <summary>
        /// a default value
        /// </summary>
        [XmlAttribute("DefaultValue")]
        public String DefaultValue
        {
            get { return m_defaultValue; }
            set { m_defaultValue = value; }
        }
        private String m_connectorHolder;
        /// <summary>
        /// connector holder primary use for StorageType String
        /// </summary>
        [XmlAttribute("ConnectorHolder")]
        public String ConnectorHolder
        {
            get { return m_connectorHolder; }
            set { m_connectorHolder = value; }
        }

        /// <summary>
        /// initializes a new instance of this element.
        /// Parameter to connect defineable CParamDef params,
        /// takes the part class and the parameters default value,
        /// </summary>
        /// <param name="partClassId">Part Class Id</param>
        /// <param name="defaultValue">Default Value</param>
        public CPartClassIdBinding(int partClassId, String defaultValue)
        {
            m_partClassId = partClassId;
            m_defaultValue = defaultValue;
        }

        /// <summary>
        /// Constructor for XML serialization only
        /// </summary>
        /// 
        [Obsolete("For XML Serialization Only", true)]
        public CPartClassIdBinding() {}
    }
    /// <summary>
    /// Serializable class for Template Parameter definition
    /// Read from the xml parameter in customer template file
    /// </summary>
    [Serializable]
    [XmlType("Parameter")]
    public class CXMLParameterDef
    {
        /// <summary>
        /// represents a parameter implmentation in the xml Template file
        /// </summary>

        /// <summary>
        /// custom parameter name
        /// </summary>
        private string m_name;
        /// <summary>
        /// Get or Set the Name
        /// </summary>
        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }


        private string m_builtInParameter;
        /// <summary>
        /// built in parameter
        /// </summary>
        public String BuiltInParameter
        {
            get { return m_builtInParameter; }
            set { m_builtInParameter = value; }
        }

        /// <summary>
        /// a string representation of the revit storage type of the parameter
        /// </summary>
        private string m_storageType;

        private string m_defaultValue;
        /// <summary>
        /// a default value
        /// </summary>
        [XmlElement("DefaultValue", IsNullable = true)]
        public String DefaultValue
        {
            get { return m_defaultValue; }
            set { m_defaultValue = value; }
        }

        /// <summary>
        /// Copy Constructor
        /// Copies the name and the built in parameter and creates empty category and part class lists
        /// </summary>
        /// <param name="value">CXMLParameterDef to copy</param>       
        public CXMLParameterDef(CXMLParameterDef value)
        {
            this.m_name = value.Name;
            this.m_builtInParameter = value.BuiltInParameter;
            this.m_partClassList = new List<CPartClassIdBinding>();
            this.m_cateList = new List<CBuiltInCategoryBinding>();
        }
        /// <summary>
        /// initializes a new instance of this element.
        /// Parameter w/out direct Value connections and read from XmlFile for associated parameters.
        /// </summary>
        /// <param name="name">Name of the Parameter</param>
        /// <param name="builtInParameter">Built In Type of the Parameter from Revit</param>
        /// <param name="storageType">Storage Type of the Parameter Definition from Revit</param>
        public CXMLParameterDef(String name, String builtInParameter, String storageType)
        {
            m_name = name;
            m_builtInParameter = builtInParameter;
            m_storageType = storageType;
        }

        /// <summary>
        /// Constructor for XML serialization only
        /// </summary>
        /// 
        [Obsolete("For XML Serialization Only", true)]
        public CXMLParameterDef() {}


        private List<CBuiltInCategoryBinding> m_cateList;

        /// <summary>
        /// Returns the list of Categories that the Parameter is associated with
        /// </summary>
        [XmlArray("BuiltInCategories", IsNullable = true)]
        [XmlArrayItem("BuiltInCategory", IsNullable = true)]
        public List<CBuiltInCategoryBinding> CateList
        {
            get { return m_cateList; }
            set { m_cateList = value; }
        }

        private List<CPartClassIdBinding> m_partClassList;
        /// <summary>
        /// Returns the list of Part Class Ids that the Parameter is associated with
        /// </summary>
        [XmlArray("PartClassIds", IsNullable = true)]
        [XmlArrayItem("PartClassId", IsNullable = true)]
        public List<CPartClassIdBinding> PartClassList
        {
            get { return m_partClassList; }
            set { m_partClassList = value; }
        }
    }

    /// <summary>
    /// Serializable class for Template
    /// Read from the xml templete in customer template file
    /// </summary>
    /// 
    [Serializable]
    [XmlType("Template")]
    public class CTemplate
    {
        /// <summary>
        /// custom template name
        /// </summary>
        private string m_name;
        /// <summary>
        /// Get or Set the Name
        /// </summary>
        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        private int m_hostType;
        public int HostType
        {
            get { return m_hostType; }
            set { m_hostType = value; }
        }


        private int m_geomType;
        public int GeomType
        {
            get { return m_geomType; }
            set { m_geomType = value; }
        }

        private string m_connectorHolder;
        [XmlElement("ConnectorHolder", IsNullable = true)]
        public string ConnectorHolder
        {
            get { return m_connectorHolder; }
            set { m_connectorHolder = value; }
        }

        /// <summary>
        /// initializes a new instance of this element.
        /// Template w/out direct Value connections and read from XmlFile for associated categories.
        /// </summary>
        /// <param name="name">Name of the Template</param>
        public CTemplate(String name, int hostType, int geomType)
        {
            m_name = name;
            m_hostType = hostType;
            m_geomType = geomType;
        }

        /// <summary>
        /// Constructor for XML serialization only
        /// </summary>
        /// 
        [Obsolete("For XML Serialization Only", true)]
        public CTemplate() {}


        private List<CBuiltInCategoryBinding> m_cateList;

        /// <summary>
        /// Returns the list of Categories that the Template is associated with
        /// </summary>
        [XmlArray("BuiltInCategories", IsNullable = true)]
        [XmlArrayItem("BuiltInCategory", IsNullable = true)]
        public List<CBuiltInCategoryBinding> CateList
        {
            get { return m_cateList; }
            set { m_cateList = value; }
        }

        private List<CPartClassIdBinding> m_partClassList;
        /// <summary>
        /// Returns the list of Part Class Ids that the Template is associated with
        /// </summary>
        [XmlArray("PartClassIds", IsNullable = true)]
        [XmlArrayItem("PartClassId", IsNullable = true)]
        public List<CPartClassIdBinding> PartClassList
        {
            get { return m_partClassList; }
            set { m_partClassList = value; }
        }
    }
}
