/*
 * Pairs a reference id with a parameter name for a profile point. CRfaLine compares these ids
 * between its two end points to choose its own reference id.
 */
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    class CRfaReference
    {
        private int m_referenceId;
        private string m_refrenceParamterName;

        public CRfaReference(int referenceId, string paramName)
        {
            this.m_referenceId = referenceId;
            this.m_refrenceParamterName = paramName;
        }

        public int referenceId
        {
            get { return m_referenceId; }
        }

        public string referenceParameter
        {
            get { return m_refrenceParamterName; }
        }

    }
}
