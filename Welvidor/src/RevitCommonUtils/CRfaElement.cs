/*
 * Holds the data for one generated element as public fields: its Revit element id, a position, the
 * conct ids and parameter names, and the profile, blend top profile, sweep path and sweep profile
 * objects attached to it.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    class CRfaElement
    {
        public ElementId rfaElementId;
        public int qmdPrimtiveId;
        public XYZ pos;
        public int conctHostDsgnPlnId;
        public int conctLockDsgnPlnId;
        public List<int> conctLockDsgnPlnIds;
        public string conctDParam;
        public string conctWParam;
        public string conctHParam;

        public CRfaProfile rfaProfile;
        public CRfaProfile rfaBlendTopProfile;
        public CRfaSweepPath sweepPath;
        public SweepProfile sweepProfile;

        public CRfaElement()
        {
            this.rfaElementId = null;
            // All other fields keep their default values, null or 0.
            this.qmdPrimtiveId = -1;
        }
    }
}
