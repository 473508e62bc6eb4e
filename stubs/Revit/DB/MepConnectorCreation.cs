// Stand-in for Revit's API (electrical connectors in families, turning a connector about an axis): not
// Revit, plain in-memory records saved with the document, like the duct connectors of
// Connectors.cs.
using System;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
	public partial class ConnectorElement
	{
		public static ConnectorElement CreateElectricalConnector(Document document, ElectricalSystemType electricalSystemType, Reference planarFace)
		{
			MEPSystemClassification classification;
			if (!Enum.TryParse(electricalSystemType.ToString(), out classification))
				classification = MEPSystemClassification.UndefinedSystemClassification;
			return Create(document, Domain.DomainElectrical, ConnectorProfileType.Invalid, classification, planarFace);
		}

		/// <summary>A connector on the planar face, with the flow values and description every connector of the stand-in has.</summary>
		private static ConnectorElement Create(Document document, Domain domain, ConnectorProfileType shape, MEPSystemClassification classification, Reference planarFace)
		{
			ConnectorElement c = CreateDuctConnector(document, DuctSystemType.UndefinedSystemType, shape, planarFace);
			c.m_domain = domain;
			c.m_classification = classification;
			return c;
		}

		/// <summary>Turns the connector, with the plane it stands on, about the axis.</summary>
		internal void Rotate(Line axis, double angle)
		{
			m_document.CheckModifiable();
			SketchPlane host = (SketchPlane)m_document.GetElement(new ElementId(m_hostId));
			Transform rotation = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.GetEndPoint(0));
			Plane plane = host.GetPlane();
			host.m_plane = Plane.CreateByOriginAndBasis(rotation.OfPoint(plane.Origin), rotation.OfVector(plane.XVec), rotation.OfVector(plane.YVec));
		}
	}
}
