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
    }
}
