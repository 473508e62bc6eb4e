using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.SymbolUtils
{
    /// <summary>
    /// The label settings of a 2D symbol family document: the label elements and sketch planes its template
    /// keeps in the family parameters LabelIDs_Text, LabelIDs_Length, Text_NoteIDs, SketchPlaneIDs and
    /// SketchPlaneIDsNote (unique ids of the current type, CSupport.getElement reads them).
    /// </summary>
    public class CLabelSettings
    {
        /// <summary>
        /// Phase B: reads the settings of the document: the label data of each kind (DataType_Text,
        /// DataType_Length, DataType_TextNote) from those parameters. False when the document has none.
        /// </summary>
        public bool init(Document familyDocument)
        {
            throw new NotImplementedException("phase B: read the label settings of the family document");
        }

        /// <summary>
        /// Phase B: the label data of the kind; null when the document has none of that kind.
        /// </summary>
        public CLabelData getLabel(DataType dataType)
        {
            throw new NotImplementedException("phase B: the label data of a kind");
        }

        /// <summary>
        /// Phase B: the ids of all elements the settings name (label elements and sketch planes), to remove
        /// them.
        /// </summary>
        public List<ElementId> getAllElementIds()
        {
            throw new NotImplementedException("phase B: the ids the label settings name");
        }
    }
}
