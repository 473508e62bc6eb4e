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
    }
}
