#region namespaces

using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Selection;
using BelviLix.Plugins.Revit.Filters;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace BelviLix.Plugins.Revit.Selections;

/// <summary>
/// Pipe picking that shows the error box through RevitViewTypeInternal and filters by system type
/// through PipeFilter.
/// </summary>
public class PipeSelection
{
    #region constructors

    public PipeSelection( Autodesk.Revit.UI.UIDocument activeDocument )
    {
        this.activeDocument = activeDocument;
    }

    #endregion

    #region methods

    /// <summary>
    /// Prompts user to select single pipe.
    /// </summary>
    /// <param name="caption">Command caption.</param>
    /// <param name="prompt">Prompt presented to user.</param>
    /// <param name="pipeSystemTypes">List of pipe system types to filter selection or null if not needed.</param>
    /// <returns>Selected pipe or null.</returns>
    public Element SelectSingle( string caption, string prompt, List<PipeSystemType> pipeSystemTypes )
    {
        // Active view check
        if ( RevitViewTypeInternal( caption ) )
            return null;

        try
        {
            Reference selectedReference = activeDocument.Selection.PickObject( ObjectType.Element, new PipeFilter( pipeSystemTypes ), prompt );

            return activeDocument.Document.GetElement( selectedReference );
        }
        catch ( OperationCanceledException )
        {
            return null;
        }
    }


    /// <summary>
    /// Prompts user to select pipes.
    /// </summary>
    /// <param name="caption">Command caption.</param>
    /// <param name="prompt">Prompt presented to user.</param>
    /// <param name="pipeSystemTypes">List of pipe system types to filter selection or null if not needed.</param>
    /// <param name="cancelledByUser">True, If user ends selection by pressing ESC.</param>
    /// <returns>List of selected pipes.</returns>
    public List<Element> SelectMultiple( string caption, string prompt, List<PipeSystemType> pipeSystemTypes,
                                         out bool cancelledByUser )
    {
        // Set before the view check, so an internal view yields null with cancelledByUser still
        // false.
        cancelledByUser = false;

        // Active view check
        if ( RevitViewTypeInternal( caption ) )
            return null;

        // GetElement runs inside the try, so only the pick itself can end with a cancellation; an
        // empty pick gives an empty list, not null.
        try
        {
            IList<Reference> selectedReferences =
                activeDocument.Selection.PickObjects( ObjectType.Element, new PipeFilter( pipeSystemTypes ), prompt );
            return
                selectedReferences.Select( reference => activeDocument.Document.GetElement( reference ) ).ToList();
        }
        catch ( OperationCanceledException )
        {
            cancelledByUser = true;
            return null;
        }
    }

    /// <summary>
    /// Returns true after showing the error box when the active view is internal; callers must stop
    /// picking on true.
    /// </summary>
    private bool RevitViewTypeInternal( string caption )
    {
        if ( activeDocument.ActiveView.ViewType != ViewType.Internal )
            return false;

        MessageBox.Show( "Select the active view first and try again.", caption, System.Windows.MessageBoxButton.OK,
            System.Windows.MessageBoxImage.Error );
        return true;
    }

    #endregion

    #region instance fields

    private readonly Autodesk.Revit.UI.UIDocument activeDocument;

    #endregion
}
