using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

using ROOT = Welvidor.RevitCommonUtils;





// ReSharper disable ArrangeThisQualifier
namespace Welvidor.RevitCommonUtils
{
	internal partial class CRfaView
	{
		// ---------------------------------------------------
		/// Constructor for CRfaView
		/// ---------------------------------------------------
		public CRfaView(Document familyDoc)
		{
			m_familyDoc = familyDoc;
			getViews();
		}

		// ---------------------------------------------------
		/// Front View
		/// ---------------------------------------------------
		public View frontView
		{
			get { return m_frontVw; }
		}

		// ---------------------------------------------------
		/// Plan View
		/// ---------------------------------------------------
		public View planView
		{
			get { return m_refLevlVw; }
		}

		// ---------------------------------------------------
		/// Left View
		/// ---------------------------------------------------
		public View leftView
		{
			get { return m_leftVw; }
		}

		// ---------------------------------------------------
		/// 3D View
		/// ---------------------------------------------------
		public View view3D
		{
			get { return m_3dVw; }
		}

		// ---------------------------------------------------
		// Get the view that matches the argument normal
		// ---------------------------------------------------
		public View getView(XYZ viewNormal)
		{
			View resultVw;

			try
			{
				// A cross product of near zero length means the normal is parallel to the axis, in
				// either sense. So -Z picks the plan view just as +Z does. A zero vector also
				// passes this first test and gets the plan view. Z is tested before Y and X.
				if (viewNormal.CrossProduct(XYZ.BasisZ).GetLength() < 0.00001)
					resultVw = m_refLevlVw;

				else if (viewNormal.CrossProduct(XYZ.BasisY).GetLength() < 0.00001)
					resultVw = m_frontVw;

				else if (viewNormal.CrossProduct(XYZ.BasisX).GetLength() < 0.00001)
					resultVw = m_leftVw;

				else
					resultVw = m_3dVw;
			}
			catch (System.Exception ex)
			{
				StaticUtils.traceError(m_familyDoc.Application, "CRfaView::getView exception: " + ex.Message);
				resultVw = null;
			}

			return resultVw;
		}

		// ---------------------------------------------------
		// Get the view with the matching name
		// ---------------------------------------------------
		public View getView(string viewName)
		{
			View vw = null;

			try
			{
				vw = null;
				List<Element> viewELements = new List<Element>(ROOT.CQmdToRfaUtils.getElements(m_familyDoc, BuiltInCategory.OST_Views));

				foreach (View tmpVw in viewELements)
				{
					vw = tmpVw;
					if (vw.Name == viewName)
					{
						return vw;
					}
				}
				return null;
			}
			catch (System.Exception ex)
			{
				StaticUtils.traceError(m_familyDoc.Application, "CRfaView::getView exception: " + ex.Message);
				return null;
			}
		}

		// ---------------------------------------------------
		// Get the view matching the normal of the sketch plane argument
		// and set its sketchplane
		// ---------------------------------------------------
		public View getView2(SketchPlane sketchPlane)
		{
			SubTransaction vwTrans = null;
			View resultVw = null;

			try
			{
				using (vwTrans = new SubTransaction(m_familyDoc))
				{
					resultVw = getView(sketchPlane.GetPlane().Normal);
					// Returns before Start, so nothing is changed when no view matches. Disposing
					// the unstarted sub-transaction is then harmless.
					if (resultVw == null)
					{
						return null;
					}
					// A SubTransaction can only start inside an already open Transaction on this
					// document. Without one, Start throws and the catch returns null.
					vwTrans.Start();
					resultVw.SketchPlane = sketchPlane;
					vwTrans.Commit();
					return resultVw;
				}
			}
			catch (System.Exception ex)
			{
				StaticUtils.traceError(m_familyDoc.Application, "CRfaView::getView exception: " + ex.Message);
				return null;
			}
		}

		// ---------------------------------------------------
		// Get the plane on which to place a
		// cut line for a perpendicular cut plane.
		// ---------------------------------------------------
		public View getPerpendicularCutPlaneView(ReferencePlane referencePlane)
		{
			View vw;
			// if the ref plane is vertical return the plan view
			// if its direction has no Y component return the front view
			// otherwise return the left view
			if (Math.Abs(referencePlane.Normal.Z) < 0.000001)
			{
				vw = getView(XYZ.BasisZ);
			}
			else if (Math.Abs(referencePlane.Direction.Y) < 0.000001)
			{
				vw = getView(XYZ.BasisY);
			}
			else
			{
				vw = getView(XYZ.BasisX);
			}
			GC.KeepAlive(this);
			return vw;
		}

		private View m_refLevlVw;
		private View m_leftVw;
		private View m_frontVw;
		private View m_3dVw;
		private Document m_familyDoc;
	}
}
