using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Plumbing;

using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Application;
using BelviLix.Plugins.McRevClient;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Services;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Piping;
using BelviLix.Plugins.Application.ProductDesigner.Design;
using BelviLix.Plugins.Revit.Selections;
using BelviLix.Plugins.Revit.Filters;

namespace BelviLix.Plugins.Revit.Piping
{
    /// <summary>
    /// Provides Revit-specific services for piping operations that extend the base PipingService functionality.
    /// </summary>
    /// <remarks>
    /// This service class integrates BelviLix piping functionality with Autodesk Revit, enabling users to:
    /// - Place and manage Revit Pump objects with associated parameters
    /// - Insert valves and actuators into Revit projects with automatic parameter population
    /// - Perform interactive pipe and system selections within Revit
    /// - Read pump pipework data from Revit piping systems
    /// 
    /// The service handles both BelviLix and standard Revit database operations depending
    /// on user settings and customer-specific configurations. It manages temporary database
    /// operations, geometry model combinations, and family parameter updates to ensure
    /// proper integration between BelviLix products and Revit families.
    /// </remarks>
    public class PipingRevitService : PipingService
    {
        #region PRIVATE FIELDS

        /// <summary>
        /// Set only by Initialize; every method that selects or reads the model dereferences it, so
        /// Initialize must run before any of them.
        /// </summary>
        private UIDocument      uiDocument;
        /// <summary>
        /// Replaced on each CreateTempDatabase call and used afterwards by InsertPump to delete the
        /// temporary file, so it only refers to the most recent pump insertion.
        /// </summary>
        private QPDManager      databaseManager;

        #endregion PRIVATE FIELDS
        #region PUBLIC PROPERTIES

        /// <summary>
        /// Gets or sets the BelviLix API client for communication with BelviLix services.
        /// </summary>
        public McRevApiClient McRevApi { get; set; }

        /// <summary>
        /// Gets or sets the Revit application instance for the current session.
        /// </summary>
        protected Autodesk.Revit.ApplicationServices.Application RevitApp { get; set; }

        #endregion PUBLIC PROPERTIES
        #region PUBLIC CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the PipingRevitService class.
        /// </summary>
        public PipingRevitService() : base()
        { }

        /// <summary>
        /// Initializes a new instance of the PipingRevitService class with the specified Revit application.
        /// </summary>
        /// <param name="revitUiApplication">The Revit UI controlled application instance.</param>
        public PipingRevitService(UIControlledApplication revitUiApplication) : base()
        {
            // The client name falls back to a fixed label when the customer application name is
            // null or empty, and otherwise gets " (Piping)" added, e.g. "Foo" becomes "Foo
            // (Piping)".
            McRevApi = new McRevApiClient(!string.IsNullOrEmpty(CustomerData.CustomerSpecificData?.ApplicationName)
                                          ? CustomerData.CustomerSpecificData?.ApplicationName + " (Piping)"
                                          : "Piping plugin application");
            McRevApi.Initialize(revitUiApplication);
        }

        #endregion PUBLIC CONSTRUCTORS
        #region PUBLIC METHODS

        /// <summary>
        /// Initializes the service with Revit application and document references.
        /// </summary>
        /// <param name="revitApplication">The Revit application instance.</param>
        /// <param name="revitUiDocument">The Revit UI document instance.</param>
        public void Initialize(Autodesk.Revit.ApplicationServices.Application revitApplication, UIDocument revitUiDocument)
        {
            RevitApp    = revitApplication;
            uiDocument  = revitUiDocument;
        }

        /// <summary>
        /// Reads pump pipework data from a selected Revit pipe element.
        /// </summary>
        /// <param name="projectSystems">List of project systems to match against the selected pipe.</param>
        /// <returns>PumpPipeworkData containing the extracted pipe information, or null if nothing is selected.</returns>
        /// <remarks>
        /// This method allows users to select a pipe from Revit and extract relevant data for pump sizing.
        /// It supports domestic hot and cold water, hydronic supply and wet fire protection systems.
        /// The method retrieves system-specific parameters such as flow rates, pressure drops,
        /// and temperature information based on the pipe's system type.
        /// </remarks>
        public override PumpPipeworkData ReadPumpPipeData(List<BelviLixProjectSystem> projectSystems)
        {
            // Only these four system types can be picked; Sanitary and Vent pipes are filtered out
            // by the selection itself.
            List<PipeSystemType> pipeSystemTypes = new List<PipeSystemType>
            { PipeSystemType.SupplyHydronic, PipeSystemType.DomesticHotWater, PipeSystemType.DomesticColdWater, PipeSystemType.FireProtectWet };

            Element selection = (new PipeSelection(uiDocument)).SelectSingle("Pump pipe selection",
                                                                             "Select the pipe root where to read the data for pump sizing",
                                                                             pipeSystemTypes);
            // A null selection means the user cancelled, which is why null is returned here
            // instead of an empty PumpPipeworkData.
            if( null == selection )
                return null;

            // If the element is not a Pipe, or has no piping system, an empty PumpPipeworkData is
            // returned rather than null.
            Pipe pipe = selection as Pipe;

            PumpPipeworkData pumpPipeData = new PumpPipeworkData();
            if( pipe?.MEPSystem is PipingSystem pipingSystem )
            {
                // First throws when no project system has the pipe's system UniqueId, so
                // projectSystems must contain every system the user can pick.
                BelviLixProjectSystem projectSystem = projectSystems.First(system => system.ID == pipe.MEPSystem.UniqueId);
                pumpPipeData.SystemUniqueId = projectSystem.ID;
                pumpPipeData.SupplyTemp = projectSystem.Temp1;

                ForgeTypeId systemFlowUnit = RevitUtils.GetRevitPipingFlowUnit(uiDocument.Document);
                ForgeTypeId systemPressureUnit = RevitUtils.GetRevitPipingPressureUnit(uiDocument.Document);
                // With the Mc platform, values come from the Mc-calculated parameters; otherwise
                // the plain Revit piping values are used.
                bool isRevitWithMc = PlatformSettings.Get().IsRevitWithMc;
                
                switch( pipingSystem.SystemType )
                {
                    case PipeSystemType.DomesticHotWater:
                        pumpPipeData.PumpSystemType = MagiDefines.EWA_SystemType.System_DomesticHotWater;
                        pumpPipeData.Flow = isRevitWithMc
                            ? pipe.GetWaterSizingFlow(out _, systemFlowUnit)
                            : pipe.GetPipingFlow(out _, systemFlowUnit);
                        pumpPipeData.PressureDrop = isRevitWithMc
                            ? pipe.GetMcWaterTotalPressure(out _, systemPressureUnit)
                            : pipe.GetPipingTotalPressure(out _, systemPressureUnit);
                        if(isRevitWithMc)
                        {
                            // The circulation system is looked up only with Mc, and it must be
                            // present in projectSystems or First throws.
                            string circulationSystemId = RevitSystemsService.GetDomesticHotWaterCirculationSystemId(selection);
                            if( !string.IsNullOrEmpty(circulationSystemId))
                            {
                                BelviLixProjectSystem circulationSystem = projectSystems.First(system => system.ID == circulationSystemId);
                                pumpPipeData.CirculationSupplyTemp = circulationSystem.Temp1;
                            }
                        }
                        // Circulation flow and pressure are left at 0 without Mc, because there is
                        // no plain Revit source for them.
                        pumpPipeData.CirculationFlow = isRevitWithMc
                            ? pipe.GetMcPipingFlow(out _, systemFlowUnit)
                            : 0;
                        pumpPipeData.CirculationPressureDrop = isRevitWithMc
                            ? pipe.GetMcPipingTotalPressure(out _, systemPressureUnit)
                            : 0;
                        break;
                    case PipeSystemType.DomesticColdWater:
                        pumpPipeData.PumpSystemType = MagiDefines.EWA_SystemType.System_DomesticColdWater;
                        pumpPipeData.Flow = isRevitWithMc
                            ? pipe.GetWaterSizingFlow(out _, systemFlowUnit)
                            : pipe.GetPipingFlow(out _, systemFlowUnit);
                        pumpPipeData.PressureDrop = isRevitWithMc
                            ? pipe.GetMcWaterTotalPressure(out _, systemPressureUnit)
                            : pipe.GetPipingTotalPressure(out _, systemPressureUnit);
                        break;
                    case PipeSystemType.SupplyHydronic:
                        pumpPipeData.PumpSystemType = MagiDefines.EWA_SystemType.System_Heating;
                        pumpPipeData.Flow = isRevitWithMc
                            ? pipe.GetMcPipingFlow(out _, systemFlowUnit)
                            : pipe.GetPipingFlow(out _, systemFlowUnit);
                        pumpPipeData.PressureDrop = isRevitWithMc
                            ? pipe.GetMcPipingTotalPressure(out _, systemPressureUnit)
                            : pipe.GetPipingTotalPressure(out _, systemPressureUnit);
                        break;
                    case PipeSystemType.FireProtectWet:
                        pumpPipeData.PumpSystemType = MagiDefines.EWA_SystemType.System_FireProtection;
                        // Fire protection flow and pressure exist only with Mc; in plain Revit
                        // they stay 0.
                        pumpPipeData.Flow = isRevitWithMc
                            ? pipe.GetMcSprinklerFlow(out _, systemFlowUnit)
                            : 0;
                        pumpPipeData.PressureDrop = isRevitWithMc
                            ? pipe.GetMcPipingTotalPressure(out _, systemPressureUnit)
                            : 0;
                        break;
                    // These types cannot come from the selection filter, but listing them makes
                    // the leftover PumpSystemType default explicit.
                    case PipeSystemType.Sanitary:
                    case PipeSystemType.Vent:
                    default:
                        break;
                }
            }

            return pumpPipeData;
        }

        /// <summary>
        /// Inserts a pump product into the Revit document or BelviLix dataset based on customer settings.
        /// </summary>
        /// <param name="pump">The Pump product to be inserted.</param>
        /// <returns>The product code if insertion succeeds; otherwise, null.</returns>
        /// <remarks>
        /// This method handles pump insertion by first creating or updating the product database,
        /// then either adding it to the BelviLix dataset or directly to the Revit document
        /// based on customer-specific configuration settings.
        /// </remarks>
        public override string InsertPump(Pump pump)
        {
            try
            {
                // Both branches below fail by returning false, not by throwing, so success carries
                // their result to the return value.
                bool success = true;

                // Handle database creation if needed
                CreateTempDatabase(ref pump);

                // Insert based on customer settings
                if( PlatformSettings.Get().IsRevitWithMc && CustomerData.CustomerSpecificData.UseBelviLixDataSetDialog )
                    success &= ProductToBelviLix(pump);
                else
                    success &= ProductToRevit(pump);

                // Clean up temporary database
                databaseManager.DeleteDB(pump.QpdTempFileName);

                // Returns null when insertion fails but raises no message; messages appear only
                // for exceptions that reach the catch below.
                return success ? pump.GetSelectedVariantProductCodeAll() : null;
            }
            catch(Exception ex)
            {
                string targetPlatform = PlatformSettings.Get().IsRevitWithMc ? "BelviLix" : "Revit";
                MessageBox.Show($"Cannot insert pump product to {targetPlatform} project." +
                                $"{Environment.NewLine}{ex.Message}",
                                "Pump product insert", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return null;
        }

        /// <summary>
        /// Inserts a valve and its associated actuator as a combined product into the Revit project.
        /// </summary>
        /// <param name="valve">The Valve product to insert, which may contain an associated actuator.</param>
        /// <param name="config">Optional configuration object for inserting valve/actuator in BelviLix.</param>
        /// <returns>The product code if insertion succeeds; otherwise, null.</returns>
        /// <remarks>
        /// This method handles complex valve-actuator combinations by:
        /// - Setting family and variant identifiers on the valve and actuator QPD streams when no database is created
        /// - Combining geometry models from both valve and actuator
        /// - Merging electrical connector data and parameters
        /// - Inserting the combined product into either BelviLix or Revit based on settings
        /// </remarks>
        public override string InsertValveAndActuator(Valve valve, object? config = null)
        {
            try
            {
                // When no database is created, the QPD streams must carry the family and variant
                // ids taken from the product codes before the models are combined.
                if ( !valve.ShouldCreateDatabase() )
                {
                    valve.QpdMemoryStream = QPDManager.SetFamilyAndVariantIdsWithProductCodeAll(valve);

                    if ( valve.ContainsActuator() )
                        valve.Actuator.QpdMemoryStream = QPDManager.SetFamilyAndVariantIdsWithProductCodeAll(valve.Actuator);
                }

                // Both combine steps run before the check, so each one can update the valve even
                // when the other reports no change.
                bool geometryModelChange = valve.CombineModels(out List<MemoryStream> geometryModels);
                bool dataChanged = valve.CombineData();
                var valveStream = valve.QpdMemoryStream;

                if ( geometryModelChange || dataChanged )
                {
                    var valveId     = valve.GetSelectedVariant().ID;
                    // This block assumes an actuator exists; a change reported without an actuator
                    // would throw at this point and land in the catch.
                    var actuatorStream = valve.Actuator.QpdMemoryStream;
                    var actuatorId  = valve.Actuator.GetSelectedVariantId();

                    if ( geometryModelChange )
                    {
                        // This maps actuator geometry parameters onto differently named valve
                        // parameters, e.g. the actuator's H is written to the valve's HPC1.
                        valveStream = QPDManager.CopyGeometryModelParameterValues(new Dictionary<string, string>() { { "H", "HPC1" }, { "ECE", "ECE1" }, { "DCE", "DCE1" } },
                                                                                    actuatorStream, actuatorId,
                                                                                    valveStream);
                        QPDManager.GetGeometryModelParameters(valveStream, valveId, out var valveParams);
                        QPDManager.GetGeometryModelParameters(actuatorStream, actuatorId, out var actuatorParams);

                        var actuatorVariant = valve.Actuator.GetSelectedVariant() as ActuatorVariant;
                        // geometryModels[0] is treated as the valve model and [1] as the actuator
                        // model, so CombineModels must return them in that order.
                        var mainModel       = new QmdMainModel(geometryModels[0], valveParams, valve.GetDesignPlaneVariables());
                        var subModels       = new List<QmdSubModel>() { new QmdSubModel(geometryModels[1], actuatorParams, actuatorVariant.GetSubModelFlags(), QmdSubModelPlatforms.Mc | QmdSubModelPlatforms.Rvt) };

                        var combinedModel   = CompositeQmodelService.CombineModels(mainModel, subModels);
                        // A new Guid gives the combined geometry its own model id, so it does not
                        // collide with the valve's original model.
                        valveStream          = QPDManager.SetGeometryModelToFamily(combinedModel, valveStream, Guid.NewGuid().ToQmdId());
                    }

                    if ( dataChanged )
                    {
                        // The valve's first electrical connection receives the actuator's
                        // connector data, so this has to be read before the stream is replaced.
                        var valveConnectionID   = valveStream.GetFirstElectricalConnectionId();
                        valveStream              = QPDManager.CopyElectricalConnectorData(actuatorStream, actuatorId, valveStream, valveConnectionID);
                        valveStream              = QPDManager.CombineWeights(actuatorStream, actuatorId, valveStream);
                        valveStream              = QPDManager.CombineProductCodes(actuatorStream, actuatorId, valveStream);
                        valveStream              = QPDManager.CombineFamilyDescriptions(actuatorStream, valveStream);
                    }
                }

                // Runs even when nothing changed, so the valve metadata is always rebuilt from the
                // final stream.
                FinalizeObject(valve, valveStream);

                bool success = true;

                if ( PlatformSettings.Get().IsRevitWithMc && CustomerData.CustomerSpecificData.UseBelviLixDataSetDialog )
                {
                    success &= ProductToBelviLix(valve);
                }
                else
                {
                    // config is cast without a check; a non-null object of another type throws
                    // InvalidCastException here.
                    var insertItems = new InsertProductsViewModelNew(new List<Valve>() { valve }, (InsertProductsViewConfig)config);
                    var view        = new InsertProductsViewNew(insertItems);
                    var result      = view.ShowDialog();

                    // A cancelled dialog sets success to false, so no product code is returned
                    // when nothing was inserted.
                    success &= result == true && ProductToRevit(valve);
                }

                return success ? valve.GetSelectedVariant().ProductCodeAll : null;
            }
            catch ( Exception ex )
            {
                string targetPlatform = PlatformSettings.Get().IsRevitWithMc ? "BelviLix" : "Revit";
                MessageBox.Show($"Cannot insert valve product to {targetPlatform} project.{Environment.NewLine}{ex.Message}",
                                "Valve product insert", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return null;
        }

        /// <summary>
        /// Prompts the user to select a pump device in the Revit document.
        /// </summary>
        /// <param name="userPrompt">Instructional text displayed to the user during selection.</param>
        /// <returns>A string representation of the selected element's ID, or empty string if selection was cancelled.</returns>
        /// <remarks>
        /// This method uses BelviLix's DeviceSelection to present a pump filter, allowing users to
        /// reselect existing pump elements for updates or modifications.
        /// </remarks>
        public override string PumpSelection(string userPrompt)
        {
            DeviceSelection selection = new DeviceSelection(uiDocument);
            var selectedElement = selection.SelectDevice(userPrompt, new PumpFilter(CustomerData.CustomerSpecificData.ManufacturerName), out _);
            // An empty string rather than null tells the caller the selection was cancelled.
            return selectedElement is null ? string.Empty : selectedElement.Id.ToString();
        }

        /// <summary>
        /// Prompts the user to select multiple heating/cooling supply and return pipes.
        /// </summary>
        /// <param name="selectedSystems">Output parameter containing the list of project systems matched to the selected pipes.</param>
        /// <returns>True if the user completed the selection; false if cancelled. Empty list indicates no valid selection was made.</returns>
        /// <remarks>
        /// This method enables selection of hydronic supply and return pipes within the Revit document,
        /// then matches them to corresponding project systems for use in pump sizing calculations.
        /// </remarks>
        public override bool SelectHeatingAndCoolingPipes(out List<BelviLixProjectSystem> selectedSystems)
        {
            List<BelviLixProjectSystem> systems  = GetHeatingAndCoolingSystems();
            selectedSystems                     = [];

            var pipes   = new PipeSelection(uiDocument).SelectMultiple("Pipe selection",
                                                                       "Select the heating and cooling, supply and return pipes",
                                                                       new List<PipeSystemType> { PipeSystemType.SupplyHydronic, PipeSystemType.ReturnHydronic },
                                                                       out var cancelled);
            // Returns false only on cancel; a null result without a cancel returns true with an
            // empty list.
            if( cancelled || pipes == null )
                return !cancelled;

            foreach(Element pipe in pipes)
            {
                var uniqueId = pipe.PipeSystemUniqueId();
                if( string.IsNullOrEmpty(uniqueId) )
                    continue;

                // Several pipes can belong to the same system, so each system is added once only.
                if( !selectedSystems.Exists(sys => sys.ID == uniqueId))
                {
                    // systems can be null when GetHeatingAndCoolingSystems failed; in that case
                    // Find throws and nothing here catches it.
                    var system = systems.Find(sys => sys.ID == uniqueId);
                    if( system is not null )
                        selectedSystems.Add(system);
                }
            }
            return !cancelled;
        }

        /// <summary>
        /// Retrieves the list of heating and cooling systems available in the Revit document.
        /// </summary>
        /// <returns>A list of BelviLixProjectSystem objects representing available heating and cooling systems, or null if an error occurs.</returns>
        /// <remarks>
        /// This method delegates to RevitSystemsService to query the document for heating and cooling systems.
        /// The returned systems are used in pump sizing and related operations.
        /// </remarks>
        public override List<BelviLixProjectSystem>? GetHeatingAndCoolingSystems()
        {
            try
            {
                // The false flag is passed through as given; any exception from the query becomes
                // a null result.
                return RevitSystemsService.GetHeatingAndCoolingSystems(uiDocument.Document,false);
            }
            catch
            {
                return null;
            }
        }
        #endregion PUBLIC METHODS

        #region PRIVATE METHODS

        /// <summary>
        /// Creates or updates the temporary QPD database for pump data if it does not exist.
        /// </summary>
        /// <param name="pump">The pump object (passed by reference) to update after database operations.</param>
        private void CreateTempDatabase(ref Pump pump)
        {
            databaseManager = new QPDManager();
            // Passed by ref so OpenTempDb can update the pump, e.g. QpdTempFileName, which
            // InsertPump later uses for deletion.
            databaseManager.OpenTempDb(ref pump);

            // Check if database creation is needed
            if (pump.ShouldCreateDatabase())
            {
                // Create pump database records
                databaseManager.CreatePumpRecords(pump);
            }

            // Close database
            databaseManager.CloseDB();
        }

        /// <summary>
        /// Inserts a product into the BelviLix dataset and initializes its Revit family parameters.
        /// </summary>
        /// <param name="product">The product to add to the BelviLix dataset.</param>
        /// <returns>True if the product was successfully added and family parameters were set; otherwise, false.</returns>
        /// <remarks>
        /// This method handles the BelviLix insertion workflow:
        /// - Fixes the database of a valve for BelviLix API compatibility
        /// - Adds the product to the BelviLix dataset
        /// - Initializes dynamic model updater to track generated elements
        /// - Sets family parameters for all placed instances
        /// </remarks>
        private bool ProductToBelviLix(DBCommon product)
        {
            try
            {
                string productId;
                switch (product)
                {
                    case Valve valve:
                        productId = valve.GetSelectedVariant().ID;

                        // Valves need their database adjusted for the installed BelviLix version
                        // before the dataset call; a failed adjustment stops the insert.
                        if(!QPDManager.FixDbForMcApi(PlatformSettings.Get().BelviLixVersion, product))
                            return false;

                        break;
                    case Pump pump:
                        productId = pump.GetSelectedVariant().ID;
                        break;
                    default:
                        throw new NotSupportedException("Insert product to BelviLix, product type not supported.");
                }

                var productItemId = product.ID;
                // productItemId is passed by ref, and the value the API returns identifies the
                // dataset item in the installation step below.
                var revitMgcResult = McRevApi.AddProductToDataset(product.QpdMemoryStream,
                                                                  product.ClassId.ToQpdSrvClassId(),
                                                                  product.DeviceType,
                                                                  ref productItemId,
                                                                  BelviLixMgr.GetDatasetDialogProperties(product));
                if(!revitMgcResult.VerifyBelviLixApiResult("Add product to dataset."))
                    return false;

                DynamicModelUpdater? modelUpdater = null;

                try
                {
                    // The updater must be registered before installation starts so it collects the
                    // elements that installation creates.
                    modelUpdater = new DynamicModelUpdater(uiDocument.Application.ActiveAddInId);
                    modelUpdater.Register(uiDocument.Document, product.ClassId.ToBuiltInCategory());

                    revitMgcResult = McRevApi.StartProductInstallation(product.ClassId.ToQpdSrvClassId(), productItemId, productId);
                    bool verifyOperation = revitMgcResult.VerifyBelviLixApiResult("Start product installation.");
                    if (!verifyOperation)
                        return false;

                    var revitProduct = new RevitPipingProductService(RevitApp, uiDocument, product, productItemId);
                    // Only family instances get parameters; any other collected element is
                    // skipped.
                    foreach (var element in modelUpdater.GetCollectedElements())
                    {
                        if (element is not Autodesk.Revit.DB.FamilyInstance)
                            continue;

                        revitProduct.SetFamilyParams(
                            (element as Autodesk.Revit.DB.FamilyInstance).Symbol.BuiltInCategoryValue(),
                            (element as Autodesk.Revit.DB.FamilyInstance).Symbol.FamilyName);
                    }
                }
                catch (Exception td)
                {
                    string applicationName = CustomerData.CustomerSpecificData.ApplicationNameAndVersion;
                    MessageBox.Show(td.Message, applicationName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                finally
                {
                    // Unregistering runs on every exit path, including the early returns, so the
                    // updater never outlives this call.
                    modelUpdater?.UnRegister();
                }

            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inserts a product as a native Revit family instance in the document.
        /// </summary>
        /// <param name="product">The product to insert as a Revit family instance.</param>
        /// <returns>True if the product was successfully added; otherwise, false.</returns>
        /// <remarks>
        /// This method uses RevitPipingProductService to create or instantiate the family in the document.
        /// </remarks>
        private bool ProductToRevit(DBCommon product)
        {
            string revitProductId = string.Empty;

            try
            {
                var revitProduct = new RevitPipingProductService(RevitApp, uiDocument, product, string.Empty);
                // The out value serves as the exception message, but the catch below drops it, so
                // the caller gets only false.
                if (!revitProduct.AddProduct(out revitProductId, false))
                    throw new Exception(revitProductId);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finalizes a valve product by copying stream data and initializing metadata fields.
        /// </summary>
        /// <param name="valve">The valve product to finalize.</param>
        /// <param name="valveStream">The combined QMD memory stream with all valve and actuator data.</param>
        /// <remarks>
        /// This method copies the final combined stream and extracts/defines:
        /// - Product code and descriptions for all variants
        /// - Model stream references and geometry model IDs
        /// - Variant metadata with parameters and classifications
        /// </remarks>
        private void FinalizeObject(Valve valve, MemoryStream valveStream)
        {
            valve.QpdMemoryStream = valveStream;
            var selectedVariantId = valve.GetSelectedVariant().ID;
            var selectedVariant = valve.GetSelectedVariant();
            valve.ProductCodeAll = valveStream.GetFamilyProductCodeAll();
            valve.Descriptions = valveStream.GetFamilyDescriptions();
            var parentClass = valveStream.GetFamilyClassName();
            valve.Class = parentClass;
            var modelStream = valveStream.GetFamilyModelStream(out var modelId);
            valve.SetModelStream(modelStream);
            valve.GeometryModelID = modelId;

            selectedVariant.ProductCodeAll = valveStream.GetVariantProductCodeAll(selectedVariantId);
            selectedVariant.Descriptions = valveStream.GetVariantDescriptions(selectedVariantId);
            selectedVariant.Class = parentClass;
            selectedVariant.GeometryModelParams = valveStream.GetVariantGeometryModelParams(selectedVariantId);

            var remainingItems = valveStream.GetVariantIds();
            // The selected variant is already updated in place; only the other variant ids are
            // appended as new ValveVariant entries.
            remainingItems.Remove(selectedVariantId);

            // New entries are appended without removing existing ones, so calling this twice on
            // the same valve adds duplicate variants.
            foreach (var variantID in remainingItems)
            {
                var variantList = valve.Variants;
                variantList.Add(new ValveVariant()
                {
                    ProductCodeAll          = valveStream.GetVariantProductCodeAll(variantID),
                    Descriptions            = valveStream.GetVariantDescriptions(variantID),
                    Class                   = parentClass,
                    GeometryModelParams     = valveStream.GetVariantGeometryModelParams(variantID)
                });
            }
        }
        #endregion PRIVATE METHODS
    }
}
