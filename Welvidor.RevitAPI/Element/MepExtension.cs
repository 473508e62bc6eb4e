using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Element
{
	/// <summary>
	/// MEP helpers: the elements of a system, the connectors and location of an instance.
	/// </summary>
	public static class MepExtension
	{
		/// <summary>
		/// The elements of the system.
		/// </summary>
		public static List<Autodesk.Revit.DB.Element> ElementList(this MEPSystem system)
		{
			return system.Elements.Cast<Autodesk.Revit.DB.Element>().ToList();
		}

		/// <summary>
		/// The instance's connector manager; null for an instance without an MEP model.
		/// </summary>
		public static ConnectorManager ConnectorManager(this FamilyInstance instance)
		{
			return instance.MEPModel?.ConnectorManager;
		}

		/// <summary>
		/// True when the instance has a connector of the domain, pipe system type and flow direction.
		/// </summary>
		public static bool ContainsConnector(this FamilyInstance instance, Domain domain, Autodesk.Revit.DB.Plumbing.PipeSystemType pipeSystemType, FlowDirectionType flowDirection)
		{
			ConnectorManager manager = instance.ConnectorManager();
			return manager != null && manager.Connectors.Cast<Connector>()
				.Any(c => c.Domain == domain && c.PipeSystemType == pipeSystemType && c.Direction == flowDirection);
		}

		/// <summary>
		/// The instance's location point; null for an instance placed along a curve.
		/// </summary>
		public static LocationPoint GetLocationPoint(this FamilyInstance instance)
		{
			return instance.Location as LocationPoint;
		}
	}
}
