using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Revolution solid. It keeps the profile sketch and the model line used as the axis of
    /// rotation.
    /// </summary>
    internal class CRfaRevolution : CRfaSolid
    {
        #region CONSTRUCTORS
        unsafe public CRfaRevolution(Document familyDoc, CQmodelRfa *qmdRfaMdl, CQmrSolid *sd, int rotating_CsId) : base(familyDoc, qmdRfaMdl, sd, rotating_CsId)
        {
            m_qmdToRfaProfile = new CQmdToRfaProfile(familyDoc, qmdRfaMdl);
       }
        #endregion
    
        #region PUBLIC
        public ModelLine axis
        {
            get
            {
                ModelLine retVal = m_axis;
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
        private ModelLine m_axis;

        private CRfaLine m_axisRfaLine;

        private CRfaSketch m_profile;

        #endregion PRIVATE_VARIABLES

        /// <summary>
        /// Phase B: makes the Revit form, a revolution of its profile about its axis model line (the solid's path curve); sets m_solidElement, tags it with the solid's id
        /// (CQmdToRfaUtils.saveQmdPrimitiveIdToElement), maps its visibility to the existence parameter and
        /// its material parameter. False when the form cannot be made (traced).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool create()
        {
            throw new System.NotImplementedException("phase B: make the Revolution form");
        }

        /// <summary>
        /// Phase B: locks the profile and the axis (addConstrainsToRevolveAxis) to their reference planes.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool addConstrains()
        {
            throw new System.NotImplementedException("phase B: constrain the Revolution form");
        }

        /// <summary>
        /// Phase B: puts the form on subCategory (GenericForm.Subcategory) when there is one.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool setSubcategoryToElement()
        {
            throw new System.NotImplementedException("phase B: set the Revolution form's subcategory");
        }
    }
}
