// Stand-in for Revit's API (the start and end parameters of extrusions and blends): not Revit; the values of the
// forms' own offsets.
namespace Autodesk.Revit.DB
{
	public partial class Extrusion
	{
		internal override void OnAdded()
		{
			base.OnAdded();
			AddBuiltIn(BuiltInParameter.EXTRUSION_START_PARAM, "Extrusion Start", StorageType.Double, SpecTypeId.Length).SetInternal(m_startOffset);
			AddBuiltIn(BuiltInParameter.EXTRUSION_END_PARAM, "Extrusion End", StorageType.Double, SpecTypeId.Length).SetInternal(m_endOffset);
		}
	}

	public partial class Blend
	{
		internal override void OnAdded()
		{
			base.OnAdded();
			AddBuiltIn(BuiltInParameter.BLEND_START_PARAM, "First End", StorageType.Double, SpecTypeId.Length).SetInternal(BottomOffset);
			AddBuiltIn(BuiltInParameter.BLEND_END_PARAM, "Second End", StorageType.Double, SpecTypeId.Length).SetInternal(m_topOffset);
		}
	}
}
