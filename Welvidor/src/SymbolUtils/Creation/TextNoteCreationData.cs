/*
 * Collects the data needed to place one text note: origin, base and up directions, size,
 * alignment, text, font and width factor, plus a settable ElementId, createdTextNoteId, that
 * starts invalid. The static newTextNoteData builds an instance from millimetre input. It maps a
 * symbol alignment flag onto Revit horizontal and vertical alignments, converts position and
 * height to feet through CUnit, and fills the settable properties after construction.
 */
using System;
using Autodesk.Revit.DB;
using Welvidor.SymbolUtils.Utility;



namespace Welvidor.SymbolUtils.Creation

{
    public partial class TextNoteCreationData
    {
        /// <summary>
        /// Stores the values as given, with no conversion; the id starts as InvalidElementId, so
        /// the instance reads as not yet created until createdTextNoteId is set.
        /// </summary>
        public TextNoteCreationData(XYZ origin, XYZ baseVec, XYZ upVec, double textSize, textAlignmentFlag textAlignFlag, String text)
        {
            this.m_origin = origin;
            this.m_baseVec = baseVec;
            this.m_upVec = upVec;
            this.m_textSize = textSize;
            this.m_txtAlignFlag = textAlignFlag;
            this.m_text = text;
            this.createdTextNoteId = ElementId.InvalidElementId;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same as the other constructor, but keeps a Revit horizontal alignment in m_textAlign
        /// instead of a symbol flag, so textAlignFlag returns that enum's default value.
        /// </summary>
        public TextNoteCreationData(XYZ origin, XYZ baseVec, XYZ upVec, double textSize, HorizontalTextAlignment textAlign, String text)
        {
            this.m_origin = origin;
            this.m_baseVec = baseVec;
            this.m_upVec = upVec;
            this.m_textSize = textSize;
            this.m_textAlign = textAlign;
            this.m_text = text;
            this.createdTextNoteId = ElementId.InvalidElementId;
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Returns null when text, position, directionX or directionY is null; height is not
        /// checked. position and height are taken as millimetres and converted to feet, while
        /// directionX and directionY are passed on unchanged as the base and up vectors.
        /// </summary>
        public static TextNoteCreationData newTextNoteData(string text, double height, XYZ position, XYZ directionX, XYZ directionY, textAlignmentFlag textAlignFlag, String fontFamily, double widthFactor)
        {
            
            // Starting values, kept when the flag matches no case below: an unknown flag gives
            // left, bottom alignment.
            VerticalTextAlignment vertText = VerticalTextAlignment.Bottom;
            
            HorizontalTextAlignment horizText = HorizontalTextAlignment.Left;

            TextNoteCreationData tD = null;

            double tmpHeight = 0;

            CGmModel.taFlags alignFlags;
            
            SymbolConversionFactors symF = null;
            // A fresh instance, so only the default factors apply here.
            symF = new SymbolConversionFactors();

            CUnit cu = null;
            cu = new CUnit();

            tD = null;
            if ((text != null) && (position != null) && (directionX != null) && (directionY != null))
            {
                tmpHeight = height;
                // The cast works by numeric value: the case chosen is the CGmModel.taFlags member
                // whose value equals that of textAlignFlag.
                alignFlags = (CGmModel.taFlags)textAlignFlag;

            
                switch (alignFlags)
                {
                    // Baseline flags map to middle vertical alignment. Only left-baseline also
                    // scales the height, by textHeightFactor (1 by default, so 3.5 mm stays 3.5
                    // mm).
                    case CGmModel.taFlags.taLeftBaseline:
                        horizText = HorizontalTextAlignment.Left;
                        vertText = VerticalTextAlignment.Middle;
                        tmpHeight = symF.textHeightFactor * tmpHeight;
                        break;
                    case CGmModel.taFlags.taRightBaseline:
                        horizText = HorizontalTextAlignment.Right;
                        vertText = VerticalTextAlignment.Middle;
                        break;
                    case CGmModel.taFlags.taCenterBaseline:
                        horizText = HorizontalTextAlignment.Center;
                        vertText = VerticalTextAlignment.Middle;
                        break;
                    case CGmModel.taFlags.taLeftMiddle:
                        horizText = HorizontalTextAlignment.Left;
                        vertText = VerticalTextAlignment.Middle;
                        break;
                    case CGmModel.taFlags.taRightMiddle:
                        horizText = HorizontalTextAlignment.Right;
                        vertText = VerticalTextAlignment.Middle;
                        break;
                    case CGmModel.taFlags.taCenterMiddle:
                        horizText = HorizontalTextAlignment.Center;
                        vertText = VerticalTextAlignment.Middle;
                        break;
                    case CGmModel.taFlags.taLeftBottom:
                        horizText = HorizontalTextAlignment.Left;
                        vertText = VerticalTextAlignment.Bottom;
                        break;
                    case CGmModel.taFlags.taRightBottom:
                        horizText = HorizontalTextAlignment.Right;
                        vertText = VerticalTextAlignment.Bottom;
                        break;
                    case CGmModel.taFlags.taCenterBottom:
                        horizText = HorizontalTextAlignment.Center;
                        vertText = VerticalTextAlignment.Bottom;
                        break;
                    case CGmModel.taFlags.taLeftTop:
                        horizText = HorizontalTextAlignment.Left;
                        vertText = VerticalTextAlignment.Top;
                        break;
                    case CGmModel.taFlags.taRightTop:
                        horizText = HorizontalTextAlignment.Right;
                        vertText = VerticalTextAlignment.Top;
                        break;
                    case CGmModel.taFlags.taCenterTop:
                        horizText = HorizontalTextAlignment.Center;
                        vertText = VerticalTextAlignment.Top;
                        break;
                    // taAligned maps to right and bottom, the same as taRightBottom.
                    case CGmModel.taFlags.taAligned:
                        horizText = HorizontalTextAlignment.Right;
                        vertText = VerticalTextAlignment.Bottom;
                        break;
                    default:
                        break;
                }
                // The constructor always receives taLeftBottom, whatever the input flag; the
                // alignment chosen above travels only through horizontalTextAlign and
                // verticalTextAlign, set below.
                textAlignmentFlag symbolTextAlignment = textAlignmentFlag.taLeftBottom;
                // Example: a height of 2.5 mm becomes mmTofeet(2.5) = 2.5 × 0.00328083989501312 ≈
                // 0.0082 ft. The position is converted the same way, component by component, after
                // each component is rounded to two decimals.
                tD = new TextNoteCreationData(CUnit.mmTofeetXYZ(position), directionX, directionY, CUnit.mmTofeet(tmpHeight), symbolTextAlignment, text);
                if (tD != null)
                {
                    tD.horizontalTextAlign = horizText;
                    tD.verticalTextAlign = vertText;
                    // Only left-baseline input sets suppress2019VerticalAlignment; every other
                    // flag leaves it false.
                    if (alignFlags == CGmModel.taFlags.taLeftBaseline)
                    {
                        tD.suppress2019VerticalAlignment = true;
                    }
                    // fontFamily and widthFactor are copied as given, with no check for null or
                    // range.
                    tD.fontFamily = fontFamily;
                    tD.widthFactor = widthFactor;
                    return tD;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

        }
        
        public XYZ origin {
            get
            {
                return m_origin;
            }
        }

        public XYZ baseVec {
            get
            {
                return m_baseVec;
            }
        }

        public XYZ upVec {
            get
            {
                return m_upVec;
            }
        }

        public double textSize {
            get
            {
                return m_textSize;
            }
        }

        /// <summary>
        /// newTextNoteData sets this to true for left-baseline text; it stays false otherwise
        /// unless a caller sets it.
        /// </summary>
        public bool suppress2019VerticalAlignment {
            get
            {
                return this.m_suppress2019VerticalAlignment;
            }
            set
            {
                this.m_suppress2019VerticalAlignment = value;
            }
        }

        public textAlignmentFlag textAlignFlag {
            get
            {
                return this.m_txtAlignFlag;
            }
        }

        
        public String text
        {
            get
            {
                return m_text;
            }
        }

        public String fontFamily
        {
            
            get
            {
                return m_fontFamily;
            }
            set
            {
                m_fontFamily = value;
            }
        }

        public double widthFactor
        {
            get
            {
                return m_widthFactor;
            }
            set
            {
                m_widthFactor = value;
            }
        }

       

        public ElementId createdTextNoteId {
            get
            {
                return this.m_createdTextNoteId;
            }
            set
            {
                this.m_createdTextNoteId = value;
            }
        }

        private HorizontalTextAlignment m_horizontalTextAlign;

        private bool m_suppress2019VerticalAlignment;

        private VerticalTextAlignment m_verticalTextAlign;

        private ElementId m_createdTextNoteId;

        XYZ m_origin;

        XYZ m_baseVec;
        
        XYZ m_upVec;

        double m_textSize;

        HorizontalTextAlignment m_textAlign;
        
        textAlignmentFlag m_txtAlignFlag;

        String m_text;

        String m_fontFamily;

        double m_widthFactor;
    }
}
