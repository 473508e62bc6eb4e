/*
 * Static helpers for a Revit add-in: checking the active view before placing components, deleting
 * families and instances, listing loss methods from an external service, finding family instances
 * by category, part type id or manufacturer, reading or prompting for the user's selection,
 * copying the document's display units into a settings object, and running simple geometry tests
 * on boundary lines. Many methods catch every exception and return an empty list, false, an empty
 * string or default values instead of throwing. Apart from DeleteInstanceAndFittings, the delete
 * helpers open no transaction, so callers must already have one running. RenameRfa and its private
 * validator look up families by case-insensitive name and compare each symbol's part type id to
 * pick a numbered name.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.McRevClient;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Welvidor.RevitCommonUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Media3D;
using C = BelviLix.Plugins.Models.CustomerData.CustomerSpecificData;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Stateless static class; every member works only on the documents, elements and values passed
    /// to it, plus the registry, selection and file system calls it makes.
    /// </summary>
    public static class RevitUtils
    {
        /// <summary>
        /// A property, not a field, so each access builds a new list; callers that add to the
        /// result, as GetFamilyInstancesFromRevit does, never share one list between calls.
        /// </summary>
        private static List<Element> EmptyElementList => new List<Element>();

        /// <summary>
        /// Same pattern as EmptyElementList: a new empty curve list on each access, returned by the
        /// line helpers when an exception is caught.
        /// </summary>
        private static List<Curve> EmptyLineList => new List<Curve>();

        #region Notifier
        /// <summary>
        /// The checks run in a fixed order: a family document is rejected before the view type is
        /// looked at, then project browser and 3D views, then elevations and sections. Every other
        /// view type, plans included, passes. For a rejected case, one error box with the matching
        /// message is shown before false is returned.
        /// </summary>
        public static bool CheckValidRevitView(UIDocument uiDoc)
        {
            string message = string.Empty;
            bool isValidView = false;
            if (uiDoc.Document.IsFamilyDocument)
            {
                message = "Command is not allowed in Family document.";
            }
            else if (uiDoc.ActiveView.ViewType == ViewType.ProjectBrowser || uiDoc.ActiveView.ViewType == ViewType.ThreeD)
            {
                message = "Please select Floor plan view.";
            }
            else if (uiDoc.ActiveView.ViewType == ViewType.Elevation || uiDoc.ActiveView.ViewType == ViewType.Section)
            {
                message = "This type of component cannot be placed in Elevation or Section view.";
            }
            else
            {
                isValidView = true;
            }

            // The message box is the only side effect, and it appears only on rejection, so
            // callers can just return when the result is false.
            if (!isValidView)
            {
                string caption = C.MessageBoxCaption;
                MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return isValidView;
        }
        #endregion

        #region Delete
        /// <summary>
        /// The name comparison is exact and case-sensitive, unlike GetFamiliesWithName. If several
        /// families match, the loop keeps overwriting result, so only the last match in collector
        /// order is deleted. With no match nothing happens. Document.Delete needs an open
        /// transaction, which the caller must supply.
        /// </summary>
        public static void DeleteFamilyWithName(UIDocument uiDoc, string familyName)
        {
            Family result = null;
            FilteredElementCollector collector = new(uiDoc.Document);
            collector.OfClass(typeof(Family));
            ICollection<Element> collection = collector.ToElements();
            foreach (Element e in collection)
            {
                if (e is Family family)
                {
                    if (family.Name.Equals(familyName))
                    {
                        result = family;
                    }
                }
            }

            if (result != null)
            {
                uiDoc.Document.Delete(result.Id);
            }
        }

        /// <summary>
        /// Extension form for a single id. Like the other delete helpers, it relies on a
        /// transaction the caller has already started.
        /// </summary>
        public static void DeleteFamilyInstance(this UIDocument uiDoc, ElementId elementId)
        {
            uiDoc.Document.Delete(elementId);
        }

        /// <summary>
        /// Deletes the elements one at a time, in list order, inside the caller's transaction.
        /// DeleteInstanceAndFittings uses this inside its own transaction.
        /// </summary>
        public static void DeleteFamilyInstances(UIDocument uiDoc, List<Element> elements)
        {

            foreach (Element element in elements)
            {
                uiDoc.Document.Delete(element.Id);
            }
        }

        /// <summary>
        /// Unique ids that no longer resolve to an element are skipped without error, and the rest
        /// are deleted in one Document.Delete call, so a stale id does not stop the others.
        /// </summary>
        public static void DeleteFamilyInstances(UIDocument uiDocument, List<string> elementUniqueIds)
        {
            var elementIds = new List<ElementId>();

            foreach (string id in elementUniqueIds)
            {
                var element = uiDocument.Document.GetElement(id);
                if (element != null)
                {
                    elementIds.Add(element.Id);

                }
            }

            uiDocument.Document.Delete(elementIds);
        }

        /// <summary>
        /// Returns false without touching the model when the unique id is null, empty or not found.
        /// Otherwise it deletes the instance together with any duct fittings joined to its end
        /// connectors, in one transaction of its own, so the caller must not already have a
        /// transaction open.
        /// </summary>
        public static bool DeleteInstanceAndFittings(UIDocument uiDoc, string uniqueId)
        {
            if (string.IsNullOrEmpty(uniqueId)) return false;

            // Selected family instance
            Element element = uiDoc.Document.GetElement(uniqueId);
            if (element == null) return false;

            // Mandatory delete the selected family instance
            var deleteList = new List<Element>() { element };

            // Optional delete the fittings
            var familyInstance = (FamilyInstance)element;

            // For each End connector on the instance, the connectors it is joined to (AllRefs) are
            // searched for the first one that is also an End connector and belongs to a duct
            // fitting. Unjoined connectors give null and are filtered out. Example: an instance
            // whose two ends connect to an elbow fitting and to a plain duct adds only the elbow.
            var endConnectors = familyInstance.MEPModel.ConnectorManager.Connectors
                .Cast<Connector>()
                .ToList()
                .Where(conn => conn.ConnectorType == ConnectorType.End)
                .Select(connector => connector.AllRefs.Cast<Connector>()
                    .FirstOrDefault(conn => conn.ConnectorType == ConnectorType.End
                        && conn.Owner.CategoryIdValue() == (long)BuiltInCategory.OST_DuctFitting))
                .Where(endConnector => endConnector != null);

            // The owners of the matched connectors are the fitting elements themselves. They are
            // queued after the instance, so the instance is deleted first.
            deleteList.AddRange(endConnectors.Select(endConnector => endConnector.Owner));

            // Delete Revit model elements
            bool transactionSuccessful = false;

            // All deletions share one transaction. Any exception rolls the whole set back, so no
            // partial deletion stays in the model.
            using (var transaction = new Transaction(uiDoc.Document))
            {
                try
                {
                    transaction.Start("Delete selected instance and fittings");

                    RevitUtils.DeleteFamilyInstances(uiDoc, deleteList);
                    // The flag is set once every delete call has returned without throwing, and it
                    // is the method's result.
                    transactionSuccessful = true;

                    transaction.Commit();
                }
                catch
                {
                    transaction.RollBack();
                }
            }

            bool success = transactionSuccessful;

            return success;
        }

        #endregion

        #region Calculation and settings
        /// <summary>
        /// Fetches the service from the registry. If it is not a MultiServerService, an empty list
        /// is returned. Otherwise each registered server is kept only if it implements
        /// IDuctFittingAndAccessoryPressureDropServer, and its Guid and display name are recorded
        /// in a LossMethod.
        /// </summary>
        public static List<LossMethod> GetLossMethods(ExternalServiceId serviceId)
        {
            var lossMethodsList = new List<LossMethod>();
            var multiServerService = ExternalServiceRegistry.GetService(serviceId) as MultiServerService;
            if (multiServerService != null)
            {
                var serverIds = multiServerService.GetRegisteredServerIds();
                foreach (var serverId in serverIds)
                {
                    // GetServerById fetches the service again for each id. A null result fails the
                    // 'as' test below, so servers that can't be found are skipped.
                    var server = RevitUtils.GetServerById(serverId, serviceId);
                    var lossMethodName = server as IDuctFittingAndAccessoryPressureDropServer;
                    if (lossMethodName != null)
                    {
                        //For Example: "Colebrook - DARCY WEISBACH/SINGLE RESISTANCE" is available in Revit.
                        LossMethod tempLossMethod = new()
                        {
                            id = serverId,
                            name = lossMethodName.GetName()
                        };

                        lossMethodsList.Add(tempLossMethod);
                    }
                }
            }

            return lossMethodsList;
        }
        #endregion

        /// <summary>
        /// If ValidateRfaFileName accepts rfaName, it is returned unchanged. Otherwise numbered
        /// candidates are tried in turn. A candidate is taken as soon as no family has that name,
        /// or a same-named family has a symbol with the same part type id. Example: "Valve" clashes
        /// with a family of another part type, so "Valve_0001" is tried next; if no family is named
        /// that, it is returned. A name already ending in "_" gets no second underscore, so
        /// "Valve_" becomes "Valve_0001".
        /// </summary>
        public static string RenameRfa(this UIDocument uiDoc, string rfaName, uint partClassId)
        {
            string newRfaName = rfaName;
            bool validationResult = ValidateRfaFileName(uiDoc, rfaName, partClassId);
            if (!validationResult)
            {
                bool condition = true;
                int fileNumber = 1;
                // Loops until a candidate is accepted. The 0000 format pads to four digits, and
                // numbers from 10000 up simply print with five.
                while (condition)
                {
                    newRfaName = rfaName.EndsWith("_") ?
                        $"{rfaName}{fileNumber:0000}" : $"{rfaName}_{fileNumber:0000}";
                    fileNumber++;
                    string rfaNameLowerCase = newRfaName.ToLower();
                    // Both sides are lower-cased, so "VALVE_0001" and "valve_0001" count as the
                    // same family name.
                    var families = new FilteredElementCollector(uiDoc.Document)
                            .WherePasses(new ElementClassFilter(typeof(Family)))
                            .Cast<Family>()
                                .Where(family => family.Name.ToLower().Equals(rfaNameLowerCase));

                    // A LINQ Where result is not an array, so ToArray runs the collector query
                    // once and the later Any and foreach reuse that snapshot.
                    var famArray = families as Family[] ?? families.ToArray();
                    if (famArray.Any())
                    {
                        foreach (Family fam in famArray)
                        {
                            var ids = fam.GetFamilySymbolIds();
                            foreach (var id in ids)
                            {
                                var symbol = uiDoc.Document.GetElement(id);
                                var elementParameters = new CElementParameters(symbol);
                                int classId = 0;

                                // classId starts at 0 and is compared right after this call, so a
                                // symbol for which nothing is written into it compares as 0.
                                elementParameters.tryGetValue(CParamId.PartTypeId, ref classId);
                                // int compared with uint widens both to long, so a negative
                                // classId never equals partClassId.
                                if (classId == partClassId)
                                {
                                    condition = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        condition = false;
                    }
                }
            }



            return newRfaName;
        }

        #region Revit Family 

        /// <summary>
        /// The family name is compared case-insensitively, with spaces trimmed only from the
        /// requested name, not from the family's own name. The variant (symbol) name must match
        /// exactly. The first family holding such a symbol wins, and null is returned when none
        /// does.
        /// </summary>
        public static FamilySymbol GetFamilySymbolWithFamilyAndVariantName(Document document, string familyName, string variantName)
        {
            var families = new FilteredElementCollector(document)
                       .WherePasses(new ElementClassFilter(typeof(Family)))
                       .Cast<Family>()
                           .Where(family => family.Name.ToLower().Equals(familyName.ToLower().Trim(' ')));

            foreach (var family in families)
            {
                var symbols = family.Symbols();
                var variant = symbols.Find(symbol => symbol.Name == variantName);
                if (variant != null)
                {
                    return variant;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the element data key for type-level additional parameters. An empty variant gives
        /// "&lt;prefix&gt;_additionalProps" and "V1" gives "&lt;prefix&gt;_V1_additionalProps". A
        /// null variant is not equal to string.Empty, and interpolation prints it as nothing, so it
        /// gives "&lt;prefix&gt;__additionalProps".
        /// </summary>
        public static string GetElementDataKeyForAdditionalParams(string variantName = "")
        {
            if (variantName == string.Empty)
            {
                return $"{C.XRecordVariableName}_additionalProps";
            }
            return $"{C.XRecordVariableName}_{variantName}_additionalProps";
        }

        /// <summary>
        /// Same scheme as the type-level key but with the "_additionalInstProps" suffix, so
        /// instance and type values for one variant use different keys.
        /// </summary>
        public static string GetElementDataKeyForAdditionalInstanceParams(string variantName = "")
        {
            if (variantName == string.Empty)
            {
                return $"{C.XRecordVariableName}_additionalInstProps";
            }
            return $"{C.XRecordVariableName}_{variantName}_additionalInstProps";
        }

        /// <summary>
        /// One fixed key under the same prefix, with no variant part.
        /// </summary>
        public static string GetElementDataKeyForRoomSettings()
        {
            return $"{C.XRecordVariableName}_roomSettings";
        }
        #endregion

        #region Get elements from Revit

        /// <summary>
        /// Collects the instances of each category in list order into one list. An empty category
        /// list returns early. If a category's result can't be taken as a List&lt;Element&gt;, the
        /// whole call returns an empty list and drops the categories already gathered. Any
        /// exception also gives an empty list, never a partial one.
        /// </summary>
        public static List<Element> GetFamilyInstancesFromRevit(UIDocument revitUiDoc, List<BuiltInCategory> categories)
        {
            //Gets all the family instance components from the model (In the given category), that have family part parameters.

            List<Element> elementList = EmptyElementList;
            try
            {
                if (categories.Count == 0) return EmptyElementList;

                foreach (BuiltInCategory category in categories)
                {
                    var elements = revitUiDoc.Document.ElementsCollector<FamilyInstance>()
                        .OfCategory(category)
                        .ToElements() as List<Element>;

                    if (elements == null) return EmptyElementList;

                    elementList.AddRange(elements);
                }
            }
            catch
            {
                return EmptyElementList;
            }
            return elementList;
        }

        /// <summary>
        /// Keeps mechanical equipment instances whose symbol has a readable magiPartTypeId equal to
        /// 852. The catch is empty and foundElements is returned after it, so an exception partway
        /// through yields the matches found up to that point.
        /// </summary>
        public static List<Element> GetProvisionForVoidFamilyInstances(UIDocument revitUiDoc)
        {
            var foundElements = new List<Element>();
            try
            {
                var familyInstances = GetFamilyInstancesFromRevit(revitUiDoc, new List<BuiltInCategory> { BuiltInCategory.OST_MechanicalEquipment })
                    .Cast<FamilyInstance>();
                foreach (var familyInstance in familyInstances)
                {
                    bool success;
                    var partTypeId = familyInstance.Symbol.GetNamedParameter("magiPartTypeId", out success);
                    if (success && partTypeId == 852)
                    {
                        foundElements.Add(familyInstance);
                    }
                }
            }
            catch { }
            return foundElements;
        }

        /// <summary>
        /// The manufacturer comparison is exact and case-sensitive, and symbols whose manufacturer
        /// can't be read are skipped. As in GetProvisionForVoidFamilyInstances, an exception
        /// returns the matches collected so far.
        /// </summary>
        public static List<Element> GetFamilyInstancesByCategoryAndManufacturer(UIDocument revitUiDoc, BuiltInCategory category, string manufacturerName)
        {
            var manufacturerFamilyInstances = new List<Element>();
            try
            {
                var familyInstances = GetFamilyInstancesFromRevit(revitUiDoc, new List<BuiltInCategory> { category })
                    .Cast<FamilyInstance>();
                foreach (var familyInstance in familyInstances)
                {
                    string manufacturer = familyInstance.Symbol.GetModelManufacturer(out bool success);
                    if (success && manufacturer == manufacturerName)
                        manufacturerFamilyInstances.Add(familyInstance);
                }
            }
            catch
            {
            }
            return manufacturerFamilyInstances;
        }

        /// <summary>
        /// Compares exact runtime types, so subclasses of T do not count. An empty list returns
        /// true.
        /// </summary>
        public static bool IsElementsTypeof<T>(List<Element> elements)
        {
            foreach (var element in elements)
            {
                if (element.GetType() != typeof(T))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the active view's associated level as a name string and returns the id of the
        /// first Level with exactly that name. If no level name matches, InvalidElementId is
        /// returned rather than null.
        /// </summary>
        public static ElementId ActiveViewLevel(UIDocument uiDoc)
        {
            Parameter parameter = uiDoc.Document.ActiveView.get_Parameter(BuiltInParameter.PLAN_VIEW_LEVEL);
            FilteredElementCollector collector = new FilteredElementCollector(uiDoc.Document);
            ICollection<Element> collection = collector.OfClass(typeof(Level)).ToElements();
            foreach (Element e in collection)
            {
                if (e is Level level)
                {
                    if (level.Name == parameter.AsString())
                    {
                        return level?.Id;
                    }
                }
            }

            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Chains curves end to start. The first curve stays first, and each next slot gets the
        /// curve whose start lies within tolerance, in internal feet, of the previous curve's end.
        /// Example: A (0,0)-(1,0), C (1,1)-(0,1), B (1,0)-(1,1) becomes A, B, C. It expects a
        /// non-empty list, because First() throws on an empty one, and the output has as many
        /// entries as the input.
        /// </summary>
        public static List<Curve> SortCurves(List<Curve> rectangleLines, double tolerance = 0.001)
        {
            var list = new List<Curve>(rectangleLines.Count) { rectangleLines.First() };
            for (int i = 1; i < rectangleLines.Count; i++)
            {
                var endPoint = list[i - 1].GetEndPoint(1);
                list.Add(rectangleLines.Find(line => line.GetEndPoint(0).DistanceTo(endPoint) < tolerance));
            }

            return list;
        }

        /// <summary>
        /// Returns the curves and fills two parallel lists, where index i holds the start and end
        /// of curve i. When GetLinesFromElements returns no curves, both out lists stay empty. An
        /// exception while reading endpoints returns an empty curve list.
        /// </summary>
        public static List<Curve> GetStartAndEndPointsFromLineElements(List<Element> elements,
            out List<XYZ> startPoints, out List<XYZ> endPoints)
        {
            startPoints = new List<XYZ>();
            endPoints = new List<XYZ>();

            var lines = GetLinesFromElements(elements);
            try
            {
                foreach (var line in lines)
                {
                    startPoints.Add(line.GetEndPoint(0));
                    endPoints.Add(line.GetEndPoint(1));
                }
            }
            catch
            {
                return EmptyLineList;
            }

            return lines;
        }

        /// <summary>
        /// Every element must be a CurveElement such as a model or detail line. Any other element
        /// makes the cast throw, and the whole result becomes empty rather than partial.
        /// </summary>
        public static List<Curve> GetLinesFromElements(List<Element> elements)
        {
            var lines = new List<Curve>();
            try
            {
                foreach (var element in elements)
                {
                    var curveElement = (CurveElement)element;
                    Curve line = curveElement.GeometryCurve;
                    lines.Add(line);
                }
            }
            catch
            {
                return EmptyLineList;
            }

            return lines;
        }

        /// <summary>
        /// Revit stores lengths in feet internally, so each coordinate is converted separately.
        /// Example: (1, 0, 0) becomes (304.8, 0, 0).
        /// </summary>
        public static XYZ PointToMillimeters(XYZ point)
        {
            return new XYZ(UnitUtils.ConvertFromInternalUnits(point.X, UnitTypeId.Millimeters),
                UnitUtils.ConvertFromInternalUnits(point.Y, UnitTypeId.Millimeters),
                UnitUtils.ConvertFromInternalUnits(point.Z, UnitTypeId.Millimeters));
        }

        /// <summary>
        /// Intersects every ordered pair of curves, so it costs n squared calls. It returns true as
        /// soon as the first overlap point of a pair lies more than 0.0001 internal units from both
        /// endpoints of line1. Lines that only touch at line1's endpoints, such as neighbouring
        /// sides meeting at a corner, therefore do not count as overlapping.
        /// </summary>
        public static bool LinesOverlapping(List<Curve> lines)
        {
            foreach (var line1 in lines)
            {
                foreach (var line2 in lines)
                {
                    CurveIntersectResult result = line1.Intersect(line2, CurveIntersectResultOption.Detailed);
                    var overlaps = result.GetOverlaps().ToList();
                    if (overlaps != null && overlaps.Count > 0)
                    {

                        // Only the first overlap reported for a pair is checked. Any further
                        // overlaps from the detailed result are ignored.
                        var overlappedPoint = overlaps.First().Point;
                        // Each endpoint appears twice. The repeats don't change the result,
                        // because the loop below stops at the first match.
                        var line1Points = new List<XYZ>() { line1.GetEndPoint(0), line1.GetEndPoint(1),
                            line1.GetEndPoint(0), line1.GetEndPoint(1) };

                        // Are the line points inside the intersection result point?
                        bool overlappedInLinePoints = false;
                        foreach (var idPoint in line1Points)
                            if (idPoint.DistanceTo(overlappedPoint) < 0.0001)
                            {
                                overlappedInLinePoints = true;
                                break;
                            }

                        // An overlap point that is not an endpoint of line1 means the curves share
                        // more than a corner, so the method stops there with true.
                        if (!overlappedInLinePoints)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns family instances of any listed category whose geometry intersects the solid. The
        /// category filters are combined with OR, and that result is combined with AND with the
        /// solid filter, so the collector does the filtering in one pass. Any exception, including
        /// one from building the filters, gives an empty list.
        /// </summary>
        public static List<Element> GetElementsInsideSolid(UIDocument document, Solid solid,
            List<BuiltInCategory> categories)
        {
            var elements = new List<Element>();
            try
            {
                var catCollector = new FilteredElementCollector(document.Document);
                catCollector.OfClass(typeof(FamilyInstance));

                var orFilter = categories
                    .Select(category => new ElementCategoryFilter(category))
                    .Cast<ElementFilter>()
                    .ToList();

                var orFilter2 = new LogicalOrFilter(orFilter);
                var multiCategoryFilter = new LogicalAndFilter(orFilter2, new ElementIntersectsSolidFilter(solid));

                catCollector.WherePasses(multiCategoryFilter);
                elements = catCollector.ToElements().ToList();
            }
            catch
            {
                return elements;
            }

            return elements;
        }

        /// <summary>
        /// Returns false when the category list is null or empty or nothing is selected. A selected
        /// element is kept only if its type is exactly FamilyInstance, its category is listed, and
        /// its symbol's magiPartTypeId equals partClassId. With the default partClassId of 0
        /// nothing is kept, so the result is false. True means at least one element was kept.
        /// </summary>
        public static bool FamilyInstancesSelected(UIDocument document, List<BuiltInCategory> categoryList,
            out List<Element> elements, int partClassId = 0)
        {
            elements = new List<Element>();
            try
            {
                if (categoryList == null || !categoryList.Any())
                    return false;

                var selection = document.Selection.GetElementIds().ToList();
                if (!selection.Any()) return false;
                foreach (var elementId in selection)
                {
                    var element = document.Document.GetElement(elementId);
                    // The category is read before the type check, so a selected element without a
                    // category is handled by the catch and the method returns false.
                    var category = (BuiltInCategory)element.CategoryIdValue();

                    if (element.GetType() == typeof(FamilyInstance) &&
                        categoryList.Any(cat => cat == category))
                    {
                        var familyInstance = element as FamilyInstance;
                        if (familyInstance == null) continue;
                        var partId = familyInstance.Symbol.GetNamedParameter("magiPartTypeId", out bool success);
                        if (success && partClassId != 0 && partId == partClassId)
                        {
                            elements.Add(familyInstance);
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return elements.Any();
        }

        /// <summary>
        /// True only when exactly one element is selected and its runtime type is exactly T. Zero
        /// or several selected elements give false with an empty list.
        /// </summary>
        public static bool SingleElementSelected<T>(UIDocument uiDoc, out List<Element> elements)
        {
            elements = new List<Element>();
            try
            {
                var selection = uiDoc.Selection.GetElementIds().ToList();
                if (selection.Count != 1) return false;

                var element = uiDoc.Document.GetElement(selection.First());
                if (element.GetType() == typeof(T))
                {
                    elements.Add(element);
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries FamilyInstance first. When assemblies are allowed, it also tries AssemblyInstance
        /// and appends that result. One element can't have both exact types, so at most one entry
        /// arrives. The entry must also be in a listed category, otherwise the list is cleared and
        /// false is returned.
        /// </summary>
        public static bool SingleInstanceSelected(UIDocument uiDoc, List<BuiltInCategory> categoryList,
            out List<Element> elements)
        {
            elements = new List<Element>();
            // The out argument replaces the list created just above, so that earlier assignment
            // has no effect on the result.
            SingleElementSelected<FamilyInstance>(uiDoc, out elements);
            if (categoryList.Contains(BuiltInCategory.OST_Assemblies))
            {
                SingleElementSelected<AssemblyInstance>(uiDoc, out var elements2);
                elements.AddRange(elements2);
            }

            if (elements.Count != 1) return false;
            var category = (BuiltInCategory)elements.First().CategoryIdValue();
            if (categoryList.Any(cat => cat == category)) return true;
            elements.Clear();
            return false;
        }

        /// <summary>
        /// Returns the id, as text, of the MEP system on the first HVAC connector whose duct system
        /// type is supply or return air. The cast comes before the try, so a non-FamilyInstance
        /// element throws to the caller. A null element short-circuits the ?. chain and gives an
        /// empty string, as do no matching connector, no system, or an exception.
        /// </summary>
        public static string GetSystemId(Element element)
        {
            var familyInstance = (FamilyInstance)element;
            Connector connector;
            try
            {
                connector = familyInstance?.MEPModel.ConnectorManager.Connectors
                    .Cast<Connector>().ToList()
                    .Where(connector => connector.Domain == Domain.DomainHvac && (connector.DuctSystemType == DuctSystemType.SupplyAir || connector.DuctSystemType == DuctSystemType.ReturnAir))
                    .FirstOrDefault();
                if (connector?.MEPSystem != null)
                {
                    return connector.MEPSystem.Id.ToString();
                }
            }
            catch
            {
                return string.Empty;
            }

            return string.Empty;
        }

        #endregion

        #region Revit Settings

        /// <summary>
        /// Fills a settings object with the Revit version and build, the API client's access flag
        /// and version, the language code, and unit symbols and labels. Air flow uses its own spec.
        /// Piping, water and sprinkler share one reading each for flow, pressure and temperature.
        /// Units outside the helper tables come back as empty strings.
        /// </summary>
        public static PlatformSettings ReadRevitPlatformSettings(UIApplication revitUiApp)
        {
            var settings = new PlatformSettings();

            try
            {
                var revitApp = revitUiApp?.Application;
                var uiDoc = revitUiApp?.ActiveUIDocument;
                settings = new PlatformSettings
                {
                    Platform = "Revit",
                    PlatformVersion = revitApp?.VersionNumber,
                    PlatformVersionBuild = revitApp?.VersionBuild,
                    BelviLix = McRevApiClient.ApiAccessGranted,
                    BelviLixVersion = McRevApiClient.Version,
                    Language = new Language(),
                    AirFlowUnit = new FlowUnit(),
                    PipingLiquidFlowUnit = new FlowUnit(),
                    PipingLiquidPressureUnit = new PressureUnit(),
                    PipingLiquidTemperatureUnit = new TemperatureUnit(),
                    WaterLiquidFlowUnit = new FlowUnit(),
                    WaterLiquidPressureUnit = new PressureUnit(),
                    WaterLiquidTemperatureUnit = new TemperatureUnit(),
                    SprinklerLiquidFlowUnit = new FlowUnit(),
                    SprinklerLiquidPressureUnit = new PressureUnit(),
                    SprinklerLiquidTemperatureUnit = new TemperatureUnit()
                };

                // revitApp is null when revitUiApp is null. GetRevitLanguageCode then catches the
                // resulting exception and returns "en".
                settings.Language.Value = RevitUtils.GetRevitLanguageCode(revitApp);

                GetFlowUnitAndLabel(uiDoc, SpecTypeId.AirFlow, out string val, out string name);
                settings.AirFlowUnit.Value = val;
                settings.AirFlowUnit.Name = name;

                GetFlowUnitAndLabel(uiDoc, SpecTypeId.Flow, out string val2, out string name2);
                // Chained assignment writes the same symbol into all three liquid settings, and
                // the line below does the same for the label.
                settings.PipingLiquidFlowUnit.Value = settings.WaterLiquidFlowUnit.Value = settings.SprinklerLiquidFlowUnit.Value = val2;
                settings.PipingLiquidFlowUnit.Name = settings.WaterLiquidFlowUnit.Name = settings.SprinklerLiquidFlowUnit.Name = name2;

                GetPressureUnitAndLabel(uiDoc, SpecTypeId.PipingPressure, out string val3, out string name3);
                settings.PipingLiquidPressureUnit.Value = settings.WaterLiquidPressureUnit.Value = settings.SprinklerLiquidPressureUnit.Value = val3;
                settings.PipingLiquidPressureUnit.Name = settings.WaterLiquidPressureUnit.Name = settings.SprinklerLiquidPressureUnit.Name = name3;

                GetTemperatureUnitAndLabel(uiDoc, SpecTypeId.PipingTemperature, out string val5, out string name5);
                settings.PipingLiquidTemperatureUnit.Value = settings.WaterLiquidTemperatureUnit.Value = settings.SprinklerLiquidTemperatureUnit.Value = val5;
                settings.PipingLiquidTemperatureUnit.Name = settings.WaterLiquidTemperatureUnit.Name = settings.SprinklerLiquidTemperatureUnit.Name = name5;
            }
            catch
            {
                // Fallback metric values are written over whatever was set before the exception,
                // so settings filled before the failure are overwritten too.
                settings.Language.Value = "en";
                settings.AirFlowUnit.Value = "l/s";
                settings.AirFlowUnit.Name = "Liters per second";
                settings.PipingLiquidFlowUnit.Value = "l/s";
                settings.PipingLiquidFlowUnit.Name = "Liters per second";
                settings.PipingLiquidPressureUnit.Value = "kPa";
                settings.PipingLiquidPressureUnit.Name = "Kilopascals";
                settings.PipingLiquidTemperatureUnit.Value = "C";
                settings.PipingLiquidTemperatureUnit.Name = "Celsius";
                settings.WaterLiquidFlowUnit.Name = "Liters per second";
                settings.WaterLiquidPressureUnit.Value = "kPa";
                settings.WaterLiquidPressureUnit.Name = "Kilopascals";
                settings.WaterLiquidTemperatureUnit.Value = "C";
                settings.WaterLiquidTemperatureUnit.Name = "Celsius";
                settings.SprinklerLiquidFlowUnit.Name = "Liters per second";
                settings.SprinklerLiquidPressureUnit.Value = "kPa";
                settings.SprinklerLiquidPressureUnit.Name = "Kilopascals";
                settings.SprinklerLiquidTemperatureUnit.Value = "C";
                settings.SprinklerLiquidTemperatureUnit.Name = "Celsius";
            }

            return settings;
        }

        /// <summary>
        /// Gets the language code of Revit. Returns 'en' as default.
        /// </summary>
        public static string GetRevitLanguageCode(Autodesk.Revit.ApplicationServices.Application revitApp)
        {
            try
            {
                // Maps Revit's UI language to a two-letter ISO 639-1 code. Both English variants
                // give "en", both Chinese variants give "zh", and Brazilian Portuguese gives "pt".
                // Unlisted languages fall to default "en", and so does any exception, for example
                // from a null application.
                switch (revitApp.Language)
                {
                    case Autodesk.Revit.ApplicationServices.LanguageType.English_USA:
                    case Autodesk.Revit.ApplicationServices.LanguageType.English_GB:
                        return "en";
                    case Autodesk.Revit.ApplicationServices.LanguageType.German:
                        return "de";
                    case Autodesk.Revit.ApplicationServices.LanguageType.Spanish:
                        return "es";
                    case Autodesk.Revit.ApplicationServices.LanguageType.French:
                        return "fr";
                    case Autodesk.Revit.ApplicationServices.LanguageType.Dutch:
                        return "nl";
                    case Autodesk.Revit.ApplicationServices.LanguageType.Chinese_Simplified:
                    case Autodesk.Revit.ApplicationServices.LanguageType.Chinese_Traditional:
                        return "zh";
                    case Autodesk.Revit.ApplicationServices.LanguageType.Japanese:
                        return "ja";
                    case Autodesk.Revit.ApplicationServices.LanguageType.Korean:
                        return "ko";
                    case Autodesk.Revit.ApplicationServices.LanguageType.Russian:
                        return "ru";
                    case Autodesk.Revit.ApplicationServices.LanguageType.Czech:
                        return "cs";
                    case Autodesk.Revit.ApplicationServices.LanguageType.Polish:
                        return "pl";
                    case Autodesk.Revit.ApplicationServices.LanguageType.Hungarian:
                        return "hu";
                    case Autodesk.Revit.ApplicationServices.LanguageType.Brazilian_Portuguese:
                        return "pt";
                    case Autodesk.Revit.ApplicationServices.LanguageType.Italian:
                        return "it";

                    default:
                        return "en";
                }
            }
            catch
            {
                return "en";
            }
        }

        /// <summary>
        /// Returns the display unit the document uses for the given spec, not the spec itself. For
        /// example, SpecTypeId.Flow may resolve to UnitTypeId.LitersPerSecond.
        /// </summary>
        public static ForgeTypeId GetRevitFlowUnitType(Document document, ForgeTypeId unitType)
        {
            var units = document.GetUnits();
            var formatOptions = units.GetFormatOptions(unitType);
            return formatOptions.GetUnitTypeId();
        }

        /// <summary>
        /// Returns the unit set on a family parameter, with no conversion.
        /// </summary>
        public static ForgeTypeId GetFamilyParameterUnitType(FamilyParameter parameter)
        {
            return parameter.GetUnitTypeId();
        }
        public static string GetParameterType(ExternalDefinition definition)
        {
            return FParameterType.GetName(definition.GetDataType());
        }

        /// <summary>
        /// Turns the document's display unit for the spec into a short symbol, plus Revit's own
        /// label for that unit. Eight flow units are recognised. Any other unit, or an exception,
        /// leaves both outputs as empty strings. Example: CubicMetersPerHour gives "m3/h", with the
        /// label that LabelUtils returns.
        /// </summary>
        public static void GetFlowUnitAndLabel(UIDocument doc, ForgeTypeId unitType, out string unit, out string label)
        {
            unit = string.Empty;
            label = string.Empty;
            try
            {
                var units = doc.Document.GetUnits();
                var formatOptions = units.GetFormatOptions(unitType);
                var revitUnit = formatOptions.GetUnitTypeId();

                // The checks are separate ifs, but only one ForgeTypeId can equal revitUnit, so at
                // most one assignment runs.
                if (revitUnit == UnitTypeId.LitersPerSecond) unit = "l/s";
                if (revitUnit == UnitTypeId.LitersPerMinute) unit = "l/min";
                if (revitUnit == UnitTypeId.CubicMetersPerSecond) unit = "m3/s";
                if (revitUnit == UnitTypeId.CubicMetersPerHour) unit = "m3/h";
                if (revitUnit == UnitTypeId.CubicFeetPerMinute) unit = "ft3/min";
                if (revitUnit == UnitTypeId.CubicFeetPerHour) unit = "ft3/h";
                if (revitUnit == UnitTypeId.UsGallonsPerMinute) unit = "gal/min";
                if (revitUnit == UnitTypeId.UsGallonsPerHour) unit = "gal/h";

                // A label is looked up only for recognised units, so unit and label are either
                // both set or both empty.
                if (!string.IsNullOrEmpty(unit)) label = LabelUtils.GetLabelForUnit(revitUnit);
            }
            catch { }
        }

        /// <summary>
        /// Same lookup as GetRevitFlowUnitType. The spec passed in decides which display unit comes
        /// back.
        /// </summary>
        public static ForgeTypeId GetRevitPressureUnitType(Document document, ForgeTypeId unitType)
        {
            var units = document.GetUnits();
            var formatOptions = units.GetFormatOptions(unitType);
            return formatOptions.GetUnitTypeId();
        }

        /// <summary>
        /// Same scheme as GetFlowUnitAndLabel, over twelve pressure units. Feet of water maps to
        /// the symbol "Feet", and unlisted units leave both outputs empty.
        /// </summary>
        public static void GetPressureUnitAndLabel(UIDocument doc, ForgeTypeId unitType, out string unit, out string label)
        {
            unit = string.Empty;
            label = string.Empty;
            try
            {
                var units = doc.Document.GetUnits();
                var formatOptions = units.GetFormatOptions(unitType);
                var revitUnit = formatOptions.GetUnitTypeId();
                if (revitUnit == UnitTypeId.Atmospheres) unit = "atm";
                if (revitUnit == UnitTypeId.Bars) unit = "bar";
                if (revitUnit == UnitTypeId.FeetOfWater39_2DegreesFahrenheit) unit = "Feet";
                if (revitUnit == UnitTypeId.InchesOfMercury32DegreesFahrenheit) unit = "inHg";
                if (revitUnit == UnitTypeId.InchesOfWater60DegreesFahrenheit) unit = "inH2O";
                if (revitUnit == UnitTypeId.Kilopascals) unit = "kPa";
                if (revitUnit == UnitTypeId.Megapascals) unit = "MPa";
                if (revitUnit == UnitTypeId.MetersOfWaterColumn) unit = "mH2O";
                if (revitUnit == UnitTypeId.MillimetersOfWaterColumn) unit = "mmH2O";
                if (revitUnit == UnitTypeId.MillimetersOfMercury) unit = "mmHg";
                if (revitUnit == UnitTypeId.Pascals) unit = "Pa";
                if (revitUnit == UnitTypeId.PoundsForcePerSquareInch) unit = "psi";

                if (!string.IsNullOrEmpty(unit)) label = LabelUtils.GetLabelForUnit(revitUnit);
            }
            catch { }
        }

        /// <summary>
        /// Same lookup for a temperature spec. GetRevitPipingTemperatureUnit uses it with the
        /// piping temperature spec.
        /// </summary>
        public static ForgeTypeId GetRevitTemperatureUnitType(Document doc, ForgeTypeId unitType)
        {
            var units = doc.GetUnits();
            var formatOptions = units.GetFormatOptions(unitType);
            return formatOptions.GetUnitTypeId();
        }

        /// <summary>
        /// Same scheme over four temperature units: Celsius, Fahrenheit, Kelvin and Rankine give
        /// "C", "F", "K" and "R". Any other unit gives empty strings.
        /// </summary>
        public static void GetTemperatureUnitAndLabel(UIDocument doc, ForgeTypeId unitType, out string unit, out string label)
        {
            unit = string.Empty;
            label = string.Empty;
            try
            {
                var units = doc.Document.GetUnits();
                var formatOptions = units.GetFormatOptions(unitType);
                var revitUnit = formatOptions.GetUnitTypeId();
                if (revitUnit == UnitTypeId.Celsius) unit = "C";
                if (revitUnit == UnitTypeId.Fahrenheit) unit = "F";
                if (revitUnit == UnitTypeId.Kelvin) unit = "K";
                if (revitUnit == UnitTypeId.Rankine) unit = "R";

                if (!string.IsNullOrEmpty(unit)) label = LabelUtils.GetLabelForUnit(revitUnit);
            }
            catch { }
        }

        /// <summary>
        /// Same lookup for a density spec, used by GetRevitPipingDensityUnit.
        /// </summary>
        public static ForgeTypeId GetRevitDensityUnitType(Document doc, ForgeTypeId unitType)
        {
            var units = doc.GetUnits();
            var formatOptions = units.GetFormatOptions(unitType);
            return formatOptions.GetUnitTypeId();
        }

        // Families may be obsolete/unused, but not deleted. In these cases, family search by
        // name may yield ambiguous results.
        public static IEnumerable<Family> GetFamiliesWithName(Document document, string familyName)
        {
            // Case-insensitive, unlike DeleteFamilyWithName. The result is lazy, so the collector
            // query runs again on each enumeration.
            return new FilteredElementCollector(document)
                        .WherePasses(new ElementClassFilter(typeof(Family)))
                        .Cast<Family>()
                            .Where(family => family.Name.ToLower().Equals(familyName.ToLower()));
        }


        /// <summary>
        /// These wrappers fix the spec to the piping pressure, flow, temperature and density
        /// settings of the document's units.
        /// </summary>
        public static ForgeTypeId GetRevitPipingPressureUnit(Document document)
        {
            return GetRevitPressureUnitType(document, SpecTypeId.PipingPressure);
        }
        public static ForgeTypeId GetRevitPipingFlowUnit(Document document)
        {
            return GetRevitFlowUnitType(document, SpecTypeId.Flow);
        }

        public static ForgeTypeId GetRevitPipingTemperatureUnit(Document document)
        {
            return GetRevitTemperatureUnitType(document, SpecTypeId.PipingTemperature);
        }

        public static ForgeTypeId GetRevitPipingDensityUnit(Document document)
        {
            return GetRevitDensityUnitType(document, SpecTypeId.PipingDensity);
        }
        #endregion

        #region Selection

        /// <summary>
        /// Refuses with a message box when the active view type is Internal. Otherwise it runs a
        /// filtered single pick. Pressing Escape raises OperationCanceledException, which sets
        /// canceledByUser and returns null. Other exceptions are not caught.
        /// </summary>
        public static Element SelectSingle(UIDocument document, ISelectionFilter filter,
            string caption, string prompt, out bool canceledByUser, ObjectType objectType = ObjectType.Element)
        {
            canceledByUser = false;
            try
            {
                if (document.ActiveView.ViewType == ViewType.Internal)
                {
                    MessageBox.Show("Select the active view first and try again.", caption, MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                    return null;
                }

                var selectedReference = document.Selection.PickObject(objectType, filter, prompt);
                return document.Document.GetElement(selectedReference);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                canceledByUser = true;
                return null;
            }
        }

        /// <summary>
        /// Same guard and cancel handling as SelectSingle, but for a multi-pick. An empty list can
        /// mean an Internal view or a cancel, and canceledByUser tells them apart.
        /// </summary>
        public static List<Element> SelectSingleOrMultiple(UIDocument document, ISelectionFilter filter,
            string caption, string prompt, out bool canceledByUser, ObjectType objectType = ObjectType.Element)
        {
            canceledByUser = false;
            try
            {
                if (document.ActiveView.ViewType == ViewType.Internal)
                {
                    MessageBox.Show("Select the active view first and try again.", caption, MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                    return new List<Element>();
                }

                var selection = document.Selection.PickObjects(objectType, filter, prompt);

                var elements = new List<Element>();
                elements.AddRange(selection.Select(reference => document.Document.GetElement(reference)));

                return elements;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                canceledByUser = true;
                return new List<Element>();
            }
        }

        #endregion

        #region Point compare

        /// <summary>
        /// Converts both points to millimetres, and the cast truncates the distance to an int
        /// before it is compared. With the default 0, points 0.9 mm apart count as the same (0
        /// &lt;= 0) and 1.2 mm apart do not (1 &gt; 0). With a distance of 2, points 2.99 mm apart
        /// still match.
        /// </summary>
        public static bool PointsInSamePositionMillimeters(XYZ point1, XYZ point2, int distance = 0)
        {
            var point1MM = new XYZ(UnitUtils.ConvertFromInternalUnits(point1.X, UnitTypeId.Millimeters),
                UnitUtils.ConvertFromInternalUnits(point1.Y, UnitTypeId.Millimeters),
                UnitUtils.ConvertFromInternalUnits(point1.Z, UnitTypeId.Millimeters));

            var point2MM = new XYZ(UnitUtils.ConvertFromInternalUnits(point2.X, UnitTypeId.Millimeters),
                UnitUtils.ConvertFromInternalUnits(point2.Y, UnitTypeId.Millimeters),
                UnitUtils.ConvertFromInternalUnits(point2.Z, UnitTypeId.Millimeters));

            return (int)point1MM.DistanceTo(point2MM) <= distance;
        }
        #endregion

        /// <summary>
        /// A null family gives null. The symbol name must match exactly, and null is also returned
        /// when no symbol has that name.
        /// </summary>
        public static FamilySymbol FindFamilySymbol(Family family, string symbolName)
        {
            if (family == null) return null;

            var symbols = family.Symbols();
            var correctSymbol = symbols.Find(symbol => symbol.Name == symbolName);

            return correctSymbol;
        }

        #region Calculate rectangle shape

        /// <summary>
        /// Check the rectangular shape of the given points.
        /// </summary>
        /// <param name="correctedStartPoints">If there are extra points on the same line, they can be removed (a blank line in 
        /// the wanted point list is returned)</param>
        /// <param name="correctedEndPoints">If there are extra points on the same line, they can be removed (a blank line in 
        /// the wanted point list is returned)</param>
        public static bool IsShapeRectangular(List<XYZ> startPoints, List<XYZ> endPoints,
            ref List<XYZ> correctedStartPoints, ref List<XYZ> correctedEndPoints)
        {
            // A rectangle shape has always 4 points
            if (startPoints.Count < 3) return false;

            // Check first if the points are in line by X or Y axis. If they are
            // then we can remove the middle point.
            for (int i = 0; i < startPoints.Count - 1; i++)
            {
                // The start and end lists are parallel and describe consecutive segments, so the
                // end of segment i is expected to be where segment i+1 starts.
                var line1startPoint = startPoints[i];
                var line2startPoint = startPoints[i + 1];
                var line1endPoint = endPoints[i];
                var line2endPoint = endPoints[i + 1];

                // Checks in XY only, with Z ignored, whether segment i's start, its end and the
                // end of segment i+1 lie on one line. If they do, the two segments are merged into
                // one from start i to end i+1.
                var linesAreCollinear = RevitUtils.AreLinesCollinear(line1startPoint.X, line1startPoint.Y,
                    line1endPoint.X, line1endPoint.Y, line2endPoint.X, line2endPoint.Y);

                if (linesAreCollinear)
                {
                    correctedStartPoints.Add(startPoints[i]);
                    correctedEndPoints.Add(line2endPoint);
                    // This extra increment skips segment i+1, which was absorbed by the merge.
                    // Example: sides (0,0)-(1,0) and (1,0)-(2,0) become one corrected side
                    // (0,0)-(2,0).
                    i++;
                }
                else
                {
                    correctedStartPoints.Add(startPoints[i]);
                    correctedEndPoints.Add(endPoints[i]);
                }
            }

            // Wrap-around check. If the last segment runs on in line with the first, they are
            // merged into one segment from the last start to the first end, and the separate first
            // entry is removed.
            var lastLinesAreCollinear = RevitUtils.AreLinesCollinear(startPoints[startPoints.Count - 1].X, startPoints[startPoints.Count - 1].Y,
                    endPoints[endPoints.Count - 1].X, endPoints[endPoints.Count - 1].Y,
                    endPoints[0].X, endPoints[0].Y);

            if (lastLinesAreCollinear)
            {
                correctedStartPoints.Add(startPoints[startPoints.Count - 1]);
                correctedEndPoints.Add(endPoints[0]);
                // Removing index 0 also removes any entry the caller had already put in the ref
                // lists, because new entries are appended after existing ones.
                correctedStartPoints.RemoveAt(0);
                correctedEndPoints.RemoveAt(0);
            }
            else
            {
                correctedStartPoints.Add(startPoints[startPoints.Count - 1]);
                correctedEndPoints.Add(endPoints[endPoints.Count - 1]);
            }

            // Now compare the lengths of the rectangles
            var point1 = correctedStartPoints[0];
            // In a rectangle the two diagonals are equal. Example: for a 2 by 2 square starting at
            // (0,0), the furthest end point from (0,0) is (2,2) and from (2,0) is (0,2). Both are
            // 2.83 long, so the shape passes with 0.01 tolerance.
            var point2 = correctedStartPoints[1];
            var vector1 = GetVectorWithFurthersPoint(correctedEndPoints, point1);
            var vector2 = GetVectorWithFurthersPoint(correctedEndPoints, point2);

            if (vector1.Length.IsApproximatelyEqualTo(vector2.Length, 0.01)) return true;

            return false;
        }

        /// <summary>
        /// Convenience overload that supplies fresh lists and discards the corrected points.
        /// </summary>
        public static bool IsShapeRectangular(List<XYZ> startPoints, List<XYZ> endPoints)
        {
            var correctedStartPoints = new List<XYZ>();
            var correctedEndPoints = new List<XYZ>();

            return IsShapeRectangular(startPoints, endPoints, ref correctedStartPoints, ref correctedEndPoints);
        }

        #endregion

        #region Geometry

        /// <summary>
        /// The expression is twice the signed area of the triangle through the three points (the
        /// shoelace formula). It is zero when they are collinear. Example: (0,0),(1,0),(2,0) gives
        /// 0, so true, while (0,0),(1,0),(1,1) gives 1, so false. The 0.01 tolerance is absolute,
        /// in whatever units the coordinates use.
        /// </summary>
        public static bool AreLinesCollinear(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            double triangleArea = x1 * (y2 - y3) + x2 * (y3 - y1) + x3 * (y1 - y2);
            return triangleArea.IsApproximatelyEqualTo(0, 0.01);
        }
        #endregion

        /// <summary>
        /// A value of 0 builds an id with value 0, which is not InvalidElementId.
        /// </summary>
        public static ElementId NewElementId(this long value) => new ElementId(value);

        #region General Revit API usages

        /// <summary>
        /// Reads the non-public instance field m_uiapplication from the runtime type by reflection.
        /// If the field is absent or not a UIApplication, all three outputs stay null. An exception
        /// after uiApp has been set leaves the outputs already assigned as they are.
        /// </summary>
        public static void GetRevitAppsAndDoc(UIControlledApplication application,
            out UIApplication uiApp, out Autodesk.Revit.ApplicationServices.Application app, out UIDocument uiDoc)
        {
            uiApp = null;
            app = null;
            uiDoc = null;
            try
            {
                FieldInfo fieldInfo = application.GetType().GetField("m_uiapplication",
                    BindingFlags.Instance | BindingFlags.NonPublic);

                if (fieldInfo == null)
                    return;

                if (!(fieldInfo.GetValue(application) is UIApplication fieldValue))
                    return;

                uiApp = fieldValue;
                app = uiApp.Application;
                uiDoc = uiApp.ActiveUIDocument;
            }
            catch { }
        }

        #endregion

        /// <summary>
        /// Save contents to a shared parameters file. 
        /// </summary>
        /// <returns>Path to the saved file.</returns>
        public static string SaveSharedParametersFile(string fileName, string fileContents)
        {
            try
            {
                // Each required name is checked in turn. A missing one throws inside the try and
                // becomes an empty-string result, so callers must treat an empty return as
                // failure.
                string manufacturerName = C.ManufacturerName;
                if (string.IsNullOrEmpty(manufacturerName)) throw new System.Exception("Unknown manufacturer name.");

                string appName = C.ApplicationName;
                if (string.IsNullOrEmpty(appName)) throw new System.Exception("Unknown plugin application name.");

                // The path is CommonApplicationData, then the manufacturer, then the application
                // name. Path.Combine copes with the trailing separator added here when
                // SharedParams is appended below.
                string commonAppDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), manufacturerName, appName)
                    + Path.DirectorySeparatorChar;

                if (string.IsNullOrEmpty(commonAppDataFolderPath)) throw new System.Exception("Common app data folder null or empty.");

                string sharedParametersPath = Path.Combine(commonAppDataFolderPath, "SharedParams");
                if (string.IsNullOrEmpty(sharedParametersPath) || string.IsNullOrEmpty(fileName)) throw new System.Exception("File path or name null or empty.");

                // Creates every missing folder along the path and does nothing if it already
                // exists.
                Directory.CreateDirectory(sharedParametersPath);
                string path = Path.Combine(sharedParametersPath, fileName);
                // File.CreateText overwrites an existing file of the same name and writes UTF-8.
                // The using block closes the file before the path is returned.
                using (var outputFile = File.CreateText(path))
                {
                    outputFile.Write(fileContents);
                }

                return path;
            }
            catch
            {
                return string.Empty;
            }
        }

        #region Private

        /// <summary>
        /// Returns the vector from startPoint to the point furthest from it. A point equal to
        /// startPoint gives a zero vector, which the next point replaces. On ties the earlier point
        /// is kept, because the comparison is strict. An empty list gives a zero vector.
        /// </summary>
        private static Vector3D GetVectorWithFurthersPoint(List<XYZ> points, XYZ startPoint)
        {
            var vector = new Vector3D(0, 0, 0);
            foreach (var point in points)
            {
                var tempVector = new Vector3D(point.X - startPoint.X, point.Y - startPoint.Y, point.Z - startPoint.Z);
                if (vector.Length == 0)
                {
                    vector = tempVector;
                }
                else
                {
                    if (tempVector.Length > vector.Length) vector = tempVector;
                }
            }

            return vector;
        }

        /// <summary>
        /// True when no family has this name, compared case-insensitively, or when every symbol of
        /// every such family carries partClassId. It returns false at the first symbol that
        /// differs. Example: two symbols of part type 5 with partClassId 5 give true, and with 7
        /// give false. RenameRfa's loop instead accepts a name as soon as any one symbol matches.
        /// </summary>
        private static bool ValidateRfaFileName(UIDocument uiDoc, string rfaName, uint partClassId)
        {
            var families = new FilteredElementCollector(uiDoc.Document)
                .WherePasses(new ElementClassFilter(typeof(Family)))
                .Cast<Family>()
                    .Where(family => family.Name.ToLower().Equals(rfaName.ToLower()));

            var famArray = families as Family[] ?? families.ToArray();
            if (famArray.Any())
            {
                foreach (Family fam in famArray)
                {
                    var ids = fam.GetFamilySymbolIds();
                    foreach (var id in ids)
                    {
                        var symbol = uiDoc.Document.GetElement(id);
                        var elementParameters = new CElementParameters(symbol);
                        int classId = 0;

                        elementParameters.tryGetValue(CParamId.PartTypeId, ref classId);
                        if (classId != partClassId)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Returns the registered server for the Guid, or null when the service is not a
        /// MultiServerService or has no server with that Guid.
        /// </summary>
        private static IExternalServer GetServerById(Guid serverGuid, ExternalServiceId serviceId)
        {
            var multiServerService = ExternalServiceRegistry.GetService(serviceId) as MultiServerService;
            if (multiServerService != null)
            {
                var server = multiServerService.GetServer(serverGuid);
                if (server != null)
                {
                    return server;
                }
            }

            return null;
        }
        #endregion
    }


}
