using System.Xml.Serialization;

namespace BelviLix.Plugins.McRevClient
{
    /// <summary>
    /// Same as CRevDatasetAttribute
    /// </summary>
    public class DatasetDialogProperty
    {
        private object objectValue;


        /// <summary>
        /// Not serialized itself; the setter copies the value into one of the typed properties
        /// below, which are what reach the XML.
        /// </summary>
        [XmlIgnore]
        public object ObjectValue
        {
            get { return objectValue; }
            set
            {
                objectValue = value;

                // Only string, short, double, float, long and byte are recognised. Any other type,
                // or null, leaves DataType and every typed value as they were, so an int must be
                // cast to one of these first.
                if (objectValue as string != null)
                {
                    // Assigning a new value never clears a typed value set earlier, so setting 5.0
                    // and then "a" serializes both attributeValueDouble and attributeValueString.
                    StringValue = objectValue.ToString();
                    DataType = AttributeDataTypeEnum.DataTypeString;
                }
                else if (objectValue is short)
                {
                    ShortValue = (short) objectValue;
                    DataType = AttributeDataTypeEnum.DataTypeShort;
                }
                else if (objectValue is double)
                {
                    DoubleValue = (double) objectValue;
                    DataType = AttributeDataTypeEnum.DataTypeDouble;
                }
                else if (objectValue is float)
                {
                    FloatValue = (float) objectValue;
                    DataType = AttributeDataTypeEnum.DataTypeFloat;
                }
                else if (objectValue is long)
                {
                    LongValue = (long) objectValue;
                    DataType = AttributeDataTypeEnum.DataTypeLong;
                }
                else if (objectValue is byte)
                {
                    ByteValue = (byte) objectValue;
                    DataType = AttributeDataTypeEnum.DataTypeByte;
                }
            }
        }
        /// <summary>
        /// This constructor creates the BelviLix Attribute
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public DatasetDialogProperty(short id, string name, object value)
        {
            Id = id;
            // The name is upper-cased and prefixed, so "flow" becomes "AID_FLOW". A null name
            // throws here.
            Name = "AID_" + name.ToUpper();
            ObjectValue = value;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DatasetDialogProperty()
        {
        }

        /// <summary>
        /// Attribute data type
        /// </summary>
        [XmlElement("dataType")]
        public AttributeDataTypeEnum DataType { get; set; }

        /// <summary>
        /// Attribute ID
        /// </summary>
        [XmlElement("id")]
        public short Id { get; set; }

        /// <summary>
        /// Attribute Name
        /// </summary>
        [XmlElement("name")]
        public string Name { get; set; }

        /// <summary>
        /// Attribute value as a string
        /// </summary>
        [XmlElement("attributeValueString")]
        public string StringValue { get; set; }
        
        /// <summary>
        /// Attribute value as a short
        /// </summary>
        [XmlElement("attributeValueShort")]
        public short? ShortValue { get; set; }

        /// <summary>
        /// Attribute value as a double
        /// </summary>
        [XmlElement("attributeValueDouble")]
        public double? DoubleValue { get; set; }

        /// <summary>
        /// Attribute value as a float
        /// </summary>
        [XmlElement("attributeValueFloat")]
        public float? FloatValue { get; set; }

        /// <summary>
        /// Attribute value as a long
        /// </summary>
        [XmlElement("attributeValueLong")]
        public long? LongValue { get; set; }

        /// <summary>
        /// Attribute value as a byte
        /// </summary>
        [XmlElement("attributeValueByte")]
        public byte? ByteValue { get; set; }

        /// <summary>
        /// XML serialization check for StringValue property
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeStringValue()
        {
            // Each ShouldSerialize method keeps an unset nullable value out of the XML, so only
            // the typed elements that were assigned get written.
            return (StringValue != null);
        }

        /// <summary>
        /// XML serialization check for ShortValue property
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeShortValue()
        {
            return (ShortValue != null);
        }

        /// <summary>
        /// XML serialization check for DoubleValue property
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeDoubleValue()
        {
            return (DoubleValue != null);
        }

        /// <summary>
        /// XML serialization check for FloatValue property
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeFloatValue()
        {
            return (FloatValue != null);
        }

        /// <summary>
        /// XML serialization check for LongValue property
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeLongValue()
        {
            return (LongValue != null);
        }

        /// <summary>
        /// XML serialization check for ByteValue property
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeByteValue()
        {
            return (ByteValue != null);
        }
    }
}
