/*
 * Revit selection filter that accepts duct terminals, duct accessories and mechanical equipment
 * only when they carry a value under the metadata name given to the constructor. The value is read
 * from the instance, from its family, or from the instance first and then the family, depending on
 * the location passed in. If no value is found and the customer data enables database products,
 * the symbol's part class and manufacturer decide instead. Any exception during the check rejects
 * the element.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI.Selection;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.QPD;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit.Filters
{
    public class AirDeviceFilter : ISelectionFilter
    {
        /// <summary>
        /// These are the values for metaDataLocation. Any other value, including the default 0,
        /// tries the instance first and falls back to the family.
        /// </summary>
        public const int UseFamilyInstance = 1;
        public const int UseFamilySymbol = 2;

        public AirDeviceFilter(string xRecordVarName, int metaDataLocation = 0)
        {
            XRecVariableName = xRecordVarName;
            MetaDataLocation = metaDataLocation;
        }

        private string XRecVariableName { get; }
        private int MetaDataLocation { get; }

        public bool AllowElement(Element element)
        {
            try
            {
                if (element?.Category == null)
                {
                    return false;
                }

                switch ((BuiltInCategory)element.CategoryIdValue())
                {
                    case BuiltInCategory.OST_DuctTerminal:
                    case BuiltInCategory.OST_DuctAccessory:
                    case BuiltInCategory.OST_MechanicalEquipment:
                        var familyInstance = element as FamilyInstance;

                        string metaData;
                        switch (MetaDataLocation)
                        {
                            case UseFamilyInstance:
                                metaData = familyInstance.GetMetaData(XRecVariableName);
                                break;
                            case UseFamilySymbol:
                                metaData = familyInstance?.Symbol.Family.GetMetaData(XRecVariableName);
                                break;
                            default:
                                metaData = familyInstance.GetMetaData(XRecVariableName);
                                if (string.IsNullOrEmpty(metaData))
                                    metaData = familyInstance?.Symbol.Family.GetMetaData(XRecVariableName);
                                break;
                        }

                        // An element with no metadata can still pass when the customer data
                        // supports database products and accepts the symbol's manufacturer and
                        // part class.
                        if (string.IsNullOrEmpty(metaData) && CustomerData.CustomerSpecificData.SupportMcDatabaseProducts)
                            return AllowDBProductSelection(familyInstance);

                        return !string.IsNullOrEmpty(metaData);

                    default:
                        return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// References such as faces or edges are never accepted, so a pick can only return whole
        /// elements.
        /// </summary>
        public bool AllowReference(Reference r, XYZ p)
        {
            return false;
        }

        private bool AllowDBProductSelection(FamilyInstance familyInstance)
        {
            var parameters = new CElementParameters(familyInstance?.Symbol);

            var manufacturer = string.Empty;
            var partClassId = 0;
            // Both parameters must be readable. A missing part class or manufacturer rejects the
            // element.
            if (parameters.tryGetValue("magiPartTypeId", ref partClassId))
            {
                if (parameters.tryGetValue("Manufacturer", ref manufacturer))
                    return CustomerData.CustomerSpecificData.IsDbProductSupportedByPlugin(manufacturer,
                        partClassId.ToQpdDictionaryClassId());
            }

            return false;
        }
    }
}
