using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Welvidor;
using Welvidor.GeometryUtils;
using Welvidor.HaplinCookieCutter;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Holds the state for turning one product model into a family document: the family document,
    /// its factory, the solids built so far and the views.
    /// </summary>
    class CQmdToRfaFamilyCreater
    {
        private Document m_familyDoc;
        private Autodesk.Revit.Creation.FamilyItemFactory m_familyCreator;
        private ReferencePlane m_CL_refPlane;
		private int m_rotating_CsId;

        private List<CRfaSolid> m_solids;
        private Dictionary<int, CRfaSolid> m_dictSolids;

        private string m_familyTypeName;
        /// <summary>
        /// Unmanaged model pointers; they are only valid while the native objects they point to
        /// stay alive.
        /// </summary>
        private unsafe CQmodel* m_qm;
		private unsafe CQmodelRfa* m_qmr;
		private CProductFamily m_productFamily;

		private CRfaView m_rfaViews;

        /// <summary>
        /// Returns the live list and dictionary, not copies, so callers share this instance's
        /// state.
        /// </summary>
        public List<CRfaSolid> solids { get { return m_solids; } }
        public Dictionary<int, CRfaSolid> dictSolids { get { return m_dictSolids; } }
    }
}
