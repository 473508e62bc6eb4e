// Stand-in for Revit's API (views): not Revit, plain records of the views a project has.
namespace Autodesk.Revit.DB
{
	public enum ViewType
	{
		Undefined = 0,
		FloorPlan = 1,
		CeilingPlan = 2,
		Elevation = 3,
		ThreeD = 4,
		Schedule = 5,
		DrawingSheet = 6,
		ProjectBrowser = 7,
		Section = 117,
		Internal = 214,
	}

	public partial class View : Element
	{
		internal ViewType m_viewType;

		internal View() { m_categoryId = (long)BuiltInCategory.OST_Views; }

		public ViewType ViewType { get { return m_viewType; } }
	}

	public partial class ViewPlan : View
	{
		internal ViewPlan(Level level)
		{
			m_viewType = ViewType.FloorPlan;
			m_name = level.Name;
			m_levelId = level.m_id;
		}

		public Level GenLevel { get { return (Level)m_document.GetElement(LevelId); } }
	}
}
