/*
 * Passes elements added to the document to a stored callback once Revit goes idle. Init arms it,
 * and the first Idling call after Init only clears the flag. The next call removes the handler,
 * unregisters the updater, empties the shared id list, resolves the ids in the active document and
 * calls the callback with the stored height.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.Revit
{
	public static class DetailLineIdling
	{
		private static bool skipFirstIdle;
		private const RoomSelectionType SelectionType = RoomSelectionType.FromModelElements;
		private static double roomHeight;

		private static Action<RoomSelectionType, List<Element>, double> applicationCommand;

		public static void Init(Action<RoomSelectionType, List<Element>, double> appCmd, double height)
		{
			skipFirstIdle = true;
			applicationCommand = appCmd;
			roomHeight = height;
		}

		public static void OnIdling(object sender, IdlingEventArgs e)
		{
			if (sender is UIApplication app)
			{
				// A fresh instance gets the same updater id and shares the static id list, so it
				// can read and unregister what was collected.
				var updater = new CustomUpdater(app.ActiveAddInId);

				if (!skipFirstIdle)
				{
					var ids = updater.GetCollectedElements();
					app.Idling -= OnIdling;
					UpdaterRegistry.UnregisterUpdater(updater.GetUpdaterId());
					updater.ClearCollectedElements();

					var added = new List<Element>();
					if (ids != null && ids.Count > 0)
					{
						foreach (var id in ids)
						{
							var modifiedElement = app.ActiveUIDocument.Document.GetElement(id);
							added.Add(modifiedElement);
						}
					}
					applicationCommand(SelectionType, added, roomHeight);
				}
				skipFirstIdle = false;
			}
		}
	}
}
