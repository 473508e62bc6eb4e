using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Finds elements of a document.
    /// </summary>
    public class CElementIter
    {
        /// <summary>
        /// The elements of the category in the document.
        /// </summary>
        public static IList<Element> elements(Document doc, BuiltInCategory category)
        {
            return new FilteredElementCollector(doc).OfCategory(category).ToElements();
        }

        /// <summary>
        /// The mechanical systems whose system type has the classification of the duct system type.
        /// </summary>
        public static List<MechanicalSystem> mechanicalSystems(Document doc, DuctSystemType ductSystemType)
        {
            List<MechanicalSystem> systems = new List<MechanicalSystem>();
            foreach (Element element in new FilteredElementCollector(doc).OfClass(typeof(MechanicalSystem)))
            {
                MechanicalSystemType systemType = doc.GetElement(element.GetTypeId()) as MechanicalSystemType;
                if (systemType != null && systemType.SystemClassification == (MEPSystemClassification)(int)ductSystemType)
                {
                    systems.Add((MechanicalSystem)element);
                }
            }
            return systems;
        }

        /// <summary>
        /// The elements of the class (or a subclass).
        /// </summary>
        public static List<Element> findElements(Document doc, System.Type type)
        {
            return new FilteredElementCollector(doc).OfClass(type).ToList();
        }

        /// <summary>
        /// The elements of the category that are not element types.
        /// </summary>
        public static List<Element> findElementInstances(Document doc, BuiltInCategory category)
        {
            return new FilteredElementCollector(doc).OfCategory(category).Where(e => !(e is ElementType)).ToList();
        }

        /// <summary>
        /// The family with the name, null when the document has none.
        /// </summary>
        public static Family findFamily(Document doc, string name)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == name);
        }

        /// <summary>
        /// The first dimension type of the style, null when the document has none.
        /// </summary>
        public static DimensionType findDimensionType(Document doc, DimensionStyleType styleType)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(DimensionType)).Cast<DimensionType>().FirstOrDefault(t => t.StyleType == styleType);
        }
    }
}
