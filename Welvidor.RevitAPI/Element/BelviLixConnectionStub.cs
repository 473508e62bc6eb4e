using System.Windows.Media.Media3D;
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Element
{
    /// <summary>
    /// A connection of a product model that gets a connector family of its own: its place and directions in the
    /// model (mm), its diameter (mm) and its shape (0 = round).
    /// </summary>
    public class BelviLixConnectionStub
    {
        public Point3D Position { get; set; }
        public Vector3D Direction { get; set; }
        public Vector3D Normal { get; set; }
        public double Diameter { get; set; }
        public int ShapeID { get; set; }
    }

    public static class Vector3DExtension
    {
        public static XYZ ToXYZ(this Vector3D vector)
        {
            return new XYZ(vector.X, vector.Y, vector.Z);
        }
    }
}
