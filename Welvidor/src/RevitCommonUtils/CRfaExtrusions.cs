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
        /// Makes the Revit form, an extrusion of its profile sketch (FamilyItemFactory.NewExtrusion on the
        /// profile's sketch plane, solid or void by isVoid) from the solid's profile curve
        /// (CQmdToRfaProfile.createRfaProfile), with its length (height); sets m_solidElement, tags it with the
        /// solid's id (CQmdToRfaUtils.saveQmdPrimitiveIdToElement) and maps its visibility to the existence
        /// parameter. False when the form cannot be made (traced).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe override bool create()
        {
            CRfaProfile rfaProfile = profileAt(0);
            if (rfaProfile == null)
            {
                return false;
            }
            SketchPlane sketchPlane = sketchPlaneOf(rfaProfile.normal, rfaProfile.origin);
            Extrusion extrusion = m_familyCreator.NewExtrusion(!isVoid, rfaProfile.profile, sketchPlane, CQmdToRfaUtils.ft(MagiQCore.QmrNative.getSolidLength(m_sd)));
            m_profile = new CRfaSketch(extrusion.Sketch, rfaProfile.curveLstList, rfaProfile.curveLoopType, rfaProfile.qmdSktPlnId);
            return formCreated(extrusion);
        }

        /// <summary>
        /// Locks the profile curves to their reference planes (CQmdToRfaConstraintsManager) and the extrusion's
        /// start and end faces to the design planes they lie on, so the planes' dimensions drive its length.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool addConstrains()
        {
            if (m_profile == null)
            {
                return false;
            }
            m_ConsMgr.addConstrainsToProfileCurves(m_profile);
            foreach (GeometryObject solid in ((GenericForm)m_solidElement).get_Geometry(new Options()))
            {
                foreach (Face face in ((Solid)solid).Faces)
                {
                    alignFaceToDesignPlane(face as PlanarFace);
                }
            }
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
