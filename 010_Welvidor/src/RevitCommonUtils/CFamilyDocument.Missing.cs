using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CFamilyDocument
    {
        /// <summary>
        /// Phase B: adds to the family document m_doc the parameters of its category and part class: the
        /// built-in parameter values (m_builtInParams), the family parameters (addFamilyParameters) and the
        /// shared family parameters (m_familySharedParams, CParameterManager.addSharedFamilyParameters);
        /// isNonMCOnly limits them to those of non-MagiCAD families. Errors are counted in m_errCount and
        /// m_errorInfo. False on failure.
        /// </summary>
        public bool addParameters(BuiltInCategory builtInCate, int PartClassId, bool isNonMCOnly)
        {
            throw new NotImplementedException("phase B: add the category's and part class's parameters");
        }

        /// <summary>
        /// Phase B: adds the family parameters (m_familyParams) bound to the category and part class, with
        /// their default values and formulas (CParameterManager.addFamilyParameter).
        /// </summary>
        private bool addFamilyParameters(BuiltInCategory builtInCate, int partClassId, bool isNonMCOnly)
        {
            throw new NotImplementedException("phase B: add the category's and part class's family parameters");
        }
    }

    public partial class CFamilyDocumentManger
    {
        /// <summary>
        /// Phase B: adds the parameters of the category, part type, host type and geometry type to the family
        /// document (a CFamilyDocument from the template definition of productFamilyGivenTemplate),
        /// collecting the errors in errors. The family document, null on failure.
        /// </summary>
        public static Autodesk.Revit.DB.Document addParamsToRfa(Autodesk.Revit.DB.Document familyDoc, BuiltInCategory builtInCate, int partTypeId, int hostType, int geomType, ref string errors, bool isNonMCOnly)
        {
            throw new NotImplementedException("phase B: add the template's parameters to the family");
        }
    }
}
