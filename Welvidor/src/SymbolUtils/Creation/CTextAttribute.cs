namespace Welvidor.SymbolUtils.Creation
{
    using System;
    using Autodesk.Revit.DB;
	using Welvidor.RevitAPI.Unit.ForgeSupport;

    /// <summary>
    /// Creates CTextAttribute.
    /// </summary>
    internal class CTextAttribute
    {
        /// <summary>
        /// The origin.
        /// </summary>
        private XYZ m_origin = null;

        /// <summary>
        /// The base vec.
        /// </summary>
        private XYZ m_baseVec = null;

        /// <summary>
        /// The up vec.
        /// </summary>
        private XYZ m_upVec = null;

        /// <summary>
        /// The text size.
        /// </summary>
        private double m_textSize = 0.0;

        /// <summary>
        /// Horizontal and vertical alignment are set only by the constructors that take them; the
        /// first constructor leaves both at the enum default.
        /// </summary>
        private TextAlignFlags m_hAlign;
        private TextAlignFlags m_vAlign;

        /// <summary>
        /// The text align flag.
        /// </summary>
        private textAlignmentFlag m_txtAlignFlag;

        /// <summary>
        /// The text
        /// </summary>
        private string m_text = "";

        /// <summary>
        /// The tag
        /// </summary>
        private string m_tag = "";

        /// <summary>
        /// The d type
        /// </summary>
        private DataType m_dType;

        /// <summary>
        /// Optional parameter group for the tag's family parameter; it stays null unless the
        /// twelve-argument constructor is used.
        /// </summary>
        private ForgeTypeId m_tagParamGroup;
        /// <summary>
        /// Whether the tag's family parameter is an instance parameter; it defaults to false,
        /// meaning a type parameter.
        /// </summary>
        private bool m_tagParamIsIntsance = false;

        /// <summary>
        /// Font family is not taken by any constructor and stays null until the setter is called.
        /// </summary>
        private string m_fontFamily = null;
        /// <summary>
        /// Width factor is not taken by any constructor and stays 0.0 until the setter is called,
        /// so callers must set it before they use it.
        /// </summary>
        private double m_widthFactor;

        /// <summary>
        /// Initializes a new instance of the <see cref="CTextAttribute" /> class.
        /// </summary>
        /// <param name="origin">The origin.</param>
        /// <param name="baseVec">The base vec.</param>
        /// <param name="upVec">The up vec.</param>
        /// <param name="textSize">Size of the text.</param>
        /// <param name="textAlignFlag">The text align flag.</param>
        /// <param name="text">The text.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="dType">Type of the d.</param>
        public CTextAttribute(XYZ origin, XYZ baseVec, XYZ upVec, double textSize, textAlignmentFlag textAlignFlag, string text, string tag, DataType dType)
        {
            m_origin = origin;
            m_baseVec = baseVec;
            m_upVec = upVec;
            m_textSize = textSize;
            m_txtAlignFlag = textAlignFlag;
            m_text = text;
            m_tag = tag;
            m_dType = dType;
        }

        /// <summary>
        /// Adds separate horizontal and vertical alignment to the basic data, but leaves the
        /// parameter group null and the instance flag false.
        /// </summary>
        public CTextAttribute(XYZ origin, XYZ baseVec, XYZ upVec, double textSize, TextAlignFlags hAlign, TextAlignFlags vAlign, string text, string tag, DataType dType, textAlignmentFlag textAlignFlag)
        {
            m_origin = origin;
            m_baseVec = baseVec;
            m_upVec = upVec;
            m_textSize = textSize;
            m_hAlign = hAlign;
            m_vAlign = vAlign;
            m_txtAlignFlag = textAlignFlag;
            m_text = text;
            m_tag = tag;
            m_dType = dType;
        }

        /// <summary>
        /// This is the full form; only this constructor records which parameter group and instance
        /// or type setting the tag's family parameter should get.
        /// </summary>
        public CTextAttribute(
            XYZ origin, 
            XYZ baseVec, 
            XYZ upVec, 
            double textSize, 
            TextAlignFlags hAlign, 
            TextAlignFlags vAlign, 
            string text, 
            string tag, 
            DataType dType, 
            textAlignmentFlag textAlignFlag,
            ForgeTypeId tagParamGroup,
            bool tagParamIsInstance)
        {
            m_origin = origin;
            m_baseVec = baseVec;
            m_upVec = upVec;
            m_textSize = textSize;
            m_hAlign = hAlign;
            m_vAlign = vAlign;
            m_txtAlignFlag = textAlignFlag;
            m_text = text;
            m_tag = tag;
            m_dType = dType;
            m_tagParamGroup = tagParamGroup;
            m_tagParamIsIntsance = tagParamIsInstance;
        }

        /// <summary>
        /// Gets the origin.
        /// </summary>
        /// <value>The origin.</value>
        public XYZ origin
        {
            get { return m_origin; }
        }

        /// <summary>
        /// Gets the base vec.
        /// </summary>
        /// <value>The base vec.</value>
        public XYZ baseVec
        {
            get { return m_baseVec; }
        }

        /// <summary>
        /// Gets the up vec.
        /// </summary>
        /// <value>The up vec.</value>
        public XYZ upVec
        {
            get { return m_upVec; }
        }

        /// <summary>
        /// Gets the size of the text.
        /// </summary>
        /// <value>The size of the text.</value>
        public double textSize
        {
            get { return m_textSize; }
        }

        /// <summary>
        /// Gets the text align flag.
        /// </summary>
        /// <value>The text align flag.</value>
        public textAlignmentFlag textAlignFlag
        {
            get { return m_txtAlignFlag; }
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>The text.</value>
        public string text
        {
            get { return m_text; }
        }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <value>The tag.</value>
        public string tag
        {
            get { return m_tag; }
        }

        /// <summary>
        /// Gets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        public DataType dataType
        {
            get { return m_dType; }
        }

        /// <summary>
        /// Maps a parameter or tag name to the kind of value it carries. DL, DW and DH give
        /// UNIT_LENGTH, the other listed codes give UNIT, and any other name gives STRING. The
        /// match is exact and case-sensitive, so "sc" gives STRING, and a null tag throws.
        /// </summary>
        public static DataType getAttributeType(string tag)
        {
            DataType type = DataType.STRING;

            // Each branch compares the whole string, so a listed code followed by a suffix falls
            // through to STRING.
            if (tag.Equals("SC")) {
				type = DataType.UNIT;
			} else if (tag.Equals("PC")) {
                type = DataType.UNIT;
            } else if (tag.Equals("PP")) {
                type = DataType.UNIT;
            } else if (tag.Equals("PD")) {
                type = DataType.UNIT;
            } else if (tag.Equals("P1")) {
                type = DataType.UNIT;
            } else if (tag.Equals("P2")) {
                type = DataType.UNIT;
            } else if (tag.Equals("P3")) {
                type = DataType.UNIT;
            } else if (tag.Equals("P4")) {
                type = DataType.UNIT;
            } else if (tag.Equals("P5")) {
                type = DataType.UNIT;
            } else if (tag.Equals("IC")) {
                type = DataType.UNIT;
            } else if (tag.Equals("IP")) {
                type = DataType.UNIT;
            } else if (tag.Equals("EX")) {
				type = DataType.UNIT;
			} else if (tag.Equals("R1")) {
				type = DataType.UNIT;
			} else if (tag.Equals("X2")) {
				type = DataType.UNIT;
			} else if (tag.Equals("X3")) {
				type = DataType.UNIT;
			} else if (tag.Equals("X4")) {
				type = DataType.UNIT;
			} else if (tag.Equals("R2")) {
				type = DataType.UNIT;
			} else if (tag.Equals("R3")) {
				type = DataType.UNIT;
			} else if (tag.Equals("GN")) {
                type = DataType.UNIT;
            } else if (tag.Equals("DL")) {
                // Only these three codes are length values; newStatic2D skips them when it links
                // symbol parameters.
                type = DataType.UNIT_LENGTH;
            } else if (tag.Equals("DW")) {
                type = DataType.UNIT_LENGTH;
            } else if (tag.Equals("DH")) {
                type = DataType.UNIT_LENGTH;
            } else if (tag.Equals("DI")) {
                type = DataType.UNIT;
            } else if (tag.Equals("O1")) {
                type = DataType.UNIT;
            } else if (tag.Equals("O2")) {
                type = DataType.UNIT;
            } else if (tag.Equals("O3")) {
                type = DataType.UNIT;
            } else if (tag.Equals("O4")) {
                type = DataType.UNIT;
            } else if (tag.Equals("NC")) {
                type = DataType.UNIT;
            } else if (tag.Equals("LS")) {
                type = DataType.UNIT;
            } else if (tag.Equals("BC")) {
                type = DataType.UNIT;
            }
            else
                type = DataType.STRING;

            // The default set before the chain and the final else both give STRING, so unknown
            // names never produce UNIT.
            return type;
        }

        /// <summary>
        /// Get ForgeTypeId for family parameter (optional). 
        /// </summary>
        public ForgeTypeId tagParamGroup
        {
            get { return m_tagParamGroup; }
        }

        /// <summary>
        /// Get isInstance for family parameter (optional). 
        /// </summary>
        public bool tagParamIsInstance
        {
            get { return m_tagParamIsIntsance; }
        }

        public string fontFamily
        {
            get => m_fontFamily;
            set => m_fontFamily = value;
        }

        public double widthFactor
        {
            get => m_widthFactor;
            set => m_widthFactor = value;
        }

        public TextAlignFlags hAlign
        {
            get { return m_hAlign; }
        }

        public TextAlignFlags vAlign
        {
            get { return m_vAlign; }
        }
    }
}
