// Stand-in for Revit's API (dynamic model update: IUpdater, UpdaterRegistry, triggers): not Revit. Registered
// updaters whose trigger filter passes an element added in a transaction run when the transaction commits.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class AddInId
	{
		private readonly Guid m_guid;

		public AddInId(Guid val) { m_guid = val; }

		public Guid GetGUID() { return m_guid; }
	}

	public class UpdaterId
	{
		private readonly Guid m_guid;

		public UpdaterId(AddInId addInId, Guid updaterGuid)
		{
			// The add-in id is dropped, so equality and registration look at the updater GUID
			// alone, unlike Revit, where an updater id is the pair of add-in id and GUID.
			m_guid = updaterGuid;
		}

		public Guid GetGUID() { return m_guid; }

		public override bool Equals(object obj) { return obj is UpdaterId other && other.m_guid == m_guid; }
		public override int GetHashCode() { return m_guid.GetHashCode(); }
	}

	public enum ChangePriority
	{
		FloorsRoofsStructuralWalls,
		DoorsOpeningsWindows,
		FreeStandingComponents,
		Structure,
		MEPAccessoriesFittingsSegmentsWires,
		MEPFixtures,
		MEPSystems,
		Annotations,
		Views,
		GridsLevelsReferencePlanes,
		RoomsSpacesZones,
		Rebar,
		Connections,
	}

	public class ChangeType
	{
		internal readonly string m_kind;

		internal ChangeType(string kind) { m_kind = kind; }
	}

	public partial class Element
	{
		public static ChangeType GetChangeTypeElementAddition() { return new ChangeType("Addition"); }
	}

	public interface IUpdater
	{
		void Execute(UpdaterData data);
		UpdaterId GetUpdaterId();
		ChangePriority GetChangePriority();
		string GetUpdaterName();
		string GetAdditionalInformation();
	}

	public class UpdaterData
	{
		private readonly Document m_document;
		private readonly ICollection<ElementId> m_added;

		internal UpdaterData(Document document, ICollection<ElementId> added)
		{
			m_document = document;
			m_added = added;
		}

		public Document GetDocument() { return m_document; }
		public ICollection<ElementId> GetAddedElementIds() { return m_added; }
	}

	public class LogicalAndFilter : ElementFilter
	{
		private readonly ElementFilter[] m_filters;

		public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) { m_filters = new[] { filter1, filter2 }; }

		internal override bool Passes(Element element) { return m_filters.All(f => f.Passes(element)); }
	}

	public static class UpdaterRegistry
	{
		private class Registration
		{
			internal IUpdater m_updater;
			internal Document m_document;
			internal readonly List<KeyValuePair<Document, ElementFilter>> m_triggers = new List<KeyValuePair<Document, ElementFilter>>();
		}

		private static readonly List<Registration> s_registrations = new List<Registration>();

		private static Registration Find(UpdaterId id)
		{
			Registration registration = s_registrations.FirstOrDefault(r => r.m_updater.GetUpdaterId().Equals(id));
			if (registration == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is not registered.");
			return registration;
		}

		public static void RegisterUpdater(IUpdater updater) { RegisterUpdater(updater, null); }

		public static void RegisterUpdater(IUpdater updater, Document document)
		{
			if (IsUpdaterRegistered(updater.GetUpdaterId()))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is already registered.");
			s_registrations.Add(new Registration { m_updater = updater, m_document = document });
		}

		public static bool IsUpdaterRegistered(UpdaterId id) { return s_registrations.Any(r => r.m_updater.GetUpdaterId().Equals(id)); }

		public static void UnregisterUpdater(UpdaterId id) { s_registrations.Remove(Find(id)); }

		public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) { AddTrigger(id, null, filter, change); }

		/// <summary>
		/// The change type is ignored: every trigger here fires only for elements added in a
		/// transaction, whereas Revit fires a trigger for the kind of change it was given, such as
		/// deletion or geometry change.
		/// </summary>
		public static void AddTrigger(UpdaterId id, Document document, ElementFilter filter, ChangeType change)
		{
			Find(id).m_triggers.Add(new KeyValuePair<Document, ElementFilter>(document, filter));
		}

		public static void RemoveAllTriggers(UpdaterId id) { Find(id).m_triggers.Clear(); }

		/// <summary>Runs the updaters triggered by the elements a transaction added (ids from firstNewId on).</summary>
		internal static void ElementsAdded(Document document, long firstNewId)
		{
			List<Element> added = document.m_data.m_elements.Where(e => e.m_id >= firstNewId).ToList();
			if (added.Count == 0)
				return;
			foreach (Registration registration in s_registrations.Where(r => r.m_document == null || r.m_document == document).ToList())
			{
				List<ElementId> ids = added.Where(e => registration.m_triggers.Any(t => (t.Key == null || t.Key == document) && t.Value.Passes(e))).Select(e => e.Id).ToList();
				if (ids.Count > 0)
					registration.m_updater.Execute(new UpdaterData(document, ids));
			}
		}
	}
}
