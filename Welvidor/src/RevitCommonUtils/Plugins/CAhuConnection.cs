/*
 * Defines XML-serializable records for a connection, a keyed property, a list of such properties,
 * and document entries. Properties keep their values as invariant-culture strings and convert them
 * to and from typed values through TypeDescriptor converters, so the same text round-trips under
 * any current culture. The connection reads flow and pressure drop out of its property list by id
 * and converts them to Revit internal units. It also builds a parameter name from a prefix chosen
 * by the numeric range of its connection id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Xml.Serialization;

// Revit api:
using Autodesk.Revit.DB;

// BelviLix

namespace Welvidor.RevitCommonUtils.Plugins
{
    #region Connection
    /// <summary>
    /// Serialized under this type name, which matches the xsi:type value written by xsiType.
    /// </summary>
    [XmlType("BelviLixAhuConnection")]
    public class CAhuConnection : CAHUBaseModel
    {
        /// <summary>
        /// Neither dimension is serialized, since both properties carry XmlIgnore; isCircular()
        /// treats a near-zero second dimension as a round opening.
        /// </summary>
        private double m_dimension1;

        private double m_dimension2;

        private string m_systemId;

        private string m_systemType;

        private string m_connectionId;

        private string m_systemDescription;

        private string m_connectionType;

        private CPoint3D m_position;

        private CPoint3D m_direction;

        private CPoint3D m_normal;

        /// <summary>
        /// Always writes xsi:type="BelviLixAhuConnection", so readers can tell this derived type
        /// apart. The setter ignores incoming values so that deserializing accepts the attribute.
        /// </summary>
        [XmlAttribute("type", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string xsiType
        {
            set
            {
            }
            get
            {
                return "BelviLixAhuConnection";
            }
        }

        [XmlIgnore]
        public double dimension1
        {
            get
            {
                return m_dimension1;
            }
            set
            {
                m_dimension1 = value;
            }
        }

        [XmlIgnore]
        public double dimension2
        {
            get
            {
                return m_dimension2;
            }
            set
            {
                m_dimension2 = value;
            }
        }

        [XmlIgnore]
        public double flow
        {
            get
            {
                CAhuProperty val = null;
                // Scans for the first property with id "Qv_ls", reads it as liters per second and
                // converts it to Revit internal units; with no such property the result is 0.
                List<CAhuProperty>.Enumerator enumerator = properties.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    val = enumerator.Current;
                    // Comparison is exact and case-sensitive, so "qv_ls" would not match.
                    if (!val.id.Equals("Qv_ls"))
                        continue;
                    return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(val.getValue<double>(0.0), UnitTypeId.LitersPerSecond);
                }
                return 0;
            }
        }

        [XmlIgnore]
        public double pressureDrop
        {
            get
            {
                CAhuProperty val = null;
                List<CAhuProperty>.Enumerator enumerator = properties.GetEnumerator();
                // Same scan as flow, but for id "Dp_Pa" read in pascals; a missing property yields
                // 0.
                while (enumerator.MoveNext())
                {
                    val = enumerator.Current;
                    if (!val.id.Equals("Dp_Pa"))
                        continue;
                    return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(val.getValue<double>(0.0), UnitTypeId.Pascals);
                }
                return 0;
            }
        }

        /// <summary>
        /// XML element names differ from the property names and must be used as written in input
        /// files.
        /// </summary>
        [XmlElement("SystemID")]
        public string systemId
        {
            set
            {
                m_systemId = value;
            }
            get
            {
                return m_systemId;
            }
        }

        [XmlElement("SystemType")]
        public string systemType
        {
            set
            {
                m_systemType = value;
            }
            get
            {
                return m_systemType;
            }
        }

        /// <summary>
        /// Written as SystemTypeID; getParameterName expects this to be an integer string with at
        /// least two characters.
        /// </summary>
        [XmlElement("SystemTypeID")]
        public string connectionId
        {
            set
            {
                m_connectionId = value;
            }
            get
            {
                return m_connectionId;
            }
        }

        [XmlElement("SystemDescription")]
        public string systemDescription
        {
            set
            {
                m_systemDescription = value;
            }
            get
            {
                return m_systemDescription;
            }
        }

        [XmlElement("ConnectionType")]
        public string connectionType
        {
            set
            {
                m_connectionType = value;
            }
            get
            {
                return m_connectionType;
            }
        }

        /// <summary>
        /// Each point is written as a nested element; XmlSerializer omits the element when the
        /// point is null.
        /// </summary>
        [XmlElement("PositionInMainPartCS")]
        public CPoint3D position
        {
            set
            {
                m_position = value;
            }
            get
            {
                return m_position;
            }
        }

        [XmlElement("DirectionInMainPartCS")]
        public CPoint3D direction
        {
            set
            {
                m_direction = value;
            }
            get
            {
                return m_direction;
            }
        }

        [XmlElement("NormalInMainPartCS")]
        public CPoint3D normal
        {
            set
            {
                m_normal = value;
            }
            get
            {
                return m_normal;
            }
        }
        #region Private methods

        public bool isCircular()
        {
            // Uses a 0.001 tolerance rather than exact zero, e.g. a second dimension of 0.0004
            // counts as circular and 0.002 does not.
            return Math.Abs(dimension2) < 0.001;
        }

        /// <summary>
        /// Builds names such as "Extract 3 Flow": connectionId "243" falls in 241-249 giving
        /// "Extract", Substring(2) keeps "3", and the description follows after a space.
        /// </summary>
        internal string getParameterName( String description )
        {
            String Prefix;
            String cons_id;
            String name;

            // Throws FormatException when connectionId is not integer text.
            int int_id = Convert.ToInt32(connectionId);

            Prefix = null;
            cons_id = null;

            // Ranges are tested in order; hydronic, heating and cooling each accept two ranges,
            // e.g. 325 and 355 both give "Hydronic".
            if ((int_id >= 221) && (int_id <= 229))
            {
                Prefix = "Supply";
            }
            else if ((int_id >= 231) && (int_id <= 239))
            {
                Prefix = "Outdoor";
            }
            else if ((int_id >= 241) && (int_id <= 249))
            {
                Prefix = "Extract";
            }
            else if ((int_id >= 251) && (int_id <= 259))
            {
                Prefix = "Exhaust";
            }
            else if ((int_id >= 321 && int_id <= 329) || (int_id >= 351 && int_id <= 359))
            {
                // Water Supply
                Prefix = "Hydronic";
            }
            else if ((int_id >= 331 && int_id <= 339) || (int_id >= 361 && int_id <= 369))
            {
                // Heating
                Prefix = "Heating";
            }
            else if ((int_id >= 341 && int_id <= 349) || (int_id >= 371 && int_id <= 379))
            {
                // Cooling
                Prefix = "Cooling";
            }
            else if ((int_id >= 601 && int_id <= 619))
            {
                Prefix = "Drainage";
            }
            // An id outside every range leaves Prefix null, which concatenates as empty, so the
            // name then begins with a space.
            cons_id = Prefix;
            cons_id += " ";
            // Drops the first two characters, so a three-digit id keeps only its last digit; an id
            // shorter than two characters makes Substring throw ArgumentOutOfRangeException.
            cons_id += connectionId.Substring(2);
            name = cons_id + " ";

            name += description;
            return name;
        }
        #endregion
    }

    /// <summary>
    /// CAhuProperty class, defines global parameter for Ahu
    /// </summary>
    public partial class CAhuProperty
    {
        private string m_id;

        private string m_description;

        /// <summary>
        /// Kept as invariant-culture text; setValue and getValue convert through it.
        /// </summary>
        private string m_value;

        private string m_unit;

        /// <summary>
        /// Stays false when the XML has no visibility attribute, since the serializer then leaves
        /// the field untouched.
        /// </summary>
        private bool m_visibility;

        ///<summary>
        ///Id of this value
        ///</summary>
        [XmlAttribute("id")]
        public string id
        {
            set
            {
                m_id = value;
            }
            get
            {
                return m_id;
            }
        }

        ///<summary>
        ///Description of this value
        ///</summary>
        [XmlAttribute("d")]
        public string description
        {
            set
            {
                m_description = value;
            }
            get
            {
                return m_description;
            }
        }

        ///<summary>
        ///The value of this parameter ( on a string)
        ///</summary>
        [XmlAttribute("v")]
        public string value
        {
            set
            {
                m_value = value;
            }
            get
            {
                return m_value;
            }
        }

        ///<summary>
        ///Unit for the value
        ///</summary>
        [XmlAttribute("u")]
        public string unit
        {
            set
            {
                m_unit = value;
            }
            get
            {
                return m_unit;
            }
        }

        ///<summary>
        ///Param should be shown in fds / ldm or not
        ///</summary>
        [XmlAttribute("visibility")]
        public bool visibility
        {
            set
            {
                m_visibility = value;
            }
            get
            {
                return m_visibility;
            }
        }

        /// <summary>
        /// Formats with the invariant culture, e.g. setValue(12.5) stores "12.5" even under a
        /// culture that uses a decimal comma.
        /// </summary>
        public void setValue<T>(T val)
        {
            TypeConverter converter = null;
            converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter != null)
                value = converter.ConvertToInvariantString(val);
        }

        /// <summary>
        /// Parses the stored text with the invariant culture; default_value is returned only when
        /// no converter is found, and text the converter cannot parse raises its exception instead.
        /// </summary>
        public T getValue<T>(T default_value)
        {
            TypeConverter converter = null;
            T ret_val = default_value;

            converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter != null)
                ret_val = (T)converter.ConvertFromInvariantString(value);

            return ret_val;
        }

        /// <summary>
        /// Falls back to default(T), e.g. 0 for double and null for string.
        /// </summary>
        public T getValue<T>()
        {
            T tmp = default(T);
            return getValue<T>(tmp);
        }
    }

    ///<summary>
    ///List containing CAhuProperties
    ///</summary>
    public class CAhuProperties : List<CAhuProperty>
    {
        public CAhuProperties()
        {
        }

        /// <summary>
        /// Linear scan with exact, case-sensitive id comparison; the first match ends the search.
        /// </summary>
        public bool hasProperty(string id)
        {
            CAhuProperty tmp = null;
            foreach (CAhuProperty iter in this)
            {
                tmp = iter;
                if (tmp.id.Equals(id))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first property with a matching id, or null when none matches, which the
        /// methods below use to detect absence.
        /// </summary>
        public CAhuProperty getProperty(string id)
        {
            foreach (CAhuProperty iter in this)
            {
                CAhuProperty tmp = iter;
                if (tmp.id.Equals(id))
                    return tmp;
            }
            return null;
        }

        /// <summary>
        /// Updates the first property with this id or appends a new one, so repeated calls with one
        /// id add no second entry for it.
        /// </summary>
        public void setPropertyValue<T>(string id, T val)
        {
            CAhuProperty param = null;
            param = getProperty(id);
            if (param == null)
            {
                //create new one...
                param = new CAhuProperty(id, string.Empty, string.Empty, string.Empty);
                Add(param);
            }

            param.setValue(val);
        }

        /// <summary>
        /// The default applies only when the id is missing; a found property is read with
        /// default(T) as its own fallback.
        /// </summary>
        public T getPropertyValue<T>(string id, T default_value)
        {
            CAhuProperty param = null;
            param = getProperty(id);
            if (param != null)
            {
                return param.getValue<T>();
            }
            return default_value;
        }

        /// <summary>
        /// Same lookup as above, returning default(T) when the id is missing.
        /// </summary>
        public T getPropertyValue<T>(string id)
        {
            CAhuProperty param = null;
            param = getProperty(id);
            if (param != null)
            {
                return param.getValue<T>();
            }
            return default(T);
        }
    }

    #endregion

    #region Documents

    /// <summary>
    /// CAhuDocument class, defines a document of the Ahu
    /// </summary>
    public class CAhuDocument
    {
        /// <summary>
        /// Serialized as the element's text content, since value carries XmlText, while description
        /// and type are attributes.
        /// </summary>
        private string m_value;

        private string m_description;

        private string m_type;

        ///<summary>
        ///The value of this parameter
        ///</summary>
        [XmlText]
        public string value
        {
            set
            {
                m_value = value;
            }
            get
            {
                return m_value;
            }
        }

        ///<summary>
        ///Description of this value
        ///</summary>
        [XmlAttribute("d")]
        public string description
        {
            set
            {
                m_description = value;
            }
            get
            {
                return m_description;
            }
        }

        ///<summary>
        ///Type of the value e.g. ssi / fti etc.
        ///</summary>
        [XmlAttribute("documenttype")]
        public string type
        {
            set
            {
                m_type = value;
            }
            get
            {
                return m_type;
            }
        }
    }

    ///<summary>
    ///The list of CAhuDocuments
    ///</summary>
    public class CAhuDocuments : List<CAhuDocument>
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create this list while
        /// reading.
        /// </summary>
        public CAhuDocuments()
        {
        }
    }

    #endregion
}
