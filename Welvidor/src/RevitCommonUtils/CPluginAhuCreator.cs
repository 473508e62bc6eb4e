/*
 * Reads one named parameter from an element's parameter set into a property object, choosing how
 * to read it from the property's unit text.
 */
using System;
using System.Collections.Generic; // List<T>
// Revit
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;

// BelviLix
using Welvidor.RevitAPI;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Unit;

using Welvidor.RevitCommonUtils.Plugins;

namespace Welvidor.RevitCommonUtils
{
    public partial class CPluginAhuCreator : CAhuFamilyCreatorBase
    {
        #region Private Members

        private string m_xmlData;
        #endregion

        /// <summary>
        /// Returns true only when the lookup succeeds and the property is updated; on failure the
        /// property keeps its old value.
        /// </summary>
        public static bool getPropertyValueFromParam(CElementParameters elemParams, string paramName, ref CAhuProperty prop)
        {
            String value;
            // Flow and pressure are read as numbers in that unit and rounded to two decimals, e.g.
            // 12.3456 becomes 12.35; any other unit is read as text.
            if (prop.unit.Equals("l/s"))
            {
                double dbl = 0.0;
                if (elemParams.tryGetValue(paramName, ref dbl, UnitTypeId.LitersPerSecond))
                {
                    prop.setValue(Math.Round(dbl, 2));
                    return true;
                }
            }
            else if (prop.unit.Equals("Pa"))
            {
                double dbl = 0.0;
                if (elemParams.tryGetValue(paramName, ref dbl, UnitTypeId.Pascals))
                {
                    prop.setValue(Math.Round(dbl, 2));
                    return true;
                }
            }
            else
            {
                value = null;
                if (elemParams.tryGetValue(paramName, ref value))
                {
                    if (!String.IsNullOrEmpty(prop.unit))
                        value = value.Replace(" " + prop.unit, "");

                    prop.setValue(value);
                    return true;
                }
            }

            return false;
        }
    }
}
