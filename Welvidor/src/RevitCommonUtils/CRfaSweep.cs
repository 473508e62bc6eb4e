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
        /// Makes the Revit form, a sweep of its profile along its path (the solid's profile curve and path curve,
        /// CQmdToRfaProfile.createRfaPath; the profile stands at the path's start); sets m_solidElement, tags it
        /// with the solid's id (CQmdToRfaUtils.saveQmdPrimitiveIdToElement) and maps its visibility to the
        /// existence parameter. False when the form cannot be made (traced).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe override bool create()
        {
            CRfaProfile rfaProfile = profileAt(0);
            CRfaSweepPath path = m_qmdToRfaProfile.createRfaPath(MagiQCore.QmrNative.getSolidPathId(m_sd));
            if (rfaProfile == null || path == null)
            {
                StaticUtils.traceError(m_familyDoc.Application, "CRfaSweep: solid " + MagiQCore.QmrNative.getSolidId(m_sd) + " lacks its profile or path");
                return false;
            }
            SweepProfile sweepProfile = m_familyDoc.Application.Create.NewCurveLoopsProfile(rfaProfile.profile);
            Sweep sweep = m_familyCreator.NewSweep(!isVoid, path.curveArr, sketchPlaneOf(path.normal, path.origin), sweepProfile, 0, ProfilePlaneLocation.Start);
            m_profilePath = new CRfaSketch(sweep.PathSketch, path.m_curveLstList, CurveLoopType.openLoop, path.qmdSktPlnId);
            m_profile = new CRfaSketch(sweep.ProfileSketch, rfaProfile.curveLstList, rfaProfile.curveLoopType, rfaProfile.qmdSktPlnId);
            return formCreated(sweep);
        }

        /// <summary>
        /// Locks the path and profile curves to their reference planes.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool addConstrains()
        {
            if (m_profilePath == null)
            {
                return false;
            }
            m_ConsMgr.addConstrainsToProfileCurves(m_profilePath);
            m_ConsMgr.addConstrainsToProfileCurves(m_profile);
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
