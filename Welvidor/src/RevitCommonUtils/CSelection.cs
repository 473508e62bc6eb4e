/*
 * Restricts interactive picking to elements of chosen built-in categories and runs one pick in the
 * active view. Categories pile up through the addFilter overloads; while none are listed every
 * element passes, and references always pass. selectElement hands the instance itself to
 * PickObject as the filter, so AllowElement decides which elements the user can pick. The picked
 * element is then left as the only selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit;
using Autodesk.Revit.UI.Selection;
using System.Windows.Forms;

using System.Security.Permissions;
using Welvidor.RevitAPI;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Common;

namespace Welvidor.RevitCommonUtils
{
    public class CSelection : ISelectionFilter, IDisposable
    {
        private UIDocument m_activeDoc;

        private readonly List<BuiltInCategory> m_validCategories = new List<BuiltInCategory>();

        public CSelection(UIDocument activeDocument)
        {
            m_activeDoc = activeDocument;
            m_validCategories.Clear();
        }

        /// <summary>
        /// The element's category id is turned into a BuiltInCategory value by
        /// ElemId.GetCategoryValue before it is looked up in the list.
        /// </summary>
        public virtual bool AllowElement(Autodesk.Revit.DB.Element element)
        {
            bool result = true;
            if (m_validCategories.Count != 0)
            {
                // An element with no category cannot match any listed category, so it is rejected.
                if (element.Category == null || !m_validCategories.Contains(ElemId.GetCategoryValue(element.Category.Id)))
                {
                    result = false;
                }
            }
            return result;
        }

        public virtual bool AllowReference(Autodesk.Revit.DB.Reference refer, XYZ point)
        {
            bool result = true;
            return result;
        }

        public Autodesk.Revit.DB.Element selectElement(string statusBarTip)
        {
            Autodesk.Revit.DB.Element result;
            Autodesk.Revit.DB.Reference reference = null;
            Autodesk.Revit.DB.Element elem = null;

            // Internal views are refused with a message box and null, without starting a pick.
            if (m_activeDoc.ActiveView.ViewType == Autodesk.Revit.DB.ViewType.Internal)
            {
                MessageBox.Show("Select the active view first and try again", "Select object", MessageBoxButtons.OK);
                result = null;
            }
            else
            {
                // Clearing first leaves the picked element as the only selected one afterwards.
                SelectionExtension.ClearSelection(m_activeDoc.Selection);
                reference = null;
                try
                {
                    reference = m_activeDoc.Selection.PickObject(ObjectType.Element, this, statusBarTip);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    result = null;
                    return result;
                }
                elem = m_activeDoc.Document.GetElement(reference);
                if (elem != null)
                {
                    SelectionExtension.AddToSelection(m_activeDoc.Selection, elem);
                }
                result = elem;
            }
            return result;
        }

        /// <summary>
        /// Adds to the categories already listed; duplicates are kept and do not change the result,
        /// and no method removes one.
        /// </summary>
        public void addFilter(List<BuiltInCategory> categories)
        {
            foreach (BuiltInCategory cat in categories)
            {
                m_validCategories.Add(cat);
            }
        }

        public void addFilter(BuiltInCategory cat)
        {
            m_validCategories.Add(cat);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void DisposeManaged()
        {
        }
    }
}
