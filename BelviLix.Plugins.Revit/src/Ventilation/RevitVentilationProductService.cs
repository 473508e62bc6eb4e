/*
 * Creates and places Revit families for a ventilation air device and its variants, fills in family
 * and instance parameters, stores the product as serialized metadata on the family, and joins
 * placed connectors to mechanical systems. Both constructors copy the selected variant's or
 * instance's values into fields, and every later step reads those fields rather than the device.
 * AddProductWithVariants opens a transaction group and the shared transaction field, which the
 * progress-dialog callback CreateFamilyWithVariants uses and may roll back, before additional
 * parameters, symbol models and instances follow. AddProductWithExtraDevice creates one family,
 * loads a connection-node family from disk, places both per main instance and joins them with
 * RevitAssembly.Create. InstallBendSilencer replaces a duct bend with a placed silencer, asks the
 * user which way air flows and reconnects the ducts.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.ProgressView;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Revit.Properties;
using Newtonsoft.Json.Linq;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitAPI.Element;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using BelviLix.Plugins.Revit.Selections;

namespace BelviLix.Plugins.Revit.Ventilation
{
    /// <summary>
    /// Ventilation product service built on the inherited base, which supplies FamilyName,
    /// FamilyInstances, the documents and the family-creation helpers. The values captured at
    /// construction (variant, offset, flow, system, 2D symbol ids) drive every later step, so they
    /// describe one chosen variant or one recorded instance, never a mix.
    /// </summary>
    public class RevitVentilationProductService : RevitProductServiceBase
    {
        #region Public properties
        // Parameter names in families
        public const string AirflowParamName = "Flow";
        /// <summary>
        /// Family parameter names are looked up, and created when absent, in family documents, and
        /// ValidateWorkingPoint reads the same names back from placed instances, so a changed value
        /// stops older families from matching.
        /// </summary>
        public const string DpParamName = "Ventilation Pressure Drop";
        /// <summary>
        /// Text parameter added only when PlatformSettings reports IsRevitWithoutMc, carrying a
        /// formatted warning from Resources.FlowWarning.
        /// </summary>
        public const string FlowWarningName = "Flow WARNING";
        /// <summary>
        /// Text parameter tied to the description of power, water, data and sanitary connectors by
        /// AddDataConnectionDescriptionParam.
        /// </summary>
        public const string DataConnectorDesc = "Data Connector Description";
        #endregion

        #region Private variables
        /// <summary>
        /// Product whose variants are created, serialized and written as family metadata;
        /// StoreProductMetadata can append variants to its list from XML already stored on the
        /// family.
        /// </summary>
        private AirDevice device = null;
        /// <summary>
        /// 2D symbol ids passed unchanged into every CProductDataSettings built by this class.
        /// </summary>
        protected string symbolId = string.Empty;
        protected string airflowArrowSymbolId = string.Empty;
        /// <summary>
        /// Taken from the variant's Offset or the instance's Position.Z; applied to unconnected new
        /// instances and added to the Z of each placed connection node after millimetre conversion.
        /// </summary>
        protected float offset = 0;
        /// <summary>
        /// Written to instances as their air flow and compared, rounded to a whole number, with the
        /// instance's flow in ValidateWorkingPoint.
        /// </summary>
        protected float airFlow = 0;
        /// <summary>
        /// Unique id of the target mechanical system; null or empty skips system assignment, and
        /// the extra-device path also skips the value "-1".
        /// </summary>
        protected string systemId = null;
        private string appName = null;
        /// <summary>
        /// When empty, GetFamilySymbol and AddAdditionalParamsForVariant fall back to the device's
        /// selected variant; otherwise the variant is found by this id.
        /// </summary>
        string variantId = null;
        private AirDeviceVariant productVariant = null;

        private short sizingMode;
        private uint partClassId = 0;
        /// <summary>
        /// One stream serves as the source for every variant family created in
        /// CreateFamilyWithVariants and ProductDataSettings.
        /// </summary>
        private MemoryStream qpdMemoryStream;
        /// <summary>
        /// Shared between AddProductWithVariants, which starts it, and CreateFamilyWithVariants,
        /// which passes it to the family creator and rolls it back on error; the callback may only
        /// run while this transaction is started.
        /// </summary>
        private Transaction transaction = null;

        /// <summary>
        /// Class id of the main device; chooses flow direction and duct system type when connection
        /// nodes are joined to the system.
        /// </summary>
        private uint classId = 0;

        /// <summary>
        /// Set only by the second constructor; when present its variant, flow, pressure drop, lock
        /// flag and additional properties replace the variant's in parameter setting.
        /// </summary>
        private AirDeviceInstance deviceInstance = null;

        //True if new instance of a product is placed into project,
        //false if product is updated via mc-update
        private bool productUpdateMode = false;
        #endregion
        /// <summary>
        /// Builds the service from the device's selected variant, so deviceInstance stays null and
        /// newly placed instances get the variant's offset.
        /// </summary>
        public RevitVentilationProductService(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitDoc, AirDevice airDevice, string familyName)
            : base(revitDoc, revitApp, airDevice, familyName)
        {
            appName = CustomerSpecificData.ApplicationName;
            // The product variant is resolved by id once here; GetSelectedVariant is still called
            // separately for offset, flow and system.
            variantId = airDevice.GetSelectedVariantId();
            productVariant = airDevice.GetVariantById(variantId);
            sizingMode = airDevice.SizingMode;
            partClassId = (uint)airDevice.ClassId.ToQpdSrvClassId();
            classId = airDevice.ClassId;
            qpdMemoryStream = airDevice.QpdMemoryStream;

            offset = airDevice.GetSelectedVariant().Offset;
            airFlow = airDevice.GetSelectedVariant().AirFlow;
            systemId = airDevice.GetSelectedVariant().SystemId;

            device = airDevice;
            // Symbol2D and AdditionalSymbol2D are dereferenced directly, so both must be non-null
            // on the device or construction throws a NullReferenceException.
            symbolId = device.Symbol2D.Id;
            airflowArrowSymbolId = device.AdditionalSymbol2D.Id;
        }

        /// <summary>
        /// Builds the service from a recorded instance: its position's Z becomes the offset, its
        /// flow and variant id replace the device's selection, and the instance record is kept for
        /// parameter setting.
        /// </summary>
        public RevitVentilationProductService(string appName,
                                              Autodesk.Revit.ApplicationServices.Application revitApp,
                                              UIDocument revitDoc,
                                              AirDevice airDevice,
                                              AirDeviceInstance instance,
                                              string familyName,
                                              FamilyInstance familyInstance = null) : base(revitDoc, revitApp, airDevice, familyName)
        {
            this.appName = appName;
            device = airDevice;
            systemId = instance.SystemId;
            // Position.Z and AirFlow are narrowed to float here, so values beyond float precision
            // lose digits before they reach Revit.
            offset = (float)instance.Position.Z;
            airFlow = (float)instance.AirFlow;
            variantId = instance.VariantId;
            productVariant = airDevice.GetVariantById(variantId);
            sizingMode = airDevice.SizingMode;
            partClassId = (uint)airDevice.ClassId.ToQpdSrvClassId();
            classId = airDevice.ClassId;
            qpdMemoryStream = airDevice.QpdMemoryStream;

            symbolId = device.Symbol2D.Id;
            airflowArrowSymbolId = device.AdditionalSymbol2D.Id;

            deviceInstance = instance;

            // Passing an existing family instance switches to update mode, in which
            // SetFamilyInstanceParams keeps that instance's current location instead of applying
            // the offset.
            if (familyInstance != null)
            {
                FamilyInstances.Add(familyInstance);
                productUpdateMode = true;
            }
        }

        #region Main methods
        /// <summary>
        /// Returns the project symbol for this variant's product code, creating the family when no
        /// symbol of that family and name exists yet; creation failure throws a plain Exception, so
        /// callers must catch it.
        /// </summary>
        public FamilySymbol GetFamilySymbol(ref string statusMsg)
        {
            // With an empty variantId the selected variant's code is used; otherwise List.Find
            // returns null for an unknown id and reading ProductCodeAll throws.
            string productCode = string.IsNullOrEmpty(variantId) ? device.GetSelectedVariantProductCodeAll() : device.Variants.Find(vari => vari.ID == variantId).ProductCodeAll;

            FamilySymbol symbol = RevitUtils.GetFamilySymbolWithFamilyAndVariantName(RevitUiDoc.Document, FamilyName, productCode);

            if (symbol != null)
            {
                // The found symbol's category is recorded so later steps know which built-in
                // category the family uses.
                FamilyBuiltInCategory = symbol.BuiltInCategoryValue();
                return symbol;
            }
            else
            {
                RenameFamily();
                if (!CreateFamily(ProductDataSettings(), ref statusMsg))
                    throw new Exception();

                // The two-argument overload is used after creation, and its result is returned
                // without a null check.
                symbol = GetFamilySymbol(FamilyName, productCode);
                return symbol;
            }
        }

        /// <summary>
        /// Creates all project variants as one family inside a transaction group, then sets
        /// additional parameters and model values, then places instances. Creation runs through a
        /// progress dialog whose callback is CreateFamilyWithVariants; a false dialog result
        /// throws, which rolls everything back. Assimilate merges the group into a single undo
        /// step.
        /// </summary>
        public bool AddProductWithVariants(AirDevice device, ref string statusMsg, bool oneInstanceOnly = false)
        {
            bool success = false;

            using (TransactionGroup transactionGroup = new TransactionGroup(RevitUiDoc.Document, "Insert " + FamilyName))
            {
                transactionGroup.Start();
                // Assigned to the field, not a local, because CreateFamilyWithVariants reaches
                // this transaction only through the field.
                transaction = new Transaction(RevitUiDoc.Document, "Create family");
                transaction.Start();

                try
                {
                    RenameFamily();
                    // The progress total is the count of all variants, although only variants with
                    // AddToProject true advance it.
                    ProgressbarView progressView = new ProgressbarView(this.device.Variants.Count, Resources.ConvertVariantsText, CreateFamilyWithVariants);
                    // CreateFamilyWithVariants ends by calling CloseView with its own result,
                    // which is what this dialog result reflects.
                    if (progressView.ShowDialog() == true)
                    {
                        // Committed before any family editing: Revit refuses EditFamily while the
                        // project document is modifiable, and SetSymbolModel then opens its own
                        // transaction for each model change.
                        transaction.Commit();

                        List<AirDeviceVariant> variants = (from variant in this.device.Variants
                                                           where variant.AddToProject()
                                                           select variant).ToList();

                        // Only variants added to the project are checked for additional
                        // properties, but the second dialog walks every variant of the device.
                        if (variants.Exists(variant => variant.AdditionalProperties.Any()))
                        {
                            var addAdditionalParametersView = new ProgressbarView(this.device.Variants.Count, Resources.SetParamsText, ExecuteAddAdditionalParameters);
                            addAdditionalParametersView.ShowDialog();
                        }

                        foreach (AirDeviceVariant variant in this.device.Variants)
                        {
                            // Variants that were not created have no symbol, so a null lookup is
                            // skipped rather than treated as an error.
                            var symbol = GetFamilySymbol(FamilyName, variant.ProductCodeAll);

                            if (symbol != null)
                                SetSymbolModel(symbol, variant.ProductCodeAll);
                        }

                        // The method's result comes only from instance creation; the family steps
                        // before it signal failure by throwing.
                        success = CreateFamilyInstances(ref statusMsg, oneInstanceOnly);
                    }
                    else
                    {
                        throw new Exception();
                    }

                    transactionGroup.Assimilate();
                }
                catch (Exception)
                {
                    // CreateFamilyWithVariants may already have rolled the transaction back, and
                    // after a commit it is no longer started, so HasStarted guards the rollback.
                    if (transaction.HasStarted())
                        transaction.RollBack();
                    transactionGroup.RollBack();
                }
            }

            return success;
        }

        /// <summary>
        /// Creates the main family, loads a connection-node family chosen from extraDevice, then
        /// places one node beside each main instance at the model port whose ID lies strictly
        /// between minId and maxId. Every step runs in its own transaction inside one group, which
        /// is rolled back if family creation or loading throws.
        /// </summary>
        public bool AddProductWithExtraDevice(AirDevice mainDevice, AdditionalVentilationDevice extraDevice, int minId, int maxId, ref string statusMsg)
        {
            bool success = false;

            using (TransactionGroup transactionGroup = new TransactionGroup(RevitUiDoc.Document, $"Insert {FamilyName}"))
            {
                transactionGroup.Start();

                ProgressViewRunner progress = new ProgressViewRunner(() => new ProgressbarView($"Creating family {FamilyName}"));

                try
                {
                    RenameFamily();

                    Family extraDeviceFamily = null;

                    progress.Start(1000);

                    // Family creation uses ProductDataSettings, so only the selected variant is
                    // built here, without a parametric 2D symbol path.
                    if (CreateFamily(ProductDataSettings(), ref statusMsg))
                    {
                        progress?.Stop(2000);

                        // Loading from disk needs an open transaction; a failed load sets the
                        // status text and rethrows, so the outer catch rolls back the whole group.
                        using (Transaction loadFamilyTransaction = new Transaction(RevitUiDoc.Document, "Load from disk"))
                        {
                            try
                            {
                                loadFamilyTransaction.Start();
                                bool success2 = LoadExtraDeviceFamilyFromDisk(extraDevice, ref extraDeviceFamily);

                                if (!success2)
                                {
                                    statusMsg = "Could not load connection node rfa.";
                                    throw new Exception();
                                }

                                loadFamilyTransaction.Commit();
                            }
                            catch (Exception)
                            {
                                loadFamilyTransaction.RollBack();
                                throw;
                            }
                        }

                        // CreateFamilyInstanceWithExtraDevice catches its own exceptions and
                        // returns false, so the group is still assimilated and the created family
                        // stays in the project when placement fails.
                        success = CreateFamilyInstanceWithExtraDevice(mainDevice, extraDevice, extraDeviceFamily, minId, maxId, ref statusMsg);
                    }
                    else
                    {
                        throw new Exception();
                    }

                    transactionGroup.Assimilate();
                }
                catch (Exception)
                {
                    try
                    {
                        // Stopping the progress view may itself throw; that is swallowed so the
                        // group rollback still runs.
                        progress?.Stop(2000);
                    }
                    catch { }
                    transactionGroup.RollBack();
                }

            }

            return success;
        }

        /// <summary>
        /// Sets the family category from the caller's symbol before running the parameterless
        /// override, which does not set it.
        /// </summary>
        public void SetFamilyParams(BuiltInCategory symbolBuiltInCategory)
        {
            FamilyBuiltInCategory = symbolBuiltInCategory;

            SetFamilyParams();
        }

        /// <summary>
        /// Opens the family of this variant's symbol for editing, writes additional, flow and
        /// pressure-drop parameters in one family transaction, loads the family back into the
        /// project and closes the edited copy unsaved. Any exception is shown in a message box and
        /// swallowed, leaving the project family unchanged.
        /// </summary>
        public override void SetFamilyParams()
        {
            // Create family parameters for family
            try
            {
                FamilySymbol symbol = GetFamilySymbol(FamilyName, productVariant.ProductCodeAll);

                if (symbol == null)
                    return;

                // EditFamily requires that the project document has no open transaction, so this
                // must run between project transactions.
                Document familyDocument = RevitUiDoc.Document.EditFamily(symbol.Family);
                List<FamilyType> familyTypes = familyDocument.GetFamilyTypes();

                using (Transaction transaction = new Transaction(familyDocument, "Set params for family " + symbol.Family.Name))
                {
                    transaction.Start();
                    if (deviceInstance != null)
                    {
                        // A recorded instance supplies one variant with the instance's own flow
                        // and pressure drop, whatever the device's variants hold.
                        AddAdditionalParamsForVariant(familyDocument, familyTypes, device.GetVariantById(deviceInstance.VariantId), (float)deviceInstance.AirFlow, (float)deviceInstance.PressureDrop);
                    }
                    else
                    {
                        var activeVariants = from variant in device.Variants
                                             where variant.AddToProject()
                                             select variant;

                        foreach (AirDeviceVariant variant in activeVariants.ToList())
                        {
                            // Here both values must be positive, whereas
                            // AddAdditionalParamsForVariant writes flow and pressure drop when
                            // either one is positive.
                            if(variant.AirFlow > 0 && variant.PressureDrop > 0)
                                AddAdditionalParamsForVariant(familyDocument, familyTypes, variant, variant.AirFlow, variant.PressureDrop);
                        }
                    }

                    transaction.Commit();

                    // Loading the edited document back is what replaces the family in the project;
                    // until then the changes exist only in the family copy.
                    familyDocument.LoadFamily(RevitUiDoc.Document, new FamilyLoadOptions());
                    familyDocument.Close(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Writes offset, air flow, loss method, metadata and lock values on every placed instance
        /// in one transaction. Any exception rolls the whole transaction back and is swallowed, so
        /// one failing instance leaves all instances unchanged without a message.
        /// </summary>
        public override void SetFamilyInstanceParams()
        {
            Transaction parameterTransaction = null;

            try
            {
                using (parameterTransaction = new Transaction(RevitDoc, "Set instance parameters"))
                {
                    parameterTransaction.Start();

                    foreach (FamilyInstance familyInstance in FamilyInstances.Where(i => i != null))
                    {
                        int connectorCount = 0;
                        // Only HVAC connectors of supply, exhaust, return or undefined duct system
                        // type are collected; connectorCount counts every HVAC connector
                        // regardless of type.
                        var ductConnectors = new List<Connector>();

                        if (familyInstance.MEPModel.ConnectorManager?.Connectors != null)
                        {
                            foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
                            {
                                if (connector.Domain == Domain.DomainHvac)
                                {
                                    ++connectorCount;
                                    if (connector.DuctSystemType == DuctSystemType.SupplyAir || connector.DuctSystemType == DuctSystemType.ExhaustAir || connector.DuctSystemType == DuctSystemType.ReturnAir || connector.DuctSystemType == DuctSystemType.UndefinedSystemType) //Supply, exhaust, return and undefined air-connectors only
                                    {
                                        ductConnectors.Add(connector);
                                    }
                                }
                            }
                        }

                        // TrueForAll is true on an empty list, so an instance with no collected
                        // duct connectors is treated as unconnected and gets the offset when newly
                        // placed.
                        if (ductConnectors.TrueForAll(c => c.IsConnected == false)) //All unconnected
                        {
                            if (!productUpdateMode)
                            {
                                //The current location of the device should be saved since offset is in an absolute coordinate system.
                                //If a new instance is being added, the offset is updated. Otherwise the original location should be used (mc-update)
                                if (!familyInstance.SetOffset(offset))
                                {
                                    throw new Exception();
                                }
                            }
                        }

                        // Instances without any HVAC connector get no flow, loss method, metadata
                        // or lock handling.
                        if (connectorCount > 0) //At least 1 hvac connector found
                        {
                            bool setFlow = true;
                            // For the category with id -2008016, flow is skipped when every
                            // collected duct connector is connected, which also holds when none
                            // were collected; instances of any other category always get the flow.
                            if (familyInstance.CategoryIdValue() == -2008016)
                            {
                                if (ductConnectors.TrueForAll(c => c.IsConnected == true)) //All connected
                                    setFlow = false;
                            }

                            if(setFlow)
                            {
                                familyInstance.SetAirFlow(airFlow);
                            }

                            // With two or more HVAC connectors, the loss method at index 3 of the
                            // returned list is applied; a failed set throws and rolls back the
                            // whole transaction.
                            if (connectorCount >= 2)
                            {
                                var fittingLossMethods = RevitUtils.GetLossMethods(Autodesk.Revit.DB.ExternalService.ExternalServices.BuiltInExternalServices.DuctFittingAndAccessoryPressureDropService);
                                if (!familyInstance.SetDuctFittingLossMethod(fittingLossMethods[3].id.ToString()))
                                    throw new Exception();

                                // The working point is checked only once every collected duct
                                // connector is connected, because the instance's flow is compared
                                // there.
                                if (ductConnectors.TrueForAll(c => c.IsConnected == true)) //All Hvac connectors connected
                                    ValidateWorkingPoint(familyInstance);
                            }

                            // Metadata and the pressure-drop lock are handled inside the same
                            // transaction as the other instance values.
                            StoreProductMetadata(familyInstance);
                            HandleMcLockDp(familyInstance);
                        }
                    }

                    parameterTransaction.Commit();
                }
            }
            catch
            {
                // The using block has already disposed the transaction by the time this catch
                // runs, so IsValidObject is checked before touching it.
                if (parameterTransaction != null && parameterTransaction.IsValidObject && parameterTransaction.HasStarted())
                    parameterTransaction.RollBack();
            }
        }

        /// <summary>
        /// Picks the connection-node file from the device's class id and shape: a D2 of 0 counts as
        /// round, any other value as rectangular. Class ids other than the two listed return an
        /// empty string, on which LoadExtraDeviceFamilyFromDisk's Substring call throws.
        /// </summary>
        public string GetExtraDeviceRfaFileName(AdditionalVentilationDevice device)
        {
            string fileName = string.Empty;
            bool roundShape = device.AirDeviceDimData.D2 == 0;

            switch (device.ClassId)
            {
                case 4477761:
                    fileName = roundShape ? "Plugin_ConnectionNode_Supply_Air_Round.rfa" : "Plugin_ConnectionNode_Supply_Air_Rectangular.rfa"; break;
                case 4474177:
                    fileName = roundShape ? "Plugin_ConnectionNode_Return_Air_Round.rfa" : "Plugin_ConnectionNode_Return_Air_Rectangular.rfa"; break;
            }

            return fileName;
        }

        /// <summary>
        /// Progress callback that edits the family of this variant's symbol and, for every variant
        /// of the device, writes its additional, flow and pressure-drop parameters and sets the
        /// symbol's model. The family is loaded back and the view closed; errors are shown in a
        /// message box and true is returned on both paths.
        /// </summary>
        public bool ExecuteAddAdditionalParameters(ProgressbarView view)
        {
            try
            {
                int progress = 0;
                var family = GetFamilySymbol(FamilyName, productVariant.ProductCodeAll).Family;
                Document familyDocument = RevitUiDoc.Document.EditFamily(family);
                List<FamilyType> familyTypes = familyDocument.GetFamilyTypes();

                using (Transaction transaction = new Transaction(familyDocument, "Set additional params for family " + family.Name))
                {
                    transaction.Start();

                    // Unlike SetFamilyParams, every variant is processed here, with its own flow
                    // and pressure drop and no check that they are positive.
                    foreach (AirDeviceVariant variant in device.Variants)
                    {
                        AddAdditionalParamsForVariant(familyDocument, familyTypes, variant, variant.AirFlow, variant.PressureDrop);

                        var symbol = GetFamilySymbol(FamilyName, variant.ProductCodeAll);

                        if (symbol != null)
                            SetSymbolModel(symbol, variant.ProductCodeAll);

                        // One step per variant, matching the Variants.Count total the view was
                        // created with.
                        view.UpdateProgress(++progress);
                    }

                    transaction.Commit();

                    familyDocument.LoadFamily(RevitUiDoc.Document, new FamilyLoadOptions());
                    familyDocument.Close(false);

                    view.CloseView(true);
                    // Clears the inherited SetFamilyParameters flag once the parameters have been
                    // written here.
                    SetFamilyParameters = false;

                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Returns the connection-node family, reusing one already in the project whose name
        /// matches the file name without its extension, ignoring case; otherwise loads the file
        /// from the ConnectionNodes folder beside the executing assembly as a duct terminal. Must
        /// run inside an open transaction.
        /// </summary>
        public bool LoadExtraDeviceFamilyFromDisk(AdditionalVentilationDevice extraDevice, ref Family additionalDeviceFamily)
        {
            bool success = false;

            string fileName = GetExtraDeviceRfaFileName(extraDevice);
            // Drops the last four characters, the ".rfa" extension:
            // "Plugin_ConnectionNode_Supply_Air_Round.rfa" becomes
            // "Plugin_ConnectionNode_Supply_Air_Round".
            string additionalDeviceRfaNameWithoutExtension = fileName.Substring(0, fileName.Length - 4);

            var installPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var rfaFolderPath = installPath + "\\ConnectionNodes";

            string filePath = rfaFolderPath + "\\" + fileName;

            var existingFamilyInDocument = from family in new FilteredElementCollector(RevitUiDoc.Document).WherePasses(new ElementClassFilter(typeof(Family))).Cast<Family>() where family.Name.ToLower().Equals(additionalDeviceRfaNameWithoutExtension.ToLower()) select family;

            //Check if same family already exists in document
            var existingFamilies = existingFamilyInDocument.ToList();

            // When several families match, the first one the collector returns is used.
            if (existingFamilies.Any())
            {
                additionalDeviceFamily = existingFamilies.First();
            }
            else //If device doesn't exist in document, load family to document
            {
                additionalDeviceFamily = StaticUtils.loadFamilyFromDisk(RevitUiDoc.Document, BuiltInCategory.OST_DuctTerminal, filePath);
            }

            if (additionalDeviceFamily != null)
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Progress callback run by the dialog in AddProductWithVariants: creates a family type for
        /// each project variant that has none yet, using the shared transaction field. An
        /// ERROR_UNDEFINED result stops the loop and rolls the shared transaction back, so the
        /// caller's HasStarted check then skips its own rollback.
        /// </summary>
        public bool CreateFamilyWithVariants(ProgressbarView view)
        {
            int count = 0;
            bool success = false;
            string installPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (installPath == null)
                return false;

            string rfaFolder = Path.Combine(installPath, FamilyTemplatesFolder);

            var familyCreator = new CFamilyCreator(RevitApp, RevitUiDoc.Document, rfaFolder, "Consolas", 1.161);
            COperationResult result = null;

            string param2DSymbolPath = string.Empty;
            // The parametric 2D symbol file is downloaded only when both its file name and series
            // id are set; otherwise an empty path is passed.
            if (!string.IsNullOrEmpty(device.Symbol2D.RfaFilename) && !string.IsNullOrEmpty(device.Symbol2D.SeriesId))
                param2DSymbolPath = Product2DSymbols.Download2DSymbolRfaFile(device.Symbol2D.RfaFilename, device.Symbol2D.SeriesId, RevitApp, CustomerSpecificData.ApplicationName);

            foreach (AirDeviceVariant variant in device.Variants.Where(variant => variant.AddToProject()))
            {
                // Searched on every pass rather than once, so each lookup sees the document as
                // earlier passes left it.
                Family rfaFamily = SearchFamilyWithSameName();
                FamilySymbol symbol = RevitUtils.FindFamilySymbol(rfaFamily, variant.ProductCodeAll);

                // Variants whose type already exists are not created again; they only update the
                // recorded category and advance the progress.
                if (symbol != null)
                    FamilyBuiltInCategory = symbol.BuiltInCategoryValue();

                if (symbol == null)
                {
                    // Product and variant id are both the variant's ID, unlike
                    // ProductDataSettings, which uses the selected variantId for both.
                    CProductDataSettings settings = new CProductDataSettings()
                    {
                        SourceQb = qpdMemoryStream,
                        //!MC4R-257
                        ProductID = variant.ID,
                        VariantID = variant.ID,
                        SizingMode = sizingMode,
                        RfaName = FamilyName,
                        Dictionary = Path.Combine(installPath, "MagiMcs.ddq"),
                        SymbolPath = CustomerSpecificData.SymbolDbPath,
                        SymbolId = symbolId,
                        AdditionalSymbolId = airflowArrowSymbolId,
                        ParametricSymbolRfaPath = param2DSymbolPath
                    };
                    result = familyCreator.CreateFamily(settings, transaction, ref symbol);

                    // Only ERROR_UNDEFINED counts as failure here; any other result type continues
                    // and reads the category from the symbol.
                    if (result.result == COperationResult.ResultType.ERROR_UNDEFINED)
                    {
                        break;
                    }
                    FamilyBuiltInCategory = symbol.BuiltInCategoryValue();
                }

                count++;
                view.UpdateProgress(count);
            }

            // Only the last creation result is tested; when every type already existed, result
            // stays null and the run counts as a success.
            if (result != null && result.result == COperationResult.ResultType.ERROR_UNDEFINED)
            {
                transaction.RollBack();
            }
            else
            {
                // The family name is recorded with trailing spaces removed.
                Families.Add(FamilyName.TrimEnd(' '));
                success = true;
            }
            view.CloseView(success);

            return success;
        }

        /// <summary>
        /// Writes connection-node data in one transaction: for each instance, the device serialized
        /// as XML goes onto the node's family metadata, and "MC_D" is set to D1 in millimetres cast
        /// to int, so 124.9 becomes 124.
        /// </summary>
        public void SetExtraDeviceInstanceParams(List<FamilyInstance> instances, AdditionalVentilationDevice device)
        {
            using (Transaction transaction = new Transaction(RevitUiDoc.Document, "Set instance parameters"))
            {
                transaction.Start();

                foreach (var instance in instances)
                {
                    if (device != null)
                    {
                        string extraDeviceData = string.Empty;

                        // Class ids outside the four listed leave the string empty, and that empty
                        // string is still written as the family's metadata.
                        switch (device.ClassId)
                        {
                            case 4474177:
                                extraDeviceData = XmlSerializeUtils.SerializeObject<AdditionalVentilationDevice>(device);
                                break;
                            case 4477761:
                                extraDeviceData = XmlSerializeUtils.SerializeObject<AdditionalVentilationDevice>(device);
                                break;
                            case 4476737:
                                extraDeviceData = XmlSerializeUtils.SerializeObject<AdditionalVentilationDevice>(device);
                                break;
                            case 5784897:
                                extraDeviceData = XmlSerializeUtils.SerializeObject<AdditionalVentilationDevice>(device);
                                break;
                        }

                        // Metadata belongs to the family, so it is rewritten once per instance
                        // with the same value and shared by all instances of that family.
                        instance.Symbol.Family.SetMetaData(CustomerSpecificData.XRecordVariableName, extraDeviceData);
                        instance.SetNamedParameter("MC_D", (int)device.AirDeviceDimData.D1, UnitTypeId.Millimeters);
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Gets or creates the description text parameter, ties it to the description of every
        /// power, domestic water, data or sanitary connector in the family, then sets its value.
        /// Needs an open transaction on the family document, which its callers provide.
        /// </summary>
        public void AddDataConnectionDescriptionParam(Document familyDocument, string description)
        {
            FamilyParameter dataConnectorDescParam = familyDocument.FamilyManager.get_Parameter(DataConnectorDesc);
            if (dataConnectorDescParam == null)
                dataConnectorDescParam = familyDocument.FamilyManager.AddPluginParameter(DataConnectorDesc, "PG_ELECTRICAL", "Text", true);

            List<Element> connectorElements = familyDocument.Elements(BuiltInCategory.OST_ConnectorElem);
            foreach (Element element in connectorElements)
            {
                ConnectorElement cElement = (ConnectorElement)element;
                if (cElement.SystemClassification == MEPSystemClassification.PowerCircuit || cElement.SystemClassification == MEPSystemClassification.PowerUnBalanced ||
                    cElement.SystemClassification == MEPSystemClassification.DomesticHotWater || cElement.SystemClassification == MEPSystemClassification.DomesticColdWater ||
                    cElement.SystemClassification == MEPSystemClassification.DataCircuit || cElement.SystemClassification == MEPSystemClassification.PowerBalanced ||
                    cElement.SystemClassification == MEPSystemClassification.Sanitary)
                {
                    Parameter param = cElement.get_Parameter(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION);
                    familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(param, dataConnectorDescParam);
                }
            }
            // FamilyManager.Set writes the value for the family's current type only.
            familyDocument.FamilyManager.Set(dataConnectorDescParam, description);
        }

        /// <summary>
        /// Moves matching connectors of the given instances into the system with this unique id:
        /// every HVAC connector with the given direction and duct system type. An empty id does
        /// nothing; any error rolls back all moves and is swallowed.
        /// </summary>
        public virtual void SetVentilationSystemsForInstances(List<FamilyInstance> instances, string systemId, DuctSystemType systemType, FlowDirectionType flowDirection)
        {
            Transaction transaction = null;
            try
            {
                if (string.IsNullOrEmpty(systemId))
                    return;

                using (transaction = new Transaction(RevitDoc, "Set ventilation systems"))
                {
                    transaction.Start();

                    foreach (FamilyInstance instance in instances.Where(i => i != null))
                    {
                        instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Where(connector => connector.Domain == Domain.DomainHvac && connector.Direction == flowDirection && connector.DuctSystemType == systemType).ToList().ForEach((connector =>
                                                                                                                                                                                                                   {
                                                                                                                                                                                                                       ConnectorSet connectorSet = new ConnectorSet();
                                                                                                                                                                                                                       connectorSet.Insert(connector);

                                                                                                                                                                                                                       // A connector is removed from the system it is in
                                                                                                                                                                                                                       // before being added, since it is added to the
                                                                                                                                                                                                                       // target system after.
                                                                                                                                                                                                                       if (connector.MEPSystem != null && connector.MEPSystem.UniqueId != string.Empty)
                                                                                                                                                                                                                       {
                                                                                                                                                                                                                           MEPSystem instanceSystem = RevitSystemsService.MechanicalSystemWithId(RevitDoc, connector.MEPSystem.UniqueId);
                                                                                                                                                                                                                           instanceSystem.Remove(connectorSet);
                                                                                                                                                                                                                       }

                                                                                                                                                                                                                       MechanicalSystem system = RevitSystemsService.MechanicalSystemWithId(RevitDoc, systemId);
                                                                                                                                                                                                                       system.Add(connectorSet);
                                                                                                                                                                                                                   }));
                    }

                    transaction.Commit();
                }
            } catch
            {
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                    transaction.RollBack();
            }
        }

        /// <summary>
        /// The placed devices' duct connectors of the kind of the device's system (supply, return or
        /// exhaust air, in the flow direction the device's family gives them) join that system.
        /// </summary>
        public override void SetFamilyInstanceSystems()
        {
            try
            {
                // When no system matches, system?.SystemType is null and no connector can match,
                // so the method returns without changes.
                MechanicalSystem system = RevitSystemsService.MechanicalSystemWithId(RevitDoc, systemId);
                Connector connector = FamilyInstances.Where(i => i != null).SelectMany(i => i.MEPModel.ConnectorManager.Connectors.Cast<Connector>())
                    .FirstOrDefault(c => c.Domain == Domain.DomainHvac && c.DuctSystemType == system?.SystemType);
                if (connector == null)
                    return;
                // The direction of the first matching connector found is applied to every
                // instance, so all instances must share that connector direction to be joined.
                SetVentilationSystemsForInstances(FamilyInstances, systemId, system.SystemType, connector.Direction);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Places a silencer for famSymbol, aligns it to the bend in the flow direction the user
        /// picks, and connects it in the bend's place. Returns null on a null bend or any failed
        /// step, otherwise a list holding only the silencer. Must run inside an open transaction on
        /// the symbol's document.
        /// </summary>
        public List<Element> InstallBendSilencer(FamilySymbol famSymbol, FamilyInstance elbowDuct)
        {
            List<Element> elements = new List<Element>();

            if (elbowDuct == null)
                return null;

            famSymbol.Activate();
            // The instance is placed at fixed coordinates in Revit internal units and moved onto
            // the bend later by AlignSilencer.
            FamilyInstance silencer = famSymbol.Document.Create.NewFamilyInstance(new XYZ(-1000, -1000, 0), famSymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            if (silencer == null)
                return null;

            // Regenerating makes the new instance's connectors readable before GetFlowDirection
            // inspects them.
            famSymbol.Document.Regenerate();

            XYZ flowDir = null;
            // GetFlowDirection may prompt the user and deletes the silencer when the prompt is
            // cancelled.
            if (!GetFlowDirection(RevitUiDoc, silencer, ref elbowDuct, ref flowDir))
                return null;

            if (!AlignSilencer(silencer, elbowDuct, flowDir))
                return null;

            if (!ConnectBendSilencer(silencer, elbowDuct))
                return null;

            elements.Add(silencer);
            return elements;
        }
        #endregion

        #region Private methods 

        /// <summary>
        /// Serializes the device as XML onto the instance's family, with variants already stored
        /// there merged in, and stores per-variant additional properties on the family and
        /// per-instance properties on the instance, each under its own key.
        /// </summary>
        protected void StoreProductMetadata(FamilyInstance instance)
        {
            if (device == null)
                return;

            // Merging mutates device.Variants, so the XML written here also carries variants
            // recorded by earlier placements of the same family.
            AddPossibleExistingVariants(device, instance.Symbol.Family);

            List<KeyValueItem> additionalInstanceProperties = new List<KeyValueItem>();

            // The variant is found by variantId; an id absent from the device's variants leaves it
            // null and the next line throws.
            AirDeviceVariant variant = device.Variants.Find(variant => variant.ID == variantId);
            if (variant.AdditionalInstanceProperties != null)
            {
                additionalInstanceProperties = variant.AdditionalInstanceProperties.ConvertAll(param => new KeyValueItem
                {
                    Guid = param.Guid,
                    Item = param.Item,
                    Shared = param.Shared,
                    Value = param.Value,
                    Visible = param.Visible
                });
                // Instance properties are copied out and cleared before the device is serialized.
                // The family-level XML then carries no per-instance values, and they are stored on
                // the instance under their own key. They are put back for the next instance.
                variant.AdditionalInstanceProperties.Clear();
            }

            string productXml = Utils.SerializeProductToXml(device);
            instance.Symbol.Family.SetMetaData(CustomerSpecificData.XRecordVariableName, productXml);
            // Puts the copied instance properties back so the next instance processed gets the
            // same values.
            variant.AdditionalInstanceProperties?.AddRange(additionalInstanceProperties);

            // Every variant's additional properties are written under a key derived from its
            // product code, including variants merged in from older metadata.
            foreach (AirDeviceVariant productVariant in device.Variants)
            {
                string additionalParamsXml = XmlSerializeUtils.SerializeObject(productVariant.AdditionalProperties);
                string key = RevitUtils.GetElementDataKeyForAdditionalParams(productVariant.ProductCodeAll);
                instance.Symbol.Family.SetMetaData(key, additionalParamsXml);
            }

            // Nothing is stored on the instance when the variant has no instance properties.
            if (additionalInstanceProperties.Any())
            {
                string additionalInstanceParamsXml = XmlSerializeUtils.SerializeObject(additionalInstanceProperties);
                string key = RevitUtils.GetElementDataKeyForAdditionalInstanceParams(variant.ProductCodeAll);
                instance.SetMetaData(key, additionalInstanceParamsXml);
            }
        }

        /// <summary>
        /// Settings for building the selected variant alone; the dictionary and 2D symbol folder
        /// come from base helpers, and no parametric 2D symbol path is given.
        /// </summary>
        protected override Welvidor.RevitCommonUtils.CProductDataSettings ProductDataSettings()
        {
            return new Welvidor.RevitCommonUtils.CProductDataSettings()
            {
                SourceQb = qpdMemoryStream,
                ProductID = variantId,
                VariantID = variantId,
                SizingMode = sizingMode,
                RfaName = FamilyName,
                Dictionary = Get2DSymbolDictionary(),
                SymbolPath = Get2DSymbolFolder(),
                SymbolId = symbolId,
                AdditionalSymbolId = airflowArrowSymbolId,
                ParametricSymbolRfaPath = string.Empty
            };
        }

        protected override ProductVariant GetProductVariant()
        {
            return productVariant;
        }

        /// <summary>
        /// Locks the instance's adjustment when the variant or the recorded instance has LockDp
        /// set, then writes pressure drop and flow converted from pascals and litres per second
        /// into Revit units. The recorded instance's values win over the variant's whenever an
        /// instance is present.
        /// </summary>
        protected void HandleMcLockDp(FamilyInstance instance)
        {
            if (productVariant.LockDp || (deviceInstance != null && deviceInstance.LockDp))
            {
                instance.SetAdjustmentLock(true);
                double pressureDrop = deviceInstance == null ? productVariant.PressureDrop.ToRevitUnits(UnitTypeId.Pascals) : deviceInstance.PressureDrop.ToRevitUnits(UnitTypeId.Pascals);

                instance.SetMcVentilationPressureDop(pressureDrop);

                double airflow = deviceInstance == null ? productVariant.AirFlow.ToRevitUnits(UnitTypeId.LitersPerSecond) : deviceInstance.AirFlow.ToRevitUnits(UnitTypeId.LitersPerSecond);

                instance.SetMcActualFlow(airflow);
            }
        }

        /// <summary>
        /// Returns the project family whose name equals FamilyName ignoring case, but only when
        /// exactly one matches; none or several give null.
        /// </summary>
        private Family SearchFamilyWithSameName()
        {
            var existingFamilyInDocument = from family in new FilteredElementCollector(RevitUiDoc.Document).WherePasses(new ElementClassFilter(typeof(Family))).Cast<Family>() where family.Name.ToLower().Equals(FamilyName.ToLower()) select family;

            Family rfaFamily = null;

            var families = existingFamilyInDocument.ToList();
            if (families.Count == 1)
                rfaFamily = families.ElementAt(0);

            return rfaFamily;
        }

        /// <summary>
        /// Creates the flow parameter, and the pressure-drop parameter only when IsRevitWithoutMc,
        /// then links every air or undefined connector's flow, and in that mode its pressure drop,
        /// to them and sets their values. FamilyManager.Set writes the current family type's
        /// values, so the variant being processed must be the current type for them to land on it.
        /// </summary>
        private void HandleDpAndFlowParams(Document familyDocument, double airflow, double pressureDrop)
        {
            var dpParam = familyDocument.FamilyManager.get_Parameter(DpParamName);
            var flowParam = familyDocument.FamilyManager.get_Parameter(AirflowParamName);

            if (PlatformSettings.Get().IsRevitWithoutMc && dpParam == null)
            {
                dpParam = familyDocument.FamilyManager.AddPluginParameter(DpParamName, "PG_MECHANICAL_AIRFLOW", "HVACPressure", true);
            }

            if (flowParam == null)
            {
                flowParam = familyDocument.FamilyManager.AddPluginParameter(AirflowParamName, "PG_MECHANICAL_AIRFLOW", "HVACAirflow", true);
            }

            List<Element> connectorElements = familyDocument.Elements(BuiltInCategory.OST_ConnectorElem);
            foreach (Element element in connectorElements)
            {
                ConnectorElement cElement = (ConnectorElement)element;
                if (cElement.SystemClassification == MEPSystemClassification.SupplyAir || cElement.SystemClassification == MEPSystemClassification.ReturnAir || 
                    cElement.SystemClassification == MEPSystemClassification.ExhaustAir || cElement.SystemClassification == MEPSystemClassification.OtherAir ||
                    cElement.SystemClassification == MEPSystemClassification.UndefinedSystemClassification)
                {
                    Parameter param = cElement.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
                    // Each air connector's duct system type parameter is set to the integer 4
                    // before the parameters are associated.
                    param.Set(4);

                    if (PlatformSettings.Get().IsRevitWithoutMc)
                    {
                        Parameter cParam = cElement.get_Parameter(BuiltInParameter.RBS_PRESSURE_DROP);
                        familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(cParam, dpParam);
                    }

                    Parameter param2 = cElement.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM);
                    familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(param2, flowParam);
                }
            }

            // Without IsRevitWithoutMc, dpParam may still be null and is neither associated nor
            // set.
            if (PlatformSettings.Get().IsRevitWithoutMc)
                familyDocument.FamilyManager.Set(dpParam, pressureDrop.ToRevitUnits(UnitTypeId.Pascals));
            familyDocument.FamilyManager.Set(flowParam, airflow.ToRevitUnits(UnitTypeId.LitersPerSecond));
        }

        /// <summary>
        /// Warns when a placed instance's flow differs from the service's airFlow after both are
        /// rounded to whole numbers. Nothing happens when the pressure-drop parameter cannot be
        /// read or is not positive.
        /// </summary>
        private void ValidateWorkingPoint(Element instance)
        {
            bool success;
            var pressureDrop = instance.GetNamedParameter(DpParamName, out success, UnitTypeId.Pascals);
            if (!success)
                return;

            var flow = instance.GetNamedParameter(AirflowParamName, out success, UnitTypeId.LitersPerSecond);

            if (pressureDrop > 0 && success)
            {
                // Math.Round rounds halves to even: 100.5 becomes 100 and 101.5 becomes 102, so
                // 100.5 against 99.7 gives 100 against 100 and no warning.
                var flowInInstance = (int)(Math.Round(flow, 0));
                var flowInVariant = (int)(Math.Round(airFlow, 0));

                if (flowInInstance != flowInVariant)
                {
                    MessageBox.Show(Resources.WorkingPointWarning, Resources.WarningText, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
        }

        /// <summary>
        /// Places the main family's instances, reads the connection port from the device's geometry
        /// model, and places, rotates, sets flow on and groups one connection node per main
        /// instance. Then the main instances' parameters and systems and the nodes' metadata and
        /// systems are set. Any exception sets a status message and returns false.
        /// </summary>
        private bool CreateFamilyInstanceWithExtraDevice(AirDevice mainDevice, AdditionalVentilationDevice extraDevice, Family extraDeviceFamily, int minId, int maxId, ref string statusMsg)
        {
            bool success = false;
            try
            {
                FamilySymbol familySymbol = GetFamilySymbol(FamilyName, mainDevice.GetSelectedVariantProductCodeAll());

                if (familySymbol != null)
                {
                    // Create family instances
                    CInstanceCreator instanceCreator = new CInstanceCreator(RevitApp, RevitUiDoc, familySymbol);
                    // A null list means placement produced nothing and ends the method with false
                    // before any node is made.
                    List<Element> instances = instanceCreator.placeInstances();

                    if (instances == null)
                        return false;

                    foreach (var instance in instances.Where(instance => instance != null))
                        FamilyInstances.Add(instance as FamilyInstance);

                    string connectionsInformation = mainDevice.GetSelectedVariant().GeometryModelParams;

                    BelviLixConnectionStub nextProtectionPort = new BelviLixConnectionStub();

                    using (MemoryStream memoryStream = mainDevice.GetModelStream())
                    {
                        QmodelService qmodelService = new QmodelService(memoryStream, connectionsInformation);
                        var connectionPorts = qmodelService.GetConnectionPorts();

                        foreach (var connectionPort in connectionPorts)
                        {
                            // Both bounds are exclusive and the last matching port wins: with
                            // minId 10 and maxId 20, ports 15 and 18 give port 18; with no match,
                            // the stub keeps its default values.
                            if (connectionPort.ID > minId && connectionPort.ID < maxId)
                            {
                                nextProtectionPort.Position = connectionPort.Position;
                                nextProtectionPort.Direction = connectionPort.Direction;
                                nextProtectionPort.Normal = connectionPort.Normal;
                            }
                        }
                    }

                    FamilySymbol extraFamilySymbol = Welvidor.RevitAPI.Element.FamilyExtension.LookupSymbol(extraDeviceFamily);

                    List<FamilyInstance> createdExtraDevices = new List<FamilyInstance>();
                    foreach (FamilyInstance mainInstance in FamilyInstances)
                    {
                        List<ElementId> ids = new List<ElementId>();
                        ids.Add(mainInstance.Id);
                        RevitFamilyInstanceLocation mainLoc = null;
                        FamilyInstance newMEPFamilyInstance = null;
                        // Each node gets its own transaction, so a failure for one main instance
                        // sets the status message and the loop continues with the next.
                        using (Transaction transaction = new Transaction(RevitUiDoc.Document, "Add connection"))
                        {
                            transaction.Start();
                            try
                            {
                                Level level = RevitUiDoc.Document.GetElement(mainInstance.LevelId) as Level;
                                Location location = mainInstance.Location;
                                LocationPoint point = location as LocationPoint;
                                XYZ point1 = point.Point;
                                XYZ point2 = new XYZ(nextProtectionPort.Position.X.ToRevitUnits(UnitTypeId.Millimeters), nextProtectionPort.Position.Y.ToRevitUnits(UnitTypeId.Millimeters), nextProtectionPort.Position.Z.ToRevitUnits(UnitTypeId.Millimeters));
                                // The node's point is the main instance's location plus the port
                                // offset converted from millimetres; its Z also subtracts the
                                // level's elevation and adds the offset.
                                XYZ p = new XYZ(point1.X + point2.X, point1.Y + point2.Y, (point1.Z + point2.Z) - level.ProjectElevation + offset.ToRevitUnits(UnitTypeId.Millimeters));

                                mainLoc = new RevitFamilyInstanceLocation(point1, mainInstance.FacingOrientation, mainInstance.HandOrientation);
                                newMEPFamilyInstance = RevitUiDoc.Document.NewFamilyInstance(p, extraFamilySymbol, level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

                                ids.Add(newMEPFamilyInstance.Id);

                                createdExtraDevices.Add(newMEPFamilyInstance);

                                transaction.Commit();
                            }
                            catch
                            {
                                transaction.RollBack();
                                statusMsg = "Extra connection creation failed.";
                            }
                        }

                        if (newMEPFamilyInstance != null)
                        {
                            // Rotation and flow failures only overwrite the status message;
                            // grouping still follows for this node.
                            bool success2 = RotateExtraConnection(mainInstance, nextProtectionPort, newMEPFamilyInstance);
                            if (!success2)
                                statusMsg = "Rotation failed.";

                            // Class ids other than the two listed keep Bidirectional and
                            // UndefinedSystemType, which SetExtraDeviceInstanceFlow then looks for
                            // on the node's connectors.
                            FlowDirectionType flowDirectionType = FlowDirectionType.Bidirectional;
                            DuctSystemType ductSystemType = DuctSystemType.UndefinedSystemType;

                            switch (extraDevice.ClassId)
                            {
                                case 4474177:
                                    flowDirectionType = FlowDirectionType.Out;
                                    ductSystemType = DuctSystemType.ReturnAir;
                                    break;
                                case 4477761:
                                    flowDirectionType = FlowDirectionType.In;
                                    ductSystemType = DuctSystemType.SupplyAir;
                                    break;
                            }

                            success2 = SetExtraDeviceInstanceFlow(newMEPFamilyInstance, flowDirectionType, ductSystemType, extraDevice);
                            if (!success2)
                                statusMsg = "Extra connection flow setting failed.";

                            // The main instance and its node are passed to RevitAssembly.Create
                            // under a unique name derived from the main instance, with the main
                            // instance's category, since ids.First() is the main instance.
                            string sGroupName = RevitAssembly.GetUniqueName(RevitUiDoc, mainInstance.Name);

                            ElementId gRevitId = RevitUiDoc.Document.GetElement(ids.First()).Category.Id;

                            RevitAssembly.Create(RevitUiDoc, ids, gRevitId, sGroupName);
                        }
                    }

                    if (FamilyInstances != null)
                    {
                        // Main-instance parameters and systems are set only after every node is
                        // placed, each in its own transactions inside the caller's group.
                        SetFamilyInstanceParams();
                        SetFamilyInstanceSystems();
                    }

                    if (createdExtraDevices != null)
                    {
                        SetExtraDeviceInstanceParams(createdExtraDevices, extraDevice);

                        // The value "-1" is treated like an empty id: the nodes are not joined to
                        // any system.
                        if (!string.IsNullOrEmpty(systemId) && systemId != "-1")
                        {
                            FlowDirectionType flowDirectionType = FlowDirectionType.Bidirectional;
                            DuctSystemType ductSystemType = DuctSystemType.UndefinedSystemType;

                            // The main device's class id chooses which node connectors join the
                            // system; unlisted ids keep Bidirectional and UndefinedSystemType.
                            switch (classId)
                            {
                                case 4474177:
                                    flowDirectionType = FlowDirectionType.Out;
                                    ductSystemType = DuctSystemType.ReturnAir;
                                    break;
                                case 5784897:
                                    flowDirectionType = FlowDirectionType.In;
                                    ductSystemType = DuctSystemType.ExhaustAir;
                                    break;
                                case 4477761:
                                    flowDirectionType = FlowDirectionType.In;
                                    ductSystemType = DuctSystemType.SupplyAir;
                                    break;
                                case 4476737:
                                    flowDirectionType = FlowDirectionType.Out;
                                    ductSystemType = DuctSystemType.SupplyAir;
                                    break;
                                case 4342595:
                                    flowDirectionType = FlowDirectionType.In;
                                    ductSystemType = DuctSystemType.SupplyAir;
                                    break;
                            }

                            List<FamilyInstance> extraDeviceFamilyInstances = new List<FamilyInstance>();
                            foreach (FamilyInstance familyInstance in createdExtraDevices)
                            {
                                extraDeviceFamilyInstances.Add(familyInstance);
                            }
                            SetVentilationSystemsForInstances(extraDeviceFamilyInstances, systemId, ductSystemType, flowDirectionType);
                        }
                    }

                    success = true;
                }
                else
                {
                    statusMsg = "Family symbol is null.";
                }
            }
            catch (Exception)
            {
                // Transactions that already committed stay in place here; only the caller's group
                // decides whether they are kept.
                statusMsg = "Family instance creation failed.";
            }

            return success;
        }

        /// <summary>
        /// Turns the node about Z and then about X by angles taken from the port direction, then
        /// about a vertical axis through the main instance's location by that instance's rotation,
        /// so the node follows the main instance's orientation.
        /// </summary>
        private bool RotateExtraConnection(FamilyInstance mainInstance, BelviLixConnectionStub connectionInModel, FamilyInstance extraConnectionInstance)
        {
            Location location = mainInstance.Location;
            LocationPoint point = location as LocationPoint;
            using (Transaction transaction = new Transaction(RevitUiDoc.Document, "Rotate extra connection"))
            {
                try
                {
                    transaction.Start();
                    // AngleTo returns 0 to pi. For direction +X: the angle to X is 0 and the angle
                    // to -Y is pi/2, which is not above pi/2, so the Z turn is 0; the angle to Y
                    // is pi/2, so the X turn is pi/2.
                    double angle = connectionInModel.Direction.ToXYZ().AngleTo(XYZ.BasisX);
                    if (connectionInModel.Direction.ToXYZ().AngleTo(XYZ.BasisY * -1) > (Math.PI / 2))
                    {
                        angle += Math.PI;
                    }
                    CInstanceCreator.rotateInstance(extraConnectionInstance, XYZ.BasisZ, angle);

                    // For direction -Y: the Z turn was pi/2 and the angle to -Y was 0; the angle
                    // to Y is pi, which is above pi/2, so the X turn becomes 2 pi.
                    angle = connectionInModel.Direction.ToXYZ().AngleTo(XYZ.BasisY);
                    if (connectionInModel.Direction.ToXYZ().AngleTo(XYZ.BasisY) > (Math.PI / 2))
                    {
                        angle += Math.PI;
                    }
                    CInstanceCreator.rotateInstance(extraConnectionInstance, XYZ.BasisX, angle);

                    // When the main instance has no point location, the final turn is skipped and
                    // only the model-based turns apply.
                    if (point != null)
                    {
                        XYZ pointTemp = new XYZ(point.Point.X, point.Point.Y, point.Point.Z);
                        Line axis = Line.CreateUnbound(pointTemp, XYZ.BasisZ);
                        ElementTransformUtils.RotateElement(extraConnectionInstance.Document, extraConnectionInstance.Id, axis, point.Rotation);
                    }

                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.RollBack();
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Sets the node's assigned flow, converted from litres per second, on every HVAC connector
        /// with the given direction and system type whose flow configuration is Preset. Returns
        /// false when Revit refuses the value or anything else throws; on that path the transaction
        /// is not committed.
        /// </summary>
        private bool SetExtraDeviceInstanceFlow(FamilyInstance instance, FlowDirectionType flowDirectionType, DuctSystemType ductSystemType, AdditionalVentilationDevice extraDevice)
        {
            using (Transaction transaction = new Transaction(RevitUiDoc.Document, "Set flow"))
            {
                try
                {
                    transaction.Start();

                    var updatedMechanicalSystems = new FilteredElementCollector(RevitUiDoc.Document).OfClass(typeof(MechanicalSystem));

                    if((instance.MEPModel.ConnectorManager != null))
                    {
                        foreach (Connector connector in instance.MEPModel.ConnectorManager.Connectors)
                        {
                            if (connector.Domain == Domain.DomainHvac && connector.Direction == flowDirectionType && connector.DuctSystemType == ductSystemType)
                            {
                                if (connector.AssignedDuctFlowConfiguration == DuctFlowConfigurationType.Preset)
                                {
                                    // The thread culture is switched to en-US only around the
                                    // assignment and restored in finally, even when returning
                                    // early.
                                    System.Threading.Thread currentThread = System.Threading.Thread.CurrentThread;
                                    System.Globalization.CultureInfo origCulture = currentThread.CurrentCulture;
                                    currentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                                    try
                                    {
                                        try
                                        {
                                            connector.AssignedFlow = extraDevice.AirFlow.ToRevitUnits(UnitTypeId.LitersPerSecond);
                                        }
                                        catch (System.InvalidOperationException)
                                        {
                                            // Setting AssignedFlow is impossible
                                            return false;
                                        }
                                    }
                                    finally
                                    {
                                        // Restore the original culture in case an exception is thrown
                                        currentThread.CurrentCulture = origCulture;
                                    }
                                }
                            }
                        }
                    }

                    transaction.Commit();

                    return true;
                }
                catch
                {
                    transaction.RollBack();
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds to device every variant from the family's stored XML whose ID the device lacks. A
        /// device with variants A and B and stored variants B and C ends with A, B and C, keeping
        /// the device's own B.
        /// </summary>
        private void AddPossibleExistingVariants(AirDevice device, Family family)
        {
            string metaData = family.GetMetaData(CustomerSpecificData.XRecordVariableName);

            if (!string.IsNullOrEmpty(metaData))
            {
                AirDevice storedDevice = null;
                storedDevice = Utils.DeserializeToProduct(metaData);

                foreach (var variant in storedDevice.Variants)
                {
                    if (device.Variants.Exists(prodVar => prodVar.ID == variant.ID) == false)
                    {
                        device.Variants.Add(variant);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one variant's additional parameters, its flow and pressure drop when either is
        /// positive, the flow warning text, and the data-connector description into the open family
        /// document, then sets the project symbol's model to the product code.
        /// </summary>
        private void AddAdditionalParamsForVariant(Document familyDocument, List<FamilyType> familyTypes, AirDeviceVariant variant, float flow, float pressureDrop)
        {
            // A recorded instance's additional properties replace the variant's for every variant
            // processed.
            var additionalParams = deviceInstance == null ? variant.AdditionalProperties : deviceInstance.AdditionalProperties;
            SetAdditionalParameters(familyDocument, familyTypes, variant.ProductCodeAll, additionalParams);

            // Either value being positive is enough: a flow of 50 with a pressure drop of 0 still
            // writes both parameters.
            if (flow > 0 || pressureDrop > 0)
            {
                HandleDpAndFlowParams(familyDocument, flow, pressureDrop);
                if (PlatformSettings.Get().IsRevitWithoutMc)
                {
                    FamilyParameter flowWarnParam = familyDocument.FamilyManager.get_Parameter(FlowWarningName)
                                                    ?? familyDocument.FamilyManager.AddPluginParameter(FlowWarningName, "PG_MECHANICAL_AIRFLOW", "Text", true);

                    familyDocument.FamilyManager.Set(flowWarnParam, string.Format(Resources.FlowWarning, CustomerSpecificData.ModuleName));
                }
            }

            if (device != null)
            {
                // The description comes from the service's own variantId, not from the variant
                // argument, so every variant in a loop gets the same description.
                string description = string.IsNullOrEmpty(variantId) ? device.GetSelectedVariant().DataConnectorDescription : device.Variants.Find(vari => vari.ID == variantId).DataConnectorDescription;
                if (!string.IsNullOrEmpty(description))
                    AddDataConnectionDescriptionParam(familyDocument, description);
            }

            FamilySymbol symbol = GetFamilySymbol(FamilyName, variant.ProductCodeAll);
            SetSymbolModel(symbol, variant.ProductCodeAll);
        }

        /// <summary>
        /// The project type's model parameter; the project is changed in a transaction of its own when none
        /// is open (the callers have only the family document's or none).
        /// </summary>
        private void SetSymbolModel(FamilySymbol symbol, string model)
        {
            // With the project already in a transaction the model is set directly; otherwise a
            // transaction is opened just for this change.
            if (RevitDoc.IsModifiable)
            {
                symbol.SetModelModel(model);
                return;
            }
            using (Transaction modelTransaction = new Transaction(RevitDoc, "Set model of " + symbol.Name))
            {
                modelTransaction.Start();
                symbol.SetModelModel(model);
                modelTransaction.Commit();
            }
        }

        /// <summary>
        /// Fetches the flow direction for placing silencer during installation.
        /// </summary>
        /// <param name="uiDocument">Current document.</param>
        /// <param name="silencer">Silencer being installed.</param>
        /// <param name="bend">Duct elbow being replaced with the silencer.</param>
        /// <param name="flowDir">Resulting vector containing flow direction.</param>
        /// <returns>True if flow direction was successfully retrieved; false otherwise.</returns>
        private bool GetFlowDirection(UIDocument uiDocument, FamilyInstance silencer, ref FamilyInstance bend, ref XYZ flowDir)
        {
            // Everything below, including the prompts, runs only when the silencer has a longer
            // end connector; otherwise true is returned and flowDir is left as the caller passed
            // it.
            Connector longerConnector = BelviLixMgr.GetLongerEndConnector(silencer);
            if (longerConnector != null)
            {
                // Without a bend, the user is asked to pick one; a pick that is not a family
                // instance leaves bend null.
                if (bend == null)
                {
                    DuctSelection selection = new DuctSelection(uiDocument);
                    var singleDuct = selection.SelectBendDuct($"Select bend where device will be replaced");
                    if (singleDuct != null && (singleDuct is FamilyInstance))
                    {
                        bend = singleDuct as FamilyInstance;
                    }
                }

                // The bend must have at least two end connectors; each one's neighbouring duct is
                // the only duct accepted as a pick.
                List<Connector> ductConnectors = BelviLixMgr.GetEndConnectors(bend);
                Connector neighbour1 = GetNeighbourDuctConnector(ductConnectors.ElementAt(0));
                Connector neighbour2 = GetNeighbourDuctConnector(ductConnectors.ElementAt(1));
                Connector foundConnector = null;
                CSelection selectionOfDuct = new CSelection(uiDocument);
                selectionOfDuct.addFilter(BuiltInCategory.OST_DuctCurves);

                // Repeats until the user picks one of the two neighbouring ducts; cancelling
                // deletes the silencer and returns false.
                while (foundConnector == null)
                {
                    Element selectedDuct = selectionOfDuct.selectElement("Select an adjacent duct to show flow direction");
                    if (selectedDuct == null)
                    { //User cancelled selecting, delete silencer
                        silencer.Document.Delete(silencer.Id);
                        return false;
                    }

                    // A bend end with no duct beside it has no neighbour, and no pick matches it.
                    if (neighbour1 != null && selectedDuct.Id.ElementIdValue() == neighbour1.Owner.Id.ElementIdValue())
                    {
                        foundConnector = neighbour1;
                    }
                    if (neighbour2 != null && selectedDuct.Id.ElementIdValue() == neighbour2.Owner.Id.ElementIdValue())
                    {
                        foundConnector = neighbour2;
                    }

                    if (foundConnector == null)
                    {
                        MessageBox.Show($"Please, select an adjacent duct to show flow direction", CustomerSpecificData.ApplicationName, MessageBoxButton.OK);
                    }
                    else
                    {
                        // The flow direction is the picked neighbour connector's Z axis reversed.
                        flowDir = foundConnector.CoordinateSystem.BasisZ.Negate();
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Returns the duct connector joined to the given connector, looking one fitting deep. A
        /// duct joined directly returns its connector; for a fitting, the first end connector of a
        /// duct other than the given connector's owner among the fitting's joins is returned. For
        /// example bend, then transition fitting, then duct returns that duct's connector. Anything
        /// deeper, or no duct, gives null.
        /// </summary>
        private Connector GetNeighbourDuctConnector(Connector connector)
        {
            //connector.AllRefs gets connectors in other element, which may not be ducts!
            foreach (Connector connector2 in connector.AllRefs)
            {
                if (connector2.ConnectorType == ConnectorType.End)
                {
                    if (connector2.Owner.Category.Id.ElementIdValue() == (long)BuiltInCategory.OST_DuctCurves)
                    {
                        return connector2;
                    }
                    if (connector2.Owner.Category.Id.ElementIdValue() == (long)BuiltInCategory.OST_DuctFitting)
                    {
                        //neighbours of a duct fitting should be inspected
                        FamilyInstance fabInstance = connector2.Owner as FamilyInstance;
                        if (fabInstance != null)
                        {
                            foreach (Connector connector3 in fabInstance.MEPModel.ConnectorManager.Connectors)
                            {
                                if (connector3.ConnectorType == ConnectorType.End)
                                {
                                    foreach (Connector connector4 in connector3.AllRefs)
                                    {
                                        if (connector4.ConnectorType == ConnectorType.End &&
                                            connector4.Owner.Id.ElementIdValue() != connector.Owner.Id.ElementIdValue() &&
                                            connector4.Owner.Category.Id.ElementIdValue() == (long)BuiltInCategory.OST_DuctCurves)
                                        {
                                            return connector4;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Aligns silencer with elbow duct, and points its flow arrow to direction of flow.
        /// </summary>
        /// <param name="silencer">Silencer intended to be installed.</param>
        /// <param name="bend">Elbow duct being replaced with silencer.</param>
        /// <param name="flowDir">Direction of flow as vector.</param>
        /// <returns>True if aligning succeeded; false otherwise.</returns>
        private bool AlignSilencer(FamilyInstance silencer, FamilyInstance bend, XYZ flowDir)
        {
            if (bend == null)
            {
                return false;
            }
            else
            {
                LocationPoint ductPoint = bend.Location as LocationPoint;
                // The silencer is moved onto the bend's location point first, then turned to match
                // the bend's end connectors.
                if (!CInstanceCreator.moveTo(silencer, ductPoint.Point))
                {
                    return false;
                }

                XYZ x = bend.HandOrientation;
                XYZ y = bend.HandOrientation.CrossProduct(bend.FacingOrientation);

                List<Connector> ductConnectors = BelviLixMgr.GetEndConnectors(bend);
                if (!CInstanceCreator.rotateInstance(silencer, ductConnectors))
                {
                    return false;
                }

                Connector longerConnector = BelviLixMgr.GetLongerEndConnector(silencer);
                if (longerConnector != null)
                {
                    // Already aligned with the flow means done; otherwise it turns half a turn
                    // about the flow direction and then quarter turns about the axis normal to
                    // both end connectors.
                    if (longerConnector.CoordinateSystem.BasisZ.IsAlmostEqualTo(flowDir))
                    {
                        return true;
                    }
                    else
                    {
                        CInstanceCreator.rotateInstance(silencer, flowDir, Math.PI);
                        silencer.Document.Regenerate();
                        int i = 0;
                        var silencerConnectors = BelviLixMgr.GetEndConnectors(silencer);
                        // The condition is checked before each turn, and the twelfth turn returns
                        // false because the counter is tested before it is increased.
                        while (!longerConnector.CoordinateSystem.BasisZ.IsAlmostEqualTo(flowDir))
                        {
                            XYZ axis = silencerConnectors[0].CoordinateSystem.BasisZ.CrossProduct(silencerConnectors[1].CoordinateSystem.BasisZ);
                            // The axis is recomputed from the current connectors, which is why the
                            // document is regenerated after every turn.
                            CInstanceCreator.rotateInstance(silencer, axis, (Math.PI / 2));
                            silencer.Document.Regenerate();
                            if (i++ > 10)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Connects an already-installed silencer to ducts, previously connected to given bend duct, which is deleted.
        /// </summary>
        /// <param name="silencer">Installed silencer.</param>
        /// <param name="bend">Bend duct to be replaced.</param>
        /// <returns>True when connecting succeeded; false otherwise.</returns>
        private bool ConnectBendSilencer(FamilyInstance silencer, FamilyInstance bend)
        {
            if (bend == null)
            {
                return false;
            }
            else
            {
                Document document = silencer.Document;

                var ductConnectors = BelviLixMgr.GetEndConnectors(bend);
                // The neighbours must be read before the bend is deleted, while its connectors
                // still lead to them.
                Connector neighbour1 = GetNeighbourDuctConnector(ductConnectors.ElementAt(0));
                Connector neighbour2 = GetNeighbourDuctConnector(ductConnectors.ElementAt(1));

                document.Delete(bend.Id);

                if (neighbour1 != null)
                {
                    // For each neighbour, deletes the first element other than the duct itself
                    // still joined at its connector, such as a fitting between bend and duct, then
                    // stops.
                    foreach (Connector connector in neighbour1.AllRefs)
                    {
                        if (connector.ConnectorType == ConnectorType.End && connector.Owner.Id.ElementIdValue() != neighbour1.Owner.Id.ElementIdValue())
                        {
                            document.Delete(connector.Owner.Id);
                            break;
                        }
                    }
                }
                if (neighbour2 != null)
                {
                    foreach (Connector connector in neighbour2.AllRefs)
                    {
                        if (connector.ConnectorType == ConnectorType.End && connector.Owner.Id.ElementIdValue() != neighbour2.Owner.Id.ElementIdValue())
                        {
                            document.Delete(connector.Owner.Id);
                            break;
                        }
                    }
                }

                document.Regenerate();

                try
                {
                    var silencerConnectors = BelviLixMgr.GetEndConnectors(silencer);
                    if (neighbour1 != null)
                    {
                        Connector lastConnector = null;
                        // The silencer end nearer to the neighbour is chosen, the neighbour's end
                        // is moved onto it, and regeneration follows before the two are connected.
                        if (silencerConnectors[0].Origin.DistanceTo(neighbour1.Origin) < silencerConnectors[1].Origin.DistanceTo(neighbour1.Origin))
                        {
                            lastConnector = silencerConnectors[0];
                        }
                        else
                        {
                            lastConnector = silencerConnectors[1];
                        }

                        neighbour1.Origin = lastConnector.Origin;
                        document.Regenerate();

                        lastConnector.ConnectTo(neighbour1);

                        bool add = false;
                        // Sizes are compared rounded to five decimals, so radii of 0.328084 and
                        // 0.3280841 count as equal; a real mismatch in radius, width or height
                        // adds a transition fitting.
                        if (lastConnector.Shape == ConnectorProfileType.Round && Math.Round(lastConnector.Radius, 5) != Math.Round(neighbour1.Radius, 5))
                        {
                            add = true;
                        }
                        else if (lastConnector.Shape == ConnectorProfileType.Rectangular && (Math.Round(lastConnector.Width, 5) != Math.Round(neighbour1.Width, 5) || Math.Round(lastConnector.Height, 5) != Math.Round(neighbour1.Height, 5)))
                        {
                            add = true;
                        }

                        if (add)
                        {
                            document.Create.NewTransitionFitting(neighbour1, lastConnector);
                        }
                    }
                    if (neighbour2 != null)
                    {
                        Connector lastConnector = null;
                        if (silencerConnectors[0].Origin.DistanceTo(neighbour2.Origin) < silencerConnectors[1].Origin.DistanceTo(neighbour2.Origin))
                        {
                            lastConnector = silencerConnectors[0];
                        }
                        else
                        {
                            lastConnector = silencerConnectors[1];
                        }

                        // The second neighbour is handled the same way against whichever silencer
                        // end is nearer to it.
                        neighbour2.Origin = lastConnector.Origin;
                        document.Regenerate();

                        lastConnector.ConnectTo(neighbour2);
                        bool add = false;

                        if (lastConnector.Shape == ConnectorProfileType.Round && Math.Round(lastConnector.Radius, 5) != Math.Round(neighbour2.Radius, 5))
                        {
                            add = true;
                        }
                        else if (lastConnector.Shape == ConnectorProfileType.Rectangular && (Math.Round(lastConnector.Width, 5) != Math.Round(neighbour2.Width, 5) || Math.Round(lastConnector.Height, 5) != Math.Round(neighbour2.Height, 5)))
                        {
                            add = true;
                        }

                        if (add)
                        {
                            document.Create.NewTransitionFitting(neighbour2, lastConnector);
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure shows a message and returns false; deletions and moves already
                    // made stay in the caller's transaction.
                    MessageBox.Show($"Can't connect the silencer", CustomerSpecificData.ApplicationName, MessageBoxButton.OK);
                    return false;
                }

                return true;
            }
        }
        #endregion
    }
}
