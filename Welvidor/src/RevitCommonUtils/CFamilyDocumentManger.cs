/*
 * Holds a settable product family template name and a static addParamsToRfa shortcut. The shortcut
 * calls the seven-parameter overload with false as its extra last argument. errors is passed by
 * reference, so that overload can assign the caller's string directly.
 */
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CFamilyDocumentManger
    {
        private string m_productFamilyGivenTemplate;

        public static Autodesk.Revit.DB.Document addParamsToRfa(Autodesk.Revit.DB.Document familyDoc, BuiltInCategory builtInCate, int partTypeId, int hostType, int geomType, ref string errors)
        {
            Autodesk.Revit.DB.Document result = CFamilyDocumentManger.addParamsToRfa(familyDoc, builtInCate, partTypeId, hostType, geomType, ref errors, false);
            return result;
        }

        public string productFamilyGivenTemplate
        {
            get
            {
                string result = this.m_productFamilyGivenTemplate;
                return result;
            }
            set
            {
                this.m_productFamilyGivenTemplate = value;
            }
        }

    }
}
