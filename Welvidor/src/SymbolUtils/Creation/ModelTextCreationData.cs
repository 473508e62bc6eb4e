namespace Welvidor.SymbolUtils.Creation
{
    using System;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Creates ModelTextCreationData.
    /// </summary>
    internal class ModelTextCreationData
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
        /// The horizontal align.
        /// </summary>
        private HorizontalAlign m_horizontalAlign;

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
        /// Font family is not taken by either constructor and stays null until the setter is
        /// called.
        /// </summary>
        private string m_fontFamily = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelTextCreationData" /> class.
        /// </summary>
        /// <param name="origin">The origin.</param>
        /// <param name="baseVec">The base vec.</param>
        /// <param name="upVec">The up vec.</param>
        /// <param name="textSize">Size of the text.</param>
        /// <param name="textAlignFlag">The text align flag.</param>
        /// <param name="text">The text.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="dType">Type of the d.</param>
        public ModelTextCreationData(XYZ origin, XYZ baseVec, XYZ upVec, double textSize, textAlignmentFlag textAlignFlag, string text, string tag, DataType dType)
        {
            // This form leaves the horizontal alignment at its enum default.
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
        /// Initializes a new instance of the <see cref="ModelTextCreationData" /> class.
        /// </summary>
        /// <param name="origin">The origin.</param>
        /// <param name="baseVec">The base vec.</param>
        /// <param name="upVec">The up vec.</param>
        /// <param name="textSize">Size of the text.</param>
        /// <param name="textAlign">The text align flag.</param>
        /// <param name="text">The text.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="dType">Type of the d.</param>
        public ModelTextCreationData(XYZ origin, XYZ baseVec, XYZ upVec, double textSize, HorizontalAlign textAlign, string text, string tag, DataType dType)
        {
            // This form records only horizontal alignment; the textAlignmentFlag keeps its enum
            // default.
            m_origin = origin;
            m_baseVec = baseVec;
            m_upVec = upVec;
            m_textSize = textSize;
            m_horizontalAlign = textAlign;
            m_text = text;
            m_tag = tag;
            m_dType = dType;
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

        public string fontFamily
        {
            get => m_fontFamily;
            set => m_fontFamily = value;
        }

        public HorizontalAlign horizontalAlign
        {
            get { return m_horizontalAlign; }
        }
    }
}
