using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Element
{
	public static class SpatialElementExtension
	{
		/// <summary>
		/// The space as a solid: its outer boundary extruded up by its unbounded height; null for a space without a boundary.
		/// </summary>
		public static Solid GetGeometry(this Autodesk.Revit.DB.Mechanical.Space space)
		{
			IList<IList<BoundarySegment>> boundaries = space.GetBoundarySegments(new SpatialElementBoundaryOptions());
			if (boundaries == null || boundaries.Count == 0 || space.UnboundedHeight <= 0)
				return null;
			CurveLoop loop = CurveLoop.Create(boundaries[0].Select(segment => segment.GetCurve()).ToList());
			return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, space.UnboundedHeight);
		}
	}
}
