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
    }
}
