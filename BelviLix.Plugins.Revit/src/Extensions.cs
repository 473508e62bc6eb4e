/*
 * Extension methods bridge Revit model objects and the plugin's own models and units.
 * ToPluginSpace turns a Revit mechanical space into a plugin Space. It converts the space's design
 * values out of Revit's internal units, measures ceiling height with an upward ray cast inside a
 * temporary 3D view (falling back to the space's bounding box), and copies its first boundary loop
 * as millimeter line segments. The reverse overload finds the Revit space again by its unique id.
 * Other helpers collect elements, families and linked documents, read and write per-element stored
 * settings, locate insulation, and map category ids and class codes to built-in categories. Many
 * methods catch exceptions and return a default value instead of throwing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models.Spaces;
using Welvidor.RevitAPI;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitCommonUtils;
using Space = BelviLix.Plugins.Models.Spaces.Space;
using Mechanical = Autodesk.Revit.DB.Mechanical;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.Revit;

public static class Extensions
{
    /// <summary>
    /// Copies X, Y and Z unchanged, so the units are whatever the XYZ carries; any exception, such
    /// as a null point, yields a default Point3D at the origin.
    /// </summary>
    public static Point3D ToPoint3D(this XYZ point)
    {
        try
        {
            return new Point3D
            {
                X = point.X,
                Y = point.Y,
                Z = point.Z,
            };
        }
        catch
        {
            return new Point3D();
        }
    }

    /// <summary>
    /// Builds an XYZ from the same three values with no unit conversion; on an exception it returns
    /// a default XYZ.
    /// </summary>
    public static XYZ ToXYZ(this Point3D point)
    {
        try
        {
            return new XYZ(point.X, point.Y, point.Z);
        }
        catch
        {
            return new XYZ();
        }
    }

    /// <summary>
    /// Same as the Point3D overload, treating the vector's components as coordinates.
    /// </summary>
    public static XYZ ToXYZ(this Vector3D vector)
    {
        try
        {
            return new XYZ(vector.X, vector.Y, vector.Z);
        }
        catch
        {
            return new XYZ();
        }
    }

    /// <summary>
    /// Airflows are converted to liters per second, loads to watts and unbounded height to
    /// millimeters. The result is null when Revit returns no boundary loops. It is a Space with
    /// curves from the first loop otherwise, and an empty new Space if any step throws.
    /// </summary>
    public static Space? ToPluginSpace(this Mechanical.Space mechanicalSpace, Autodesk.Revit.DB.Document document)
    {
        try
        {
            Space space = new Space
            {
                Id = mechanicalSpace.UniqueId,
                Name = mechanicalSpace.Name,
                SupplyAirFlow = UnitUtils.ConvertFromInternalUnits(mechanicalSpace.DesignSupplyAirflow, UnitTypeId.LitersPerSecond),
                ExtractAirflow = UnitUtils.ConvertFromInternalUnits(mechanicalSpace.DesignReturnAirflow, UnitTypeId.LitersPerSecond),
                CoolingDemand = UnitUtils.ConvertFromInternalUnits(mechanicalSpace.DesignCoolingLoad, UnitTypeId.Watts),
                HeatingDemand = UnitUtils.ConvertFromInternalUnits(mechanicalSpace.DesignHeatingLoad, UnitTypeId.Watts),
                Height = UnitUtils.ConvertFromInternalUnits(mechanicalSpace.UnboundedHeight, UnitTypeId.Millimeters),
                Curves = new List<SpaceCurve>(),
                Level = mechanicalSpace.Level,
            };

            // The ray-cast helper returns millimeters, or 0 when nothing was hit or it failed. Any
            // result of 1 mm or less is treated as a miss and replaced by the full vertical extent
            // of the space's geometry bounding box.
            double ceilingHeight = DetermineSpaceHeightByRayCasting(mechanicalSpace, document);
            if (ceilingHeight > 1)
            {
                space.CeilingHeight = ceilingHeight;
            }
            else
            {
                BoundingBoxXYZ boundingBox = mechanicalSpace.GetGeometry().GetBoundingBox();
                if (boundingBox is not null)
                {
                    // Example: a box spanning Z 0 to 9.0 feet gives 9 × 304.8 = 2743.2 mm.
                    space.CeilingHeight = UnitUtils.ConvertFromInternalUnits(boundingBox.Max.Z - boundingBox.Min.Z, UnitTypeId.Millimeters);
                }
            }

            var boundaryOptions = new SpatialElementBoundaryOptions();
            IList<IList<BoundarySegment>> boundaryLoops = mechanicalSpace.GetBoundarySegments(boundaryOptions);

            if (boundaryLoops is not null && boundaryLoops.Count > 0)
            {
                // Only the first loop is copied; any further loops returned by Revit are ignored.
                IList<BoundarySegment> firstLoopSegments = boundaryLoops[0];
                foreach (BoundarySegment segment in firstLoopSegments)
                {
                    // Each segment is stored as a straight line between its two endpoints
                    // converted to millimeters, whatever the underlying curve type, so an arc
                    // segment becomes its chord.
                    Curve curve = segment.GetCurve();

                    XYZ origStart = curve.GetEndPoint(0);           
                    XYZ start = origStart.ToMillimeters();

                    XYZ origEnd = curve.GetEndPoint(1);             
                    XYZ end = origEnd.ToMillimeters();

                    SpaceCurve spaceCurve = new SpaceCurve
                    {
                        StartPoint = start.ToPoint3D(),
                        EndPoint = end.ToPoint3D(),
                        Type = "Line",
                    };
                    space.Curves.Add(spaceCurve);
                }

                return space;
            }

            // Reached only when Revit returned no boundary loops, so callers must handle a null
            // Space.
            return null;
        }
        catch
        {
            // A failure produces an empty Space rather than null, with none of the fields above
            // filled in.
            return new Space();
        }
    }

    /// <summary>
    /// Casts a ray straight up from the space's location point against faces of floors, roofs and
    /// ceilings, including those in Revit links. It returns the distance to the nearest hit farther
    /// than 1 foot, in millimeters. It returns 0 when there is no such hit or any step throws, for
    /// example when the space's location is not a LocationPoint. The helper view is created and
    /// deleted in transactions of its own, so the document must allow starting new transactions.
    /// </summary>
    public static double DetermineSpaceHeightByRayCasting(this Mechanical.Space mechanicalSpace, Autodesk.Revit.DB.Document document)
    {
        try
        {
            var levelElement = mechanicalSpace.Location as LocationPoint;
            var origin = levelElement.Point;
            var direction = new XYZ(0, 0, 1);// Up Vector

            var floorFilter = new ElementCategoryFilter(BuiltInCategory.OST_Floors);
            var roofFilter = new ElementCategoryFilter(BuiltInCategory.OST_Roofs);
            var ceilingFilter = new ElementCategoryFilter(BuiltInCategory.OST_Ceilings);


            var filterList = new List<ElementFilter> { floorFilter, roofFilter, ceilingFilter };
            var filter = new LogicalOrFilter(filterList);


            // A temporary 3D view is created on every call and deleted once the hits have been
            // read.
            View3D view3D = mechanicalSpace.CreateFocused3DViewForSpace(document);


            // FindReferencesInRevitLinks makes faces in linked models count as hits too.
            var intersector = new ReferenceIntersector(filter, FindReferenceTarget.Face, view3D)

            {
                FindReferencesInRevitLinks = true
            };
            var referenceList = intersector.Find(origin, direction);

            var minReferenceHeight = double.PositiveInfinity; // Start with positive infinity to find the minimum

            var found = false;

            foreach (ReferenceWithContext referenceWithContext in referenceList)
            {
                var reference = referenceWithContext.GetReference();
                var proximity = referenceWithContext.Proximity;

                // Proximity is the distance from the origin in internal units (feet). Hits within
                // 1 foot, such as a face at the starting point, are skipped, and the smallest
                // remaining distance wins. Example: hits at 0.0, 8.5 and 12 feet give 8.5 feet,
                // returned as 2590.8 mm.
                if (proximity > 1 && proximity < minReferenceHeight)
                {
                    minReferenceHeight = proximity;
                    found = true;
                }
            }

            // Deletion has to follow Find, because the intersector was built on this view.
            using (var deleteTrans = new Transaction(document, "Delete Focused 3D View"))
            {
                deleteTrans.Start();
                document.Delete(view3D.Id);
                deleteTrans.Commit();
            }

            var height = 0.0;
            if (found)
                height = UnitUtils.ConvertFromInternalUnits(minReferenceHeight, UnitTypeId.Millimeters);

            return height;
        }
        catch (Exception _)
        {
            return 0;
        }
    }

    /// <summary>
    /// Uses the first 3D view family type found and throws if the document has none. It creates an
    /// isometric view in its own committed transaction. When the space has a bounding box, it also
    /// turns on a section box enlarged by 40 internal units (feet) on every side. The returned view
    /// stays in the document until deleted; the ray-cast helper deletes it after use.
    /// </summary>
    public static View3D CreateFocused3DViewForSpace(this Mechanical.Space space, Autodesk.Revit.DB.Document doc)
    {
        var viewFamilyType = new FilteredElementCollector(doc)
            .OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
            .FirstOrDefault(vft => vft.ViewFamily == ViewFamily.ThreeDimensional);
        if (viewFamilyType == null)
        {
            throw new InvalidOperationException("No 3D view type found in the document.");
        }

        View3D view = null;

        using (var trans = new Transaction(doc, "Create Focused 3D View"))
        {
            trans.Start();
            view = View3D.CreateIsometric(doc, viewFamilyType.Id);

            // A null view argument gives the model bounding box rather than one tied to a
            // particular view.
            var box = space.get_BoundingBox(null);
            if (box != null)
            {
                // Example: a box from Z 0 to 10 becomes Z −40 to 50, and likewise for X and Y.
                var margin = 40.0;
                box.Min = new XYZ(box.Min.X - margin, box.Min.Y - margin, box.Min.Z - margin);
                box.Max = new XYZ(box.Max.X + margin, box.Max.Y + margin, box.Max.Z + margin);

                view.SetSectionBox(box);
                view.IsSectionBoxActive = true;
            }

            trans.Commit();
        }

        return view;
    }

    /// <summary>
    /// Looks up the spatial element whose UniqueId equals the plugin space's Id. Single throws when
    /// there is no match or more than one, and that exception is caught. Null is therefore returned
    /// for a missing or duplicated id, and for a match that is not a mechanical space, such as a
    /// room.
    /// </summary>
    public static Mechanical.Space? ToPluginSpace(this Space pluginSpace, UIDocument uiDocument)
    {
        try
        {
            var elementCollector = new FilteredElementCollector(uiDocument.Document).OfClass(typeof(SpatialElement));
            var spaceElement = elementCollector.Single(s => s.UniqueId == pluginSpace.Id);
            var mechanicalSpace = spaceElement as Mechanical.Space;

            if (mechanicalSpace is not null)
            {
                return mechanicalSpace;
            }
        }
        catch
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// Instances only, with element types excluded, of the given category in the active document.
    /// </summary>
    public static List<Element> GetElements(this UIDocument revitUiDoc, BuiltInCategory category) => new FilteredElementCollector(revitUiDoc.Document)
                   .OfCategory(category).WhereElementIsNotElementType().ToElements().ToList();

    /// <summary>
    /// Element types only of the given category, the counterpart of GetElements.
    /// </summary>
    public static List<Element> GetTypeElements(this UIDocument revitUiDoc, BuiltInCategory category) =>
        new FilteredElementCollector(revitUiDoc.Document)
                   .OfCategory(category).WhereElementIsElementType().ToElements().ToList();

    /// <summary>
    /// Walks the family manager's types and skips any entry that is not a FamilyType. FamilyManager
    /// belongs to family documents, so this needs a family document rather than a project.
    /// </summary>
    public static List<FamilyType> GetFamilyTypes(this Autodesk.Revit.DB.Document familyDocument)
    {
        var familyTypes = new List<FamilyType>();
        FamilyTypeSetIterator typeIter = familyDocument.FamilyManager.Types.ForwardIterator();
        typeIter.Reset();

        while (typeIter.MoveNext())
        {
            var famType = typeIter.Current as FamilyType;
            if (famType is null) continue;

            familyTypes.Add(famType);
        }

        return familyTypes;
    }

    /// <summary>
    /// Converts each coordinate from internal feet to millimeters; for example (1, 0, 0) becomes
    /// (304.8, 0, 0).
    /// </summary>
    public static XYZ ToMillimeters(this XYZ point)
    {
        return new XYZ(UnitUtils.ConvertFromInternalUnits(point.X, UnitTypeId.Millimeters),
            UnitUtils.ConvertFromInternalUnits(point.Y, UnitTypeId.Millimeters),
            UnitUtils.ConvertFromInternalUnits(point.Z, UnitTypeId.Millimeters));
    }

    /// <summary>
    /// Inverse of ToMillimeters: each coordinate is read as millimeters and converted to internal
    /// feet, so 304.8 becomes 1.
    /// </summary>
    public static XYZ ToFeet(this XYZ point)
    {
        return new XYZ(point.X.ToRevitUnits(UnitTypeId.Millimeters), point.Y.ToRevitUnits(UnitTypeId.Millimeters), point.Z.ToRevitUnits(UnitTypeId.Millimeters));
    }

    /// <summary>
    /// Internal units to millimeters and to kilograms per cubic meter respectively.
    /// </summary>
    public static double ToMm(this double value) => UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.Millimeters);
    public static double ToKgm3(this double value) => UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.KilogramsPerCubicMeter);

    /// <summary>
    /// Each overload reads the value as being in the given unit and converts it to Revit's internal
    /// units.
    /// </summary>
    public static double ToRevitUnits(this int value, ForgeTypeId unitTypeId) => UnitUtils.ConvertToInternalUnits(value, unitTypeId);
    public static double ToRevitUnits(this float value, ForgeTypeId unitTypeId) => UnitUtils.ConvertToInternalUnits(value, unitTypeId);
    public static double ToRevitUnits(this double value, ForgeTypeId unitTypeId) => UnitUtils.ConvertToInternalUnits(value, unitTypeId);

    /// <summary>
    /// Checks the family names of all element types in the document, so a family is found only
    /// through a loaded type. The comparison is exact and case-sensitive.
    /// </summary>
    public static bool FamilyExists(this UIDocument uiDocument, string familyName)
    {
        IEnumerable<string> familyNames = new FilteredElementCollector(uiDocument.Document)
            .OfClass(typeof(ElementType))
            .Cast<ElementType>()
            .Select(a => a.FamilyName)
            .Distinct();
        return familyNames.Contains(familyName);
    }

    /// <summary>
    /// The unique id is resolved to an ElementId through ToElementId before Revit is asked to show
    /// it.
    /// </summary>
    public static void ShowElement(this UIDocument uiDoc, string elementId) => uiDoc.ShowElements(elementId.ToElementId(uiDoc.Document));

    /// <summary>
    /// Tries Revit's direct unique-id lookup first; if that finds nothing, it scans every non-type
    /// element for a matching UniqueId. It returns null for a null document, an empty id, no match
    /// or any exception.
    /// </summary>
    public static Element? GetElementByUniqueId(this Autodesk.Revit.DB.Document doc, string uniqueId)
    {
        try
        {
            if (doc is null || string.IsNullOrEmpty(uniqueId))
                return null;

            var byUid = doc.GetElement(uniqueId);
            if (byUid is not null)
                return byUid;

            return new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .FirstOrDefault(e => e.UniqueId == uniqueId);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Null when no element matches the unique id.
    /// </summary>
    public static ElementId? ToElementId(this string uniqueId, Autodesk.Revit.DB.Document doc)
    {
        var element = doc.GetElementByUniqueId(uniqueId);

        return element?.Id;
    }

    /// <summary>
    /// Returns the first Family whose name matches exactly and case-sensitively, or null.
    /// </summary>
    public static Family? GetFamilyWithName(this UIDocument uiDocument, string familyName)
    {
        FilteredElementCollector collector = new FilteredElementCollector(uiDocument.Document);
        FilteredElementCollector families = collector.OfClass(typeof(Family));

        return families.FirstOrDefault(element => element.Name.Equals(familyName)) as Family;
    }

    /// <summary>
    /// Reads the string stored under dataKey in the element's settings schema. A null element, a
    /// missing or empty value, or any failure all yield an empty string.
    /// </summary>
    public static string GetMetaData(this Element element, string dataKey)
    {
        try
        {
            if (element is null) return string.Empty;

            var settings = new ElementSettings(element, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings));
            var data = settings.GetValue(dataKey);

            return string.IsNullOrEmpty(data) ? string.Empty : data;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Writes the value and saves the settings; any exception, including one from a null element,
    /// is swallowed, so the caller gets no sign that nothing was stored.
    /// </summary>
    public static void SetMetaData(this Element element, string dataKey, string data)
    {
        try
        {
            var settings = new ElementSettings(element, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings));

            settings.SetValue(dataKey, data);
            settings.SaveSettings();
        }
        catch
        {
            return;
        }
    }

    /// <summary>
    /// Matches each RevitLinkType in the active document to every open document whose title appears
    /// in the link type's name. With an elementId, a document is kept only if GetElement finds an
    /// element for that string (Revit's string overload looks up a unique id). A document can
    /// appear more than once if several link types match it.
    /// </summary>
    public static List<Autodesk.Revit.DB.Document> GetLinkedDocuments(this UIApplication application, string? elementId = null)
    {
        var documents = new List<Autodesk.Revit.DB.Document>();

        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(application.ActiveUIDocument.Document);
            ICollection<Element> linkElements = collector.OfCategory(BuiltInCategory.OST_RvtLinks).OfClass(typeof(RevitLinkType)).ToElements();

            foreach (var element in linkElements)
            {
                if (element is not RevitLinkType revitLinkType) continue;

                foreach (Autodesk.Revit.DB.Document document in application.Application.Documents)
                {
                    if (!revitLinkType.Name.Contains(document.Title)) continue;

                    if (string.IsNullOrEmpty(elementId))
                    {
                        documents.Add(document);
                    }
                    else
                    {
                        var tmpElement = document.GetElement(elementId);
                        if (tmpElement is not null)
                            documents.Add(document);
                    }

                }
            }
        }
        catch
        {
            // On failure, partial results are discarded, so callers get either the full list or an
            // empty one.
            documents.Clear();
            return documents;
        }

        return documents;
    }

    /// <summary>
    /// Asks Revit for the insulation ids attached to the element and returns the first insulation
    /// whose host id equals the element's id. It returns null when none match or on failure.
    /// </summary>
    public static InsulationLiningBase? GetInsulation(this Element element, Autodesk.Revit.DB.Document doc)
    {
        try
        {
            var ids = InsulationLiningBase.GetInsulationIds(doc, element.Id).ToList();
            foreach (ElementId id in ids)
            {
                if (doc.GetElement(id) is not InsulationLiningBase insulationBase) continue;

                if (insulationBase.HostElementId.ElementIdValue().Equals(element.Id.ElementIdValue()))
                    return insulationBase;
            }

            return null;
        }
        catch
        {
            return null;
        }
    }

    public static bool IsInsulationCategory(this Element element)
    {
        return element.IsDuctInsulationCategory() || element.IsPipeInsulationCategory();
    }

    /// <summary>
    /// Matches the element's category id value against the duct insulation built-in category and
    /// the other listed ids. An element with no category throws in CategoryIdValue, and nothing
    /// here catches it.
    /// </summary>
    public static bool IsDuctInsulationCategory(this Element element)
    {
        switch (element.CategoryIdValue())
        {
            case -2008198L:
            case (long)BuiltInCategory.OST_DuctInsulations:
            case -2008067L:
            case -2008065L:
            case -2008063L:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Same test as the duct variant, against the pipe insulation category and its own list of ids.
    /// </summary>
    public static bool IsPipeInsulationCategory(this Element element)
    {
        switch (element.CategoryIdValue())
        {
            case -2008221L:
            case (long)BuiltInCategory.OST_PipeInsulations:
            case -2008073L:
            case -2008072L:
            case -2008071L:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the UniqueId of a pipe's piping system. It returns an empty string for non-pipes,
    /// for pipes with no system, and when the system is not a PipingSystem.
    /// </summary>
    public static string PipeSystemUniqueId(this Element element)
    {
        var pipe = element as Autodesk.Revit.DB.Plumbing.Pipe;

        if (pipe?.MEPSystem is PipingSystem pipingSystem)
            return pipingSystem.UniqueId;

        return string.Empty;
    }

    /// <summary>
    /// Throws when the element has no category.
    /// </summary>
    public static long CategoryIdValue(this Element element)
    {
        return element.Category.Id.Value;
    }

    public static long ElementIdValue(this ElementId elementId)
    {
        return elementId.Value;
    }

    public static long Value(this BuiltInCategory category)
    {
        return (long)category;
    }

    /// <summary>
    /// Only families and family symbols resolve to a category; every other element, including
    /// instances, returns INVALID.
    /// </summary>
    public static BuiltInCategory BuiltInCategoryValue(this Element element)
    {
        if (element is Family family) return family.FamilyCategory.BuiltInCategory;
        if (element is FamilySymbol symbol) return symbol.Family.FamilyCategory.BuiltInCategory;
        return BuiltInCategory.INVALID;
    }

    /// <summary>
    /// Maps a fixed set of numeric class codes to MEP categories: four codes to duct terminals,
    /// four to duct accessories, two to mechanical equipment and three to pipe accessories. Any
    /// other code returns INVALID.
    /// </summary>
    public static BuiltInCategory ToBuiltInCategory(this uint classId)
    {
        switch (classId)
        {
            case 0x444541:
            case 0x444F41:
            case 0x445341:
            case 0x584541:
            {
                return BuiltInCategory.OST_DuctTerminal;
            }

            case 0x414641:
            case 0x444641:
            case 0x465841:
            case 0x535841:
            {
                return BuiltInCategory.OST_DuctAccessory;
            }

            case 0x424343:
            case 0x555048:
            {
                return BuiltInCategory.OST_MechanicalEquipment;
            }

            case 0x535648:
            case 0x563348:
            case 0x5A5648:
            {
                return BuiltInCategory.OST_PipeAccessory;
            }
        }

        return BuiltInCategory.INVALID;
    }

    /// <summary>
    /// Never returns null: a missing group type id is replaced by an empty ForgeTypeId.
    /// </summary>
    public static ForgeTypeId GroupTypeId(this ExternalDefinition extDefinition)
    {
        ForgeTypeId forgeType = extDefinition.GetGroupTypeId();
        if (forgeType is null) forgeType = new ForgeTypeId();

        return forgeType;
    }
}
