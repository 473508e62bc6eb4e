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
    }
}
