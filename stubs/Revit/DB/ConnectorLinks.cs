// Stand-in for Revit's API (connections between MEP connectors): not Revit. A connector keeps the connectors it is
// joined to as (owner element id, connector index) pairs, both ways, saved with the document. Every connector of a
// family instance is an end connector.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class Connector
	{
		internal List<SystemConnector> m_links = new List<SystemConnector>();

		public bool IsConnected { get { return !AllRefs.IsEmpty; } }

		/// <summary>The connectors joined to this one.</summary>
		public ConnectorSet AllRefs
		{
			get
			{
				ConnectorSet set = new ConnectorSet();
				foreach (SystemConnector link in m_links)
				{
					// A joined element deleted since then no longer counts.
					if (!(m_owner.Document.GetElement(new ElementId(link.m_ownerId)) is FamilyInstance owner))
						continue;
					Connector c = owner.m_connectors[link.m_index];
					c.m_owner = owner;
					set.Insert(c);
				}
				return set;
			}
		}

		public void ConnectTo(Connector connector)
		{
			m_owner.Document.CheckModifiable();
			if (m_links.Any(l => l.m_ownerId == connector.m_owner.m_id && l.m_index == connector.Index))
				return;
			m_links.Add(new SystemConnector { m_ownerId = connector.m_owner.m_id, m_index = connector.Index });
			connector.m_links.Add(new SystemConnector { m_ownerId = m_owner.m_id, m_index = Index });
		}

		public void DisconnectFrom(Connector connector)
		{
			m_owner.Document.CheckModifiable();
			m_links.RemoveAll(l => l.m_ownerId == connector.m_owner.m_id && l.m_index == connector.Index);
			connector.m_links.RemoveAll(l => l.m_ownerId == m_owner.m_id && l.m_index == Index);
		}

		private int Index { get { return Id; } }
	}
}
