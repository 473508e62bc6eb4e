/*
 * Represents a straight profile edge between two profile points as a bound Revit Line. The
 * constructor also takes a reference id shared by both end points as the curve's id. isEqual
 * matches another Line end to end within a summed tolerance. getOppositeCurve swaps the ends and
 * getTranslatedCurve builds a moved copy.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    class CRfaLine : CRfaCurve
    {
        public CRfaLine(CRfaProfilePoint startPoint, CRfaProfilePoint endPoint)
        {
            var commenRef = default(CRfaReference);
            var otherRef = default(CRfaReference);
            this.m_rfaEndPoints = new List<CRfaProfilePoint>();
            this.m_rfaEndPoints.Add(startPoint);
            this.m_rfaEndPoints.Add(endPoint);
            this.m_curve = Line.CreateBound(startPoint.rfaPoint, endPoint.rfaPoint);
            commenRef = null;
            otherRef = null;
            List<CRfaReference>.Enumerator enumerator;
            // Looks for a reference id present on both points; both rfaDimensions lists must be
            // non-null. The break leaves only the inner loop, so the last match in start-point
            // order wins. For example, start ids {1, 2} with end ids {2, 1} set 1 and then 2. With
            // no common id the value stays 0.
            List<CRfaReference>.Enumerator enumerator2 = startPoint.rfaDimensions.GetEnumerator();
            while (enumerator2.MoveNext())
            {
                commenRef = enumerator2.Current;
                enumerator = endPoint.rfaDimensions.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    otherRef = enumerator.Current;
                    if (commenRef.referenceId == otherRef.referenceId)
                    {
                        this.m_cuveRefId = commenRef.referenceId;
                        break;
                    }
                }
            }
            GC.KeepAlive(this);
        }

        public override bool isCyclic
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                bool result = false;
                return result;
            }
        }


        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool isEqual(Curve line)
        {
            bool result;
            XYZ startXyz = null;
            XYZ endXyz = null;
            XYZ otherStartXyz = null;
            XYZ otherEndXyz = null;
            Line otherLine;

            if (line is Line)
            {
                otherLine = (line as Line);
            }
            else
            {
                otherLine = null;
            }


            // A null or non-Line curve returns false without comparing any points.
            if (object.ReferenceEquals(otherLine, null))
            {
                GC.KeepAlive(this);
                result = false;
                return result;
            }
            startXyz = this.m_rfaEndPoints[0].rfaPoint;
            endXyz = this.m_rfaEndPoints[1].rfaPoint;
            otherStartXyz = line.GetEndPoint(0);
            otherEndXyz = line.GetEndPoint(1);
            // Direction matters: the same segment stored end-to-start gives a sum of twice its
            // length and fails. The tolerance applies to the sum, so offsets of 6E-07 at each end
            // fail.
            if (startXyz.DistanceTo(otherStartXyz) + endXyz.DistanceTo(otherEndXyz) < 1E-06)
            {
                GC.KeepAlive(this);
                result = true;
                return result;
            }
            result = false;
            return result;
        }

        public override CRfaCurve getOppositeCurve()
        {
            // A new CRfaLine is built, so its reference id is recomputed from the swapped points
            // and its neighbour links start empty.
            CRfaCurve result = new CRfaLine(this.m_rfaEndPoints[1], this.m_rfaEndPoints[0]);
            GC.KeepAlive(this);
            return result;
        }


        /// <summary>
        /// A moved copy of the line, between moved copies of its end points.
        /// </summary>
        public override CRfaCurve getTranslatedCurve(XYZ moveVector)
        {
            CRfaCurve result = new CRfaLine(this.m_rfaEndPoints[0].getTranslatedPoint(moveVector), this.m_rfaEndPoints[1].getTranslatedPoint(moveVector));
            GC.KeepAlive(this);
            return result;
        }

    }
}
