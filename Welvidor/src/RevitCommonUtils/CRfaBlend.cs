using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Blend solid between two sketches. The top and bottom profiles are kept separately because
    /// each is its own end shape.
    /// </summary>
    internal class CRfaBlend : CRfaSolid
    {
        #region CONSTRUCTORS
        unsafe public CRfaBlend(Document familyDoc, CQmodelRfa *qmdRfaMdl, CQmrSolid *sd, int rotating_CsId) : base(familyDoc, qmdRfaMdl, sd, rotating_CsId)
        {
            m_rotating_CsId = rotating_CsId;

            m_qmdToRfaProfile = new CQmdToRfaProfile(familyDoc, qmdRfaMdl);
           }

        #endregion

        #region GENERIC

        #endregion GENERIC

        #region PUBLIC
        public CRfaSketch topProfile
        {
            get
            {
                CRfaSketch retVal = m_topProfile;
                return retVal;
            }
        }

        public CRfaSketch bottomProfile
        {
            get
            {
                CRfaSketch retVal = m_bottomProfile;
                return retVal;
            }
        }

        #endregion PUBLIC

        #region PRIVATE

        #endregion PRIVATE

        #region PRIVATE_VARIABLES
        private CRfaSketch m_topProfile;
        private CRfaSketch m_bottomProfile;

        private int m_rotating_CsId;

        #endregion PRIVATE_VARIABLES

        /// <summary>
        /// Makes the Revit form, a blend of its bottom and top profile sketches (the solid's two profile curves,
        /// the bottom one giving the sketch plane); sets m_solidElement, tags it with the solid's id
        /// (CQmdToRfaUtils.saveQmdPrimitiveIdToElement) and maps its visibility to the existence parameter.
        /// False when the form cannot be made (traced).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool create()
        {
            CRfaProfile bottom = profileAt(0);
            CRfaProfile top = profileAt(1);
            if (bottom == null || top == null)
            {
                return false;
            }
            Blend blend = m_familyCreator.NewBlend(!isVoid, top.profile.get_Item(0), bottom.profile.get_Item(0), sketchPlaneOf(bottom.normal, bottom.origin));
            m_bottomProfile = new CRfaSketch(blend.BottomSketch, bottom.curveLstList, bottom.curveLoopType, bottom.qmdSktPlnId);
            m_topProfile = new CRfaSketch(blend.TopSketch, top.curveLstList, top.curveLoopType, top.qmdSktPlnId);
            return formCreated(blend);
        }

        /// <summary>
        /// Locks both profiles' curves to their reference planes and the top face to its plane
        /// (addConstrainsToBlendTopFace).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe override bool addConstrains()
        {
            if (m_bottomProfile == null)
            {
                return false;
            }
            m_ConsMgr.addConstrainsToProfileCurves(m_bottomProfile);
            m_ConsMgr.addConstrainsToProfileCurves(m_topProfile);
            m_ConsMgr.addConstrainsToBlendTopFace((Blend)m_solidElement, m_qmdRfaMdl, m_sd);
            return true;
        }

        /// <summary>
        /// Puts the form on subCategory (GenericForm.Subcategory) when there is one.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool setSubcategoryToElement()
        {
            return setFormSubcategory();
        }
    }
}
