using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Extrusion solid. It keeps its profile sketch and the family parameter that drives its
    /// height.
    /// </summary>
    internal class CRfaExtrusions : CRfaSolid
    {
        #region CONSTRUCTORS
        unsafe public CRfaExtrusions(Document familyDoc, CQmodelRfa *qmdRfaMdl, CQmrSolid *sd, int rotating_CsId) : base(familyDoc, qmdRfaMdl, sd, rotating_CsId)
        {
           m_qmdToRfaProfile = new CQmdToRfaProfile(familyDoc, qmdRfaMdl);
            m_rotating_CsId = rotating_CsId;
        }
        #endregion
    
        #region PUBLIC

        public CFamilyParamDef height
        {
            get
            {
                CFamilyParamDef retVal = m_heightParam;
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
        private CFamilyParamDef m_heightParam;

        private int m_rotating_CsId;

        private CRfaSketch m_profile;
        #endregion PRIVATE_VARIABLES

        /// <summary>
        /// Phase B: makes the Revit form, an extrusion of its profile sketch (FamilyItemFactory.NewExtrusion on the profile's sketch plane, solid or void by isVoid) from the solid's profile curve (CQmdToRfaProfile.createRfaProfile), with its length (height); sets m_solidElement, tags it with the solid's id
        /// (CQmdToRfaUtils.saveQmdPrimitiveIdToElement), maps its visibility to the existence parameter and
        /// its material parameter. False when the form cannot be made (traced).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool create()
        {
            throw new System.NotImplementedException("phase B: make the Extrusions form");
        }

        /// <summary>
        /// Phase B: locks the profile curves and the extrusion's start and end to their reference planes (CQmdToRfaConstraintsManager), and labels the length with its variable.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool addConstrains()
        {
            throw new System.NotImplementedException("phase B: constrain the Extrusions form");
        }

        /// <summary>
        /// Phase B: puts the form on subCategory (GenericForm.Subcategory) when there is one.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool setSubcategoryToElement()
        {
            throw new System.NotImplementedException("phase B: set the Extrusions form's subcategory");
        }
    }
}
