// Stand-in for Revit's API (geometry objects): not Revit. Only what the add-ins read of a solid so far: the
// graphics style (and so the category and material) it is drawn with.
namespace Autodesk.Revit.DB
{
	public abstract class GeometryObject
	{
		internal long m_graphicsStyleId = -1;

		public ElementId GraphicsStyleId { get { return new ElementId(m_graphicsStyleId); } }
	}

	public partial class Solid : GeometryObject
	{
		internal Solid() { }
	}
}
