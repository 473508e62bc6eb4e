/*
 * Defines records of name, value, unit and type tag that are written as XML attributes, and a root
 * object holding a list of them.
 */
using System;
using System.Collections.Generic;

using DB = Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	[System.Xml.Serialization.XmlType("MCREVAPIProductPropertiesItem")]
	public class MCREVAPIProductPropertiesItem
	{
		public MCREVAPIProductPropertiesItem(string name, string value, string unit)
		{
			m_name = name;
			m_value = value;
			m_unit = unit;
			m_type = APIProductPropertyTypeEnum.NotDefined;
		}

		/// <summary>
		/// Leaves the unit null, and XmlSerializer omits a null attribute, so such items carry no
		/// Unit attribute.
		/// </summary>
		public MCREVAPIProductPropertiesItem(string name, string value)
		{
			m_name = name;
			m_value = value;
			m_unit = null;
			m_type = APIProductPropertyTypeEnum.NotDefined;
		}

		/// <summary>
		/// Needed by XmlSerializer; Name and Value start empty, so they are still written, as empty
		/// attributes.
		/// </summary>
		public MCREVAPIProductPropertiesItem()
		{
			m_name = string.Empty;
			m_value = string.Empty;
			m_unit = null;
			m_type = APIProductPropertyTypeEnum.NotDefined;
		}

		[System.Xml.Serialization.XmlAttribute(AttributeName = "Name")]
		public string Name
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

		[System.Xml.Serialization.XmlAttribute(AttributeName = "Value")]
		public string Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}

		[System.Xml.Serialization.XmlAttribute(AttributeName = "Unit")]
		public string Unit
		{
			get
			{
				return m_unit;
			}
			set
			{
				m_unit = value;
			}
		}

		/// <summary>
		/// The enum is written by member name, e.g. Type="NotDefined" for items built by any
		/// constructor here and never given another Type.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute(AttributeName = "Type")]
		public APIProductPropertyTypeEnum Type
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
			}
		}


		private string m_name;
		private string m_value;
		private string m_unit;
		private APIProductPropertyTypeEnum m_type;
	}


	[System.Xml.Serialization.XmlRoot("MCREVAPIProductProperties")]
	public class MCREVAPIProductPropertiesItemArray
	{
		/// <summary>
		/// Starts with an empty list so callers can add items at once; the serialized form is a
		/// MCREVAPIProductProperties root with a MCREVAPIProductPropertiesItemArray wrapper holding
		/// one MCREVAPIProductPropertiesItem per entry.
		/// </summary>
		public MCREVAPIProductPropertiesItemArray()
		{
			APIProductPropertiesItemSet = new List<MCREVAPIProductPropertiesItem>();
		}

		[System.Xml.Serialization.XmlArray(ElementName = "MCREVAPIProductPropertiesItemArray")]
		[System.Xml.Serialization.XmlArrayItem(ElementName = "MCREVAPIProductPropertiesItem")]
		public List<MCREVAPIProductPropertiesItem> APIProductPropertiesItemSet
		{
			get
			{
				return m_APIProductPropertiesItemSet;
			}
			set
			{
				m_APIProductPropertiesItemSet = value;
			}
		}

		private List<MCREVAPIProductPropertiesItem> m_APIProductPropertiesItemSet;
	}

}
