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
    }
}
