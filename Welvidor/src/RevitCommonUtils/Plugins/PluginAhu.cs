/*
 * Describes a unit and its parts as a tree of objects shaped for XmlSerializer. CAHUBaseModel
 * supplies identity, model parameters, properties and a product code; CPluginAhu adds parent and
 * system ids, documents, connections, geometry data and size values; CPluginAhuComponent nests the
 * same shape as child parts through the components list. Every property is a plain get/set over a
 * private field with no checks, and only the XmlElement, XmlAttribute, XmlText and XmlType
 * attributes decide the names in the output.
 */
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils.Plugins
{
	/// <summary>
	/// Its five properties are written as the elements ID, Name, ModelParameters, prop and
	/// ProductCode, and XmlSerializer writes these inherited members ahead of those declared in
	/// CPluginAhu.
	/// </summary>
	public class CAHUBaseModel
	{
		/// <summary>
		/// Id of the Hvac Component.
		/// </summary>
		[System.Xml.Serialization.XmlElement("ID")]
		public string id
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}


		/// <summary>
		/// Name of the Hvac Component.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Name")]
		public string name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}


		/// <summary>
		/// Model parameters of the Hvac Component.
		/// </summary>
		[System.Xml.Serialization.XmlElement("ModelParameters")]
		public string modelParameters
		{
			get
			{
				return m_modelParameters;
			}
			set
			{
				m_modelParameters = value;
			}
		}


		/// <summary>
		/// Properties of the Component.
		/// </summary>
		[System.Xml.Serialization.XmlElement("prop")]
		public CAhuProperties properties
		{
			get
			{
				return m_properties;
			}
			set
			{
				m_properties = value;
			}
		}


		/// <summary>
		/// Unique Product Code.
		/// </summary>
		[System.Xml.Serialization.XmlElement("ProductCode")]
		public string productCode
		{
			get
			{
				return m_productCode;
			}
			set
			{
				m_productCode = value;
			}
		}

		private string m_id;
		private string m_name;
		private string m_modelParameters;
		private CAhuProperties m_properties;
		private string m_productCode;
	}


	/// <summary>
	/// Carries a text body plus a node count; the public parameterless constructor lets
	/// XmlSerializer create it when reading.
	/// </summary>
	public class CGmModelForXmlSerialization
	{
		public CGmModelForXmlSerialization()
		{
		}

		/// <summary>
		/// XmlText puts the string directly into the element's content rather than into a child
		/// element.
		/// </summary>
		[System.Xml.Serialization.XmlText]
		public string model
		{
			get
			{
				return m_model;
			}
			set
			{
				m_model = value;
			}
		}

		/// <summary>
		/// With the GmModel element name used by CPluginAhu, a model text abc and nNodes 3
		/// serialize as &lt;GmModel nNodes="3"&gt;abc&lt;/GmModel&gt;.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("nNodes")]
		public int nNodes
		{
			get
			{
				return m_nNodes;
			}
			set
			{
				m_nNodes = value;
			}
		}

		private string m_model;

		private int m_nNodes;
	}


	/// <summary>
	/// Includes the details of BelviLix Ahu class object, which holds all the data about Magi Ahu.
	/// </summary>
	[System.Xml.Serialization.XmlType("BelviLixAhu")]
	public class CPluginAhu : CAHUBaseModel
	{
		/// <summary>
		/// Each member from here on is written under the element name given in its XmlElement
		/// attribute.
		/// </summary>
		[System.Xml.Serialization.XmlElement("ParentID")]
		public string parentId
		{
			get
			{
				return m_parentId;
			}
			set
			{
				m_parentId = value;
			}
		}


		[System.Xml.Serialization.XmlElement("MagiPartType")]
		public string magiPartType
		{
			get
			{
				return m_magiPartType;
			}
			set
			{
				m_magiPartType = value;
			}
		}


		[System.Xml.Serialization.XmlElement("Vendor")]
		public string vendor
		{
			get
			{
				return m_vendor;
			}
			set
			{
				m_vendor = value;
			}
		}


		[System.Xml.Serialization.XmlElement("Document")]
		public CAhuDocuments documents
		{
			get
			{
				return m_documents;
			}
			set
			{
				m_documents = value;
			}
		}


		/// <summary>
		/// XmlElement on a list field writes each entry as its own Connection element directly
		/// under the unit, with no wrapping list element; an empty or null list writes nothing.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Connection")]
		public List<CAhuConnection> connections;


		[System.Xml.Serialization.XmlElement("SystemID")]
		public string systemID
		{
			get
			{
				return m_systemID;
			}
			set
			{
				m_systemID = value;
			}
		}


		[System.Xml.Serialization.XmlElement("GmModel")]
		public CGmModelForXmlSerialization gmModel
		{
			get
			{
				return m_gmModel;
			}
			set
			{
				m_gmModel = value;
			}
		}


		/// <summary>
		/// Same flattened form: every child is a Components element, and because
		/// CPluginAhuComponent derives from CPluginAhu each child can carry its own components,
		/// nesting to any depth.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Components")]
		public List<CPluginAhuComponent> components;


		/// <summary>
		/// XmlSerializer writes this as the text true or false.
		/// </summary>
		[System.Xml.Serialization.XmlElement("IsComponent")]
		public bool isComponent
		{
			get
			{
				return m_isComponent;
			}
			set
			{
				m_isComponent = value;
			}
		}


		/// <summary>
		/// The four size values and two pressure values below are stored as given with no unit
		/// conversion; XmlSerializer writes them in culture-independent XML number form, e.g. 1.5.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Width")]
		public double width
		{
			get
			{
				return m_width;
			}
			set
			{
				m_width = value;
			}
		}


		[System.Xml.Serialization.XmlElement("Height")]
		public double height
		{
			get
			{
				return m_height;
			}
			set
			{
				m_height = value;
			}
		}


		[System.Xml.Serialization.XmlElement("Length")]
		public double length
		{
			get
			{
				return m_length;
			}
			set
			{
				m_length = value;
			}
		}


		[System.Xml.Serialization.XmlElement("Weight")]
		public double weight
		{
			get
			{
				return m_weight;
			}
			set
			{
				m_weight = value;
			}
		}


		[System.Xml.Serialization.XmlElement("PressureRiseSupply")]
		public double pressureRiseSupply
		{
			get
			{
				return m_pressureRiseSupply;
			}
			set
			{
				m_pressureRiseSupply = value;
			}
		}


		[System.Xml.Serialization.XmlElement("PressureRiseExtract")]
		public double pressureRiseExtract
		{
			get
			{
				return m_pressureRiseExtract;
			}
			set
			{
				m_pressureRiseExtract = value;
			}
		}


		private string m_parentId;
		private string m_magiPartType;
		private string m_vendor;
		private CAhuDocuments m_documents;
		private string m_systemID;
		private CGmModelForXmlSerialization m_gmModel;
		private bool m_isComponent;
		private double m_width;
		private double m_height;
		private double m_length;
		private double m_weight;
		private double m_pressureRiseSupply;
		private double m_pressureRiseExtract;
	}



	/// <summary>
	/// Includes the details of BelviLix Ahu class object, which holds all the data about Magi Ahu.
	/// </summary>
	[System.Xml.Serialization.XmlType("BelviLixAhuComponent")]
	public class CPluginAhuComponent : CPluginAhu
	{
		/// <summary>
		/// The getter always returns the fixed type name and the setter drops any read value, so
		/// every serialized component carries xsi:type="BelviLixAhuComponent".
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("type", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
		public string xsiType
		{
			get
			{
				return "BelviLixAhuComponent";
			}
			set
			{
				// ignore value
			}
		}
	}
}
