/*
 * Wraps a Revit Sketch together with lists of CRfaCurve loops, a loop type, a rotatable flag and
 * an id. profile, origin and normal are read from the Sketch on every call, while the curve lists
 * are kept as given. setRfaCurveNeighbours links the curves within each loop by matching their end
 * points.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    class CRfaSketch
    {
        //Outputs
        public int m_qmdSktPlnId;
        private Sketch m_sketch;
        private CurveLoopType m_curveLoopType;
        private List<List<CRfaCurve>> m_curveLstList;
        private bool m_isRotatable;

        public CRfaSketch(Sketch sketch, List<List<CRfaCurve>> curveLstList, CurveLoopType curveLoopType, bool isRotatable, int qmdSktPlnId)
        {
            this.m_sketch = sketch;
            this.m_curveLoopType = curveLoopType;
            this.m_curveLstList = curveLstList;
            this.m_isRotatable = isRotatable;
            this.m_qmdSktPlnId = qmdSktPlnId;
        }

        /// <summary>
        /// Gives the same result as the five-argument constructor with isRotatable set to false.
        /// </summary>
        public CRfaSketch(Sketch sketch, List<List<CRfaCurve>> curveLstList, CurveLoopType curveLoopType,  int qmdSktPlnId)
        {
            this.m_sketch = sketch;
            this.m_curveLoopType = curveLoopType;
            this.m_curveLstList = curveLstList;
            this.m_isRotatable = false;
            this.m_qmdSktPlnId = qmdSktPlnId;
        }

        public CurveArrArray profile
        {
            get
            {
                // Read from the Sketch itself, so it reflects the sketch's current curves rather
                // than curveLstList.
                CurveArrArray result = m_sketch.Profile;
                GC.KeepAlive(this);
                return result;
            }
        }

        public XYZ origin
        {
            get
            {
                // Origin and normal both come from the sketch plane's Plane on each call.
                XYZ result = m_sketch.SketchPlane.GetPlane().Origin;
                GC.KeepAlive(this);
                return result;
            }
        }

        public XYZ normal
        {
            get
            {
                XYZ result = m_sketch.SketchPlane.GetPlane().Normal;
                GC.KeepAlive(this);
                return result;
            }
        }

        public CurveLoopType curveLoopType
        {
            get { return m_curveLoopType; }
        }

        public Sketch rfaSketch
        {
            get { return m_sketch; }
        }

        public List<List<CRfaCurve>> curveLstList
        {
            get { return m_curveLstList; }
        }

        public bool isRotatable
        {
            get { return m_isRotatable; }
        }

        public int qmdSktPlnId
        {
            get { return m_qmdSktPlnId; }
        }

        /// <summary>
        /// Links each curve of each loop of curveLstList to the curve of its loop that meets its start and its
        /// end (CRfaCurve.neighbourP0/P1, with the end index of the neighbour they meet at,
        /// neighbourP0Index/P1Index). Curves without end points (circles) get no neighbours.
        /// </summary>
        public void setRfaCurveNeighbours()
        {
            foreach (List<CRfaCurve> loop in m_curveLstList)
            {
                foreach (CRfaCurve curve in loop)
                {
                    // A circle has no end points, so it is skipped here. It is also skipped below
                    // as a candidate, so it never becomes a neighbour.
                    if (curve.getEndPoint(0) == null)
                    {
                        continue;
                    }
                    for (int end = 0; end < 2; end++)
                    {
                        XYZ point = curve.getEndPoint(end).rfaPoint;
                        // Only the same loop is searched, in list order. The first other curve
                        // with an end within 1e-6 wins, so where three curves meet at one point,
                        // the later ones are ignored.
                        foreach (CRfaCurve other in loop)
                        {
                            if (other == curve || other.getEndPoint(0) == null)
                            {
                                continue;
                            }
                            // The other curve's start is checked before its end. For example, take
                            // line A from (0,0,0) to (1,0,0) and line B from (1,0,0) to (1,1,0).
                            // A's end 1 matches B's end 0, so A.neighbourP1 is B and
                            // A.neighbourP1Index is 0.
                            int otherEnd = other.getEndPoint(0).rfaPoint.IsAlmostEqualTo(point, 1e-6) ? 0 : other.getEndPoint(1).rfaPoint.IsAlmostEqualTo(point, 1e-6) ? 1 : -1;
                            // When nothing matches, that end's neighbour is left as it was, so
                            // values from an earlier call remain.
                            if (otherEnd < 0)
                            {
                                continue;
                            }
                            if (end == 0)
                            {
                                curve.neighbourP0 = other;
                                curve.neighbourP0Index = otherEnd;
                            }
                            else
                            {
                                curve.neighbourP1 = other;
                                curve.neighbourP1Index = otherEnd;
                            }
                            break;
                        }
                    }
                }
            }
        }
    }
}
