using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.Extensions
{
    public static class Point3DExtensions
    {
        /// <summary>The points are no farther apart than the tolerance in any coordinate.</summary>
        public static bool IsApproximatelyEqualPoints(this Point3D point, Point3D other, double tolerance)
        {
            return System.Math.Abs(point.X - other.X) <= tolerance && System.Math.Abs(point.Y - other.Y) <= tolerance && System.Math.Abs(point.Z - other.Z) <= tolerance;
        }
    }
}
