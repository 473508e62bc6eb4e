// Stand-in for WPF's System.Windows.Media.Media3D value types (PresentationCore) at run time under Mono: a point and
// a vector in 3D with the members the code uses, computing for real. Not WPF.
using System;

namespace System.Windows.Media.Media3D
{
	public struct Point3D
	{
		public Point3D(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }

		public static Vector3D operator -(Point3D a, Point3D b)
		{
			return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Point3D operator +(Point3D p, Vector3D v)
		{
			return new Point3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
		}

		public static bool operator ==(Point3D a, Point3D b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=(Point3D a, Point3D b)
		{
			return !(a == b);
		}

		public override bool Equals(object o)
		{
			return o is Point3D p && this == p;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		}
	}

	public struct Vector3D
	{
		public Vector3D(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
		public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }
	}
}
