/*
 * Lets a Revit user pick MEP spaces, or start drawing a room area with detail lines, and keeps the
 * result in the shared static Elements list. MepSpacesSelection repeats the pick prompt until it
 * gets an acceptable selection or none. When asked to report disallowed shapes, it checks each
 * pick with IsSpaceShapeAllowed. PolygonAreaSelection instead registers an updater trigger and an
 * idling handler, then posts the detail line command. Both methods reset Elements on entry, so
 * each call replaces the earlier result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Services;
#pragma warning disable CA1416

namespace BelviLix.Plugins.Revit.Selections
{ 
	public static class SpaceRevitSelections
	{
		/// <summary>
		/// Each selection method assigns a new list here on entry, so a caller holding an older
		/// reference keeps the old contents.
		/// </summary>
		public static List<Element> Elements { get; set; }

		/// <summary>
		/// Looked up once, when the class is first used, and reused for both the CanPostCommand
		/// check and the post.
		/// </summary>
		static RevitCommandId revitDetailLineCommand = RevitCommandId.LookupPostableCommandId(PostableCommand.DetailLine);
		public static List<Element> MepSpacesSelection(UIDocument uiDoc, string prompt, bool singleOnly, SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.Multiple, bool showErrorMessageForDisallowedShapes = false)
		{
			var spaceSelection = new BelviLix.Plugins.Revit.Selections.SpaceSelection(uiDoc);
			Elements = new List<Element>();
			try
			{
				bool isReady = true;

				while (isReady)
				{
					// In single mode, a space that is shown an error and fails the shape check
					// leaves isReady true, so the user is prompted again.
					if (singleOnly)
					{
						// When errors are to be shown, the picker accepts all shapes so the check
						// below can explain a rejection instead of silently filtering it.
						object obj = spaceSelection.SelectSingle(CustomerSpecificData.ApplicationName, prompt, showErrorMessageForDisallowedShapes ? SupportedRoomShapes.All : allowedRoomShapes);
						Space space = obj as Space;
						if (space == null)
						{
							// A pick that is not a Space, such as nothing chosen, ends the loop
							// with Elements empty.
							isReady = false;
						}
						else if (showErrorMessageForDisallowedShapes && IsSpaceShapeAllowed(space, allowedRoomShapes))
						{
							Elements.Add(space);
							isReady = false;
						}
						else if (!showErrorMessageForDisallowedShapes)
						{
							Elements.Add(space);
							isReady = false;
						}
					}
					else
					{
						List<Element> selectedElements = new List<Element>();
						selectedElements = spaceSelection.SelectMultiple(CustomerSpecificData.ApplicationName, prompt, showErrorMessageForDisallowedShapes ? SupportedRoomShapes.All : allowedRoomShapes);

						if (selectedElements.Count > 0 && showErrorMessageForDisallowedShapes)
						{
							foreach (Element item in selectedElements)
							{
								// One disallowed space discards the whole pick. For example, if
								// three are picked and the second fails, the first is added, then
								// cleared, and the empty Elements keeps the loop prompting.
								if (IsSpaceShapeAllowed(item as Space, allowedRoomShapes))
								{
									Elements.Add(item);
								}
								else
								{
									Elements.Clear();
									break;
								}
							}

							if (Elements.Count > 0)
								isReady = false;
						}
						else
						{
							// Without shape errors, or with an empty pick, the picker's list
							// becomes Elements as is and the loop ends.
							Elements = selectedElements;
							isReady = false;
						}
					}
				}
			}
			catch
			{
				// Any exception ends selection and returns whatever was collected so far, possibly
				// nothing.
				return Elements;
			}
			return Elements;
		}

		public static List<Element> PolygonAreaSelection(ExternalCommandData extCmdData, EventHandler<IdlingEventArgs> onIdling)
		{
			Elements = new List<Element>();

			// If the command cannot be posted, nothing is registered and the empty list is
			// returned.
			if (extCmdData.Application.CanPostCommand(revitDetailLineCommand))
			{
				var customerUpdater = new CustomUpdater(extCmdData.Application.ActiveAddInId);
				UpdaterRegistry.RegisterUpdater(customerUpdater);

				ElementCategoryFilter lineFilter = new ElementCategoryFilter(BuiltInCategory.OST_Lines);

				// The updater fires on each newly added element in the lines category, such as the
				// detail lines about to be drawn.
				UpdaterRegistry.AddTrigger(customerUpdater.GetUpdaterId(), lineFilter, Element.GetChangeTypeElementAddition());

				extCmdData.Application.Idling += onIdling;

				extCmdData.Application.PostCommand(revitDetailLineCommand);
			}

			return Elements;
		}

		static bool IsSpaceShapeAllowed(Space space, SupportedRoomShapes supportedShapes)
		{
			// Only the first loop is used by the rectangular check below, though the line check
			// covers every loop.
			var boundaries = space.GetBoundarySegments(new SpatialElementBoundaryOptions());
			var allBoundariesAreLines = boundaries.SelectMany(boundary => boundary).All(segment => segment.GetCurve() is Line);
			// Under Multiple, an arc or any other non-line segment rejects the space with a
			// message; shape values other than Multiple and Rectangular pass.
			if (supportedShapes == SupportedRoomShapes.Multiple && allBoundariesAreLines == false)
			{
				MessageBox.Show("Invalid room area definition. Borders must consist from lines. Please select another space. ", CustomerSpecificData.ApplicationName);
				return false;
			}

			if (supportedShapes == SupportedRoomShapes.Rectangular)
			{
				// Start and end points go into parallel lists, so item i of each comes from the
				// same segment.
				List<XYZ> x = new List<XYZ>();
				List<XYZ> y = new List<XYZ>();

				foreach (BoundarySegment segment in boundaries[0])
				{
					// Get the curve
					Curve curve = segment.GetCurve();
					// Get start point
					XYZ startPoint = curve.GetEndPoint(0);
					x.Add(startPoint);
					// Get end point
					XYZ endPoint = curve.GetEndPoint(1);
					y.Add(endPoint);
				}
				if (RevitUtils.IsShapeRectangular(x, y) == false)
				{
					string message = "Room shape is not rectangular. Only rectangular shapes are supported currently. Please select another space.";
					// An alternative message is used when the manufacturer name contains this
					// text.
					if (CustomerSpecificData.ManufacturerName.Contains("Zenrilix"))
					{
						message = "It's not possible to open non-rectangular spaces. Instead, you can use the draw room area with detail line tool option to select a part of the room you wish to open.";
					}
					MessageBox.Show(message, CustomerSpecificData.ApplicationName);
					return false;
				}
			}
			return true;
		}
	}
}
#pragma warning restore CA1416
