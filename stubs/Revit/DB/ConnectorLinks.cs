// Stand-in for Revit's API (connections between MEP connectors): not Revit. A connector keeps the connectors it is
// joined to as (owner element id, connector index) pairs, both ways, saved with the document.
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
					Element owner = m_owner.Document.GetElement(new ElementId(link.m_ownerId));
					List<Connector> connectors = (owner as FamilyInstance)?.m_connectors ?? (owner as MEPCurve)?.m_connectors;
					if (connectors == null)
						continue;
					Connector c = connectors[link.m_index];
					c.m_owner = owner;
					set.Insert(c);
				}
				return set;
			}
		}

		public void ConnectTo(Connector connector)
		{
			m_owner.Document.CheckModifiable();
			if (m_links.Any(l => l.m_ownerId == connector.m_owner.Id.Value && l.m_index == connector.Id))
				return;
			m_links.Add(new SystemConnector { m_ownerId = connector.m_owner.Id.Value, m_index = connector.Id });
			connector.m_links.Add(new SystemConnector { m_ownerId = m_owner.Id.Value, m_index = Id });
		}

		public void DisconnectFrom(Connector connector)
		{
			m_owner.Document.CheckModifiable();
			m_links.RemoveAll(l => l.m_ownerId == connector.m_owner.Id.Value && l.m_index == connector.Id);
			connector.m_links.RemoveAll(l => l.m_ownerId == m_owner.Id.Value && l.m_index == Id);
		}
	}
}
