using System.Collections.Generic;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CCategoryBinding
    {
        /// <summary>
        /// The formula for the document: shared parameters it names by their original names are
        /// named as they are in the shared parameter file.
        /// </summary>
        public string getFormula(Document document)
        {
            string formula = this.m_formula;
            foreach (KeyValuePair<string, string> names in CParamDefs.instance(document.Application).originalSharedParamNameMap)
            {
                if (names.Key != names.Value)
                    formula = Regex.Replace(formula, @"(?<!\w)" + Regex.Escape(names.Key) + @"(?!\w)", m => names.Value);
            }
            return formula;
        }
    }
}
