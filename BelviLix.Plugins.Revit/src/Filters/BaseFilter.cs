/*
 * Configurable Revit selection filter whose constructor fixes one matching rule. The rule is a
 * single category, a category plus a model manufacturer, a category plus a part class id read from
 * the family symbol, or membership in a list of categories. AllowElement switches on that rule,
 * and AllowReference returns the flag the constructor received. An element without a category, a
 * failed parameter read or any thrown exception leads to rejection.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit.Filters
{
    public class BaseFilter : ISelectionFilter
    {
        private readonly bool allowReference;
        /// <summary>
        /// Set once by whichever constructor ran; it decides which branch of AllowElement applies.
        /// </summary>
        private readonly BaseFilterCriteria criteria;

        // Filter parameters
        private readonly List<long> builtInCategories = new List<long>();
        private readonly string manufacturer = string.Empty;
        /// <summary>
        /// -1 means no part class was given, and the part-class rule then rejects every element.
        /// </summary>
        private readonly int partClassId = -1;

        public BaseFilter(int builtInCategory, bool allowReference = false)
        {
            this.allowReference = allowReference;

            builtInCategories.Add(builtInCategory);
            criteria = BaseFilterCriteria.BuiltInCategory;
        }

        public BaseFilter(int builtInCategory, string manufacturer, bool allowReference = false)
        {
            builtInCategories.Add(builtInCategory);
            this.manufacturer = manufacturer;
            this.allowReference = allowReference;

            criteria = BaseFilterCriteria.BuiltInCategoryAndManufacturer;
        }

        public BaseFilter(int builtInCategory, int partClassId, bool allowReference = false)
        {
            builtInCategories.Add(builtInCategory);
            this.partClassId = partClassId;
            this.allowReference = allowReference;

            criteria = BaseFilterCriteria.BuiltInCategoryAndPartClassId;
        }

        public BaseFilter(List<long> builtInCategories, bool allowReference = false)
        {
            // The caller's list is stored by reference, not copied, so later changes to that list
            // change what the filter accepts.
            this.builtInCategories = builtInCategories;
            this.allowReference = allowReference;

            criteria = BaseFilterCriteria.BuiltInCategoryList;
        }

        public bool AllowElement(Element element)
        {
            try
            {
                if (element == null || element.Category == null || element.Category.Id == null)
                {
                    return false;
                }

                switch (criteria)
                {
                    case BaseFilterCriteria.BuiltInCategory:
                        // Only the first entry matters here, and the single-category constructors
                        // add exactly one.
                        return element.CategoryIdValue().Equals(builtInCategories.First());

                    case BaseFilterCriteria.BuiltInCategoryAndManufacturer:
                        if (!element.CategoryIdValue().Equals(builtInCategories.First()) || string.IsNullOrEmpty(manufacturer))
                            return false;

                        if (element is not FamilyInstance fi)
                            return false;

                        // The manufacturer parameter must exist, be non-empty and equal the
                        // configured name exactly, including case.
                        var manuf = fi.Symbol.GetModelManufacturer(out var paramFound);
                        return paramFound && !string.IsNullOrEmpty(manuf) && manuf == manufacturer;

                    case BaseFilterCriteria.BuiltInCategoryAndPartClassId:
                        if (!element.CategoryIdValue().Equals(builtInCategories.First()) || partClassId == -1)
                            return false;

                        if (element is not FamilyInstance fiPart)
                            return false;

                        var pcId = fiPart.Symbol.GetNamedParameter("magiPartTypeId", out var paramPartCIdFound);
                        // A symbol passes only if magiPartTypeId was found and equals the
                        // configured id. A missing parameter fails whatever value comes back.
                        return paramPartCIdFound && pcId == partClassId;

                    case BaseFilterCriteria.BuiltInCategoryList:
                        if (builtInCategories.Contains(element.CategoryIdValue()))
                            return true;

                        // A category outside the list falls through to the shared rejection below.
                        break;
                }
            }
            catch { }

            return false;
        }

        public bool AllowReference(Reference r, XYZ p) => allowReference;
    }
}
