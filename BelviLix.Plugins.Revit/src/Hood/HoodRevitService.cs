/*
 * Inserts a hood product into the active Revit project. InsertHood first prepares a temporary
 * product database. It then uses HoodFrameToRevit to load a frame family from the add-in's
 * template folder, place frame instances through CInstanceCreator and remove the family again,
 * keeping only each instance's point and orientations. For every frame position and every hood
 * module, RevitHoodProductService builds an extract device family and, when the module has one, a
 * supply device family. It places each device shifted along the frame's hand orientation, sets
 * offset and air flow, and connects it to the chosen duct system. Each frame's devices are grouped
 * into an assembly inside one transaction group that is rolled back on failure. Initialize must
 * run before InsertHood because it supplies the application and document.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.ProgressView;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.McRevClient;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Revit.CreateFamily;
using BelviLix.Plugins.Services;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitCommonUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using ExtensionMethods = BelviLix.Plugins.Extensions.ExtensionMethods;

namespace BelviLix.Plugins.Revit.Hood
{
    public class HoodRevitService : HoodService
    {
        /// <summary>
        /// Set only by Initialize. InsertHood and the product services read the document through
        /// it.
        /// </summary>
        protected UIDocument revitUiDoc;
        /// <summary>
        /// A new instance is created by each CreateTempDatabase call, and DeleteTempDatabase later
        /// uses it to remove the temporary database file.
        /// </summary>
        private QPDManager qpdManager;

        public HoodRevitService(UIControlledApplication revitUiApplication)
        {
            // The client name comes from customer data when present, with (Hood) appended;
            // otherwise a fixed default is used.
            McRevApi = new McRevApiClient(string.IsNullOrEmpty(CustomerData.CustomerSpecificData?.ApplicationName)
                ? "Hood plugin application"
                : $"{CustomerData.CustomerSpecificData?.ApplicationName} (Hood)");
            McRevApi.Initialize(revitUiApplication);
        }

        public McRevApiClient McRevApi { get; set; }
        protected Autodesk.Revit.ApplicationServices.Application RevitApp { get; set; }

        /// <summary>
        /// Returns the hood's product code on success. Returns null when frame placement fails,
        /// when no frame instance was created, or when any step throws. Exceptions are shown in a
        /// message box instead of being propagated. A frame position gets its own assembly only
        /// when at least two device instances were created for it.
        /// </summary>
        public override string InsertHood(global::BelviLix.Plugins.Models.Hood.Hood hood)
        {
            var progressRunner = new ProgressViewRunner(() => new ProgressbarView($"Insert hoods {hood.ProductCode}"));
            var statusMessage = string.Empty;
            TransactionGroup transGroup = null;

            try
            {
                // The temporary database must exist first, because CreateFamilyObject passes
                // hood.QpdTempFileName to every device family.
                CreateTempDatabase(ref hood);

                using (transGroup = new TransactionGroup(revitUiDoc.Document, $"Insert {hood.ProductCode}"))
                {
                    transGroup.Start();

                    var frameFamily = new HoodFrameToRevit(RevitApp, revitUiDoc,
                        hood.BottomOffset, hood.WidthWithExtensions, hood.Depth, hood.Height);

                    var frameFamilyInstanceLocations = new List<RevitFamilyInstanceLocation>();

                    Level level = null;
                    // Returns -1 when loading, sizing or cleanup throws, 0 when no frame instance
                    // came back, and otherwise the instance count. Only the positive case fills
                    // locations and level.
                    var frameSucceeded = frameFamily.AddFrames(ref statusMessage, ref frameFamilyInstanceLocations, ref level);
                    switch (frameSucceeded)
                    {
                        case -1:
                            throw new Exception(statusMessage);
                        case 0:
                            // Legacy hoods doesn't have hood frame family template.
                            transGroup?.RollBack();
                            return null;
                    }

                    progressRunner.Start(1000);

                    var revitFamilyInstances = new List<ElementId>();
                    // Each extract device insert overwrites this value while the supply insert
                    // discards its category, so the assembly uses the category reported by the
                    // last extract device.
                    var categoryId = RevitUtils.NewElementId(0);

                    foreach (var frameFamilyLocation in frameFamilyInstanceLocations)
                    {
                        foreach (var hoodModule in hood.HoodModules)
                        {
                            var hoodRevitService = new RevitHoodProductService(RevitApp, revitUiDoc, hood, hoodModule, RevitHoodProductService.HoodExtractClassId);

                            var familyInstanceLocation = new RevitFamilyInstanceLocation(
                                frameFamilyLocation.Location,
                                frameFamilyLocation.FacingOrientation,
                                frameFamilyLocation.HandOrientation)
                            {
                                // Overrides Location-param with modified location and
                                // keeps orientation params same as in frame family.
                                Location = SetModuleLocationInHood(frameFamilyLocation, hoodModule.Position)
                            };

                            // A failed extract or supply device ends the whole insert. The
                            // exception reaches the catch below, which rolls back the group and
                            // shows statusMessage.
                            if (!hoodRevitService.AddHoodDevice(ref statusMessage, familyInstanceLocation, level, out var instanceIds, out categoryId))
                            {
                                DeleteTempDatabase(hood);
                                throw new Exception(statusMessage);
                            }

                            revitFamilyInstances.AddRange(instanceIds);

                            // A module without a supply device contributes only its extract
                            // device.
                            if (!hoodModule.HasSupplyDevice)
                            {
                                continue;
                            }

                            var hoodSupplyRevitService = new RevitHoodProductService(RevitApp, revitUiDoc, hood, hoodModule, RevitHoodProductService.HoodSupplyClassId);
                            if (!hoodSupplyRevitService.AddHoodDevice(ref statusMessage, familyInstanceLocation, level, out instanceIds, out _))
                            {
                                DeleteTempDatabase(hood);
                                throw new Exception(statusMessage);
                            }

                            revitFamilyInstances.AddRange(instanceIds);
                        }

                        // conversion wants at least 2 familyinstance, or will crash
                        if (revitFamilyInstances.Count < 2)
                        {
                            // Clearing here keeps one frame's single device from being grouped
                            // with the next frame's devices.
                            revitFamilyInstances.Clear();
                            continue;
                        }

                        // Now that all the devices have been added to the project, group them into an assembly
                        var hoodName = RevitAssembly.GetUniqueName(revitUiDoc, hood.ProductCode);
                        RevitAssembly.Create(revitUiDoc, revitFamilyInstances, categoryId, hoodName);
                        revitFamilyInstances.Clear(); // empty for next loop
                    }

                    // Assimilate merges all inner transactions into a single undo step named after
                    // the product code.
                    transGroup.Assimilate();
                    progressRunner.Stop(2000);
                }

                DeleteTempDatabase(hood);
                return hood.ProductCode;
            }
            catch (Exception ex)
            {
                // Stopping the progress view may itself throw. That exception is swallowed so the
                // rollback and cleanup below still run.
                try
                {
                    progressRunner.Stop(2000);
                }
                catch
                {
                }
                // The using block has already disposed the group by now, and IsValidObject keeps
                // RollBack from being called on a disposed object.
                if (transGroup?.IsValidObject == true)
                    transGroup.RollBack();
                DeleteTempDatabase(hood);

                MessageBox.Show($"Cannot insert hood to Revit project.{Environment.NewLine}{ex.Message}",
                    "Hood insert operation", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return null;
        }

        public void Initialize(Autodesk.Revit.ApplicationServices.Application revitApplication,
            UIDocument revitUiDocument)
        {
            RevitApp = revitApplication;
            revitUiDoc = revitUiDocument;
        }

        /// <summary>
        /// The position is read as millimetres and converted to Revit internal units before
        /// CInstanceCreator.move applies it together with the frame's hand orientation.
        /// </summary>
        private XYZ SetModuleLocationInHood(RevitFamilyInstanceLocation location, int position)
        {
            return Welvidor.RevitCommonUtils.CInstanceCreator.move(
                location.Location,
                location.HandOrientation,
                position.ToRevitUnits(UnitTypeId.Millimeters));
        }

        private void CreateTempDatabase(ref global::BelviLix.Plugins.Models.Hood.Hood hood)
        {
            // Records are copied only when hood.DatabaseExistent is set, and the database is
            // closed again before returning.
            qpdManager = new QPDManager();
            qpdManager.OpenTempDb(ref hood);
            if (hood.DatabaseExistent)
                qpdManager.CopyHoodRecords(ref hood);

            qpdManager.CloseDB();
        }

        private void DeleteTempDatabase(global::BelviLix.Plugins.Models.Hood.Hood hood) =>
            qpdManager.DeleteDB(hood.QpdTempFileName);
    }

    /// <summary>
    /// Loads the frame template family, sizes its first type, places instances of it and then
    /// removes the family by name. Callers use only the copied instance points and orientations.
    /// </summary>
    public class HoodFrameToRevit
    {
        private readonly string rfaName;
        private readonly string templatesDir;
        /// <summary>
        /// Applied to every placed frame instance through SetOffset.
        /// </summary>
        private readonly double bottomOffset;
        /// <summary>
        /// Frame size in millimetres, written to the symbol's Width, Depth and Height parameters.
        /// </summary>
        private readonly int width;
        private readonly int depth;
        private readonly int height;
        private readonly Autodesk.Revit.ApplicationServices.Application app;
        private readonly UIDocument uiDoc;

        private FamilySymbol familySymbol;

        public HoodFrameToRevit(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitDoc,
            double bottomOffset, int width, int depth, int height)
        {
            app = revitApp;
            uiDoc = revitDoc;

            this.bottomOffset = bottomOffset;
            this.width = width;
            this.depth = depth;
            this.height = height;

            rfaName = "HoodFrame";

            // The template is expected at FamilyTemplates\HoodFrame.rfa beside the add-in
            // assembly.
            templatesDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\FamilyTemplates";
        }

        /// <summary>
        /// The family is loaded and sized in one committed transaction before placement and removed
        /// in another afterwards. Any exception rolls back the active transaction and leaves status
        /// at -1.
        /// </summary>
        public int AddFrames(
            ref string statusMsg,
            ref List<RevitFamilyInstanceLocation> locations,
            ref Level level)
        {
            var status = -1;
            Transaction trans = null;

            try
            {
                using (trans = new Transaction(uiDoc.Document, "Create hood frame family"))
                {
                    trans.Start();
                    // LoadFamily returns false, for example when a family of that name is already
                    // in the document, which leads to the Family load failed exception.
                    if (uiDoc.Document.LoadFamily(templatesDir + "\\" + rfaName + ".rfa", out var family))
                    {
                        // Only the first type of the template is used.
                        familySymbol = family.Symbols().First();

                        // The &= operator still attempts all three parameters, and any single
                        // failure makes the result false.
                        var widthSucceeded = familySymbol.SetNamedParameter("Width", width, UnitTypeId.Millimeters);
                        widthSucceeded &= familySymbol.SetNamedParameter("Depth", depth, UnitTypeId.Millimeters);
                        widthSucceeded &= familySymbol.SetNamedParameter("Height", height, UnitTypeId.Millimeters);
                        if (!widthSucceeded)
                        {
                            throw new Exception();
                        }
                    }
                    else
                    {
                        throw new Exception("Family load failed");
                    }

                    trans.Commit();
                }

                var instances = CreateFamilyInstances(ref statusMsg);
                if (instances == null)
                {
                    status = 0;
                }
                else
                {
                    // A count of 0 also yields status 0, which the caller treats the same as
                    // getting no frame.
                    status = instances.Count;
                    if (instances.Count >= 1)
                    {
                        // The level of the first instance is used for all frames.
                        level = uiDoc.Document.GetElement(instances[0].LevelId) as Level;
                        foreach (var element in instances)
                        {
                            if (element is FamilyInstance instance)
                            {
                                locations.Add(new RevitFamilyInstanceLocation(
                                    ((LocationPoint)instance.Location).Point,
                                    instance.FacingOrientation,
                                    instance.HandOrientation));
                            }
                        }
                    }
                }

                using (trans = new Transaction(uiDoc.Document, "Delete hood frame family"))
                {
                    trans.Start();
                    // This runs only after each instance's point and orientations have been copied
                    // into locations.
                    RevitUtils.DeleteFamilyWithName(uiDoc, rfaName);
                    trans.Commit();
                }
            }
            catch (Exception)
            {
                trans?.RollBack();
            }

            return status;
        }

        /// <summary>
        /// All offsets are set in one transaction. An element that is not a family instance, or a
        /// failed SetOffset, throws, and CreateFamilyInstances turns that into a status message.
        /// </summary>
        private void SetInstanceParams(List<Element> instances)
        {
            using (Transaction t = new Transaction(uiDoc.Document, "Set instance parameters"))
            {
                t.Start();
                foreach (var element in instances)
                {
                    if (element is FamilyInstance instance)
                    {
                        if (!instance.SetOffset(bottomOffset))
                        {
                            throw new Exception();
                        }
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Returns null when no symbol is loaded or placement throws. An exception from
        /// SetInstanceParams only sets statusMsg, and the already placed instances are still
        /// returned.
        /// </summary>
        private List<Element> CreateFamilyInstances(ref string statusMsg)
        {
            List<Element> instances = null;
            try
            {
                if (familySymbol != null)
                {
                    CInstanceCreator instanceCreator = new CInstanceCreator(app, uiDoc, familySymbol);
                    instances = instanceCreator.placeInstances();
                    if (instances != null && instances.Count > 0)
                    {
                        SetInstanceParams(instances);
                    }
                }
                else
                {
                    statusMsg = "Family symbol is null.";
                }
            }
            catch (Exception)
            {
                statusMsg = "Family instance creation failed.";
            }

            return instances;
        }
    }

    /// <summary>
    /// Builds and places one hood device family, extract or supply as chosen by the class id, using
    /// the RevitProductServiceBase members. The overrides below add the hood's offset, the module's
    /// air flow and the connection of matching duct connectors to the module's ventilation system.
    /// </summary>
    public sealed class RevitHoodProductService : RevitProductServiceBase
    {
        /// <summary>
        /// These two class ids choose between the extract and supply setup. Any other value leaves
        /// the fields assigned in the switch at their defaults.
        /// </summary>
        internal const uint HoodExtractClassId = 4474177u;
        internal const uint HoodSupplyClassId = 4477761u;

        private readonly global::BelviLix.Plugins.Models.Hood.Hood hood;
        private readonly string productDbId;
        private readonly double airFlow;
        private readonly FlowDirectionType flowDirectionType;
        private readonly DuctSystemType ductSystemType;
        private readonly uint classId;
        private readonly string ventilationSystemId;
        private readonly string modelParameters;

        /// <summary>
        /// Any class id other than the extract one selects the supply model stream for the base
        /// class.
        /// </summary>
        public RevitHoodProductService(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitUiDoc,
            global::BelviLix.Plugins.Models.Hood.Hood hood, HoodModule hoodModule, uint classId)
            : base(revitApp, revitUiDoc,
                classId == HoodExtractClassId ? hood.ExtractModelStream : hood.SupplyModelStream,
                hoodModule.QModelParameters)
        {
            this.hood = hood;
            this.classId = classId;
            modelParameters = hoodModule.QModelParameters;

            switch (classId)
            {
                case HoodExtractClassId:
                    productDbId = hoodModule.ExtractDeviceId;
                    // The suffix -E or -S is appended to ProductCodeAddin so that a module's
                    // extract and supply families get different names.
                    SetFamilyName($"{hoodModule.ProductCodeAddin}-E");
                    // Direction and duct system type are the keys SetFamilyInstanceSystems uses to
                    // pick connectors.
                    flowDirectionType = FlowDirectionType.Out;
                    ductSystemType = DuctSystemType.ReturnAir;
                    ventilationSystemId = hood.ExtractSystem.ID;
                    airFlow = hoodModule.ExtractAirFlow;
                    break;
                case HoodSupplyClassId:
                    productDbId = hoodModule.SupplyDeviceId;
                    SetFamilyName($"{hoodModule.ProductCodeAddin}-S");
                    flowDirectionType = FlowDirectionType.In;
                    ductSystemType = DuctSystemType.SupplyAir;
                    ventilationSystemId = hood.SupplySystem.ID;
                    airFlow = hoodModule.SupplyAirFlow;
                    break;
            }
        }

        /// <summary>
        /// Creates the family and places it inside a transaction group that is assimilated only
        /// when placement succeeds. Returns true only if both steps succeed, and any exception
        /// yields false with statusMsg as last set.
        /// </summary>
        public bool AddHoodDevice(ref string statusMsg, RevitFamilyInstanceLocation location, Level level,
            out List<ElementId> elementIds, out ElementId categoryId)
        {
            var status = false;
            elementIds = new List<ElementId>();
            categoryId = null;

            TransactionGroup transGroup = null;
            try
            {
                using (transGroup = new TransactionGroup(RevitDoc, $"Insert {FamilyName}"))
                {
                    transGroup.Start();
                    if (this.CreateFamily(CreateFamilyObject(), out statusMsg))
                    {
                        status = CreateFamilyInstance(location, level, out elementIds, out categoryId, out statusMsg);
                        if (status)
                            transGroup.Assimilate();
                    }
                    else
                    {
                        throw new Exception("Family creation failed");
                    }
                }
            }
            catch
            {
                if (transGroup?.IsValidObject == true)
                    transGroup.RollBack();
            }

            return status;
        }

        public override void SetFamilyInstanceParams()
        {
            // Only the first placed instance receives the hood's top offset and the module's air
            // flow, and a failed set throws.
            if (!FamilyInstances.First().SetOffset(hood.TopOffset))
                throw new Exception("Family instance parameter set failed: Offset.");

            if (!FamilyInstances.First().SetAirFlow(airFlow))
                throw new Exception("Family instance parameter set failed: Air flow.");
        }

        public override void SetFamilyParams()
        {
            // Not needed as of now
        }

        public override void SetFamilyInstanceSystems()
        {
            var systems = new FilteredElementCollector(RevitDoc)
                .OfClass(typeof(global::Autodesk.Revit.DB.Mechanical.MechanicalSystem));

            global::Autodesk.Revit.DB.Mechanical.MechanicalSystem selectedSystem = null;

            // The project systems are known by their unique ids (RevitSystemsService); an empty id ("Not
            // selected") leaves the device unconnected. Single throws unless exactly one mechanical system has
            // this id.
            if (!string.IsNullOrEmpty(ventilationSystemId))
            {
                var ahuSystem = systems.Single(system => system.UniqueId == ventilationSystemId);
                selectedSystem = ahuSystem as global::Autodesk.Revit.DB.Mechanical.MechanicalSystem;
            }

            // Only HVAC connectors whose direction and duct system type match this device's setup
            // are collected, so an extract device joins only return air.
            var connectors = new ConnectorSet();
            if (FamilyInstances.First().MEPModel.ConnectorManager != null)
            {
                foreach (Connector conn in FamilyInstances.First().MEPModel.ConnectorManager.Connectors)
                {
                    if (conn.Domain == Domain.DomainHvac
                        && conn.Direction == flowDirectionType
                        && conn.DuctSystemType == ductSystemType)
                    {
                        connectors.Insert(conn);
                    }
                }

                // Without a selected system the connectors are collected but nothing is connected.
                if (selectedSystem == null)
                    return;

                selectedSystem.Add(connectors);
            }
        }

        private global::BelviLix.Plugins.Revit.CreateFamily.CreateFamily CreateFamilyObject()
        {
            var sourceDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(sourceDir))
                return null;

            return new global::BelviLix.Plugins.Revit.CreateFamily.CreateFamily
            {
                QpdClass = new QpdClass { Name = ExtensionMethods.ToClassName(classId) },
                DdqFile = new DdqFile { FileName = Path.Combine(sourceDir, DatabaseDictionaryFile) },
                QpdFile = new QpdFile { FileName = hood.QpdTempFileName },
                ProductId = productDbId,
                TemplateFolder = Path.Combine(sourceDir, FamilyTemplatesFolder),
                QmodelParams = modelParameters,
                RfaName = FamilyName
            };
        }
    }
}
