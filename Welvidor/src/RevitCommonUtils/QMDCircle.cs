/*
 * Adds one closed model circle to a family document and puts it on a named subcategory of the
 * family's category. The radius comes through its setter, while the centre, normal and subcategory
 * name come from QMDBase fields. Errors are counted and logged, not thrown.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Geometry;

namespace Welvidor.RevitCommonUtils
{
	/// <summary>
	/// Draws a full circle of m_radius around m_basePoint in the plane normal to m_normal, on the
	/// subcategory named by m_subCategoryName.
	/// </summary>
	public class QMDCircle : QMDBase
	{
		private double m_radius;

		public double radius
		{
			set
			{
				m_radius = value;
			}
		}

		public void circle(Autodesk.Revit.ApplicationServices.Application m_revitApp, Autodesk.Revit.DB.Document m_familyDocument)
		{
			Plane plane = null;
			Exception ex = null;
			Autodesk.Revit.Creation.FamilyItemFactory factory = null;
			SketchPlane sketchPlane = null;
			Arc circleArc = null;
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
				// A start angle of 0 and an end angle of 2π make one full turn, so the curve is
				// closed.
				circleArc = Arc.Create(plane, m_radius, 0.0, 2.0 * Math.PI);
				modelCurve = factory.NewModelCurve(circleArc, sketchPlane);
				familyCategory = m_familyDocument.OwnerFamily.FamilyCategory;
				subCategories = familyCategory.SubCategories;
				// The subcategory must already exist under the family category, for instance one
				// made by QMDLayer. If this step throws, the circle stays in the document without
				// its style.
				subCategory = subCategories[m_subCategoryName];
				graphicsStyle = subCategory.GetGraphicsStyle(GraphicsStyleType.Projection);
				modelCurve.Subcategory = graphicsStyle;
			}
			catch (Exception ex2)
			{
				ex = ex2;
				m_errCount++;
				geomErr = 1;
				m_errorInfo = m_errorInfo + "QMDCircle/Unexpected exceptions occur When Creating circle: " + ex.ToString() + "\r\n";
			}
			GC.KeepAlive((object)this);
		}
	}
}
