/*
 * Prompts the user to pick one or more elements in the active view and returns them as Revit
 * elements. Each method first refuses an internal view with a message box, then calls PickObject
 * or PickObjects with the filter the caller supplies. The class is also a filter that accepts
 * every element and reference, so a caller can pass the instance itself.
 */
#region namespaces

using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Selection;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace BelviLix.Plugins.Revit.Selections;

public class DeviceSelection : ISelectionFilter
{
    #region constructors

    public DeviceSelection( Autodesk.Revit.UI.UIDocument activeDocument )
    {
        this.activeDocument = activeDocument;
    }

    #endregion

    #region methods

    /// <summary>
    /// Returns null both for an internal view and when the user presses Esc; only the cancelled
    /// flag, set in the catch, tells the two apart.
    /// </summary>
    public Element SelectDevice( string statusBarTip, ISelectionFilter selectionFilter, out bool cancelled )
    {
        cancelled = false;
        Element selectedElement = null;

        if ( activeDocument.ActiveView.ViewType is ViewType.Internal )
        {
            MessageBox.Show( "Select the active view first and try again.", "Select device" );
            return selectedElement;
        }

        Reference selectedReference;
        try
        {
            selectedReference = activeDocument.Selection.PickObject( ObjectType.Element, selectionFilter, statusBarTip );
        }
        catch ( OperationCanceledException )
        {
            cancelled = true;
            return null;
        }

        selectedElement = activeDocument.Document.GetElement( selectedReference );

        return selectedElement;
    }

    /// <summary>
    /// Unlike SelectDevice, this returns an empty list for an internal view but null when the user
    /// cancels, so callers must check for both.
    /// </summary>
    public List<Element> SelectDevices( string statusBarTip, ISelectionFilter selectionFilter )
    {
        List<Element> selectedElements = new();

        if ( activeDocument.ActiveView.ViewType is ViewType.Internal )
        {
            MessageBox.Show( "Select the active view first and try again.", "Select devices" );
            return selectedElements;
        }

        IList<Reference> selectedReferences;

        try
        {
            selectedReferences = activeDocument.Selection.PickObjects( ObjectType.Element, selectionFilter, statusBarTip );
        }
        catch ( OperationCanceledException )
        {
            return null;
        }

        selectedElements.AddRange( selectedReferences.Select( objRef => activeDocument.Document.GetElement( objRef ) ) );

        return selectedElements;
    }

    public bool AllowElement( Element element )
    {
        return true;
    }

    public bool AllowReference( Reference refer, XYZ point )
    {
        return true;
    }

    #endregion

    #region instance fields

    private readonly Autodesk.Revit.UI.UIDocument activeDocument;

    #endregion
}
