/*
 * Bridges the Revit document and the plugin's space model, so selected or existing MEP spaces
 * become plugin spaces with their air devices, and plugin devices can be placed, replaced and
 * deleted. SpaceSelection turns a selection into plugin spaces, straightens their curves, then
 * finds the terminal-like family instances inside each space and adds them, through
 * HandleTerminals, to one device list shared by every space. ReadSpacesFromActiveProject instead
 * walks every MEP space in the document and groups them by level. PlaceAirDevice wraps family
 * setup and instance creation in one transaction group and rolls it all back on failure.
 * Initialize must run before any other member, because the document, application and plugin
 * application it stores are used everywhere else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Services;
using Autodesk.Revit.DB;
using BelviLix.Plugins.Revit.Ventilation;
using BelviLix.Plugins.Models.Ventilation;
using Welvidor.RevitAPI.Element;
using BelviLix.Plugins.Application;
using BelviLix.Plugins.Models.Spaces;
using Autodesk.Revit.DB.Structure;
using System.Windows.Media.Media3D;
using Autodesk.Revit.Creation;
using Welvidor.RevitCommonUtils;
using System.Windows;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Application.ProgressView;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Revit.Selections;

namespace BelviLix.Plugins.Revit.Spaces
{
    /// <summary>
    /// Specialisation of SpaceService for Revit; every member reads the document through uiDoc,
    /// which is null until Initialize has run.
    /// </summary>
    public class SpaceRevitService : SpaceService
    {
        /// <summary>
        /// The injected VentilationRevitService is used for variant lookup, product instance
        /// creation, deletion and dataset updates; methods that take their own ventilationService
        /// parameter shadow this field, so they reach it as this.ventilationService.
        /// </summary>
        public SpaceRevitService(VentilationRevitService service) => ventilationService = service;
        private Autodesk.Revit.UI.UIDocument uiDoc;

        private VentilationRevitService ventilationService;

        /// <summary>
        /// A new SpaceProject is built on every read, so a caller that fills the returned "empty"
        /// project never affects later results.
        /// </summary>
        public SpaceProject EmptySpaceProject
        {
            get { return new SpaceProject(); }
        }

        protected Autodesk.Revit.ApplicationServices.Application RevitApp { get; set; }
        protected Application.BasePluginApplication PluginApplication { get; set; }

        /// <summary>
        /// The active UI document is captured once here, so later calls keep working on this
        /// document even if the user switches to another.
        /// </summary>
        public void Initialize(ExternalCommandData extCmdData, Application.BasePluginApplication pluginApplication)
        {
            this.RevitApp = extCmdData.Application.Application;
            this.uiDoc = extCmdData.Application.ActiveUIDocument;
            this.PluginApplication = pluginApplication;
        }
        
        /// <summary>
        /// Gets its elements according to selType, converts them to plugin spaces and attaches the
        /// air devices found in each; any failed precondition returns an empty project rather than
        /// null, and for Rectangular the temporary outline elements are deleted at the end.
        /// </summary>
        public override SpaceProject SpaceSelection(string prompt, bool singleOnly = false, RoomSelectionType selType = RoomSelectionType.PolygonalSpace, double roomHeight = 0, SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.Rectangular, bool showErrorMessageForDisallowedShapes = false)
        {
            List<Autodesk.Revit.DB.Element> selectedElements = null;
            Models.Spaces.Spaces pluginSpaces;
            List<Models.Ventilation.AirDevice> pluginAirDevices;
            List<Autodesk.Revit.DB.Element> generalFamilyInstances;
            switch (selType)
            {
                case RoomSelectionType.PolygonalSpace:
                    // Interactive selection of MEP spaces; the result is rejected when nothing is
                    // chosen, when more than one is chosen in single mode, or when the first entry
                    // is null.
                    selectedElements = SpaceRevitSelections.MepSpacesSelection(uiDoc, prompt, singleOnly, allowedRoomShapes, showErrorMessageForDisallowedShapes);
                    if (selectedElements == null || selectedElements.Count == 0 ||
                        (singleOnly && selectedElements.Count > 1) || (selectedElements.First() == null))
                        return EmptySpaceProject;
                    break;
                case RoomSelectionType.PolygonalRoom:
                    // Uses elements stored earlier on the plugin application, and exactly one is
                    // required; they are later cast to MEP Space, so this list must hold spaces
                    // for this path.
                    selectedElements = (PluginApplication as VentilationRevitApplication).RoomSelectionElements;
                    if (selectedElements == null || selectedElements.Count != 1 || (selectedElements.First() == null))
                        return EmptySpaceProject;
                    break;
                case RoomSelectionType.Rectangular:
                    selectedElements = (PluginApplication as VentilationRevitApplication).RoomSelectionElements;
                    // The rectangular path needs at least three outline elements, because fewer
                    // cannot close a loop, and it rejects the whole selection if any entry is
                    // null.
                    if (selectedElements == null || selectedElements.Count < 3 || selectedElements.Any(elem => elem == null))
                        return EmptySpaceProject;
                    break;
            }

            // If any converted space is null (for example ToPluginSpace produced nothing), the
            // whole selection is dropped instead of returning a partial project.
            var spaces = MechanicalElementsToPluginSpaces(selType, selectedElements, roomHeight);
            if (spaces.Any(space => space == null))
                return EmptySpaceProject;

            foreach(var space in spaces)
            {
                // Curves are replaced in place on each space before the devices are attached.
                OptimizeSpaceCurves(space);
            }

            //Get the air devices
            pluginAirDevices = new List<Models.Ventilation.AirDevice>();
            switch (selType)
            {
                case RoomSelectionType.PolygonalSpace:
                case RoomSelectionType.PolygonalRoom:
                    // Devices of selectedElements[i] are attached to spaces[i], so this relies on
                    // the conversion keeping the spaces in the same order as the selection.
                    for (var i = 0; i < selectedElements.Count; i++)
                    {
                        generalFamilyInstances = FetchContainingFamilyInstances((Autodesk.Revit.DB.Mechanical.Space)selectedElements[i]);
                        HandleTerminals(generalFamilyInstances, ref spaces, ref pluginAirDevices, i);
                    }
                    break;
                case RoomSelectionType.Rectangular:
                    // One millimetre is added before converting to feet, so the search solid
                    // reaches 1 mm past roomHeight; for example 2700 mm becomes 2701 mm, about
                    // 8.8616 ft.
                    var roomheightInFeet = (roomHeight + 1).ToRevitUnits(UnitTypeId.Millimeters);
                    generalFamilyInstances = FetchContainingFamilyInstances(selectedElements, roomheightInFeet);
                    // The rectangular path always produces exactly one space, so every terminal
                    // goes to index 0.
                    HandleTerminals(generalFamilyInstances, ref spaces, ref pluginAirDevices, 0);
                    break;
                default:
                    return EmptySpaceProject;
            }

            if (selType == RoomSelectionType.Rectangular)
            {
                // The outline elements are deleted only after FetchContainingFamilyInstances has
                // built its solid from them; deleting them earlier would leave no geometry to
                // search with.
                using (var deleteAreaTransaction = new Transaction(uiDoc.Document, "Delete polygon area"))
                {
                    deleteAreaTransaction.Start();
                    RevitUtils.DeleteFamilyInstances(uiDoc, selectedElements);
                    deleteAreaTransaction.Commit();
                }
            }

            SpaceProject pluginSpaceProject = new SpaceProject { SpaceList = spaces, AirDevices = pluginAirDevices };
            return pluginSpaceProject;
        }

        /// <summary>
        /// Collects every MEP space in the document and groups them into floors by level; spaces
        /// without a level are skipped, and any exception gives null instead of a project.
        /// </summary>
        public override SpaceProject ReadSpacesFromActiveProject()
        {
            var spinner = new ProgressViewRunner(() => new ProgressbarView("Reading spaces...", null, ""));
            try
            {
                SpaceProject pluginSpaceProject = new SpaceProject();
                var spaces = ElementIterGeneric.ElementsCollector<SpatialElement>(uiDoc.Document).OfCategory(BuiltInCategory.OST_MEPSpaces).ToElements();

                spinner.Start(1000);
                foreach (Autodesk.Revit.DB.Element element in spaces)
                {
                    Autodesk.Revit.DB.Mechanical.Space mechanicalSpace = (Autodesk.Revit.DB.Mechanical.Space)element;
                    if (mechanicalSpace.Level != null)
                    {
                        // Floors are matched by level element id, so the first space found on a
                        // level creates that Floor and later spaces join it.
                        var level = pluginSpaceProject.Floors.Find(x => x.Id == mechanicalSpace.Level.Id.ElementIdValue());
                        if (level == null)
                        {
                            level = new Models.Spaces.Floor { Name = mechanicalSpace.Level.Name, Id = mechanicalSpace.Level.Id.ElementIdValue() };
                            var pluginSpace = mechanicalSpace.ToPluginSpace(uiDoc.Document);
                            // A space whose conversion returns null is dropped, but its level is
                            // still added, so a floor can end up with an empty SpaceList.
                            if (pluginSpace != null)
                                level.SpaceList.Add(pluginSpace);
                            pluginSpaceProject.Floors.Add(level);
                        }
                        else
                        {
                            var pluginSpace = mechanicalSpace.ToPluginSpace(uiDoc.Document);
                            if (pluginSpace != null)
                                level.SpaceList.Add(pluginSpace);
                        }
                    }
                }

                spinner.Stop(2000);

                return pluginSpaceProject;

            }
            catch
            {
                // Stopping the spinner is guarded on its own, so a failure there cannot hide the
                // null result.
                try
                {
                    spinner?.Stop(2000);
                }
                catch { }

                return null;
            }


        }

        /// <summary>
        /// All document changes run inside one transaction group, so a failure anywhere rolls back
        /// family loading, parameters and placement together; it returns the placed variant's
        /// ProductCodeAll, or an empty string after an error.
        /// </summary>
        public override string PlaceAirDevice(Space pluginSpace, AirDevice airDevice, ProductInstance productInstance, VentilationService ventilationService)
        {
            string revitSymbolId;
            using (TransactionGroup trgGroup = new TransactionGroup(uiDoc.Document, "Place air device"))
            {
                trgGroup.Start();

                try
                {
                    var revitService = (VentilationRevitService)ventilationService;
                    // The device is passed by ref, so the code after this uses whatever instance
                    // CreateTempDatabase leaves in airDevice.
                    revitService.CreateTempDatabase(ref airDevice);

                    // First throws when no variant matches the instance's VariantId; the catch
                    // below turns that into a message box, rollback and log entry.
                    var activeProductVariant = airDevice.Variants.First(v => v.ID.Equals(productInstance.VariantId));
                    if (activeProductVariant == null)
                    {
                        trgGroup.RollBack();
                        throw new Exception("Cannot find the variant (" + productInstance.VariantId + ")");
                    }

                    //  ---- Adding new product to database ---- /
                    List<AirDevice> productsToDB = new List<AirDevice>();
                    productsToDB.Add(airDevice);
                    this.ventilationService.AddProductsToDataSet(productsToDB);

                    // Climate beams get the heat/cool product service and all other devices the
                    // plain ventilation one; productInstance must be the matching instance subtype
                    // or the cast throws.
                    var productService = default(RevitVentilationProductService);
                    var clBeam = airDevice as ClimateBeam;
                    if (clBeam != null) productService = new RevitHeatCoolVentilationProductService(CustomerSpecificData.ApplicationName, RevitApp, uiDoc, clBeam, (ClimateBeamInstance)productInstance, string.Empty);
                    else productService = new RevitVentilationProductService(CustomerSpecificData.ApplicationName, RevitApp, uiDoc, airDevice, (AirDeviceInstance)productInstance, string.Empty);

                    string symbolId = string.Empty;
                    // symbolId is filled by ref but not used afterwards here.
                    var fs = productService.GetFamilySymbol(ref symbolId);
                    productService.SetFamilyParams();

                    // A position at the origin is taken to mean "not placed": the family symbol
                    // and its parameters are still prepared and committed, but no instance is
                    // created.
                    if (productInstance.Position != new Point3D(0, 0, 0))
                    {
                        // The plugin position is converted to Revit's internal feet before it
                        // becomes the insertion point.
                        var instXyz = new XYZ(productInstance.Position.X, productInstance.Position.Y, productInstance.Position.Z).ToFeet();
                        var point = new XYZ(instXyz.X, instXyz.Y, instXyz.Z);

                        Transaction trPlaceProduct = new Transaction(uiDoc.Document);
                        trPlaceProduct.Start("Place the actual device");

                        // A symbol must be active before an instance can be created from it, and
                        // the regenerate makes that activation take effect.
                        if (!fs.IsActive)
                        {
                            fs.Activate();
                            uiDoc.Document.Regenerate();
                        }

                        // The level is cast straight from pluginSpace.Level, so the space must
                        // hold a Revit Level object, as ConvertMechanicalRoomsToPluginSpaces sets.
                        FamilyInstance familyInstance = uiDoc.Document.Create.NewFamilyInstance(point, fs, (Level)pluginSpace.Level, StructuralType.NonStructural);
                        if (familyInstance is null)
                        {
                            trPlaceProduct.RollBack();
                            trgGroup.RollBack();
                            throw new Exception("Cannot create instance of variant (" + productInstance.VariantId + ")");
                        }
                        // Regenerating before rotation makes sure the new instance's geometry and
                        // transform are current when it is turned to the requested direction and
                        // normal.
                        uiDoc.Document.Regenerate();
                        CInstanceCreator.rotateInstance(familyInstance, productInstance.Direction.ToXYZ(), productInstance.Normal.ToXYZ());

                        trPlaceProduct.Commit();

                        // Instance parameters and systems are set only after the placement
                        // transaction is committed, but still inside the outer group, so a later
                        // failure still undoes the placement.
                        this.ventilationService.CopyAdditionalParamFromInstanceToVariant(productInstance, airDevice);

                        productService.FamilyInstances.Add(familyInstance);

                        productService.SetFamilyInstanceParams();
                        if (!String.IsNullOrEmpty(productInstance.SystemId))
                        {
                            productService.SetFamilyInstanceSystems();
                        }
                    }

                    trgGroup.Commit();
                }
                catch (Exception ex)
                {
                    // On any error the user sees the message, the whole group is rolled back, the
                    // exception is logged, and the caller gets an empty string, never a partial
                    // placement.
                    MessageBox.Show(ex.Message);
                    trgGroup.RollBack();

                    this.PluginApplication.WriteLogComment(ex, "SpaceRevitService/PlaceAirDevice");
                    return string.Empty;
                }
                // This lookup is outside the try, so a missing or repeated variant id throws to
                // the caller instead of being logged; Single throws on zero or several matches.
                return airDevice.Variants.Single(v => v.ID == productInstance.VariantId)?.ProductCodeAll;
            }
        }

        /// <summary>
        /// All update work is delegated to the passed service; on success it returns the new
        /// variant's ProductCodeAll (null if that variant id is not in newDevice), otherwise an
        /// empty string.
        /// </summary>
        public override string UpdateDevice(AirDeviceInstance origInst, AirDeviceInstance newInst, AirDevice newDevice, VentilationService ventilationService, Space space)
        {
            if (ventilationService.UpdateDevice(origInst, newInst, newDevice))
            {
                var originalSymbol = uiDoc.Document.GetElement(origInst.Id);

                return newDevice.Variants.Find(prodVariant => prodVariant.ID == newInst.VariantId)?.ProductCodeAll;
            }
            return string.Empty;
        }

        /// <summary>
        /// Replacing is delete-then-place: if the delete fails, nothing new is placed and an empty
        /// string is returned.
        /// </summary>
        public override string ReplaceDevice(Space space, ProductInstance origInstance, ProductInstance newInstance, AirDevice newDevice, VentilationService ventilationService)
        {
            if (DeleteDevice(space, origInstance))
            {
                return PlaceAirDevice(space, newDevice, newInstance, ventilationService);
            }
            return string.Empty;
        }

        public override bool DeleteDevice(Space space, ProductInstance productInstance)
        {
            return ventilationService.DeleteDevice(productInstance);
        }

        /// <summary>
        /// Marks each device as needing symbol selection when no family named after its sanitized
        /// product code exists yet, then either skips the dialog or shows the new or old insert
        /// view.
        /// </summary>
        public override bool ShowInsertProductsView(SpaceProject customerSpaceProject, object viewConfig = null, List<BelviLixProjectSystem> selectedSystems = null, Common.PlatformSettings settings = null)
        {
            foreach (AirDevice device in customerSpaceProject.AirDevices)
            {
                string productId = device.ProductCodeAll;
                // The sanitized product code is used as the family name to look up, so illegal
                // characters are stripped first, in place through ref.
                StaticUtils.RemoveIllegalRfaCharacters(ref productId);
                device.AllowSymbolSelection = !uiDoc.FamilyExists(productId);
            }

            InsertProductsViewConfig config = (InsertProductsViewConfig)viewConfig;

            // Only the first space's instances decide the shortcut, so SpaceList must contain at
            // least one space.
            var prods = customerSpaceProject.SpaceList[0].ProductInstances;
            // The dialog is skipped only when the config explicitly hides deletions and every
            // instance is a delete; a null config makes this false, so the dialog is shown.
            if (config?.ShowProductsToDelete == false && !prods.Exists(prod => prod.Operation != ProductInstance.OperationType.Delete))
            {
                prods.ForEach(prod => prod.CanExecuteOperation = true);
                return true;
            }
            else
            {
                if (CustomerSpecificData.UseNewInsertProductsView)
                {
                    InsertProductsViewModelNew viewModel = new InsertProductsViewModelNew(customerSpaceProject, RevitSystemsService.GetVentilationSystems(uiDoc.Document), RevitSystemsService.GetHeatingAndCoolingSystems(uiDoc.Document), config, selectedSystems);
                    InsertProductsViewNew view = new InsertProductsViewNew(viewModel);
                    // A closed dialog with no result (null) counts as cancelled.
                    return view.ShowDialog() ?? false;
                }
                else
                {
                    InsertProductsViewModel viewModel = new InsertProductsViewModel(customerSpaceProject, RevitSystemsService.GetVentilationSystems(uiDoc.Document), RevitSystemsService.GetHeatingAndCoolingSystems(uiDoc.Document), config, selectedSystems, settings, false);
                    InsertProductsView view = new InsertProductsView(viewModel);
                    return view.ShowDialog() ?? false;
                }
            }
        }

        /// <summary>
        /// For each found terminal, uses the device serialized in its family metadata or, when
        /// there is none, the database lookup; the result becomes a product instance on
        /// pluginSpaces[spaceIndex], and devices are merged by ID into the shared airDevices list.
        /// </summary>
        private void HandleTerminals(List<Autodesk.Revit.DB.Element> terminals, ref Models.Spaces.Spaces pluginSpaces, ref List<Models.Ventilation.AirDevice> airDevices, int spaceIndex)
        {
            foreach (var terminal in terminals)
            {
                Models.Ventilation.AirDevice airDevice = null;
                var familyInstance = (FamilyInstance)terminal;
                string serialized = familyInstance.Symbol.Family.GetMetaData(CustomerSpecificData.XRecordVariableName);

                // Add elements that has terminal family symbol (not necessarily diffusor-family).
                // Terminals without xrecord are assumed to be unrecognized airdevices from VT, created before V4.12.
                if (string.IsNullOrEmpty(serialized))
                {
                    HandleMcDatabaseProduct(familyInstance, pluginSpaces[spaceIndex], ref airDevices);
                }
                else
                {
                    // Metadata that does not deserialize to a product is skipped without adding
                    // anything.
                    airDevice = Utils.DeserializeToProduct(serialized);
                    if (airDevice == null)
                        continue;

                    var activeVariant = ventilationService.GetActiveVariant(airDevice, terminal); // Can't assume that variants match, terminal can have two identical devices, one of them having different variant (could have different flowrate ot some other value for example)
                    // Devices or variants without an ID cannot be matched against the shared list
                    // later, so those terminals are ignored.
                    if (airDevice.ID == null || activeVariant == null || activeVariant.ID == null)
                        continue;

                    var productInstance = ventilationService.CreateProductInstance(terminal, airDevice, activeVariant);

                    if (pluginSpaces[spaceIndex].ProductInstances == null)
                        pluginSpaces[spaceIndex].ProductInstances = new List<ProductInstance>();
                    pluginSpaces[spaceIndex].ProductInstances.Add(productInstance);

                    // One AirDevice per ID is kept across all spaces; a later terminal with the
                    // same device ID only adds its variant if that variant is not already listed.
                    var device = airDevices.Find(a => a.ID == airDevice.ID);
                    if (device == null)
                    {
                        device = airDevice;
                        airDevices.Add(device);
                    }
                    if (device.Variants.Find(v => v?.ID == productInstance.VariantId) == null)
                    {
                        // The variant added is taken from this terminal's freshly deserialized
                        // device, looked up by the instance's VariantId.
                        device.Variants.Add(airDevice.Variants.FirstOrDefault(v => v.ID == productInstance.VariantId));
                    }
                }
            }
        }

        /// <summary>
        /// For terminals without metadata, asks the ventilation service to recognise the family;
        /// returns true when a device was recognised, even if no product instance could be created
        /// from it.
        /// </summary>
        private bool HandleMcDatabaseProduct(FamilyInstance familyInstance, Space space, ref List<Models.Ventilation.AirDevice> airDevices)
        {
            // Recognised devices are handled through their first variant only.
            AirDevice device = ventilationService.HandleMcDatabaseProduct(familyInstance);
            if (device != null)
            {
                ProductInstance productInstance = null;
                var existingDevice = airDevices.Find(airDevice => airDevice.ID == device.ID);
                if (existingDevice == null)
                {
                    airDevices.Add(device);
                    productInstance = ventilationService.CreateProductInstance(familyInstance, device, device.Variants[0]);
                }
                else
                {
                    AirDeviceVariant newVariant = device.Variants[0];
                    if (!existingDevice.Variants.Exists(variant => variant.ID == newVariant.ID))
                        existingDevice.Variants.Add(newVariant);
                    productInstance = ventilationService.CreateProductInstance(familyInstance, device, newVariant);
                }
                // Unlike the metadata path, this path does not create space.ProductInstances, so
                // the list must already exist.
                if (productInstance != null)
                    space.ProductInstances.Add(productInstance);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns an empty Spaces list when there is no usable input or the selection type is
        /// unknown; otherwise it converts outline lines or MEP spaces.
        /// </summary>
        private Models.Spaces.Spaces MechanicalElementsToPluginSpaces(RoomSelectionType selType, List<Autodesk.Revit.DB.Element> elements, double height)
        {

            if (elements == null || elements.Count == 0 || (elements.First() == null))
                return new Models.Spaces.Spaces();

            switch (selType)
            {
                case RoomSelectionType.Rectangular:
                    return ConvertMechanicalRoomsToPluginSpaces(elements, height);
                case RoomSelectionType.PolygonalSpace:
                case RoomSelectionType.PolygonalRoom:
                    return ConvertMechanicalSpacesToPluginSpaces(elements);
                default:
                    return new Models.Spaces.Spaces();
            }
        }

        /// <summary>
        /// Finds the first HVAC connector that is not outbound and carries supply or return air,
        /// and returns its system's UniqueId; no match, no system or any exception gives an empty
        /// string.
        /// </summary>
        private string GetSystemId(Autodesk.Revit.DB.Element element)
        {
            var familyInstance = (FamilyInstance)element;
            try
            {
                var connector = familyInstance?.MEPModel.ConnectorManager?.Connectors
                                                     .Cast<Connector>()
                                                     .Where(connector =>
                                                        connector.Domain == Domain.DomainHvac &&
                                                        connector.Direction != FlowDirectionType.Out &&
                                                        (connector.DuctSystemType == Autodesk.Revit.DB.Mechanical.DuctSystemType.SupplyAir ||
                                                        connector.DuctSystemType == Autodesk.Revit.DB.Mechanical.DuctSystemType.ReturnAir))
                                                     .ToList()
                                                     .FirstOrDefault();
                if (connector?.MEPSystem != null)
                {
                    return connector.MEPSystem.UniqueId.ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Matches a connector whose Description equals the connection id as text (701 matches
        /// "701") and resolves its piping system; no match or any exception gives null.
        /// </summary>
        private BelviLixProjectSystem GetPipeSystem(Autodesk.Revit.DB.Element element, int connectionId)
        {
            var familyInstance = (FamilyInstance)element;
            try
            {
                var connector = familyInstance?.MEPModel.ConnectorManager?.Connectors
                                                     .Cast<Connector>()
                                                     .Where(connector => connector.Description == connectionId.ToString())
                                                     .ToList()
                                                     .FirstOrDefault();

                if (connector?.MEPSystem != null)
                {
                    return RevitSystemsService.GetPipingSystem(uiDoc.Document, connector.MEPSystem.UniqueId.ToString(), false);
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// get family instances that are located in the given space.
        /// </summary>
        /// <returns>List with terminals, Autodesk.Revit.DB.Element</returns>
        private List<Autodesk.Revit.DB.Element> FetchContainingFamilyInstances(Autodesk.Revit.DB.Mechanical.Space revitSpace)
        {
            var returnElements = new List<Autodesk.Revit.DB.Element>();
            var builtInParList = new List<BuiltInCategory>
                                 {
                                     BuiltInCategory.OST_DuctTerminal,
                                     BuiltInCategory.OST_DuctAccessory,
                                     BuiltInCategory.OST_MechanicalEquipment
                                 };
            var familyInstances = RevitUtils.GetFamilyInstancesFromRevit(uiDoc, builtInParList);

            Autodesk.Revit.DB.Mechanical.Space foundRoom = null;
            foreach (var element in familyInstances)
            {
                if (((FamilyInstance)element).TryGetSpace(ref foundRoom))
                {
                    if (foundRoom != null && foundRoom.Id == revitSpace.Id)
                        if (returnElements.Find(inst => inst.Id == element.Id) == null)
                            returnElements.Add(element);
                }
            }

            return returnElements;
        }

        /// <summary>
        /// get family instances that are inside the space solid.
        /// </summary>
        /// <returns>List with terminals, Autodesk.Revit.DB.Element</returns>
        private List<Autodesk.Revit.DB.Element> FetchContainingFamilyInstances(List<Autodesk.Revit.DB.Element> elements, double height)
        {
            // The outline lines are ordered into a continuous chain (0.001 tolerance) before
            // CurveLoop.Create, which needs connected curves, and the loop is then extruded
            // straight up by height feet.
            var curveList = RevitUtils.GetLinesFromElements(elements);
            var sortedCurveList = RevitUtils.SortCurves(curveList, 0.001);
            CurveLoop loop = CurveLoop.Create(sortedCurveList);
            Solid spaceSolid = GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, new XYZ(0, 0, 1), height);
            var elementsInSolid = RevitUtils.GetElementsInsideSolid(uiDoc, spaceSolid, new List<BuiltInCategory> { BuiltInCategory.OST_DuctTerminal, BuiltInCategory.OST_DuctAccessory, BuiltInCategory.OST_MechanicalEquipment });
            return elementsInSolid;
        }

        /// <summary>
        /// Elements are cast to MEP spaces and converted; ToPluginSpace may return null, which
        /// SpaceSelection then rejects as a failed selection.
        /// </summary>
        private Models.Spaces.Spaces ConvertMechanicalSpacesToPluginSpaces(List<Autodesk.Revit.DB.Element> elements)
        {
            Models.Spaces.Spaces pluginSpaces = new Models.Spaces.Spaces();
            pluginSpaces.AddRange(elements.Cast<Autodesk.Revit.DB.Mechanical.Space>()
                       .Where(mechanicalSpace => mechanicalSpace != null)
                       .Select(mechanicalSpace => mechanicalSpace.ToPluginSpace(uiDoc.Document)));

            return pluginSpaces;
        }

        /// <summary>
        /// Builds a single plugin space from the outline lines, with points in millimetres, chained
        /// into order, empty id and name, zero loads, the given height and the active view's level.
        /// </summary>
        private Models.Spaces.Spaces ConvertMechanicalRoomsToPluginSpaces(List<Autodesk.Revit.DB.Element> elements, double height)
        {
            RevitUtils.GetStartAndEndPointsFromLineElements(elements, out List<XYZ> startPointList, out List<XYZ> endPointList);
            var spaceDataList = new List<SpaceCurve>();

            for (var i = 0; i < startPointList.Count; i++)
            {
                var origPointStart = RevitUtils.PointToMillimeters(startPointList[i]).ToPoint3D();
                // Rounding to five decimals removes floating noise from the unit conversion, for
                // example 1234.5678912 becomes 1234.56789, so that matching endpoints compare
                // equal during sorting.
                var roundedPointStart = new Point3D(Math.Round(origPointStart.X, 5), Math.Round(origPointStart.Y, 5), Math.Round(origPointStart.Z, 5));
                var origPointEnd = RevitUtils.PointToMillimeters(endPointList[i]).ToPoint3D();
                var roundedPointEnd = new Point3D(Math.Round(origPointEnd.X, 5), Math.Round(origPointEnd.Y, 5), Math.Round(origPointEnd.Z, 5));
                var lineData = new SpaceCurve
                {
                    Type = "Line",
                    StartPoint = roundedPointStart,
                    EndPoint = roundedPointEnd
                };
                spaceDataList.Add(lineData);
            }

            var sortedList = SortLines(spaceDataList);

            var space = new Space
                        {
                            Id = string.Empty,
                            Name = string.Empty,
                            SupplyAirFlow = 0,
                            ExtractAirflow = 0,
                            CoolingDemand = 0,
                            HeatingDemand = 0,
                            Height = height,
                            Curves = sortedList,
                            Level = uiDoc.Document.GetElement(RevitUtils.ActiveViewLevel(uiDoc)) as Autodesk.Revit.DB.Level
            };

            var pluginSpaces = new Models.Spaces.Spaces();
            pluginSpaces.Add(space);
            return pluginSpaces;
        }

        /// <summary>
        /// Starts from the first line and follows end-to-start connections; a line that cannot be
        /// reached from the first one does not appear in the result, and the list needs at least
        /// one curve.
        /// </summary>
        private List<SpaceCurve> SortLines(List<SpaceCurve> curveList)
        {
            var sortedList = new List<SpaceCurve>();

            sortedList.Add(curveList[0]);

            AddNextToList(curveList[0], curveList, sortedList);

            return sortedList;
        }

        /// <summary>
        /// Recursively appends the first line whose start lies within 0.001 of currentLine's end,
        /// and stops as soon as that line is already in sortedList, which happens when the loop
        /// closes. For a square A→B→C→D it yields A, B, C, D, and D's end finds A again and stops
        /// the walk.
        /// </summary>
        private void AddNextToList(SpaceCurve currentLine, List<SpaceCurve> curveList, List<SpaceCurve> sortedList)
        {
            for (var i = 0; i < curveList.Count; i++)
            {
                if (currentLine.EndPoint.IsApproximatelyEqualPoints(curveList[i].StartPoint, 0.001))
                {
                    var existingLine = sortedList.Find(l => l.StartPoint.IsApproximatelyEqualPoints(curveList[i].StartPoint, 0.001) && l.EndPoint.IsApproximatelyEqualPoints(curveList[i].EndPoint, 0.001));
                    if (existingLine == null)
                    {
                        sortedList.Add(curveList[i]);
                        AddNextToList(curveList[i], curveList, sortedList);
                    }
                    // Only the first line that connects is considered, even when it was already
                    // added, so branches in the outline are not explored.
                    return;
                }
            }
        }

        /// <summary>
        /// Sets fixed sample additional properties and electrical connection data on the product's
        /// selected variant and serializes the product; a product with no selected variant is left
        /// unchanged.
        /// </summary>
        private void AddTestAdditionalProperties(AirDevice product)
        {
            var activeVariant = product.GetSelectedVariant();
            if (activeVariant == null)
                return;

            var testlist = new List<KeyValueItem>();
            testlist.Add(new KeyValueItem { Item = "Pressure drop (pa)", Value = "10.2 pa", Visible = true });
            testlist.Add(new KeyValueItem { Item = "Sound Power Level", Value = "48.2", Visible = true });
            testlist.Add(new KeyValueItem { Item = "Sound Power Level (A-weighted)", Value = "48.2", Visible = true });
            testlist.Add(new KeyValueItem { Item = "Sound Level by octave band", Value = "48 33 28 28 26 20 13 16", Visible = true });
            testlist.Add(new KeyValueItem { Item = "Throw Length", Value = "0.2", Visible = true });
            testlist.Add(new KeyValueItem { Item = "Terminal air velocity", Value = "0.2", Visible = false });
            testlist.Add(new KeyValueItem { Item = "Room temp", Value = "20", Visible = false });
            testlist.Add(new KeyValueItem { Item = "Supply temp", Value = "20", Visible = false });

            activeVariant.AdditionalProperties = testlist;
            product.GetSelectedVariant().ElectConnData = new ElectConnDimData
            {
                ConnId = 701,
                Voltage = 230.0f,
                Phases = 1,
                Power = 100.0f,
                Current = 10.0f,
                CosPhi = 0.9f
            };

            // The serialized text is kept only in a local variable and not returned.
            string serialized = XmlSerializeUtils.SerializeObject(product);
        }

        /// <summary>
        /// Spaces with more than four edges that the helper reports as rectangular get their curves
        /// replaced by the helper's corrected start and end lists; spaces with four or fewer edges,
        /// or with other shapes, keep their curves.
        /// </summary>
        private void OptimizeSpaceCurves(Space space)
        {
            var roundedPointStartList = new List<XYZ>();
            var roundedPointEndList = new List<XYZ>();
            var roundedPointStartListFixed = new List<XYZ>();
            var roundedPointEndListFixed = new List<XYZ>();

            foreach (var spaceCurve in space.Curves)
            {
                roundedPointStartList.Add(spaceCurve.StartPoint.ToXYZ());
                roundedPointEndList.Add(spaceCurve.EndPoint.ToXYZ());
            }


            if (roundedPointStartList.Count > 4 && RevitUtils.IsShapeRectangular(roundedPointStartList, roundedPointEndList, ref roundedPointStartListFixed, ref roundedPointEndListFixed))
            {
                var fixedSpaceCurves = new List<SpaceCurve>();
                for (var i = 0; i < roundedPointStartListFixed.Count; i++)
                {
                    // The replacement curves set only start and end points, so Type stays at its
                    // default, unlike the "Line" type set when building rectangular spaces.
                    var newCurve = new SpaceCurve
                    {
                        StartPoint = roundedPointStartListFixed[i].ToPoint3D(),
                        EndPoint = roundedPointEndListFixed[i].ToPoint3D()
                    };
                    fixedSpaceCurves.Add(newCurve);
                }
                space.Curves = fixedSpaceCurves;
            }
        }
    }
}
