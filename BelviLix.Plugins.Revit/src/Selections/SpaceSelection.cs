#region namespaces

using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Selection;
using BelviLix.Plugins.Revit.Filters;
using BelviLix.Plugins.Services;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace BelviLix.Plugins.Revit.Selections;

/// <summary>
/// Space picking restricted by SpaceFilter, by default to SupportedRoomShapes.AllowedArea.
/// </summary>
public class SpaceSelection
{
    #region constructors

    public SpaceSelection( Autodesk.Revit.UI.UIDocument activeDocument )
    {
        this.activeDocument = activeDocument;
    }

    #endregion

    #region methods

    /// <summary>
    /// Prompts user to select single space.
    /// </summary>
    /// <param name="caption">Command caption.</param>
    /// <param name="prompt">Prompt presented to user.</param>
    /// <param name="allowedRoomShapes">Allowed room shapes or all if not defined.</param>
    /// <returns>Selected space or null.</returns>
    public Element SelectSingle( string caption, string prompt, SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.AllowedArea )
    {
        // Stays null on cancellation, so both the internal-view path and the Esc path return null.
        Element selectedSpace = null;

        // Active view check
        if ( activeDocument.ActiveView.ViewType is ViewType.Internal )
        {
            MessageBox.Show( "Select the active view first and try again.", caption, System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error );
            return null;
        }

        // Selection and check for cancellation
        try
        {
            Reference selectedReference =
                activeDocument.Selection.PickObject( ObjectType.Element, new SpaceFilter( allowedRoomShapes ), prompt );

            selectedSpace = activeDocument.Document.GetElement( selectedReference );
        }
        catch ( OperationCanceledException )
        {
            return selectedSpace;
        }

        return selectedSpace;
    }

    /// <summary>
    /// Prompts user to select spaces.
    /// </summary>
    /// <param name="caption">Command caption.</param>
    /// <param name="prompt">Prompt presented to user.</param>
    /// <param name="allowedRoomShapes">Allowed room shapes or all if not defined.</param>
    /// <returns>List of selected spaces.</returns>
    public List<Element> SelectMultiple( string caption, string prompt, SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.AllowedArea )
    {
        // An internal view, a cancellation and an empty pick all return an empty list, never null.
        List<Element> selectedSpaces = new List<Element>();

        // Active view check
        if ( activeDocument.ActiveView.ViewType is ViewType.Internal )
        {
            MessageBox.Show( "Select the active view first and try again.", caption, System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error );
            return selectedSpaces;
        }

        // Selection and check for cancellation
        try
        {
            IList<Reference> selectedReferences =
                activeDocument.Selection.PickObjects( ObjectType.Element, new SpaceFilter( allowedRoomShapes ), prompt );

            foreach ( Reference selectedReference in selectedReferences )
            {
                selectedSpaces.Add( activeDocument.Document.GetElement( selectedReference ) );
            }
        }
        catch ( OperationCanceledException )
        {
            // Elements already added are dropped on cancel only in theory; PickObjects throws
            // before any are added, so this list is empty.
            return selectedSpaces;
        }

        return selectedSpaces;
    }

    #endregion

    #region instance fields

    private readonly Autodesk.Revit.UI.UIDocument activeDocument;

    #endregion
}
