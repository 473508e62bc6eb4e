/*
 * Turns provision-for-void family instances from the active Revit document into a
 * `ProvisionForVoids` model for export. For each non-recess instance, `ReadProvisionData` derives
 * the type, size rounded to one decimal, axis direction and a millimetre position. It then reads
 * the MEP and structural element IDs stored in the instance's source settings. Those elements are
 * resolved in the host document or, if absent there, in a linked document. They are then converted
 * to `MepElement` and `StructuralElement` records with sizes, insulation, cable wires, materials
 * and crossing angles. The UI document is captured once in the constructor, and all host-document
 * lookups use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.Models.Provision;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Welvidor.RevitAPI.Geometry;

namespace BelviLix.Plugins.Revit.ProvisionForVoid
{
    public class ProvisionReader
    {
        private readonly UIDocument revitUiDoc;
        private readonly UIApplication revitUiApp;

        /// <summary>
        /// Numeric format strings. Values are rounded by formatting with them and parsing back,
        /// e.g. 110.46 → "110.5" → 110.5.
        /// </summary>
        private const string OneDecimal = "F1";
        private const string FiveDecimals = "F5";

        /// <summary>
        /// The active UI document is read here only. A reader created before the active document
        /// changes keeps using the earlier one.
        /// </summary>
        public ProvisionReader(UIApplication revitUiApp)
        {
            this.revitUiApp = revitUiApp;
            revitUiDoc = this.revitUiApp.ActiveUIDocument;
        }

        public List<FamilyInstance> GetAllInstances()
        {
            // `Cast` throws `InvalidCastException` if any returned element is not a
            // `FamilyInstance`.
            return RevitUtils.GetProvisionForVoidFamilyInstances(revitUiDoc).Cast<FamilyInstance>().ToList();
        }

        public bool PreSelectedInstances(out List<FamilyInstance> instances)
        {
            RevitUtils.FamilyInstancesSelected(revitUiDoc, new List<BuiltInCategory> { (BuiltInCategory)BuiltInCategoryEx.ProvisionForVoid }, out var elements);
            // Uses `as`, so a selected element that is not a `FamilyInstance` becomes a null entry
            // and still counts toward the `Any()` result.
            instances = elements.Select(element => element as FamilyInstance).ToList();
            return instances.Any();
        }

        public ProvisionForVoids ReadProvisionData(List<FamilyInstance> familyInstances)
        {
            var provisionForVoids = new ProvisionForVoids();
            foreach (var instance in familyInstances)
            {
                // Recess families are excluded from the export entirely.
                var pfvSettings = instance.Symbol.Family.GetPfvFamilySettings();
                if (PFVFamilySettings.IsRecess(pfvSettings.FamilyType))
                {
                    continue;
                }

                bool? automatic = null;
                // `Automatic` stays null when the parameter is empty. Otherwise it is true
                // whenever the text contains "yes" in any case, e.g. "Yes" → true and "No" →
                // false.
                var auto = instance.GetMcAutomaticProvision(out _);
                if (!string.IsNullOrEmpty(auto))
                    automatic = auto.ToLower().Contains("yes");

                // Any family that is not horizontal, including one with no orientation bit, is
                // labelled "Vertical".
                var pfvType = PFVFamilySettings.IsHorizontal(pfvSettings.FamilyType) ? "Horizontal" : "Vertical";

                ProvisionMepSize size;
                if (PFVFamilySettings.IsRound(pfvSettings.FamilyType))
                {
                    // Each dimension is rounded to one decimal through format-and-parse. Both
                    // steps use the current culture, so the round trip stays consistent.
                    size = new ProvisionMepSize
                    {
                        DiameterMm = double.Parse(instance.GetMcInstanceDiameter(out _).ToString(OneDecimal)),
                        LengthMm = double.Parse(instance.GetMcInstanceLength(out _).ToString(OneDecimal))
                    };
                }
                else if (PFVFamilySettings.IsRectangular(pfvSettings.FamilyType))
                {
                    size = new ProvisionMepSize
                    {
                        HeightMm = double.Parse(instance.GetMcInstanceHeight(out _).ToString(OneDecimal)),
                        WidthMm = double.Parse(instance.GetMcInstanceWidth(out _).ToString(OneDecimal)),
                        LengthMm = double.Parse(instance.GetMcInstanceLength(out _).ToString(OneDecimal))
                    };
                }
                else
                {
                    // Families whose shape bits match neither round nor rectangular are skipped.
                    continue;
                }

                // A horizontal void's axis is the hand orientation. A vertical void's axis is the
                // negated cross product of hand and facing.
                var direction = pfvType.Equals("Horizontal") ? instance.HandOrientation : instance.HandOrientation.CrossProduct(instance.FacingOrientation).Negate();
                var locPoint = (LocationPoint)instance.Location;
                // Offsets the placement point, converted to millimetres, by half the void length
                // along the axis. For example, point (1000, 2000, 3000), direction (1, 0, 0) and
                // length 300 give (1150, 2000, 3000).
                var position = locPoint.Point.ToMillimeters() + direction * (size.LengthMm / 2);

                // `Location` keeps the raw placement point in Revit internal units without the
                // half-length shift, while `LocationMm` holds the shifted millimetre point.
                // `CreateProvisionMepObject` relies on `Location` being in internal units.
                var pfv = new BelviLix.Plugins.Models.Provision.ProvisionForVoid
                {
                    UniqueId = instance.UniqueId,
                    Type = pfvType,
                    Owner = instance.GetProvisionForVoidOwner(out _),
                    Status = instance.GetProvisionForVoidStatus(out _),
                    LevelName = revitUiDoc.Document.GetElement(instance.LevelId).Name,
                    Location = new ProvisionXYZ(locPoint.Point.X, locPoint.Point.Y, locPoint.Point.Z),
                    LocationMm = new ProvisionXYZ(position.X, position.Y, position.Z, OneDecimal),
                    Direction = new ProvisionXYZ(direction.X, direction.Y, direction.Z, FiveDecimals),
                    Automatic = automatic,
                    FireRating = instance.GetFireRating(out _),
                    Size = size,
                    ProductStatus = instance.GetMcInstanceObjectVariable2(out _)
                };

                // This fills both element lists and angles. On a failure the void keeps neither
                // list, as a void without related elements.
                ReadRelatedElements(instance, ref pfv);

                provisionForVoids.Add(pfv);
            }

            return provisionForVoids;
        }

        public void AddMepElements(Document revitDoc, List<string> mepElementIds, ref BelviLix.Plugins.Models.Provision.ProvisionForVoid pfv)
        {
            // Each ID is resolved in the supplied document. Elements for which
            // `CreateProvisionMepObject` returns null are left out.
            foreach (var elementId in mepElementIds)
            {
                var element = revitDoc.GetElement(elementId);
                var insulation = element.GetInsulation(revitDoc);
                var mepElement = CreateProvisionMepObject(element, insulation, pfv);
                if (mepElement != null) pfv.MepElements.Add(mepElement);
            }
        }

        public bool GetProvisionForVoidRelatedElementsIds(FamilyInstance familyInstance, out List<string> mepElementIds, out List<string> structuralElementIds)
        {
            // Both lists come from the instance's stored `PFVSource`.
            mepElementIds = familyInstance.GetPfvSourceSettings().Source.MepElems.ToList();
            structuralElementIds = familyInstance.GetPfvSourceSettings().Source.StrElems.ToList();

            // Returns true only when both lists are non-empty. The out lists are filled either
            // way.
            return mepElementIds.Any() && structuralElementIds.Any();
        }

        private bool ReadRelatedElements(FamilyInstance pfvInstance, ref BelviLix.Plugins.Models.Provision.ProvisionForVoid pfv)
        {
            try
            {
                if (!GetProvisionForVoidRelatedElementsIds(pfvInstance, out var mepElementIds, out var structuralElementIds))
                    return false;

                // The document for all MEP IDs is chosen from the first ID alone. If the host
                // document lacks that element, the first linked document that `GetLinkedDocuments`
                // returns for it is used for every MEP ID. The structural IDs are resolved the
                // same way below.
                var mepDoc = revitUiDoc.Document;
                var mepElement = mepDoc.GetElement(mepElementIds.First());
                if (mepElement == null)
                    mepDoc = revitUiApp.GetLinkedDocuments(mepElementIds.First()).FirstOrDefault();
                AddMepElements(mepDoc, mepElementIds, ref pfv);

                var structureDoc = revitUiDoc.Document;
                var structuralElement = structureDoc.GetElement(structuralElementIds.First());
                if (structuralElement == null)
                    structureDoc = revitUiApp.GetLinkedDocuments(structuralElementIds.First()).FirstOrDefault();
                // Each structural result is added as returned by
                // `CreateProvisionStructuralObject`.
                foreach (var structuralId in structuralElementIds)
                    pfv.StructuralElements.Add(CreateProvisionStructuralObject(structureDoc, structuralId, pfv));

                // This runs last because it iterates the MEP elements already added to `pfv`.
                AddMepElementsAngleInformation(mepDoc, structureDoc, structuralElementIds, ref pfv);

                return true;
            }
            catch
            {
                pfv.MepElements.Clear();
                pfv.StructuralElements.Clear();
                return false;
            }
        }

        private void AddMepElementsAngleInformation(Document mepDoc, Document structureDoc, List<string> structuralElementIds, ref BelviLix.Plugins.Models.Provision.ProvisionForVoid pfv)
        {
            // Any exception ends the loop without reporting it. Elements already processed keep
            // their angle, and the rest keep whatever value they had.
            try
            {
                // The reference axis is taken from the first structural element only, and only
                // when its location is a straight line.
                Line structurePfvLine = null;
                var structureElement = structureDoc.GetElement(structuralElementIds.First());
                if (structureElement != null)
                {
                    var locationCurve = structureElement.Location as LocationCurve;
                    structurePfvLine = locationCurve?.Curve as Line;
                }
                foreach (var mepPfvElement in pfv.MepElements)
                {
                    var mepPfvElementInstance = mepDoc.GetElement(mepPfvElement.UniqueId);
                    if (mepPfvElementInstance == null)
                        continue;

                    double angle;
                    // Curve-based MEP elements use the angle between their line direction and the
                    // structure's axis. Non-line curves are skipped. Point-based elements use
                    // their placement rotation instead.
                    if (mepPfvElementInstance.Location is LocationCurve locationCurve)
                    {
                        if (!(locationCurve.Curve is Line mepElementLine))
                            continue;

                        angle = mepElementLine.Direction.AngleTo(structurePfvLine?.Direction);
                    }
                    else
                    {
                        var locationPoint = mepPfvElementInstance.Location as LocationPoint;
                        if (locationPoint == null)
                            continue;
                        angle = locationPoint.Rotation;
                    }

                    // Converts radians to degrees modulo 180, then folds values above 90 so the
                    // angle between the two axes ignores direction. For example, 2.618 rad → 150°
                    // → 30°, and 200° → 20°.
                    var angleDegrees = angle / Math.PI * 180 % 180;
                    angleDegrees = angleDegrees <= 90 ? angleDegrees : 180 - angleDegrees;

                    mepPfvElement.AngleDeg = double.Parse(angleDegrees.ToString(OneDecimal));
                }
            }
            catch
            {
            }
        }

        private StructuralElement CreateProvisionStructuralObject(Document revitDoc, string elementId, BelviLix.Plugins.Models.Provision.ProvisionForVoid pfv)
        {
            // The type is looked up in the same document as the element. Without an `ElementType`,
            // the result is null.
            var element = revitDoc.GetElement(elementId);
            if (revitDoc.GetElement(element.GetTypeId()) is not ElementType type)
                return null;

            string materialName = string.Empty;
            string materialCategory = string.Empty;
            string materialClass = string.Empty;
            double materialDensity = 0;

            var materialId = type.GetStructuralMaterialElementId(out _);
            // Material fields stay as empty strings and density stays 0 unless the type has a
            // structural material with a positive ID. Density also needs a valid structural asset.
            if (materialId.ElementIdValue() > 0)
            {
                var materialElement = revitDoc.GetElement(materialId);
                materialName = materialElement.Name;

                if (materialElement is Material material)
                {
                    materialCategory = material.MaterialCategory;
                    materialClass = material.MaterialClass;

                    var assetId = material.StructuralAssetId;
                    if (assetId != ElementId.InvalidElementId && revitDoc.GetElement(assetId) is PropertySetElement asset)
                    {
                        StructuralAsset sa = asset.GetStructuralAsset();
                        materialDensity = sa.Density.ToKgm3();
                    }
                }
            }

            // `Interface` and `FireRating` are copied from the void, not read from the element.
            return new StructuralElement
            {
                UniqueId = elementId,
                Interface = pfv.Interface,
                Name = type.Name,
                MaterialName = materialName,
                MaterialCategory = materialCategory,
                MaterialClass = materialClass,
                FireRating = pfv.FireRating,
                StructuralAsset = new ProvisionStructuralAsset { DensityKgM3 = materialDensity }
            };
        }

        /// <summary>
        /// Returns null on any failure. The type is looked up in the document that owns the
        /// element, which may be a linked one.
        /// </summary>
        private MepElement CreateProvisionMepObject(Element instance, InsulationLiningBase insulation, BelviLix.Plugins.Models.Provision.ProvisionForVoid pfv)
        {
            try
            {
                if (instance.Document.GetElement(instance.GetTypeId()) is not ElementType type)
                    return null;

                XYZ measuredPoint = null;
                ProvisionXYZ measuredPointMm = null;
                Line pfvLine = null;
                if (instance.Location is LocationCurve locationCurve)
                {
                    if (locationCurve.Curve is Line line)
                        pfvLine = line;
                }

                // Builds a plane normal to the void axis through the void's far end: the
                // internal-unit location plus half the length, converted from millimetres. It then
                // intersects the MEP centreline with that plane. For example, with length 300 mm,
                // the plane sits 150 mm along the axis from `Location`. When any input is missing
                // or no intersection is returned, both location fields stay null.
                if (pfvLine != null && pfv.Location != null && pfv.Direction != null)
                {
                    var pfvDirection = new XYZ(pfv.Direction.X, pfv.Direction.Y, pfv.Direction.Z);
                    var halfLength = (pfv.Size.LengthMm).ToRevitUnits(UnitTypeId.Millimeters) / 2;
                    var pfvPoint = new XYZ(pfv.Location.X, pfv.Location.Y, pfv.Location.Z) + pfvDirection * halfLength;
                    var pfvPlane = Plane.CreateByNormalAndOrigin(pfvDirection, pfvPoint);

                    measuredPoint = pfvPlane.Intersect(pfvLine);
                }

                if (measuredPoint != null)
                {
                    var measuredPointMM = measuredPoint.ToMillimeters();
                    measuredPointMm = new ProvisionXYZ(measuredPointMM.X, measuredPointMM.Y, measuredPointMM.Z, OneDecimal);
                }

                // The category comes from the type's category ID value and is exported as the enum
                // name.
                var category = (BuiltInCategory)type.CategoryIdValue();
                var mepElement = new MepElement
                {
                    Interface = pfv.Interface,
                    Location = measuredPoint != null ? new ProvisionXYZ(measuredPoint.X, measuredPoint.Y, measuredPoint.Z) : null,
                    LocationMm = measuredPointMm,
                    Direction = pfvLine != null ? new ProvisionXYZ(pfvLine.Direction.X, pfvLine.Direction.Y, pfvLine.Direction.Z, FiveDecimals) : null,
                    UniqueId = instance.UniqueId,
                    Id = instance.Id.ElementIdValue(),
                    Category = category.ToString(),
                    Description = type.GetModelDescription(out _),
                    MaterialCode = type.GetMcMaterialCode(out _),
                    Size = CreateProvisionMepSizeObject(instance, pfv.Interface),
                    Insulation = CreateProvisionMepInsulationObject(insulation, pfv),
                    Wires = CreateProvisionMepWiresObject(category, instance)
                };

                return mepElement;
            }
            catch
            {
                return null;
            }
        }

        private List<MepWire> CreateProvisionMepWiresObject(BuiltInCategory category, Element instance)
        {
            // Only cable trays carry wires. Any other category, or a failed cable read, yields
            // null rather than an empty list.
            if ((long)category.Value() != (long)BuiltInCategoryEx.CableTrays)
                return null;

            var cable = instance.GetMcCables(out var success);
            if (!success)
                return null;

            var provisionMepWires = new List<MepWire>();
            // Each CRLF-separated line is split on "x". Integer parts multiply into `extent`, and
            // the other parts rejoin with "x" to form the wire name. For example, "NYYx4x1.5"
            // gives extent 4 and name "NYYx1.5", and "3x2xNYY" gives extent 6 and name "NYY".
            var tmpWires = cable.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var tmpWire in tmpWires)
            {
                var extent = 1;
                var name = string.Empty;
                var wire = tmpWire.Split(new[] { "x" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var tmpStr in wire)
                {
                    if (int.TryParse(tmpStr, out var value))
                        extent *= value;
                    else
                        name += $"{tmpStr}x";
                }
                name = name.TrimEnd('x');

                // Wire elements are collected from the active document for every line. The first
                // one whose name matches case-insensitively is used, and lines with no match are
                // skipped.
                var wireElems = Extensions.GetElements(revitUiDoc, (BuiltInCategory)BuiltInCategoryEx.Wires);
                var wireElem = wireElems.FirstOrDefault(elem => elem.Name.ToLower().Equals(name.ToLower()));
                if (wireElem == null)
                    continue;

                var wireElemTypeId = wireElem.GetTypeId();
                if (revitUiDoc.Document.GetElement(wireElemTypeId) is not ElementType wireElemType)
                    continue;

                // A wire is added only when its type has both "MC Width" and "MC Height". Both are
                // converted to millimetres.
                if (wireElemType.Parameters.GetValue("MC Width", out double width) && wireElemType.Parameters.GetValue("MC Height", out double height))
                    provisionMepWires.Add(new MepWire(extent, name, width.ToMm(), height.ToMm()));
            }

            return provisionMepWires;
        }

        private MepInsulation CreateProvisionMepInsulationObject(InsulationLiningBase instance, BelviLix.Plugins.Models.Provision.ProvisionForVoid pfv)
        {
            if (instance == null)
                return null;

            // The insulation type is resolved in the active document.
            if (revitUiDoc.Document.GetElement(instance.GetTypeId()) is not ElementType type)
                return null;

            var thickness = 0.0;
            if (instance.IsDuctInsulationCategory())
                thickness = double.Parse(instance.GetDuctInsulationThickness(out _).ToString(OneDecimal));

            // Thickness stays 0 unless the category is duct or pipe insulation. The pipe check
            // runs second, so it wins if both apply.
            if (instance.IsPipeInsulationCategory())
                thickness = double.Parse(instance.GetPipeInsulationThickness(out _).ToString(OneDecimal));

            return new MepInsulation
            {
                UniqueId = instance.UniqueId,
                Interface = pfv.Interface,
                Code = type.Name,
                Description = type.GetModelDescription(out _),
                NationalCode = type.GetMcInsulationNationalCode(out _),
                MaterialCode = type.GetMcInsulationMaterialCode(out _),
                CoatingMaterialCode = type.GetMcCoatingMaterialCode(out _),
                ThicknessMm = thickness
            };
        }

        private ProvisionMepSize CreateProvisionMepSizeObject(Element element, ProvisionInterface pfvInterface)
        {
            var diameter = element.GetMepDiameter(out var success);
            // A successful read with a positive diameter marks the element as round, and its size
            // includes inner and outer diameters. Otherwise width and height are read, each
            // rounded to one decimal.
            if (success && diameter > 0)
            {
                var innerDiameter = double.Parse(element.GetMepInnerDiameter(out _).ToString(OneDecimal));
                var outerDiameter = double.Parse(element.GetMepOuterDiameter(out _).ToString(OneDecimal));

                return new ProvisionMepSize
                {
                    Interface = pfvInterface,
                    InnerDiameterMm = innerDiameter,
                    OuterDiameterMm = outerDiameter,
                    DiameterMm = double.Parse(diameter.ToString(OneDecimal))
                };
            }

            return new ProvisionMepSize
            {
                WidthMm = double.Parse(element.GetMepWidth(out _).ToString(OneDecimal)),
                HeightMm = double.Parse(element.GetMepHeight(out _).ToString(OneDecimal))
            };
        }
    }
}
