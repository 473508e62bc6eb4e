/*
 * Serves as the base for profile curves. It holds the two end profile points, the Revit curve, a
 * reference id and a link to a neighbouring curve at each end. Each link comes with the index of
 * the neighbour's end where the two curves meet. Subclasses fill m_rfaEndPoints and m_curve, and
 * CRfaSketch.setRfaCurveNeighbours fills the neighbour links.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    abstract class CRfaCurve
    {
        //Protected
        protected List<CRfaProfilePoint> m_rfaEndPoints;
        protected Curve m_curve;
        /// <summary>
        /// Stays 0 unless a subclass sets it. CRfaLine sets it to a reference id found on both of
        /// its end points.
        /// </summary>
        protected int m_cuveRefId;
        protected CRfaCurve m_neighbourP0;
        protected CRfaCurve m_neighbourP1;
        protected int m_neighbourP0Index;
        protected int m_neighbourP1Index;
        protected int m_orderIndex;

        public abstract bool isCyclic { [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] get; }

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public abstract bool isEqual(Curve line);
        public abstract CRfaCurve getOppositeCurve();
        public abstract CRfaCurve getTranslatedCurve(XYZ moveVector);

        /// <summary>
        /// Returns null for any index when there is no end point list, as with a circle. Otherwise
        /// the index must be 0 or 1.
        /// </summary>
        public CRfaProfilePoint getEndPoint(int index)
        {
            CRfaProfilePoint result;
            if (m_rfaEndPoints != null)
            {
                result = m_rfaEndPoints[index];
            }
            else
            {
                result = null;
            }
            GC.KeepAlive(this);
            return result;
        }
        public virtual Curve rfaCurve
        {
            get { return m_curve; }
        }

        public virtual int getReferenceId()
        {
            return m_cuveRefId;
        }

        public CRfaCurve neighbourP0 { get { return m_neighbourP0; } set { m_neighbourP0 = value; } }
        public CRfaCurve neighbourP1 { get { return m_neighbourP1; } set { m_neighbourP1 = value; } }

        public int neighbourP0Index { get { return m_neighbourP0Index; } set { m_neighbourP0Index = value; } }
        public int neighbourP1Index { get { return m_neighbourP1Index; } set { m_neighbourP1Index = value; } }


    }
}
