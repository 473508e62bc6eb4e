/*
 * Represents a profile arc given by a start point, an end point and a point on the arc. The
 * constructor turns these three profile points into the Revit Arc held as the curve. isEqual
 * matches another arc within a summed distance tolerance. getOppositeCurve swaps the ends, and
 * getTranslatedCurve rebuilds the arc from moved copies of all three points.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    class CRfaArc : CRfaCurve
    {
        /// <summary>
        /// This point fixes the bulge and is kept so that reversed and moved copies can be rebuilt
        /// through Arc.Create.
        /// </summary>
        private CRfaProfilePoint m_pointOnArc;

        public CRfaArc(CRfaProfilePoint startPoint, CRfaProfilePoint endPoint, CRfaProfilePoint pointOnArc)
        {
            this.m_rfaEndPoints = new List<CRfaProfilePoint>();
            this.m_rfaEndPoints.Add(startPoint);
            this.m_rfaEndPoints.Add(endPoint);
            this.m_pointOnArc = pointOnArc;
            this.m_curve = Arc.Create(startPoint.rfaPoint, endPoint.rfaPoint, pointOnArc.rfaPoint);
            GC.KeepAlive(this);
        }

        public override bool isCyclic
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                bool result = true;
                return result;
            }
        }

        public CRfaProfilePoint pointOnArc
        {
            get { return m_pointOnArc; }
        }

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool isEqual(Curve arc)
        {
            IList<XYZ> otherPoints = null;
            IList<XYZ> ownPoints = null;
            XYZ startXyz = null;
            XYZ endXyz = null;
            XYZ midXyz = null;
            XYZ otherStartXyz = null;
            XYZ otherEndXyz = null;
            XYZ otherMidXyz = null;
            Arc otherArc;

            // Any curve that is not an Arc, including null, leaves otherArc null and so yields
            // false.
            if (arc is Arc)
            {
                otherArc = (arc as Arc);
            }
            else
            {
                otherArc = null;
            }


            if (object.ReferenceEquals(otherArc, null))
            {
                GC.KeepAlive(this);
                bool result = false;
                return result;
            }
            startXyz = this.m_rfaEndPoints[0].rfaPoint;
            endXyz = this.m_rfaEndPoints[1].rfaPoint;
            midXyz = this.m_pointOnArc.rfaPoint;
            otherStartXyz = null;
            otherEndXyz = null;
            otherMidXyz = null;
            // For a bound arc, parameter 0.5 normalised is its midpoint, which is compared with
            // the midpoint of this arc's own curve.
            if (arc.IsBound)
            {
                // In this branch, start and end stay at the stored profile points while the other
                // arc's come from GetEndPoint. As a result, the same arc traced in the opposite
                // direction does not match.
                midXyz = this.rfaCurve.Evaluate(0.5, true);
                otherStartXyz = arc.GetEndPoint(0);
                otherEndXyz = arc.GetEndPoint(1);
                otherMidXyz = arc.Evaluate(0.5, true);
            }
            else
            {
                // For an unbound curve, the first three tessellation points of each side are
                // compared as start, middle and end. Both lists need at least three points.
                ownPoints = this.rfaCurve.Tessellate();
                startXyz = ownPoints[0];
                midXyz = ownPoints[1];
                endXyz = ownPoints[2];
                otherPoints = arc.Tessellate();
                otherStartXyz = otherPoints[0];
                otherMidXyz = otherPoints[1];
                otherEndXyz = otherPoints[2];
            }
            // The test uses the sum of the three distances, not each one alone. For example, a
            // start 4E-07 off and an end 7E-07 off sum to 1.1E-06 and fail, although each is under
            // 1E-06.
            if (startXyz.DistanceTo(otherStartXyz) + endXyz.DistanceTo(otherEndXyz) + midXyz.DistanceTo(otherMidXyz) < 1E-06)
            {
                GC.KeepAlive(this);
                bool result = true;
                return result;
            }
            bool result2 = false;
            return result2;
        }

        public override CRfaCurve getOppositeCurve()
        {
            // Swaps the ends but keeps the same point on the arc, so the new arc covers the same
            // path in reverse. It is a new instance whose neighbour links start unset.
            CRfaCurve result = new CRfaArc(this.m_rfaEndPoints[1], this.m_rfaEndPoints[0], this.m_pointOnArc);
            return result;
        }


        /// <summary>
        /// A moved copy of the arc, made through moved copies of its three points.
        /// </summary>
        public override CRfaCurve getTranslatedCurve(XYZ moveVector)
        {
            // The moved points share their reference lists with the original points.
            CRfaArc translatedArc = new CRfaArc(this.m_rfaEndPoints[0].getTranslatedPoint(moveVector), this.m_rfaEndPoints[1].getTranslatedPoint(moveVector), this.m_pointOnArc.getTranslatedPoint(moveVector));
            GC.KeepAlive(this);
            CRfaCurve result = translatedArc;
            return result;
        }
    }
}
