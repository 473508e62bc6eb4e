using System.Linq;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	internal partial class CRfaView
	{
		/// <summary>
		/// Finds the family template's views: the "Ref. Level" plan, the "Front" and "Left" elevations and
		/// its 3D view. A view the template lacks stays null.
		/// </summary>
		private void getViews()
		{
			m_refLevlVw = getView("Ref. Level");
			m_frontVw = getView("Front");
			m_leftVw = getView("Left");
			m_3dVw = CQmdToRfaUtils.getElements(m_familyDoc, BuiltInCategory.OST_Views).OfType<View>().FirstOrDefault(v => v.ViewType == ViewType.ThreeD);
		}
	}
}
