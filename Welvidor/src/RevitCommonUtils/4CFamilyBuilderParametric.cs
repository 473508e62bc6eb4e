/*
 * Adds disposal to the parametric family builder and lets the geometry failure preprocessor hand
 * out and reset the element ids it has collected. Disposal runs cleanup first and then passes on
 * to the base class. Callers read the failed-element list after a run and clear it before the next
 * one.
 */
using Microsoft.VisualBasic;
using System.Collections.Generic;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Welvidor.RevitCommonUtils
{
    public partial class CFamilyBuilderParametric : CFamilyBuilder
    {
        private List<string> m_connectorLocationTbl;
        
        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        /// <param name="disposing"></param>
        /// <remarks></remarks>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The finally block makes base.Dispose(true) run even when cleanup throws. The
                // base Dispose(true) also calls cleanup, so with disposing set, cleanup runs
                // twice.
                try 
                {
                    cleanup();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    public partial class CGeomFailPreprocessor: IFailuresPreprocessor
    {
        private readonly List<ElementId> m_failedElems = new List<ElementId>();

        public void clearFailedElements()
        {
            m_failedElems.Clear();
        }

        /// <summary>
        /// Returns the preprocessor's own list. A later clearFailedElements call therefore also
        /// empties the list the caller holds.
        /// </summary>
        public List<ElementId> failedElements()
        {
            List<ElementId> functionReturnValue = null;
            functionReturnValue = m_failedElems;
            return functionReturnValue;
        }
    }
}
