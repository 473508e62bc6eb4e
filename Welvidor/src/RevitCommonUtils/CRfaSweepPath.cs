/*
 * Holds a sweep path as public fields: a CurveArray, nested lists of profile points and curves, an
 * origin and normal, ids and an element id. The constructor creates the three collections empty,
 * ready for appending.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    class CRfaSweepPath
    {

        //Outputs
        public CurveArray curveArr;

        public int qmdCurveLoopId;
        public int qmdSktPlnId;
        public XYZ origin;
        public XYZ normal;

        public ElementId ownerSoildId;

        public List<List<CRfaProfilePoint>> m_rfaProfilePoints;
        public List<List<CRfaCurve>> m_curveLstList;

        public CRfaSweepPath()
        {

            curveArr = new CurveArray();
            m_curveLstList = new List<List<CRfaCurve>>();
            m_rfaProfilePoints = new List<List<CRfaProfilePoint>>();

        }
    }
}
