using System.Collections.Generic;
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
    }
}
