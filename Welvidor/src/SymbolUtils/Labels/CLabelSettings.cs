using System.Collections.Generic;
using Autodesk.Revit.DB;
using Welvidor.SymbolUtils.Utility;

namespace Welvidor.SymbolUtils
{
    /// <summary>
    /// The label settings of a 2D symbol family document: the label elements and sketch planes its template
    /// keeps in the family parameters LabelIDs_Text, LabelIDs_Length, Text_NoteIDs (unique ids of the label
    /// family instances, read by CSupport.getElement), SketchPlaneIDs and SketchPlaneIDsNote ("id;unique id")
    /// of the current type.
    /// </summary>
    public class CLabelSettings
    {
        private Dictionary<DataType, CLabelData> m_labels = new Dictionary<DataType, CLabelData>();
        private List<ElementId> m_allElementIds = new List<ElementId>();

        /// <summary>
        /// Reads the settings of the document: the label data of each kind (DataType_Text, DataType_Length,
        /// DataType_TextNote) and the sketch planes. False when the document has none of those parameters.
        /// </summary>
        public bool init(Document familyDocument)
        {
            m_labels.Clear();
            m_allElementIds.Clear();
            if (!familyDocument.IsFamilyDocument || familyDocument.FamilyManager.CurrentType == null)
            {
                return false;
            }
            bool found = false;
            string[] labelParams = { "LabelIDs_Text", "LabelIDs_Length", "Text_NoteIDs" };
            DataType[] kinds = { DataType.DataType_Text, DataType.DataType_Length, DataType.DataType_TextNote };
            for (int i = 0; i < labelParams.Length; i++)
            {
                CLabelData data = new CLabelData(kinds[i]);
                found |= familyDocument.FamilyManager.get_Parameter(labelParams[i]) != null;
                Element label = CSupport.getElement(familyDocument, labelParams[i]);
                if (label != null)
                {
                    data.labelElemIds.Add(label.Id);
                    m_allElementIds.Add(label.Id);
                }
                m_labels[kinds[i]] = data;
            }
            foreach (string planeParam in new[] { "SketchPlaneIDs", "SketchPlaneIDsNote" })
            {
                FamilyParameter param = familyDocument.FamilyManager.get_Parameter(planeParam);
                found |= param != null;
                string value = param == null ? null : familyDocument.FamilyManager.CurrentType.AsString(param);
                Element plane = string.IsNullOrEmpty(value) ? null : familyDocument.GetElement(value.Substring(value.LastIndexOf(';') + 1));
                if (plane != null && !m_allElementIds.Contains(plane.Id))
                {
                    m_allElementIds.Add(plane.Id);
                }
            }
            return found;
        }

        /// <summary>
        /// The label data of the kind; without label elements when the document has none of that kind.
        /// </summary>
        public CLabelData getLabel(DataType dataType)
        {
            CLabelData data;
            return m_labels.TryGetValue(dataType, out data) ? data : new CLabelData(dataType);
        }

        /// <summary>
        /// The ids of all elements the settings name (label elements and sketch planes), to remove them.
        /// </summary>
        public List<ElementId> getAllElementIds()
        {
            return new List<ElementId>(m_allElementIds);
        }
    }
}
