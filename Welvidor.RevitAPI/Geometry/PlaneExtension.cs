using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Geometry
{
    /// <summary>
    /// Makes planes the same way in every Revit version the helpers serve.
    /// </summary>
    public static class PlaneExtension
    {
        /// <summary>
        /// The plane through origin with the given normal; the document is the one the plane is
        /// made for.
        /// </summary>
        public static Plane Create(XYZ normal, XYZ origin, Document document)
        {
            return Plane.CreateByNormalAndOrigin(normal, origin);
        }

        /// <summary>
        /// The plane through origin with the given normal.
        /// </summary>
        public static Plane Create(XYZ normal, XYZ origin)
        {
            return Plane.CreateByNormalAndOrigin(normal, origin);
        }

        /// <summary>
        /// The point where the bound line crosses the plane; null when it is parallel to the plane or ends before it.
        /// </summary>
        public static XYZ Intersect(this Plane plane, Line line)
        {
            XYZ start = line.GetEndPoint(0);
            XYZ end = line.GetEndPoint(1);
            double startSide = plane.Normal.DotProduct(start - plane.Origin);
            double endSide = plane.Normal.DotProduct(end - plane.Origin);
            if (Math.Abs(startSide - endSide) < 1e-12 || startSide * endSide > 0)
                return null;
            return start + (end - start) * (startSide / (startSide - endSide));
        }
    }
}
