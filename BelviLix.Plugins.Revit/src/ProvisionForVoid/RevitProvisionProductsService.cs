/*
 * Places product family instances at existing provision-for-void instances in the Revit document.
 * AddProducts does all of this inside one transaction group. It loads families and internal
 * parameters up front, then handles each MEP or reservation product that has a matching provision.
 * For each one it picks a family by product shape, adds a type, computes a location from the
 * provision's orientation and the product length, and creates the instance. The provision is then
 * either deleted or resized, linked, marked and locked, and its JSON is saved on the new instance.
 * CurrentProduct and FamilyName are set per product before creation, and the overridden parameter
 * setters read them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Provision;
using Newtonsoft.Json;

namespace BelviLix.Plugins.Revit.ProvisionForVoid
{
    /// <summary>
    /// Service for adding products to provisions for void (w/ places).
    /// </summary>
    public sealed class RevitProvisionProductsService : RevitProductServiceBase
    {
        /// <summary>
        /// Suffix added to a provision's UniqueId after its instance is deleted, so the JSON saved
        /// on the new product carries a marked id instead of the id of an element that no longer
        /// exists.
        /// </summary>
        public const string UniqueIdDeleted = "-Element-Deleted";

        public RevitProvisionProductsService(
            UIApplication uiApp, ProvisionProducts products, List<string> deleteProvisions) : base(uiApp)
        {
            ProvisionProducts = products;
            DeleteProvisions = deleteProvisions;
        }

        /// <summary>
        /// UniqueIds of provisions to delete once their product is placed; provisions in this list
        /// skip resizing, relation, status and locking.
        /// </summary>
        public List<string> DeleteProvisions { get; set; }
        public ProvisionProducts ProvisionProducts { get; set; }
        /// <summary>
        /// Product being placed in the current loop pass; SetFamilyInstanceParams and
        /// GenerateParamsList read its size and parameters, so it must be set before
        /// CreateFamilyInstance.
        /// </summary>
        public ProvisionProduct CurrentProduct { get; set; }

        /// <summary>
        /// Returns true only when the loop finishes with at least one product placed. Any
        /// exception, including "No products installed.", sets errorMessage and returns false.
        /// installedProducts maps each family name to a type name.
        /// </summary>
        public bool AddProducts(ProvisionForVoids provisions, string elementKey, out int installed,
            out Dictionary<string, string> installedProducts, out string errorMessage)
        {
            installed = 0;
            installedProducts = new Dictionary<string, string>();
            errorMessage = string.Empty;
            TransactionGroup group = null;

            try
            {
                // The per-step transactions opened below run inside this group. Assimilate merges
                // them into one undo step, and the catch rolls the group back on failure.
                using (group = new TransactionGroup(RevitDoc, "Insert provision products"))
                {
                    group.Start();
                    CreateFamiliesAndInternalParameters();

                    foreach (ProvisionProduct product in ProvisionProducts)
                    {
                        // Only MEP and reservation products are placed; other products are skipped
                        // and not counted.
                        if (!product.IsMepProduct && !product.IsReservationProduct)
                        {
                            continue;
                        }

                        CurrentProduct = product;
                        // First throws when no provision has the product's UniqueId, which aborts
                        // and rolls back the whole group rather than skipping the product.
                        BelviLix.Plugins.Models.Provision.ProvisionForVoid provision = provisions.First(pr => pr.UniqueId.Equals(product.UniqueId));
                        // Products whose provision element is missing or is not a family instance
                        // are skipped silently.
                        FamilyInstance provisionInstance = RevitDoc.GetElement(product.UniqueId) as FamilyInstance;

                        if (provisionInstance == null)
                        {
                            continue;
                        }
                        
                        string appFamily = GetAppFamily(product, out string appFamilyType);

                        // GetAppFamily returns empty strings when no shape flag matches, so
                        // products of an unknown shape are skipped here.
                        if (string.IsNullOrEmpty(appFamily) || string.IsNullOrEmpty(appFamilyType))
                        {
                            continue;
                        }

                        string containedTypeName = string.Empty;

                        // In shared-parameter mode each product gets its own family, named system
                        // name plus family specifier and loaded from the app family file, with a
                        // type named by the system name. Otherwise the app family type names a
                        // family already loaded by CreateFamiliesAndInternalParameters, and the
                        // type is named by the product code.
                        if (ProvisionProducts.UseSharedParams())
                        {
                            SetFamilyName(product.ProductSystemName + product.FamilySpecifier);
                            _ = LoadFamily(appFamily, FamilyName)
                                ?? throw new Exception($"Family {FamilyName} load failed.");
                            containedTypeName = product.ProductSystemName;
                        }
                        else
                        {
                            SetFamilyName(appFamilyType);
                            containedTypeName = product.ProductCode;
                        }

                        if (string.IsNullOrEmpty(containedTypeName))
                        {
                            throw new ArgumentException("Incorrect product name. Family type can't be created.");
                        }

                        AddFamilySymbol(FamilyName, containedTypeName);

                        Level level = RevitDoc.GetElement(provisionInstance.LevelId) as Level;
                        // The elevation is treated as millimetres: it is converted to Revit
                        // internal units below and becomes the Z of the product location.
                        double elevation = provisionInstance.GetElevation(out bool read);

                        if (!read)
                        {
                            throw new Exception("Provision elevation read failed.");
                        }

                        elevation = elevation.ToRevitUnits(UnitTypeId.Millimeters);
                        XYZ handDirection = new();
                        XYZ facingDirection = new();

                        // Horizontal provisions keep the hand orientation and use hand × facing as
                        // the facing direction. Vertical provisions use the negated hand × facing
                        // as the hand direction and the negated facing orientation as the facing
                        // direction. A provision that is neither keeps both as zero vectors, so
                        // both offsets below have no effect.
                        if (provision.IsHorizontal())
                        {
                            handDirection = provisionInstance.HandOrientation;
                            facingDirection = provisionInstance.HandOrientation
                                .CrossProduct(provisionInstance.FacingOrientation);
                        }
                        else if (provision.IsVertical())
                        {
                            handDirection = provisionInstance.HandOrientation
                                .CrossProduct(provisionInstance.FacingOrientation).Negate();
                            facingDirection = provisionInstance.FacingOrientation.Negate();
                        }

                        // Shifts the insertion point half the product length along the hand
                        // direction; for example, a 600 mm product moves 300 mm, converted to
                        // internal units.
                        double handOffset =
                            product.Size.LengthMm.ToRevitUnits(UnitTypeId.Millimeters) / 2;
                        double zOffset = 0;

                        // Rectangular products in horizontal provisions also move along the facing
                        // direction by the negated Z difference between the provision and its
                        // first MEP element. For example, provision Z 10 and MEP Z 9.5 give an
                        // offset of -0.5. First throws if the provision has no MEP elements.
                        if (product.IsValidRectangular && provision.IsHorizontal())
                        {
                            zOffset = (provision.Location.Z - provision.MepElements
                                .First().Location.Z) * -1;
                        }

                        // X and Y come from the provision location, but Z comes from the converted
                        // elevation, not from Location.Z.
                        XYZ productLocation =
                            new XYZ(provision.Location.X, provision.Location.Y, elevation) +
                            (handDirection * handOffset) +
                            (facingDirection * zOffset);

                        RevitFamilyInstanceLocation familyLocation = new(
                            productLocation, provisionInstance.FacingOrientation,
                            handDirection, facingDirection);

                        // read is reused here to hold the creation result.
                        read = CreateFamilyInstance(
                            familyLocation, level, out List<ElementId> productConnectors,
                            out ElementId productInstance, out string errors, FamilyName, containedTypeName);

                        if (!read)
                        {
                            throw new Exception("Revit family instance creation failed.");
                        }

                        // A deleted provision's id is suffixed before
                        // SaveProvisionMetaDataToProduct serializes it; provisions that are kept
                        // are resized, linked, marked and locked instead.
                        if (DeleteProvisions.Contains(provision.UniqueId))
                        {
                            DeleteProvisionForVoidInstance(provision.UniqueId);
                            provision.UniqueId += UniqueIdDeleted;
                        }
                        else
                        {
                            SetProvisionSize(provisionInstance, provision, product);
                            SetProvisionProductRelation(provisionInstance, product);
                            SetProvisionProductStatus(provisionInstance, product);
                            LockProvision(provisionInstance, product);
                        }

                        // Runs for both deleted and kept provisions, each in its own transaction,
                        // and errors inside it are swallowed, so a failed save still counts as
                        // installed.
                        SaveProvisionMetaDataToProduct(provision, elementKey);
                        installed++;
                        // One entry per family: the type of its last product.
                        installedProducts[FamilyName] = containedTypeName;
                    }

                    // Merges the per-product transactions before the zero-count check, so a run
                    // that placed nothing still reaches the catch with "No products installed."
                    group.Assimilate();

                    if (installed == 0)
                    {
                        throw new Exception("No products installed.");
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;

                // These checks keep RollBack from being called on a group that never started,
                // already ended or is no longer valid.
                if (group != null && group.IsValidObject && group.HasStarted())
                {
                    group.RollBack();
                }

                return false;
            }
        }

        /// <summary>
        /// Set the instances masurements got from the json file provided parameters.
        /// </summary>
        public override void SetFamilyInstanceParams()
        {
            // All size values are written in millimetres. The first matching shape flag decides
            // which size parameters are written: legacy rectangles use single inner and outer
            // heights, newer ones use top and bottom heights. A product with no valid shape gets
            // only Length and no product data.
            ForgeTypeId ft = UnitTypeId.Millimeters;
            FamilyInstance familyInstance = FamilyInstances.First();

            if (familyInstance == null)
                throw new NullReferenceException("Family instance is null.");

            if (CurrentProduct == null)
                throw new NullReferenceException("Provision product is null.");

            if (CurrentProduct.Size == null)
                throw new NullReferenceException("Provision product size is null.");

            ProvisionProduct current = CurrentProduct;
            ProvisionProductSize size = current.Size;

            familyInstance.SetNamedParameter("Length", size.LengthMm, ft);

            if (CurrentProduct.IsValidCircular)
            {
                familyInstance.SetNamedParameter("DiameterInner", size.DiameterInnerMm, ft);
                familyInstance.SetNamedParameter("DiameterOuter", size.DiameterOuterMm, ft);
            }
            else if (CurrentProduct.IsValidCircularRes)
            {
                familyInstance.SetNamedParameter("DiameterOuter", size.DiameterOuterMm, ft);
            }
            else if (CurrentProduct.IsValidRectangular)
            {
                familyInstance.SetNamedParameter("HeightInnerTop", size.HeightInnerTopMm, ft);
                familyInstance.SetNamedParameter("HeightInnerBottom", size.HeightInnerBottomMm, ft);
                familyInstance.SetNamedParameter("WidthInner", size.WidthInnerMm, ft);
                familyInstance.SetNamedParameter("HeightOuterTop", size.HeightOuterTopMm, ft);
                familyInstance.SetNamedParameter("HeightOuterBottom", size.HeightOuterBottomMm, ft);
                familyInstance.SetNamedParameter("WidthOuter", size.WidthOuterMm, ft);
            }
            else if (CurrentProduct.IsValidRectangularLegacy)
            {
                familyInstance.SetNamedParameter("HeightInner", size.HeightInnerMm, ft);
                familyInstance.SetNamedParameter("WidthInner", size.WidthInnerMm, ft);
                familyInstance.SetNamedParameter("HeightOuter", size.HeightOuterMm, ft);
                familyInstance.SetNamedParameter("WidthOuter", size.WidthOuterMm, ft);
            }
            else if (CurrentProduct.IsValidRectangularRes)
            {
                familyInstance.SetNamedParameter("HeightOuterTop", size.HeightOuterTopMm, ft);
                familyInstance.SetNamedParameter("HeightOuterBottom", size.HeightOuterBottomMm, ft);
                familyInstance.SetNamedParameter("WidthOuter", size.WidthOuterMm, ft);
            }
            else if (CurrentProduct.IsValidRectangularResLegacy)
            {
                familyInstance.SetNamedParameter("HeightOuter", size.HeightOuterMm, ft);
                familyInstance.SetNamedParameter("WidthOuter", size.WidthOuterMm, ft);
            }
            else if (CurrentProduct.IsValidRectangularCircular)
            {
                familyInstance.SetNamedParameter("HeightOuter", size.HeightOuterMm, ft);
                familyInstance.SetNamedParameter("HeightOuterTop", size.HeightOuterTopMm, ft);
                familyInstance.SetNamedParameter("HeightOuterBottom", size.HeightOuterBottomMm, ft);
                familyInstance.SetNamedParameter("WidthOuter", size.WidthOuterMm, ft);
                familyInstance.SetNamedParameter("DiameterInner", size.DiameterInnerMm, ft);
            }
            else
            {
                return;
            }

            // In shared-parameter mode product data is written by SetFamilyParams from the
            // product's GUID parameters, so the six internal parameters are written only in
            // non-shared mode.
            if (ProvisionProducts.UseSharedParams())
            {
                return;
            }

            if (ProvisionProducts.ParameterNames == null)
            {
                throw new NullReferenceException("Provision product parameter names are null.");
            }

            Dictionary<string, string> names = ProvisionProducts.ParameterNames;
            // ParameterNames must hold all six keys; a missing key throws KeyNotFoundException out
            // of this method.
            familyInstance.SetNamedParameter(names["ProductCode"], current.ProductCode);
            familyInstance.SetNamedParameter(names["ProductDetail"], current.ProductDetail);
            familyInstance.SetNamedParameter(names["VolumeL"], current.VolumeL, UnitTypeId.Liters);
            familyInstance.SetNamedParameter(names["LengthM"], current.LengthM, UnitTypeId.Meters);
            familyInstance.SetNamedParameter(names["AreaSqM"], current.AreaSqM, UnitTypeId.SquareMeters);
            familyInstance.SetNamedParameter(names["Amount"], current.Amount);
        }

        /// <summary>
        /// Set the family parameters got from the json file provided parameters.
        /// </summary>
        public override void SetFamilyParams()
        {
            // Runs only in shared-parameter mode. It opens the family of FamilyName for editing,
            // writes the product's GUID-keyed parameters to the type named after the family's
            // first symbol, and loads the edited family back into the project.
            if (!ProvisionProducts.UseSharedParams())
            {
                return;
            }

            Transaction transaction = null;

            try
            {
                FamilySymbol symbol = GetFamilySymbols(FamilyName).First();
                string typeName = symbol.Name;
                FamilySymbol typeSymbol = GetFamilySymbol(FamilyName, typeName);
                Document familyDoc = RevitUiDoc.Document.EditFamily(typeSymbol.Family);
                List<Autodesk.Revit.DB.FamilyType> types = familyDoc.GetFamilyTypes();

                using (transaction = new Transaction(familyDoc, "Set parameters for family " + FamilyName))
                {
                    transaction.Start();
                    SetAdditionalParameters(familyDoc, types, typeName, GenerateParamsList());
                    transaction.Commit();
                }

                // Edits made in the family document reach the project only when it is loaded back
                // with FamilyLoadOptions. The family document is then closed without saving.
                familyDoc.LoadFamily(RevitUiDoc.Document, new FamilyLoadOptions());
                familyDoc.Close(false);
            }
            catch (Exception ex)
            {
                // Failures are shown in a message box and not rethrown, so placement carries on
                // without these parameters.
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                {
                    transaction.RollBack();
                }

                MessageBox.Show("Setting of family parameters failed. " + ex.Message,
                    CustomerSpecificData.ApplicationNameAndVersion, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Family system set has not been specified for the provisions.
        /// </summary>
        public override void SetFamilyInstanceSystems()
        {
        }

        /// <summary>
        /// Maps the product's shape to the first FamilyInfo of the matching type and returns its
        /// file path, with its Name as familyName. Flags are checked in order, and standard and
        /// legacy rectangles share the same family types. With no matching flag both results stay
        /// empty, and if no FamilyInfo has the needed type, First throws.
        /// </summary>
        private string GetAppFamily(ProvisionProduct product, out string familyName)
        {
            familyName = string.Empty;
            FamilyInfo familyInfo = new() { FilePath = string.Empty, Name = string.Empty };

            if (product.IsValidCircular)
            {
                familyInfo = ProvisionProducts.FamilyInfo.First(fi => fi.Type == BelviLix.Plugins.Models.Provision.FamilyType.Cin);
            }
            else if (product.IsValidCircularRes)
            {
                familyInfo = ProvisionProducts.FamilyInfo.First(fi => fi.Type == BelviLix.Plugins.Models.Provision.FamilyType.Cout);
            }
            else if (product.IsValidRectangular || product.IsValidRectangularLegacy)
            {
                familyInfo = ProvisionProducts.FamilyInfo.First(fi => fi.Type == BelviLix.Plugins.Models.Provision.FamilyType.Rin);
            }
            else if (product.IsValidRectangularRes || product.IsValidRectangularResLegacy)
            {
                familyInfo = ProvisionProducts.FamilyInfo.First(fi => fi.Type == BelviLix.Plugins.Models.Provision.FamilyType.Rout);
            }
            else if (product.IsValidRectangularCircular)
            {
                familyInfo = ProvisionProducts.FamilyInfo.First(fi => fi.Type == BelviLix.Plugins.Models.Provision.FamilyType.Rcin);
            }

            familyName = familyInfo.Name;
            return familyInfo.FilePath;
        }

        /// <summary>
        /// Locks only when the product asks for it; a failure rolls back this transaction and is
        /// swallowed, leaving the provision unlocked.
        /// </summary>
        private void LockProvision(FamilyInstance provision, ProvisionProduct product)
        {
            if (!product.LockProvision)
            {
                return;
            }

            Transaction transaction = null;

            try
            {
                using (transaction = new Transaction(RevitDoc, "Lock provision"))
                {
                    transaction.Start();
                    provision.SetMcInstanceProvisionLocked(true);
                    transaction.Commit();
                }
            }
            catch (Exception)
            {
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                {
                    transaction.RollBack();
                }
            }
        }

        /// <summary>
        /// Keeps only parameters whose Id parses as a GUID and whose Value is not empty, then makes
        /// each one a shared instance or type parameter according to its Instance flag. Any
        /// exception, such as a null Parameters list, yields an empty list.
        /// </summary>
        private List<KeyValueItem> GenerateParamsList()
        {
            List<KeyValueItem> sharedParams;

            try
            {
                sharedParams = CurrentProduct.Parameters.Where(param =>
                        Guid.TryParse(param.Id, out _) && !string.IsNullOrEmpty(param.Value))
                        .Select(param => param.Instance 
                            ? KeyValueItem.SharedInstanceParam(param.Id, param.Value) 
                            : KeyValueItem.SharedTypeParam(param.Id, param.Value)).ToList();
            }
            catch
            {
                sharedParams = new List<KeyValueItem>();
            }

            return sharedParams;
        }

        /// <summary>
        /// Loads every FamilyInfo family once before the product loop, throwing if any load returns
        /// null. It then adds six internal parameters, named through ParameterNames, to each family
        /// in Families: code and detail as text, plus volume, length, area and an integer amount.
        /// Shared-parameter mode skips all of this.
        /// </summary>
        private void CreateFamiliesAndInternalParameters()
        {
            if (ProvisionProducts.UseSharedParams())
            {
                return;
            }

            foreach (FamilyInfo info in ProvisionProducts.FamilyInfo)
            {
                _ = LoadFamily(info.FilePath, info.Name) 
                    ?? throw new Exception($"Family {info.Name} load failed."); 
            }

            List<RevitParameterSet> sets = (from string family in Families select new RevitParameterSet
                { Family = RevitUiDoc.GetFamilyWithName(family) }).ToList();

            foreach (RevitParameterSet set in sets)
            {
                set.Parameters = new List<RevitParameter>();

                RevitParameter parameter = new()
                {
                    Name = ProvisionProducts.ParameterNames["ProductCode"],
                    Group = "PG_TEXT",
                    Type = "Text"
                };

                set.Parameters.Add(parameter);

                parameter = new RevitParameter
                {
                    Name = ProvisionProducts.ParameterNames["ProductDetail"],
                    Group = "PG_TEXT",
                    Type = "Text"
                };

                set.Parameters.Add(parameter);

                parameter = new RevitParameter
                {
                    Name = ProvisionProducts.ParameterNames["VolumeL"],
                    Group = "PG_GENERAL",
                    Type = "Volume"
                };

                set.Parameters.Add(parameter);

                parameter = new RevitParameter
                {
                    Name = ProvisionProducts.ParameterNames["LengthM"],
                    Group = "PG_GENERAL",
                    Type = "Length"
                };

                set.Parameters.Add(parameter);

                parameter = new RevitParameter
                {
                    Name = ProvisionProducts.ParameterNames["AreaSqM"],
                    Group = "PG_GENERAL",
                    Type = "Area"
                };

                set.Parameters.Add(parameter);

                parameter = new RevitParameter
                {
                    Name = ProvisionProducts.ParameterNames["Amount"],
                    Group = "PG_GENERAL",
                    Type = "Integer"
                };

                set.Parameters.Add(parameter);
            }

            AddFamilyParams(sets);
        }

        /// <summary>
        /// Marks the provision with the Magi interface, serializes it with Newtonsoft.Json and
        /// stores the JSON under elementKey on the first entry of FamilyInstances. Errors roll back
        /// and are swallowed.
        /// </summary>
        private void SaveProvisionMetaDataToProduct(BelviLix.Plugins.Models.Provision.ProvisionForVoid provision, string elementKey)
        {
            Transaction transaction = null;

            try
            {
                provision.SetInterface(ProvisionInterface.Magi);
                string provisionData = JsonConvert.SerializeObject(provision);

                using (transaction = new Transaction(RevitDoc, "Set element data"))
                {
                    transaction.Start();
                    FamilyInstances.First().SetMetaData(elementKey, provisionData);
                    transaction.Commit();
                }
            }
            catch
            {
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                {
                    transaction.RollBack();
                }
            }
        }

        [SuppressMessage("Style", "IDE0010:Add missing cases",
            Justification = "Cases not required.")]
        [SuppressMessage("Minor Code Smell", "S1066:Collapsible \"if\" statements should be merged",
            Justification = "Needed as is.")]
        private void SetProvisionSize(FamilyInstance instance, BelviLix.Plugins.Models.Provision.ProvisionForVoid provision, ProvisionProduct product)
        {
            // Resizes only when the product asks for it. The provision model's Size is updated
            // too, so the JSON saved afterwards carries the new size.
            if (!product.AdjustSize)
            {
                return;
            }

            Transaction transaction = null;

            try
            {
                using (transaction = new Transaction(RevitDoc, "Provision for void size adjustment"))
                {
                    transaction.Start();

                    // Circular products set the radius to half the outer diameter; for example,
                    // 200 mm outer gives 100 mm. Split-height rectangles use top plus bottom as
                    // the height, for example 150 + 100 = 250 mm, while legacy rectangles use the
                    // single outer height.
                    if (product.IsValidCircular || product.IsValidCircularRes)
                    {
                        instance.SetMcInstanceRadius(product.Size.DiameterOuterMm / 2);
                        provision.Size.DiameterMm = product.Size.DiameterOuterMm;
                    }
                    else if (product.IsValidRectangular || product.IsValidRectangularRes ||
                             product.IsValidRectangularCircular)
                    {
                        instance.SetMcInstanceWidth(product.Size.WidthOuterMm);
                        instance.SetMcInstanceHeight(product.Size.HeightOuterTopMm + product.Size.HeightOuterBottomMm);
                        provision.Size.WidthMm = product.Size.WidthOuterMm;
                        provision.Size.HeightMm = product.Size.HeightOuterTopMm + product.Size.HeightOuterBottomMm;
                    }
                    else if (product.IsValidRectangularLegacy || product.IsValidRectangularResLegacy)
                    {
                        instance.SetMcInstanceWidth(product.Size.WidthOuterMm);
                        instance.SetMcInstanceHeight(product.Size.HeightOuterMm);
                        provision.Size.WidthMm = product.Size.WidthOuterMm;
                        provision.Size.HeightMm = product.Size.HeightOuterMm;
                    }

                    transaction.Commit();
                }
            }
            catch
            {
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                {
                    transaction.RollBack();
                }
            }
        }

        /// <summary>
        /// Links the provision to the product through object variable 1, using the same name as the
        /// type name chosen in AddProducts: the system name in shared mode, the product code
        /// otherwise.
        /// </summary>
        private void SetProvisionProductRelation(FamilyInstance instance, ProvisionProduct product)
        {
            Transaction transaction = null;

            try
            {
                using (transaction = new Transaction(RevitDoc, "Set provision product relation"))
                {
                    transaction.Start();
                    instance.SetMcInstanceObjectVariable1(ProvisionProducts.UseSharedParams()
                        ? product.ProductSystemName
                        : product.ProductCode);
                    transaction.Commit();
                }
            }
            catch
            {
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                {
                    transaction.RollBack();
                }
            }
        }

        private void SetProvisionProductStatus(FamilyInstance instance, ProvisionProduct product)
        {
            // A null status or a status code below 1 leaves the provision's object variable 2
            // unchanged.
            if (product.Status == null || product.Status.Code < 1)
            {
                return;
            }

            Transaction transaction = null;

            try
            {
                using (transaction = new Transaction(RevitDoc, "Set provision product status"))
                {
                    transaction.Start();
                    instance.SetMcInstanceObjectVariable2(product.Status.ToString());
                    transaction.Commit();
                }
            }
            catch
            {
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                {
                    transaction.RollBack();
                }
            }
        }
        
        /// <summary>
        /// Deletes the provision instance in its own transaction. Errors roll back and are
        /// swallowed, so AddProducts still suffixes the id even if the deletion failed.
        /// </summary>
        private void DeleteProvisionForVoidInstance(string provisionUniqueId)
        {
            Transaction transaction = null;

            try
            {
                using (transaction = new Transaction(RevitDoc, "Set element data"))
                {
                    transaction.Start();
                    RevitUtils.DeleteFamilyInstances(RevitUiDoc, new List<string> { provisionUniqueId });
                    transaction.Commit();
                }
            }
            catch
            {
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                {
                    transaction.RollBack();
                }
            }
        }
    }
}
