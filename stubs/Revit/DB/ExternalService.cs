// Stand-in for Revit's API (Autodesk.Revit.DB.ExternalService: the external-service registry): not Revit. An add-in
// registers a multi-server service under its id; clients add their servers to it and choose the active ones, and
// the service is told which servers are active. Built-in services are made (with no servers) when first asked for.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExternalService
{
	public class ExternalServiceId
	{
		public ExternalServiceId(Guid guid) { Guid = guid; }

		public Guid Guid { get; private set; }

		public override bool Equals(object obj) { return obj is ExternalServiceId other && other.Guid == Guid; }
		public override int GetHashCode() { return Guid.GetHashCode(); }
	}

	public interface IExternalServer
	{
		string GetName();
		string GetDescription();
		Guid GetServerId();
		ExternalServiceId GetServiceId();
		string GetVendorId();
	}

	public interface IExternalService
	{
		ExternalServiceId GetServiceId();
		string GetName();
	}

	/// <summary>A service whose owner is told each time the set of active servers changes.</summary>
	public interface IMultiServerService : IExternalService
	{
		void OnServersChanged(MultiServerService service, IList<Guid> oldActiveServerIds);
	}

	public abstract class ExternalService
	{
		internal ExternalService(ExternalServiceId id) { ServiceId = id; }

		public ExternalServiceId ServiceId { get; private set; }
	}

	public class MultiServerService : ExternalService
	{
		private readonly IMultiServerService m_owner;
		private readonly List<KeyValuePair<Guid, IExternalServer>> m_servers = new List<KeyValuePair<Guid, IExternalServer>>();
		private List<Guid> m_active = new List<Guid>();

		internal MultiServerService(ExternalServiceId id, IMultiServerService owner) : base(id) { m_owner = owner; }

		/// <summary>The server is kept under the id it reports when it is added.</summary>
		public void AddServer(IExternalServer server)
		{
			Guid id = server.GetServerId();
			if (!ServiceId.Equals(server.GetServiceId()))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The server belongs to another service.");
			if (GetServer(id) != null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("A server with the id " + id + " is already registered.");
			m_servers.Add(new KeyValuePair<Guid, IExternalServer>(id, server));
		}

		public IList<Guid> GetRegisteredServerIds() { return m_servers.Select(s => s.Key).ToList(); }

		public IExternalServer GetServer(Guid serverId) { return m_servers.FirstOrDefault(s => s.Key == serverId).Value; }

		public IList<Guid> GetActiveServerIds() { return new List<Guid>(m_active); }

		public void SetActiveServers(IList<Guid> serverIds)
		{
			foreach (Guid id in serverIds.Where(id => GetServer(id) == null))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The server " + id + " is not registered.");
			List<Guid> old = m_active;
			m_active = serverIds.Distinct().ToList();
			if (m_owner != null)
				m_owner.OnServersChanged(this, old);
		}
	}

	public static class ExternalServiceRegistry
	{
		private static readonly Dictionary<Guid, ExternalService> s_services = new Dictionary<Guid, ExternalService>();

		public static void RegisterService(IExternalService service)
		{
			ExternalServiceId id = service.GetServiceId();
			if (s_services.ContainsKey(id.Guid))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The service " + id.Guid + " is already registered.");
			IMultiServerService multi = service as IMultiServerService;
			if (multi == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("Only multi-server services are kept.");
			s_services[id.Guid] = new MultiServerService(id, multi);
		}

		public static ExternalService GetService(ExternalServiceId serviceId)
		{
			ExternalService service;
			if (!s_services.TryGetValue(serviceId.Guid, out service) && ExternalServices.BuiltInExternalServices.IsBuiltIn(serviceId))
				s_services[serviceId.Guid] = service = new MultiServerService(serviceId, null);
			return service;
		}
	}

	public static class ExternalServices
	{
		public static class BuiltInExternalServices
		{
			public static readonly ExternalServiceId DuctFittingAndAccessoryPressureDropService = new ExternalServiceId(new Guid("0D5A8D7C-4C1D-4B7E-9A3D-2E6B1C0F5A11"));

			internal static bool IsBuiltIn(ExternalServiceId id) { return DuctFittingAndAccessoryPressureDropService.Equals(id); }
		}
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public interface IDuctFittingAndAccessoryPressureDropServer : Autodesk.Revit.DB.ExternalService.IExternalServer
	{
	}
}
