using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Sweep solid. It keeps the profile sketch together with the path sketch the profile follows.
    /// </summary>
    internal class CRfaSweep : CRfaSolid
    {
        #region CONSTRUCTORS
        unsafe public CRfaSweep(Document familyDoc, CQmodelRfa *qmdRfaMdl, CQmrSolid *sd, int rotating_CsId) : base(familyDoc, qmdRfaMdl, sd, rotating_CsId)
        {
            m_rotating_CsId = rotating_CsId;

            m_qmdToRfaProfile = new CQmdToRfaProfile(familyDoc, qmdRfaMdl);
        }


        #endregion
    
        #region PUBLIC

        public CRfaSketch profilePath
        {
            get
            {
                CRfaSketch retVal = m_profilePath;
                return retVal;
            }
        }

        public CRfaSketch profile
        {
            get
            {
                CRfaSketch retVal = m_profile;
                return retVal;
            }
        }

        #endregion PUBLIC
    
        #region PRIVATE

        #endregion PRIVATE

        #region PRIVATE_VARIABLES

        private CRfaSketch m_profilePath;
        private int m_rotating_CsId;

        private CRfaSketch m_profile;

        #endregion PRIVATE_VARIABLES

        /// <summary>
        /// Phase B: makes the Revit form, a sweep of its profile along its path (the solid's profile and path curves; CQmdToRfaProfile.createRfaPath); sets m_solidElement, tags it with the solid's id
        /// (CQmdToRfaUtils.saveQmdPrimitiveIdToElement), maps its visibility to the existence parameter and
        /// its material parameter. False when the form cannot be made (traced).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool create()
        {
            throw new System.NotImplementedException("phase B: make the Sweep form");
        }

        /// <summary>
        /// Phase B: locks the path and profile curves to their reference planes.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool addConstrains()
        {
            throw new System.NotImplementedException("phase B: constrain the Sweep form");
        }

        /// <summary>
        /// Phase B: puts the form on subCategory (GenericForm.Subcategory) when there is one.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool setSubcategoryToElement()
        {
            throw new System.NotImplementedException("phase B: set the Sweep form's subcategory");
        }
    }
}
