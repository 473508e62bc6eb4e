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
        /// Makes the Revit form, a full revolution of its profile about its axis (the solid's path curve, a
        /// line in the profile's plane); sets m_solidElement and m_axis, tags it with the solid's id
        /// (CQmdToRfaUtils.saveQmdPrimitiveIdToElement) and maps its visibility to the existence parameter.
        /// False when the form cannot be made (traced).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe override bool create()
        {
            CRfaProfile rfaProfile = profileAt(0);
            CRfaSweepPath axisPath = m_qmdToRfaProfile.createRfaPath(MagiQCore.QmrNative.getSolidPathId(m_sd));
            if (rfaProfile == null || axisPath == null || !(axisPath.m_curveLstList[0][0] is CRfaLine))
            {
                StaticUtils.traceError(m_familyDoc.Application, "CRfaRevolution: solid " + MagiQCore.QmrNative.getSolidId(m_sd) + " lacks its profile or axis line");
                return false;
            }
            m_axisRfaLine = (CRfaLine)axisPath.m_curveLstList[0][0];
            Revolution revolution = m_familyCreator.NewRevolution(!isVoid, rfaProfile.profile, sketchPlaneOf(rfaProfile.normal, rfaProfile.origin), (Line)m_axisRfaLine.rfaCurve, 0, 2 * System.Math.PI);
            m_axis = revolution.Axis;
            m_profile = new CRfaSketch(revolution.Sketch, rfaProfile.curveLstList, rfaProfile.curveLoopType, rfaProfile.qmdSktPlnId);
            return formCreated(revolution);
        }

        /// <summary>
        /// Locks the profile and the axis (addConstrainsToRevolveAxis) to their reference planes.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool addConstrains()
        {
            if (m_profile == null)
            {
                return false;
            }
            m_ConsMgr.addConstrainsToProfileCurves(m_profile);
            m_ConsMgr.addConstrainsToRevolveAxis(m_profile, m_axis, m_axisRfaLine);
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
