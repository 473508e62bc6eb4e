using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    public partial class CSharedParamDef
    {
        /// <summary>
        /// Project categories the definition is bound to by bindToAllCategories.
        /// </summary>
        public List<Autodesk.Revit.DB.BuiltInCategory> validProjectCategories
        {
            get { return m_validProjectCategories; }
            set { m_validProjectCategories = value; }
        }

        /// <summary>
        /// Binds the definition to the category in the project document: a new binding, or the category
        /// added to the existing binding. False when the category is not in the document or the
        /// definition is not in the shared parameter file.
        /// </summary>
        public bool bindToCategory(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.BuiltInCategory builtInCategory)
        {
            Autodesk.Revit.DB.Category category = Autodesk.Revit.DB.Category.GetCategory(document, builtInCategory);
            if (category == null || m_externalDefinition == null)
                return false;

            if (document.ParameterBindings.Contains(m_externalDefinition))
                return addToExistingBinding(document, category);
            return createNewBinding(document, category);
        }
    }
}
