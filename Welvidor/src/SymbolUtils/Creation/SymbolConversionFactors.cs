/*
 * Holds six adjustable double factors for converting symbol text, each a read/write property over
 * a private field with a fixed default set in the constructor. Of these, newTextNoteData in
 * TextNoteCreationData reads only textHeightFactor, which scales the height of left-baseline text.
 * That method creates a fresh instance on every call, so only the defaults take effect there.
 */
namespace Welvidor.SymbolUtils.Creation
{
    public  class SymbolConversionFactors
    {
        /// <summary>
        /// Multiplier on the text height; the default of 1 leaves a left-baseline height unchanged,
        /// so 2.5 stays 2.5.
        /// </summary>
        public  double textHeightFactor {
            get {
                return this.m_textHeightFactor;
            }
            set {
                this.m_textHeightFactor = value;
            }
        }

        public  double textAlignmentFlag_left_cen_right {
            get {
                return this.m_leftCenterRight;
            }
            set {
                this.m_leftCenterRight = value;
            }
        }

        public  double textAlignmentFlag_bottom {
            get {
                return this.m_bottom;
            }
            set {
                this.m_bottom = value;
            }
        }

        public  double textAlignmentFlag_middle {
            get {
                return this.m_middle;
            }
            set {
                this.m_middle = value;
            }
        }

        public  double textAlignmentFlag_top {
            get {
                return this.m_top;
            }
            set {
                this.m_top = value;
            }
        }

        public double textAlignmentFlag_Other {
            get {
                return this.m_other;
            }
            set {
                this.m_other = value;
            }
        }
        
        /// <summary>
        /// The defaults are fixed numbers with no inputs, so a change here changes every instance
        /// created afterwards.
        /// </summary>
        public SymbolConversionFactors()
           
        {
            this.textHeightFactor = 1;
            this.textAlignmentFlag_left_cen_right = 1.39;
            this.textAlignmentFlag_bottom = 1.66;
            this.textAlignmentFlag_middle = 0.88;
            this.textAlignmentFlag_top = 0.37;
            this.textAlignmentFlag_Other = 0.25;
        }

        double m_textHeightFactor;

        double m_leftCenterRight;

        double m_bottom;

        double m_middle;

        double m_top;

        double m_other;
    }




}
