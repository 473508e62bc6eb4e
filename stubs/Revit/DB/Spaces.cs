// Stand-in for Revit's API (MEP spaces: SpatialElement, Mechanical.Space, boundary segments, the space of a
// family instance; the project information element; the level a plan view shows): not Revit. A space keeps its outline as the corner points
// of one closed loop on its level, its unbounded height and its design values in internal units.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class SpatialElement : Element
	{
	}

	public class SpatialElementBoundaryOptions
	{
	}

	public class BoundarySegment
	{
		private readonly Curve m_curve;

		internal BoundarySegment(Curve curve) { m_curve = curve; }

		public Curve GetCurve() { return m_curve; }
	}

	public partial class FamilyInstance
	{
		/// <summary>The space whose outline and height hold the instance's location point; null when none does.</summary>
		public Autodesk.Revit.DB.Mechanical.Space Space
		{
			get
			{
				XYZ point = (Location as LocationPoint)?.Point;
				return point == null ? null : m_document.Elements<Autodesk.Revit.DB.Mechanical.Space>().FirstOrDefault(s => s.Contains(point));
			}
		}
	}

	public partial class ViewPlan
	{
		/// <summary>A plan view names the level it shows.</summary>
		internal override void OnAdded()
		{
			AddBuiltIn(BuiltInParameter.PLAN_VIEW_LEVEL, "Associated Level", StorageType.String, null, true).SetInternal(GenLevel.Name);
		}
	}

	/// <summary>The project's information element (always there in a project).</summary>
	public class ProjectInfo : Element
	{
		internal ProjectInfo()
		{
			m_name = "Project Information";
			m_categoryId = (long)BuiltInCategory.OST_ProjectInformation;
		}
	}

	public partial class Document
	{
		public ProjectInfo ProjectInformation
		{
			get
			{
				ProjectInfo info = Elements<ProjectInfo>().FirstOrDefault();
				if (info == null && !IsFamilyDocument)
				{
					info = new ProjectInfo { m_id = NewId(), m_document = this };
					m_data.m_elements.Add(info);
					m_byId[info.m_id] = info;
				}
				return info;
			}
		}
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public class Space : SpatialElement
	{
		internal List<XYZ> m_boundary = new List<XYZ>();
		internal double m_unboundedHeight;
		internal double m_designSupplyAirflow;
		internal double m_designReturnAirflow;
		internal double m_designCoolingLoad;
		internal double m_designHeatingLoad;

		internal Space(Level level, string name, IEnumerable<XYZ> corners, double unboundedHeight)
		{
			m_name = name;
			m_levelId = level.m_id;
			m_categoryId = (long)BuiltInCategory.OST_MEPSpaces;
			m_boundary = corners.ToList();
			m_unboundedHeight = unboundedHeight;
		}

		public Level Level { get { return m_document.GetElement(new ElementId(m_levelId)) as Level; } }
		public double UnboundedHeight { get { return m_unboundedHeight; } }
		public double DesignSupplyAirflow { get { return m_designSupplyAirflow; } set { m_document.CheckModifiable(); m_designSupplyAirflow = value; } }
		public double DesignReturnAirflow { get { return m_designReturnAirflow; } set { m_document.CheckModifiable(); m_designReturnAirflow = value; } }
		public double DesignCoolingLoad { get { return m_designCoolingLoad; } set { m_document.CheckModifiable(); m_designCoolingLoad = value; } }
		public double DesignHeatingLoad { get { return m_designHeatingLoad; } set { m_document.CheckModifiable(); m_designHeatingLoad = value; } }

		/// <summary>The box of the outline from the level up to the unbounded height (the view is not used); null without an outline.</summary>
		public BoundingBoxXYZ get_BoundingBox(View view)
		{
			if (m_boundary.Count == 0)
				return null;
			double bottom = Level == null ? 0 : Level.Elevation;
			return new BoundingBoxXYZ
			{
				Min = new XYZ(m_boundary.Min(p => p.X), m_boundary.Min(p => p.Y), bottom),
				Max = new XYZ(m_boundary.Max(p => p.X), m_boundary.Max(p => p.Y), bottom + m_unboundedHeight)
			};
		}

		/// <summary>One loop: a line from each corner to the next, the last back to the first.</summary>
		public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
		{
			List<BoundarySegment> loop = new List<BoundarySegment>();
			for (int i = 0; i < m_boundary.Count; i++)
				loop.Add(new BoundarySegment(Line.CreateBound(m_boundary[i], m_boundary[(i + 1) % m_boundary.Count])));
			return new List<IList<BoundarySegment>> { loop };
		}

		/// <summary>The point lies inside the outline (even-odd rule) and between the level and the unbounded height.</summary>
		internal bool Contains(XYZ point)
		{
			double bottom = Level == null ? 0 : Level.Elevation;
			if (point.Z < bottom - 1e-9 || point.Z > bottom + m_unboundedHeight + 1e-9)
				return false;
			bool inside = false;
			for (int i = 0, j = m_boundary.Count - 1; i < m_boundary.Count; j = i++)
			{
				XYZ a = m_boundary[i], b = m_boundary[j];
				if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
					inside = !inside;
			}
			return inside;
		}
	}
}
