/*
 * Adds an open circular arc as a model curve on a family subcategory. The arc's frame is built
 * from m_normal and baseAxis, so the angles are measured from baseAxis around m_normal. Failures
 * are logged to the QMDBase error fields.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Geometry;

namespace Welvidor.RevitCommonUtils
{
	public class QMDCircularArc : QMDBase
	{
		private XYZ m_baseAxis;

		private double m_radius;

		private double m_startAngle;

		private double m_endAngle;

		public XYZ baseAxis
		{
			set
			{
				m_baseAxis = value;
			}
		}

		public double radius
		{
			set
			{
				m_radius = value;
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

		public void arc(Autodesk.Revit.ApplicationServices.Application m_revitApp, Autodesk.Revit.DB.Document m_familyDocument)
		{
			Plane plane = null;
			Exception ex = null;
			Autodesk.Revit.Creation.FamilyItemFactory factory = null;
			SketchPlane sketchPlane = null;
			XYZ yAxis = null;
			Arc circularArc = null;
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
				// yAxis is m_normal × baseAxis. With a normal of Z and a baseAxis of X it is Y, so
				// a startAngle of 0 and an endAngle of π/2 draw a quarter arc from +X to +Y.
				// baseAxis is not normalized, so Arc.Create receives it exactly as it was set.
				yAxis = m_normal.CrossProduct(m_baseAxis).Normalize();
				circularArc = Arc.Create(m_basePoint, m_radius, m_startAngle, m_endAngle, m_baseAxis, yAxis);
				modelCurve = factory.NewModelCurve(circularArc, sketchPlane);
				familyCategory = m_familyDocument.OwnerFamily.FamilyCategory;
				subCategories = familyCategory.SubCategories;
				// As in QMDCircle, the name must match a subcategory that already exists.
				subCategory = subCategories[m_subCategoryName];
				graphicsStyle = subCategory.GetGraphicsStyle(GraphicsStyleType.Projection);
				modelCurve.Subcategory = graphicsStyle;
			}
			catch (Exception ex2)
			{
				ex = ex2;
				m_errCount++;
				geomErr = 1;
				m_errorInfo = m_errorInfo + "QMDCircularArc/Unexpected exceptions occur When Creating arc: " + ex.ToString() + "\r\n";
			}
			GC.KeepAlive((object)this);
		}
	}
}
