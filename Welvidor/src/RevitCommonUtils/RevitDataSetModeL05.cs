/*
 * Models a list of typed attribute values for XmlSerializer. Each CRevDatasetAttributeItem keeps
 * an id, a name, a dataType tag and one slot per value type, and CRevDatasetAttributeItemArray
 * wraps a list of such items under fixed element names, plus one standalone item.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
	[XmlType("CRevDatasetAttributeItem")]
	public class CRevDatasetAttributeItem
	{
		private AttributeDataTypeEnum m_dataType;
		private short m_id;										// 2 Bytes
		private string m_name;
		private string m_attributeValueString;
		private Int16 m_attributeValueShort;					// 2 Bytes
		private Double m_attributeValueDouble;					// 8 Bytes
		private Single m_attributeValueFloat;					// 4 Bytes
		private Int32 m_attributeValueLong;						// 4 Bytes
		private Byte m_attributeValueByte;						// 1 Byte

		/// <summary>
		/// Fills the strings with empty text so they are written as empty elements instead of being
		/// left out, as XmlSerializer does for null strings; m_dataType is not set and keeps the
		/// enum's zero value.
		/// </summary>
		public CRevDatasetAttributeItem()
		{
			this.m_id = 0;
			this.m_name = "";
			this.m_attributeValueString = "";
			this.m_attributeValueShort = 0;
			this.m_attributeValueDouble = 0.0;
			this.m_attributeValueFloat = 0.0F;
			this.m_attributeValueLong = 0;
			this.m_attributeValueByte = 0;
		} // CRevDatasetAttributeItem(() constructor


		/// <summary>
		/// Nothing in this class links dataType to the value slots: every slot is serialized
		/// whatever the tag holds.
		/// </summary>
		public AttributeDataTypeEnum dataType
		{
			get
			{
				return m_dataType;
			}

			set
			{
				m_dataType = value;
			}
		} // dataType()


		public Int16 id
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		} // id()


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
		} // name()


		public string attributeValueString
		{
			get
			{
				return m_attributeValueString;
			}
			set
			{
				m_attributeValueString = value;
			}
		} // attributeValueString()

		public Int16 attributeValueShort
		{
			get
			{
				return m_attributeValueShort;
			}
			set
			{
				m_attributeValueShort = value;
			}
		} // attributeValueShort()

		public Double attributeValueDouble
		{
			get
			{
				return m_attributeValueDouble;
			}
			set
			{
				m_attributeValueDouble = value;
			}
		} // attributeValueDouble()

		public Single attributeValueFloat
		{
			get
			{
				return m_attributeValueFloat;
			}
			set
			{
				m_attributeValueFloat = value;
			}
		} // attributeValueFloat()

		public Int32 attributeValueLong
		{
			get
			{
				return m_attributeValueLong;
			}
			set
			{
				m_attributeValueLong = value;
			}
		} // attributeValueLong()

		public Byte attributeValueByte
		{
			get
			{
				return m_attributeValueByte;
			}
			set
			{
				m_attributeValueByte = value;
			}
		} // attributeValueByte()

	} // class CRevDatasetAttributeItem


	/// <summary>
	/// Serializes as a CRevDatasetAttributeProductData root holding a CRevDatasetAttributeItemArray
	/// wrapper with one CRevDatasetAttributeItem element per list entry.
	/// </summary>
	[XmlRoot("CRevDatasetAttributeProductData")]
	[XmlInclude(typeof(CRevDatasetAttributeItem))]
	public class CRevDatasetAttributeItemArray
	{
		/// <summary>
		/// No constructor creates this list, so it stays null until assigned.
		/// </summary>
		private List<CRevDatasetAttributeItem> m_datasetAttributeItemSet;

		[XmlArray(ElementName = "CRevDatasetAttributeItemArray")]
		[XmlArrayItem(ElementName = "CRevDatasetAttributeItem")]
		public List<CRevDatasetAttributeItem> datasetAttributeItemSet
		{
			get
			{
				return m_datasetAttributeItemSet;
			}
			set
			{
				m_datasetAttributeItemSet = value;
			}
		} // datasetAttributeItemSet

		/// <summary>
		/// Public field, written as its own datasetAttributeItem element, separate from the list
		/// entries.
		/// </summary>
		public CRevDatasetAttributeItem datasetAttributeItem;

	} // CRevDatasetAttributeItemArray
}
