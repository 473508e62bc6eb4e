/*
 * Exposes the horizontal and vertical alignment of a text note, plus a second horizontal
 * alignment, as plain read-write properties over their own fields.
 */
using Autodesk.Revit.DB;

namespace Welvidor.SymbolUtils.Creation
{
    public partial class TextNoteCreationData
    {
        public HorizontalTextAlignment horizontalTextAlign
        {
            get { return m_horizontalTextAlign; }
            set { m_horizontalTextAlign = value; }
        }

        public VerticalTextAlignment verticalTextAlign
        {
            get { return m_verticalTextAlign; }
            set { m_verticalTextAlign = value; }
        }

        /// <summary>
        /// Kept in its own field, apart from horizontalTextAlign: setting either one leaves the
        /// other unchanged.
        /// </summary>
        public HorizontalTextAlignment textAlign
        {
            get { return m_textAlign; }
            set { m_textAlign = value; }
        }
    }
}
