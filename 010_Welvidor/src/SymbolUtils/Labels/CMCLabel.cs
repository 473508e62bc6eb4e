using System;
using Autodesk.Revit.DB;

namespace Welvidor.SymbolUtils
{
    /// <summary>
    /// A label placed in a 2D symbol family: the instance of the nested label family, its label parameter
    /// (the text it shows) and its angle parameter.
    /// </summary>
    public class CMCLabel
    {
        private FamilyInstance m_instance;
        private Parameter m_label;
        private Parameter m_angel;

        public FamilyInstance instance
        {
            get { return m_instance; }
        }

        public Parameter label
        {
            get { return m_label; }
        }

        public Parameter angel
        {
            get { return m_angel; }
        }

        /// <summary>
        /// Phase B: places the label of the kind (settings.getLabel) in an annotation family's view, at the
        /// end of the mapping line from the origin; null when the kind has no label.
        /// </summary>
        public static CMCLabel createAnnotation(CLabelSettings settings, Line mappingLine, View view, DataType dataType)
        {
            throw new NotImplementedException("phase B: place a label in an annotation family");
        }

        /// <summary>
        /// Phase B: places the label of the kind in a detail component family's view at the point; null when
        /// the kind has no label.
        /// </summary>
        public static CMCLabel createDetailComponent(CLabelSettings settings, XYZ origin, View view, DataType dataType)
        {
            throw new NotImplementedException("phase B: place a label in a detail component family");
        }
    }
}
