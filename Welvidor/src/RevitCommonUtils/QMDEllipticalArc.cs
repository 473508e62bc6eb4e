/*
 * Adds a partial ellipse as a model curve on a family subcategory, set up the same way as
 * QMDCircularArc but with two radii. The curve comes from EllipseExtension.Create using baseAxis
 * and a derived yAxis. The result is styled with the named subcategory, and errors go to the
 * QMDBase counters.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Geometry;

namespace Welvidor.RevitCommonUtils
{
	public class QMDEllipticalArc : QMDBase
	{
		private XYZ m_baseAxis;

		private double m_radiusX;

		private double m_radiusY;

		private double m_startAngle;

		private double m_endAngle;

		public XYZ baseAxis
		{
			set
			{
				m_baseAxis = value;
			}
		}

		public double radiusX
		{
			set
			{
				m_radiusX = value;
			}
		}

		public double radiusY
		{
			set
			{
				m_radiusY = value;
			}
		}

		public double startAngle
		{
			set
			{
				m_startAngle = value;
			}
		}

		public double endAngle
		{
			set
			{
				m_endAngle = value;
			}
		}

		public void ellipticalarc(Autodesk.Revit.ApplicationServices.Application m_revitApp, Autodesk.Revit.DB.Document m_familyDocument)
		{
			Plane plane = null;
			Exception ex = null;
			Autodesk.Revit.Creation.FamilyItemFactory factory = null;
			SketchPlane sketchPlane = null;
			XYZ yAxis = null;
			Curve ellipseCurve = null;
			ModelCurve modelCurve = null;
			CategoryNameMap subCategories = null;
			Category familyCategory = null;
			Category subCategory = null;
			GraphicsStyle graphicsStyle = null;
			try
			{
				factory = m_familyDocument.FamilyCreate;
				plane = PlaneExtension.Create(m_normal, m_basePoint, m_familyDocument);
				sketchPlane = SketchPlane.Create(m_familyDocument, plane);
				// With a normal of Z and a baseAxis of X, yAxis = Z × X = Y. A baseAxis parallel
				// to m_normal gives a zero cross product, and any exception from that point on is
				// caught below.
				yAxis = m_normal.CrossProduct(m_baseAxis).Normalize();
				// radiusX and radiusY are passed in the same order as baseAxis and yAxis, and the
				// two angles follow the axes.
				ellipseCurve = EllipseExtension.Create(m_basePoint, m_radiusX, m_radiusY, m_baseAxis, yAxis, m_startAngle, m_endAngle);
				modelCurve = factory.NewModelCurve(ellipseCurve, sketchPlane);
				familyCategory = m_familyDocument.OwnerFamily.FamilyCategory;
				subCategories = familyCategory.SubCategories;
				subCategory = subCategories[m_subCategoryName];
				graphicsStyle = subCategory.GetGraphicsStyle(GraphicsStyleType.Projection);
				modelCurve.Subcategory = graphicsStyle;
			}
			catch (Exception ex2)
			{
				ex = ex2;
				m_errCount++;
				geomErr = 1;
				m_errorInfo = m_errorInfo + "QMDEllipticalArc/Unexpected exceptions occur When Creating ellipticalarc: " + ex.ToString() + "\r\n";
			}
			GC.KeepAlive((object)this);
		}
	}
}
