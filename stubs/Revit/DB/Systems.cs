// Stand-in for Revit's API (MEP systems: mechanical systems, their types, duct types): not Revit, plain records.
// A system keeps its member connectors as (owner element id, connector index) pairs; a connector knows its system.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
	/// <summary>A connector of a system: the connector with this index on the element with this id.</summary>
	internal class SystemConnector
	{
		internal long m_ownerId;
		internal int m_index;
	}

	public partial class MEPSystem
	{
		internal SystemConnector m_baseEquipment;
		internal List<SystemConnector> m_members = new List<SystemConnector>();

		private Connector Resolve(SystemConnector c)
		{
			Element owner = m_document.GetElement(new ElementId(c.m_ownerId));
			return ((owner as FamilyInstance)?.m_connectors ?? ((MEPCurve)owner).m_connectors)[c.m_index];
		}

		/// <summary>The connector joins the system (a duct or pipe joins it with its connector).</summary>
		private SystemConnector Join(Connector connector)
		{
			connector.m_mepSystemId = m_id;
			if (connector.Owner is MEPCurve curve)
				curve.m_mepSystemId = m_id;
			return new SystemConnector { m_ownerId = connector.Owner.Id.Value, m_index = connector.Id };
		}

		/// <summary>The connector of the system's base equipment (the unit that feeds it), null when it has none.</summary>
		public Connector BaseEquipmentConnector
		{
			get
			{
				// A base equipment deleted since then has left the system.
				if (m_baseEquipment == null || m_document.GetElement(new ElementId(m_baseEquipment.m_ownerId)) == null) return null;
				Connector c = Resolve(m_baseEquipment);
				c.m_owner = m_document.GetElement(new ElementId(m_baseEquipment.m_ownerId));
				return c;
			}
			set
			{
				m_document.CheckModifiable();
				m_baseEquipment = value == null ? null : Join(value);
			}
		}

		/// <summary>The elements of the system, its base equipment left out.</summary>
		public ElementSet Elements
		{
			get
			{
				ElementSet set = new ElementSet();
				foreach (SystemConnector c in m_members) set.Insert(m_document.GetElement(new ElementId(c.m_ownerId)));
				return set;
			}
		}

		public void Add(ConnectorSet connectors)
		{
			m_document.CheckModifiable();
			foreach (Connector c in connectors)
			{
				if (c.Domain != (this is Plumbing.PipingSystem ? Domain.DomainPiping : Domain.DomainHvac))
					throw new Autodesk.Revit.Exceptions.ArgumentException("The connector's domain does not fit the system.");
				m_members.Add(Join(c));
			}
		}
	}

	public class MEPCurveType : ElementType
	{
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public partial class MechanicalSystem : MEPSystem
	{
		internal MechanicalSystem() { m_categoryId = (long)BuiltInCategory.OST_DuctSystem; }
	}

	public class MechanicalSystemType : ElementType
	{
		internal MEPSystemClassification m_classification;

		internal MechanicalSystemType() { m_categoryId = (long)BuiltInCategory.OST_DuctSystem; }

		public MEPSystemClassification SystemClassification { get { return m_classification; } }
	}
}
