/*
 * Represents a full profile circle as a Revit Arc running from 0 to 2π around a center profile
 * point. It also stores the radius, a by-diameter flag and a short profile type. isEqual compares
 * only the center and the radius, and getOppositeCurve returns the same instance.
 * getTranslatedCurve rebuilds the circle around a moved center.
 */
using Autodesk.Revit.DB;
using System;

using Welvidor.RevitAPI.Geometry;


namespace Welvidor.RevitCommonUtils
{
    class CRfaCircle : CRfaCurve
    {
        private CRfaProfilePoint m_centerPoint;
        private double m_radius;
        private bool m_byDiameter;
        private short m_profileType;

        public CRfaCircle(Plane plane, CRfaProfilePoint center, double radius, bool byDiameter ,short profType)
        {


            m_centerPoint = center;
            m_radius = radius;
            // Only the plane's X and Y vectors are used, as the circle's axes. The center comes
            // from center, not from the plane's origin.
            m_curve = Arc.Create(center.rfaPoint, m_radius, 0, 2 * Math.PI, plane.XVec, plane.YVec);
            m_byDiameter = byDiameter;
            m_profileType = profType;
        }

        public override bool isCyclic { [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] get { bool result = true; return result; } }
        public CRfaProfilePoint center { get { return m_centerPoint; } }

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool isEqual(Curve arc)
        {
            Arc arc2 = null;
            XYZ oArcCenter = null;
            XYZ oCenter = null;
            if (arc is Arc)
            {
                arc2 = (arc as Arc);
            }
            else
            {
                arc2 = null;
            }

            if (object.ReferenceEquals(arc2, null))
            {
                GC.KeepAlive(this);
                return false;
            }
            else
            {
                arc2 = (Arc)arc;
                oArcCenter = arc2.Center;
                oCenter = m_centerPoint.rfaPoint;
                // Plane and direction are not compared. Two circles with the same center and
                // radius, each within 1E-06, match even when they lie in different planes. A
                // partial Arc with that center and radius also matches.
                if (oArcCenter.DistanceTo(oCenter) < 1E-06 && Math.Abs(arc2.Radius - this.m_radius) < 1E-06)
                {
                    GC.KeepAlive(this);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public double radius
        {
            get { return this.m_radius; }
        }

        /// <summary>
        /// A closed circle has nothing to reverse here, so the same object is returned rather than
        /// a copy.
        /// </summary>
        public override CRfaCurve getOppositeCurve()
        {
            return this;
        }
        public bool isByDiameter
        {
            get { return m_byDiameter; }
        }

        public short profileType
        {
            get
            {
                return m_profileType;
            }
        }
        public override CRfaCurve getTranslatedCurve(XYZ moveVector)
        {
            Arc arc = null;
            CRfaProfilePoint centerPoint = m_centerPoint.getTranslatedPoint(moveVector);
            arc = (Arc)m_curve;
            // The cast holds because the constructor always stores an Arc. The new plane uses the
            // old arc's normal and the moved center, and the radius, flag and profile type are
            // carried over.
            CRfaCurve cRfaEntity = new CRfaCircle(PlaneExtension.Create(arc.Normal, centerPoint.rfaPoint), centerPoint, this.m_radius, this.m_byDiameter, this.m_profileType);
            return cRfaEntity;
        }

    }
}
