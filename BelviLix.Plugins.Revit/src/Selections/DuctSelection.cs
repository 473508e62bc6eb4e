/*
 * Prompts the user to pick ducts, or a single bend duct, in the active view and returns the picked
 * elements. Picking uses DuctFilter or BendDuctFilter rather than this class's own filter methods,
 * which accept any MEPCurve element and every reference. An internal active view gets a message
 * box and an empty result.
 */
#region namespaces

using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Selection;
using BelviLix.Plugins.Revit.Filters;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace BelviLix.Plugins.Revit.Selections;

public class DuctSelection : ISelectionFilter
{
    #region constructors

    public DuctSelection( Autodesk.Revit.UI.UIDocument activeDocument )
    {
        this.activeDocument = activeDocument;
    }

    #endregion

    #region methods

    /// <summary>
    /// Cancelling returns selectedElements, which is still empty at that point, so callers cannot
    /// tell Esc apart from an internal view.
    /// </summary>
    public List<Element> SelectDucts( string statusBarTip, bool multiSelection = true )
    {
        List<Element> selectedElements = new();

        if ( activeDocument.ActiveView.ViewType is ViewType.Internal )
        {
            MessageBox.Show( "Select the active view first and try again.", "Select ducts" );
            return selectedElements;
        }

        // Starts as an empty list so the single-pick branch can add to it; the multi-pick branch
        // replaces it with the list that PickObjects returns.
        IList<Reference> selectedObjects = new List<Reference>();

        try
        {
            if ( multiSelection )
                selectedObjects = activeDocument.Selection.PickObjects( ObjectType.Element, new DuctFilter(), statusBarTip );
            else
            {
                Reference selectedObject = activeDocument.Selection.PickObject( ObjectType.Element, new DuctFilter(), statusBarTip );
                if ( selectedObject != null )
                {
                    selectedObjects.Add( selectedObject );
                }
            }
        }
        catch ( OperationCanceledException )
        {
            return selectedElements;
        }

        foreach ( Reference selectedObject in selectedObjects )
        {
            selectedElements.Add( activeDocument.Document.GetElement( selectedObject ) );
        }

        return selectedElements;
    }

    /// <summary>
    /// Returns null for an internal view and for Esc alike.
    /// </summary>
    public Element SelectBendDuct( string statusBarTip )
    {
        Element selectedElement = null;

        if ( activeDocument.ActiveView.ViewType is ViewType.Internal )
        {
            MessageBox.Show( "Select the active view first and try again.", "Select bend duct" );
            return selectedElement;
        }

        Reference selectedReference;
        try
        {
            selectedReference = activeDocument.Selection.PickObject( ObjectType.Element, new BendDuctFilter(), statusBarTip );
        }
        catch ( OperationCanceledException )
        {
            return selectedElement;
        }

        selectedElement = activeDocument.Document.GetElement( selectedReference );

        return selectedElement;
    }

    /// <summary>
    /// MEPCurve also covers other MEP curves such as pipes, so this check accepts more than ducts.
    /// </summary>
    public bool AllowElement( Element element )
    {
        return element is MEPCurve;
    }

    public bool AllowReference( Reference refer, XYZ point )
    {
        return true;
    }

    #endregion

    #region instance fields

    private Autodesk.Revit.UI.UIDocument activeDocument;

    #endregion
}
