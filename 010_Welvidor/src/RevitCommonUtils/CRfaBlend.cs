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
        /// Phase B: makes the Revit form, a blend of its bottom and top profile sketches (the solid's two profile curves); sets m_solidElement, tags it with the solid's id
        /// (CQmdToRfaUtils.saveQmdPrimitiveIdToElement), maps its visibility to the existence parameter and
        /// its material parameter. False when the form cannot be made (traced).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool create()
        {
            throw new System.NotImplementedException("phase B: make the Blend form");
        }

        /// <summary>
        /// Phase B: locks both profiles' curves to their reference planes and the top face to its plane (addConstrainsToBlendTopFace).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool addConstrains()
        {
            throw new System.NotImplementedException("phase B: constrain the Blend form");
        }

        /// <summary>
        /// Phase B: puts the form on subCategory (GenericForm.Subcategory) when there is one.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool setSubcategoryToElement()
        {
            throw new System.NotImplementedException("phase B: set the Blend form's subcategory");
        }
    }
}
