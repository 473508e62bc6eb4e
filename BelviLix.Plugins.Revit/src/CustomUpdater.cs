/*
 * Collects the ids of elements added while this Revit updater is registered. Execute appends each
 * batch to a static list shared by all instances, and the updater id pairs the add-in id with a
 * fixed GUID, so a new instance can read, clear and unregister what another registered.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelviLix.Plugins.Revit
{
	public class CustomUpdater : IUpdater
	{
		private readonly UpdaterId updaterId;
		private readonly Guid updaterGuid = new Guid("5AD8A29E-2FD1-40CC-8196-2B2CFF7154ED");
		private readonly string updaterName = "BelviLix Plugin Custom Updater";
		private readonly string updaterAdditionalInfo = "Updater for BelviLix plugin Revit functionality.";
		/// <summary>
		/// Static, so ids gathered through one instance are seen through any other; it grows until
		/// ClearCollectedElements runs.
		/// </summary>
		private static readonly List<ElementId> AddedElementsId = new List<ElementId>();

		public CustomUpdater(AddInId addInId)
		{
			this.updaterId = new UpdaterId(addInId, this.updaterGuid);
		}

		public void Execute(UpdaterData data)
		{
			AddedElementsId.AddRange(data.GetAddedElementIds());
		}

		public List<ElementId> GetCollectedElements()
		{
			// GetRange builds a new list, so clearing the shared list afterwards leaves the
			// returned ids intact.
			return AddedElementsId.GetRange(0, AddedElementsId.Count);
		}

		public void ClearCollectedElements()
		{
			AddedElementsId.Clear();
		}

		public string GetAdditionalInformation() => updaterAdditionalInfo;

		public ChangePriority GetChangePriority() => ChangePriority.RoomsSpacesZones;

		public UpdaterId GetUpdaterId() => this.updaterId;

		public string GetUpdaterName() => this.updaterName;
	}
}
