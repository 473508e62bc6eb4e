/*
 * Builds a collar solid in a family document from a hollow branch tube and a solid main cylinder,
 * then combines the two. The setters fill the diameters, base points and normals, and all of them
 * must be set before CCCollar runs; m_faceThickness from QMDBase sets the wall thickness. The
 * branch is extruded opposite its normal and the main is extruded both ways about its own plane.
 * Failures are recorded in the base error fields instead of being thrown.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Geometry;

namespace Welvidor.RevitCommonUtils
{
	public class QMDCCCollar : QMDBase
	{
		private double m_diameterMain;

		private double m_diameterBranch;

		private XYZ m_basePointMain;

		private XYZ m_basePointBranch;

		private XYZ m_normalMain;

		private XYZ m_normalBranch;

		public double DiameterMain
		{
			set
			{
				m_diameterMain = value;
			}
		}

		public double DiameterBranch
		{
			set
			{
				m_diameterBranch = value;
			}
		}

		public XYZ BasePointMain
		{
			set
			{
				m_basePointMain = value;
			}
		}

		public XYZ BasePointBranch
		{
			set
			{
				m_basePointBranch = value;
			}
		}

		public XYZ NormalMain
		{
			set
			{
				m_normalMain = value;
			}
		}

		public XYZ NormalBranch
		{
			set
			{
				m_normalBranch = value;
			}
		}

		public void CCCollar(Autodesk.Revit.ApplicationServices.Application m_revitApp, Autodesk.Revit.DB.Document m_familyDocument)
		{
			Autodesk.Revit.Creation.FamilyItemFactory factory = null;
			Plane branchPlane = null;
			SketchPlane branchSketchPlane = null;
			Plane mainPlane = null;
			SketchPlane mainSketchPlane = null;
			CurveArrArray branchProfiles = null;
			CurveArrArray mainProfiles = null;
			Profile profile = null;
			double branchLength;
			Unit unit = null;
			double mainLength;
			double innerRadius;
			Extrusion branchExtrusion = null;
			Extrusion mainExtrusion = null;
			Autodesk.Revit.DB.Element branchElement = null;
			Autodesk.Revit.DB.Element mainElement = null;
			CombinableElementArray combinables = null;
			CombinableElement branchCombinable = null;
			CombinableElement mainCombinable = null;
			Exception ex = null;
			try
			{
				factory = m_familyDocument.FamilyCreate;
				mainLength = (branchLength = 0.0);
				branchPlane = PlaneExtension.Create(m_normalBranch, m_basePointBranch, m_familyDocument);
				branchSketchPlane = SketchPlane.Create(m_familyDocument, branchPlane);
				mainPlane = PlaneExtension.Create(m_normalMain, m_basePointMain, m_familyDocument);
				mainSketchPlane = SketchPlane.Create(m_familyDocument, mainPlane);
				branchProfiles = new CurveArrArray();
				mainProfiles = new CurveArrArray();
				profile = new Profile();
				// innerRadius is taken from the branch diameter before that diameter is clamped.
				// For example, a diameter of 0.5 ft with a face thickness of 0.02 ft gives 0.25 −
				// 0.02 = 0.23 ft.
				innerRadius = m_diameterBranch / 2.0 - m_faceThickness;
				unit = new Unit();
				// The diameters and the inner radius are raised to at least minSize, and the
				// lengths further down to at least 2 × minSize, so degenerate input still produces
				// a small solid.
				double minSize = unit.mmTofeet(1.0);
				if (m_diameterBranch < minSize)
				{
					m_diameterBranch = minSize;
				}
				if (m_diameterMain < minSize)
				{
					m_diameterMain = minSize;
				}
				if (innerRadius < minSize)
				{
					innerRadius = minSize;
				}
				branchProfiles.Append(profile.CircularProfile(m_revitApp, branchPlane, m_diameterBranch / 2.0));
				// Two loops on one plane, the outer radius first and then the inner, give the
				// branch extrusion its hole. The main profile has a single loop and stays solid.
				branchProfiles.Append(profile.CircularProfile(m_revitApp, branchPlane, innerRadius));
				mainProfiles.Append(profile.CircularProfile(m_revitApp, mainPlane, m_diameterMain / 2.0));
				branchLength = m_basePointMain.DistanceTo(m_basePointBranch);
				// mainLength is double the branch length before that length is clamped. For
				// example, base points 0.3 ft apart give a branch of 0.3 ft and a main of 0.6 ft.
				mainLength = branchLength * 2.0;
				if (branchLength < 2.0 * minSize)
				{
					branchLength = 2.0 * minSize;
				}
				if (mainLength < 2.0 * minSize)
				{
					mainLength = 2.0 * minSize;
				}
				// The negative end offset extrudes the branch opposite to m_normalBranch.
				branchExtrusion = factory.NewExtrusion(true, branchProfiles, branchSketchPlane, -1.0 * branchLength);
				mainExtrusion = factory.NewExtrusion(true, mainProfiles, mainSketchPlane, mainLength);
				// With the end at mainLength and the start at −mainLength, the main spans 2 ×
				// mainLength centred on its plane; in the 0.6 ft example it is 1.2 ft long.
				mainExtrusion.StartOffset = -mainLength;
				branchElement = m_familyDocument.GetElement(branchExtrusion.Id);
				mainElement = m_familyDocument.GetElement(mainExtrusion.Id);
				combinables = new CombinableElementArray();
				branchCombinable = (CombinableElement)branchElement;
				mainCombinable = (CombinableElement)mainElement;
				combinables.Append(branchCombinable);
				combinables.Append(mainCombinable);
				// CombineElements joins the two extrusions. If it throws, this method does not
				// remove the extrusions already created and only the error is logged.
				m_familyDocument.CombineElements(combinables);
			}
			catch (Exception ex2)
			{
				ex = ex2;
				m_errCount++;
				geomErr = 1;
				m_errorInfo = m_errorInfo + "QMDCCCollar/Unexpected exceptions occur When Creating CCCollar : " + ex.ToString() + "\r\n";
			}
			GC.KeepAlive((object)this);
		}
	}
}
