using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Element
{
    public static class FamilySymbolExtension
    {
        /// <summary>
        /// The instances of the type placed in its document.
        /// </summary>
        public static IEnumerable<FamilyInstance> Instances(this FamilySymbol symbol)
        {
            return new FilteredElementCollector(symbol.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(i => i.Symbol.Id == symbol.Id);
        }
    }
}
