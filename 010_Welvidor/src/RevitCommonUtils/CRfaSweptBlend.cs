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
    }
}
