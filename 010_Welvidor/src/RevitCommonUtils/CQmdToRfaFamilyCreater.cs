using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Welvidor;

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

        /// <summary>
        /// The creator of one family document's reference planes and forms, with its views, rotating
        /// coordinate system id and product family.
        /// </summary>
        public CQmdToRfaFamilyCreater(Document familyDoc, CRfaView rfaViews, int rotating_CsId, CProductFamily productFamily)
        {
            m_familyDoc = familyDoc;
            m_familyCreator = familyDoc.FamilyCreate;
            m_rfaViews = rfaViews;
            m_rotating_CsId = rotating_CsId;
            m_productFamily = productFamily;
            m_solids = new List<CRfaSolid>();
            m_dictSolids = new Dictionary<int, CRfaSolid>();
        }

        /// <summary>
        /// Phase B: makes a reference plane for each design plane of the model (QmdRfaMdl_DesignPlane), named
        /// by its id, through its point with its normal, drawn in the view of that normal; the main
        /// model's standard planes are reused for the family's centre planes.
        /// </summary>
        public unsafe void addRefPlanesFromQmdRfa(CQmodelRfa* qmdRfaMdl)
        {
            throw new System.NotImplementedException("phase B: reference planes from the model's design planes");
        }

        /// <summary>
        /// Phase B: makes every solid of the model (QmrNative.getFirstSolid/getNextSolid) as its CRfaSolid
        /// kind (CRfaExtrusions, CRfaBlend, CRfaRevolution, CRfaSweep, CRfaSweptBlend by getSolidType), each
        /// in its own transaction: create, setSubcategoryToElement, addConstrains, material; fills solids
        /// and dictSolids (by solid id). uniqueSubmodelId names the (sub-)model for materials and messages.
        /// </summary>
        public unsafe void createSolids(CQmodelRfa* qmdRfaMdl, string uniqueSubmodelId)
        {
            throw new System.NotImplementedException("phase B: the Revit forms of the model's solids");
        }
    }
}
