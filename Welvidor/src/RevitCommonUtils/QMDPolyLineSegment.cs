/*
 * Draws one straight model line between two points on a sketch plane that contains it, then styles
 * the line with a named subcategory. A line alone does not fix a plane, so the code picks a normal
 * perpendicular to the line from a cross product with the X or Y axis.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Geometry;

namespace Welvidor.RevitCommonUtils
{
	public class QMDPolyLineSegment : QMDBase
	{
		private XYZ m_startPoint;

		private XYZ m_endPoint;

		public XYZ startPoint
		{
			set
			{
				m_startPoint = value;
			}
		}

		public XYZ endPoint
		{
			set
			{
				m_endPoint = value;
			}
		}

		public void polyLineSegment(Autodesk.Revit.ApplicationServices.Application m_revitApp, Autodesk.Revit.DB.Document m_familyDocument)
		{
			XYZ planeNormal = null;
			XYZ planeOrigin = null;
			XYZ direction = null;
			Plane plane = null;
			SketchPlane sketchPlane = null;
			Line line = null;
			Autodesk.Revit.Creation.FamilyItemFactory factory = null;
			ModelCurve modelCurve = null;
			double angle;
			Exception ex = null;
			Category familyCategory = null;
			CategoryNameMap subCategories = null;
			Category subCategory = null;
			GraphicsStyle graphicsStyle = null;
			try
			{
				factory = m_familyDocument.FamilyCreate;
				planeNormal = new XYZ();
				planeOrigin = new XYZ();
				planeOrigin = m_startPoint;
				direction = m_startPoint.Subtract(m_endPoint).Normalize();
				// The code crosses with X only when the line lies between 45° and 135° from X, and
				// with Y otherwise, so the reference axis is never near-parallel and the normal is
				// never near zero. For example, a direction of (1,0,0) gives (1,0,0)×Y = (0,0,1),
				// and a direction of (0,0,1) gives Z×X = (0,1,0).
				angle = direction.AngleTo(XYZ.BasisX);
				if (angle > Math.PI / 4.0 && angle < 3.0 * Math.PI / 4.0)
				{
					planeNormal = direction.CrossProduct(XYZ.BasisX);
				}
				else
				{
					planeNormal = direction.CrossProduct(XYZ.BasisY);
				}
				planeNormal = planeNormal.Normalize();
				// Placing the origin at m_startPoint with a normal perpendicular to the line puts
				// the whole line in the plane, which NewModelCurve needs.
				plane = PlaneExtension.Create(planeNormal, planeOrigin, m_familyDocument);
				sketchPlane = SketchPlane.Create(m_familyDocument, plane);
				// Equal or very close points make Line.CreateBound throw, and that is logged like
				// any other failure.
				line = Line.CreateBound(m_startPoint, m_endPoint);
				modelCurve = factory.NewModelCurve(line, sketchPlane);
				familyCategory = m_familyDocument.OwnerFamily.FamilyCategory;
				subCategories = familyCategory.SubCategories;
				// The subcategory is looked up by the name in m_subCategoryName; a missing name makes the lookup
				// fail, which ends in the catch after the curve already exists.
				subCategory = subCategories[m_subCategoryName];
				graphicsStyle = subCategory.GetGraphicsStyle(GraphicsStyleType.Projection);
				modelCurve.Subcategory = graphicsStyle;
			}
			catch (Exception ex2)
			{
				ex = ex2;
				m_errCount++;
				geomErr = 1;
				m_errorInfo = m_errorInfo + "QMDPolyLineSegment/Unexpected exceptions occurWhwn Creating polyLineSegment : " + ex.ToString() + "\r\n";
			}
			GC.KeepAlive((object)this);
		}
	}
}
