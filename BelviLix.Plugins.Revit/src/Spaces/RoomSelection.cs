/*
 * Starts polygon room drawing by priming the detail line idling handler, then posting the detail
 * line tool.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Revit.Selections;
using BelviLix.Plugins.Services;

#pragma warning disable CA1416

namespace BelviLix.Plugins.Revit.Spaces
{
	public static class RoomSelection
	{
		public static void PolygonDraw(ExternalCommandData commandData, Action<RoomSelectionType, List<Element>, double> appCmd, double roomHeight)
		{
			// Init runs first so the handler holds the callback and room height before it is
			// attached to Idling.
			DetailLineIdling.Init(appCmd, roomHeight);

			SpaceRevitSelections.PolygonAreaSelection(commandData, DetailLineIdling.OnIdling);
		}
	}
}
