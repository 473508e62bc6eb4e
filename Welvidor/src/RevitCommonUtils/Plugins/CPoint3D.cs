/*
 * Holds three coordinates as doubles and turns them into a Revit DB.XYZ on demand; all four public
 * properties are marked XmlIgnore, so XmlSerializer writes none of the coordinates.
 */
using DB = Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils.Plugins
{
	public class CPoint3D
	{
		private double m_x;
		private double m_z;
		private double m_y;

		public CPoint3D(double x, double y, double z)
		{
			m_x = x;
			m_y = y;
			m_z = z;
		}


		public CPoint3D()
		{
		}


		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public double pointX
		{
			get
			{
				return m_x;
			}
			set
			{
				m_x = value;
			}
		}


		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public double pointY
		{
			get
			{
				return m_y;
			}
			set
			{
				m_y = value;
			}
		}


		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public double pointZ
		{
			get
			{
				return m_z;
			}
			set
			{
				m_z = value;
			}
		}


		/// <summary>
		/// Read-only; each get builds a new XYZ from the current field values.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public DB.XYZ pointXYZ
		{
			get
			{
				return new DB.XYZ(m_x, m_y, m_z);
			}
		}
	}
}
