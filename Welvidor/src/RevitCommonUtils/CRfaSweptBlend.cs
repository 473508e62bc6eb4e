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
        /// Makes the Revit form, a swept blend of its bottom and top profiles (the solid's two profile curves)
        /// along its path (its path curve's first curve); sets m_solidElement, tags it with the solid's id
        /// (CQmdToRfaUtils.saveQmdPrimitiveIdToElement) and maps its visibility to the existence parameter.
        /// False when the form cannot be made (traced).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe override bool create()
        {
            CRfaProfile bottom = profileAt(0);
            CRfaProfile top = profileAt(1);
            CRfaSweepPath path = m_qmdToRfaProfile.createRfaPath(MagiQCore.QmrNative.getSolidPathId(m_sd));
            if (bottom == null || top == null || path == null)
            {
                StaticUtils.traceError(m_familyDoc.Application, "CRfaSweptBlend: solid " + MagiQCore.QmrNative.getSolidId(m_sd) + " lacks its profiles or path");
                return false;
            }
            Autodesk.Revit.Creation.Application create = m_familyDoc.Application.Create;
            SweptBlend blend = m_familyCreator.NewSweptBlend(!isVoid, path.curveArr.get_Item(0), sketchPlaneOf(path.normal, path.origin), create.NewCurveLoopsProfile(bottom.profile), create.NewCurveLoopsProfile(top.profile));
            m_profilePath = new CRfaSketch(blend.PathSketch, path.m_curveLstList, CurveLoopType.openLoop, path.qmdSktPlnId);
            m_bottomProfile = new CRfaSketch(blend.BottomSketch, bottom.curveLstList, bottom.curveLoopType, bottom.qmdSktPlnId);
            m_topProfile = new CRfaSketch(blend.TopSketch, top.curveLstList, top.curveLoopType, top.qmdSktPlnId);
            return formCreated(blend);
        }

        /// <summary>
        /// Locks the path and both profiles to their reference planes.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool addConstrains()
        {
            if (m_profilePath == null)
            {
                return false;
            }
            m_ConsMgr.addConstrainsToProfileCurves(m_profilePath);
            m_ConsMgr.addConstrainsToProfileCurves(m_bottomProfile);
            m_ConsMgr.addConstrainsToProfileCurves(m_topProfile);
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
