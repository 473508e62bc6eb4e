/*
 * Finds reference planes in a family document by name. The constructor scans the document's
 * reference planes in the OST_CLines category once and caches the three center planes (front/back,
 * left/right and XY), which the three properties return; a plane not found stays null.
 * getRefrencePlane repeats the scan for any name on each call. Exceptions are traced to the
 * application and turn into null results instead of propagating.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System;
 

using ROOT = Welvidor.RevitCommonUtils;






// ReSharper disable ArrangeThisQualifier
namespace Welvidor.RevitCommonUtils
{
	internal class CRfaRefrencePlane
	{
		/// ---------------------------------------------------
		/// Constructor for CRfaRefrencePlane
		/// ---------------------------------------------------
		public CRfaRefrencePlane(Document familyDoc)
		{
			m_familyDoc = familyDoc;
			// The cache is filled only here, so planes added to the document afterwards never show
			// up in the three properties.
			getRefrencePlanes();
		}

		/// ---------------------------------------------------
		/// Front/Back Reference plane
		/// ---------------------------------------------------
		public ReferencePlane frontBack
		{
			get { return m_FB_refPlane; }
		}

		/// ---------------------------------------------------
		/// XY Reference plane
		/// ---------------------------------------------------
		public ReferencePlane xyPlane
		{
			get { return m_XY_refPlane; }
		}

		/// ---------------------------------------------------
		/// Left/Right Reference plane
		/// ---------------------------------------------------
		public ReferencePlane leftRight
		{
			get { return m_LR_refPlane; }
		}

		// ---------------------------------------------------
		/// Get reference plane by name
		/// ---------------------------------------------------
		public ReferencePlane getRefrencePlane(String refPlaneName)
		{
			List<Element> refPlaneElements = null;
			ReferencePlane refPlane = null;

			try
			{
				refPlaneElements = ROOT.CQmdToRfaUtils.getElements(m_familyDoc, BuiltInCategory.OST_CLines, typeof(ReferencePlane));
				foreach (ReferencePlane RefPlane in refPlaneElements)
				{
					refPlane = RefPlane;
					// The comparison is exact and case-sensitive; when two planes share a name,
					// the first in collection order is returned.
					if (refPlane.Name == refPlaneName)
					{
						return refPlane;
					}
				}
				// The loop finished without a match, so the miss is traced and the caller gets
				// null.
				StaticUtils.traceError(m_familyDoc.Application, "Can't find reference plane: " + refPlaneName);
				return null;
			}
			catch (System.Exception ex)
			{
				StaticUtils.traceError(m_familyDoc.Application, "CRfaRefrencePlane::getRefrencePlane exception: " + ex.Message);
				return null;
			}
		}

		// ---------------------------------------------------
		// Get Reference planes needed for boxes
		// ---------------------------------------------------
		private void getRefrencePlanes()
		{
			List<Element> refPlaneElements;

			try
			{
				refPlaneElements = ROOT.CQmdToRfaUtils.getElements(m_familyDoc, BuiltInCategory.OST_CLines, typeof(ReferencePlane));
				foreach (ReferencePlane RefPlane in refPlaneElements)
				{
					// Because later matches overwrite earlier ones, a duplicated center name
					// leaves the last such plane in collection order cached.
					if (RefPlane.Name == frontBackNameString)
						m_FB_refPlane = RefPlane;
					else if (RefPlane.Name == leftRightNameString)
						m_LR_refPlane = RefPlane;
					else if (RefPlane.Name == xyPlaneNameString)
						m_XY_refPlane = RefPlane;

				}
			}
			catch (System.Exception ex)
			{
				// Planes assigned before the exception keep their values; the others remain null.
				StaticUtils.traceError(m_familyDoc.Application, "CRfaRefrencePlane::getRefrencePlanes exception: " + ex.Message);
			}
			GC.KeepAlive(this);
		}      

		private ReferencePlane m_LR_refPlane;
		private ReferencePlane m_FB_refPlane;
		private ReferencePlane m_XY_refPlane;
		private Document m_familyDoc;

		// Name constant
		private static String frontBackNameString = "Center (Front/Back)";
		private static String leftRightNameString = "Center (Left/Right)";
		/// <summary>
		/// Unlike the other two names, this one is public.
		/// </summary>
		public static String xyPlaneNameString = "XYPLANE";
	}
}
