using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.SymbolUtils
{
    /// <summary>
    /// One label kind of a 2D symbol family: what it shows and the ids of the label elements (the nested
    /// label family's text elements) that show it.
    /// </summary>
    public class CLabelData
    {
        private DataType m_dataType;
        private List<ElementId> m_labelElemIds = new List<ElementId>();

        public CLabelData(DataType dataType)
        {
            m_dataType = dataType;
        }

        public DataType dataType
        {
            get { return m_dataType; }
        }

        public List<ElementId> labelElemIds
        {
            get { return m_labelElemIds; }
        }
    }
}
