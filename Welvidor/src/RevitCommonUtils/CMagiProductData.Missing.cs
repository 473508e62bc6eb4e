using System;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;

namespace Welvidor.RevitCommonUtils
{
    public partial class CMagiProductData
    {
        /// <summary>
        /// The legacy product data of a Family host: its types keep the Qpd parameter, so the first type
        /// that holds a value gives it; m_qData stays null when none does.
        /// </summary>
        private void collectFamilyQData()
        {
            foreach (FamilySymbol symbol in family.Symbols())
            {
                string hex = readParameterValue(symbol, parameterByProperty(MagiProductProperty.Qpd));
                if (!String.IsNullOrEmpty(hex))
                {
                    m_qData = new CQbDataConverter(hex);
                    return;
                }
            }
        }
    }
}
