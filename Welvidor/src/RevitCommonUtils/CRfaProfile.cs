/*
 * Carries one profile: curve loops as lists of CRfaCurve, a CurveArrArray passed in ready-made, an
 * origin and normal, a loop type and an id. profile returns the stored array as given.
 * profileByList builds a new array from the curve lists on every call.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    class CRfaProfile
    {
        //Inputs
        private CurveArrArray m_curveArrArr;

        //Outputs
        private List<int> qmdCurveLoopIds;
        private int m_qmdSktPlnId;
        private XYZ m_origin;
        private XYZ m_normal;
        private ElementId ownerSoildId;
        private CurveLoopType m_curveLoopType;
        private List<List<CRfaCurve>> m_curveLstList;

        public CRfaProfile(List<List<CRfaCurve>> curveLstList, CurveArrArray curveArrArr, XYZ origin, 
            XYZ normal, int qmdSktPlnId, CurveLoopType curveLoopType)
        {
            this.m_curveLstList = curveLstList;
            this.m_origin = origin;
            this.m_normal = normal;
            this.m_qmdSktPlnId = qmdSktPlnId;
            this.m_curveLoopType = curveLoopType;
            // The two loop forms are stored separately, and nothing here ties the array to the
            // curve lists.
            m_curveArrArr = curveArrArr;
        }

        public CurveArrArray profileByList
        {
            get
            {
                CurveArray ca = null;
                CurveArrArray curveArrArr = null;
                CRfaCurve cRfaEntity = null;
                List<CRfaCurve> localm_curveLst = null;
                ca = null;
                cRfaEntity = null;
                curveArrArr = new CurveArrArray();
                List<CRfaCurve>.Enumerator enumerator2;
                // Each inner list becomes one CurveArray holding each curve's rfaCurve in list
                // order. For example, [[l1, l2, l3], [c1]] gives one array of three curves and one
                // array of one curve. An empty outer list gives an empty CurveArrArray.
                List<List<CRfaCurve>>.Enumerator enumerator1 = m_curveLstList.GetEnumerator();
                while (enumerator1.MoveNext())
                {
                    localm_curveLst = enumerator1.Current;
                    ca = new CurveArray();
                    enumerator2 = localm_curveLst.GetEnumerator();
                    while (enumerator2.MoveNext())
                    {
                        cRfaEntity = enumerator2.Current;
                        ca.Append(cRfaEntity.rfaCurve);
                    }
                    curveArrArr.Append(ca);
                }
                GC.KeepAlive(this);

                CurveArrArray result = curveArrArr;
                return result;
            }
        }

        public CurveArrArray profile
        {
            get { return m_curveArrArr; }
        }

        public XYZ origin
        {
            get { return m_origin; }
        }

        public XYZ normal
        {
            get { return m_normal; }
        }

        public CurveLoopType curveLoopType
        {
            get { return m_curveLoopType; }
        }

        public int qmdSktPlnId
        {
            get { return m_qmdSktPlnId; }
        }

        /// <summary>
        /// Returns the stored list itself, so edits made through it also change what profileByList
        /// builds.
        /// </summary>
        public List<List<CRfaCurve>> curveLstList
        {
            get { return m_curveLstList; }
        }
    }
}
