/*
 * Decides which MEP spaces a user may pick, judged by their boundary loops. A space with more than
 * one loop fails unless customer data allows it. All mode accepts any remaining space; the other
 * modes require every boundary segment to be a straight line, and Rectangle mode further checks
 * the first loop's corner points with RevitUtils.IsShapeRectangular. Any exception rejects the
 * element, and references are never pickable.
 */
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI.Selection;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.Revit.Filters;

public class SpaceFilter : ISelectionFilter
{
    /// <summary>
    /// Polygon is the mode kept by the parameterless constructor.
    /// </summary>
    private readonly SupportedRoomShapes supportedShapes = SupportedRoomShapes.Polygon;
    
    public SpaceFilter()
    {
    }
    
    /// <summary>
    /// A call with no arguments binds to the parameterless constructor, so both paths end up in
    /// Polygon mode by default.
    /// </summary>
    public SpaceFilter(SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.Polygon)
    {
        supportedShapes = allowedRoomShapes;
    }

    public bool AllowElement(Element element)
    {
        try
        {
            if (element is null || element.Category is null || element.Id == null)
            {
                return false;
            }

            if (element.Category is null || element.CategoryIdValue() != (int)BuiltInCategory.OST_MEPSpaces)
            {
                return false;
            }
            
            if (element is not Space mepSpace)
            {
                return false;
            }

            // Revit returns one list of segments per closed loop, so a space with an inner loop
            // gives a count of 2.
            IList<IList<BoundarySegment>> spaceBoundaries = mepSpace.GetBoundarySegments(new SpatialElementBoundaryOptions());

            if (!CustomerSpecificData.AllowMultiBoundarySpaceSelection && spaceBoundaries.Count > 1)
            {
                return false;
            }
            
            if (supportedShapes == SupportedRoomShapes.All)
            {
                return true;
            }

            // Flattens every loop's segments into curves; a single arc makes this false. A space
            // with no boundary at all yields true here.
            bool isAreaSchemeSelected = spaceBoundaries.SelectMany(
                boundary => boundary,
                (boundary, segment) => segment.GetCurve()).All(curve => curve is Line);

            if (!isAreaSchemeSelected)
            {
                return false;
            }
            
            if (supportedShapes == SupportedRoomShapes.Rectangle)
            {
                // Start points and end points are gathered in segment order from the first loop
                // only; for an unbounded space the index below throws and the catch rejects it.
                List<XYZ> roomPointList = new List<XYZ>();
                List<XYZ> linePointList = new List<XYZ>();
                IList<BoundarySegment> segmentList = spaceBoundaries[0];
                
                foreach (BoundarySegment segment in segmentList)
                {
                    Curve curve = segment.GetCurve();
                    XYZ point1 = curve.GetEndPoint(0);
                    roomPointList.Add(point1);
                    XYZ point2 = curve.GetEndPoint(1);
                    linePointList.Add(point2);
                }

                return RevitUtils.IsShapeRectangular(roomPointList, linePointList);
            }
        }
        catch
        {
            return false;
        }
        // Reached in Polygon mode once all edges are straight.
        return true;
    }

    public bool AllowReference(Reference reference, XYZ position)
    {
        return false;
    }
}
