using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Swept blend solid. It carries two end profiles plus the path sketch along which the shape
    /// changes from one to the other.
    /// </summary>
    internal class CRfaSweptBlend : CRfaSolid
    {
        #region CONSTRUCTORS
        unsafe public CRfaSweptBlend(Document familyDoc, CQmodelRfa *qmdRfaMdl, CQmrSolid *sd, int rotating_CsId) : base(familyDoc, qmdRfaMdl, sd, rotating_CsId)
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

        public CRfaSketch profilePath
        {
            get
            {
                CRfaSketch retVal = m_profilePath;
                return retVal;
            }
        }

        #endregion PUBLIC
    
        #region PRIVATE
        #endregion PRIVATE

        #region PRIVATE_VARIABLES
        private CRfaSketch m_topProfile;
        private CRfaSketch m_bottomProfile;
        private CRfaSketch m_profilePath;

        private int m_rotating_CsId;

        #endregion PRIVATE_VARIABLES

        /// <summary>
        /// Phase B: makes the Revit form, a swept blend of its bottom and top profiles along its path; sets m_solidElement, tags it with the solid's id
        /// (CQmdToRfaUtils.saveQmdPrimitiveIdToElement), maps its visibility to the existence parameter and
        /// its material parameter. False when the form cannot be made (traced).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool create()
        {
            throw new System.NotImplementedException("phase B: make the SweptBlend form");
        }

        /// <summary>
        /// Phase B: locks the path and both profiles to their reference planes.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool addConstrains()
        {
            throw new System.NotImplementedException("phase B: constrain the SweptBlend form");
        }

        /// <summary>
        /// Phase B: puts the form on subCategory (GenericForm.Subcategory) when there is one.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool setSubcategoryToElement()
        {
            throw new System.NotImplementedException("phase B: set the SweptBlend form's subcategory");
        }
    }
}
