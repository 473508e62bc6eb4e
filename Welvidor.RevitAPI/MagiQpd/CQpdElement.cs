using Autodesk.Revit.DB;

namespace MagiQpd
{
	/// <summary>
	/// A product database item seen as an element, identified by its IFC id.
	/// </summary>
	public class CQpdElementIfc : Element
	{
		public CQpdElementIfc(int ifcId32) { IfcId32 = ifcId32; }

		public int IfcId32 { get; private set; }
	}

	/// <summary>
	/// A product database item seen as an element, identified by its native element id.
	/// </summary>
	public class CQpdElementNative : Element
	{
		public CQpdElementNative(long elementId) { ElementId = elementId; }

		public long ElementId { get; private set; }
	}
}
