/*
 * Holds the three corners of a mesh triangle in a fixed array. An index outside 0 to 2 makes the
 * array accessors throw, and a corner that was never set reads back as null.
 */
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public class MrvMeshTriangle
	{
		private XYZ[] m_MeshTriangle;

		public MrvMeshTriangle()
		{
			m_MeshTriangle = new XYZ[3];
		}

		public XYZ GetVertex(int index)
		{
			XYZ vertex = new XYZ();
			vertex = (XYZ)m_MeshTriangle.GetValue(index);
			return vertex;
		}

		public void SetVertex(int index, XYZ value)
		{
			m_MeshTriangle.SetValue(value, index);
		}
	}
}
