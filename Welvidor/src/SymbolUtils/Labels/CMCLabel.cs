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
        /// Places the label of the kind (settings.getLabel) in an annotation family's view, at the end of the
        /// mapping line from the origin; null when the kind has no label.
        /// </summary>
        public static CMCLabel createAnnotation(CLabelSettings settings, Line mappingLine, View view, DataType dataType)
        {
            return place(settings, mappingLine.GetEndPoint(1), view, dataType);
        }

        /// <summary>
        /// Places the label of the kind in a detail component family's view at the point; null when the kind
        /// has no label.
        /// </summary>
        public static CMCLabel createDetailComponent(CLabelSettings settings, XYZ origin, View view, DataType dataType)
        {
            return place(settings, origin, view, dataType);
        }

        /// <summary>
        /// A new instance of the label family whose template instance the settings name, at the point in the
        /// view; its "Label" parameter shows the text and its "Angle" parameter turns it.
        /// </summary>
        private static CMCLabel place(CLabelSettings settings, XYZ point, View view, DataType dataType)
        {
            Document document = view.Document;
            FamilyInstance template = null;
            foreach (ElementId id in settings.getLabel(dataType).labelElemIds)
            {
                template = template ?? document.GetElement(id) as FamilyInstance;
            }
            if (template == null)
            {
                return null;
            }
            CMCLabel label = new CMCLabel();
            label.m_instance = document.FamilyCreate.NewFamilyInstance(point, template.Symbol, view);
            label.m_label = label.m_instance.LookupParameter("Label");
            label.m_angel = label.m_instance.LookupParameter("Angle");
            return label;
        }
    }
}
