/*
 * Hosts the ventilation application inside Revit. OnStartup creates the Revit-specific
 * ventilation, space and piping services, captures the Revit application and document, reads
 * platform settings, and subscribes to document open and close events. InitCommand then hands each
 * command's data to those services. Command overrides first check that the active view is usable,
 * and room commands also validate the selected boundary lines before delegating to the base
 * application. Static fields hold the Revit application and document, so every instance of this
 * class shares them, and DocumentOpened keeps the document current. The class also offers system
 * selection and stores a project link in Revit extensible storage on the project information.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using BelviLix.Plugins.Application;
using BelviLix.Plugins.Application.Telemetry;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Revit.Piping;
using BelviLix.Plugins.Revit.Ribbon;
using BelviLix.Plugins.Revit.Spaces;
using BelviLix.Plugins.Services;
using Microsoft.Win32;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;

namespace BelviLix.Plugins.Revit.Ventilation
{
    public class VentilationRevitApplication : VentilationApplication
    {
        #region Variables
        /// <summary>
        /// Static, so they are shared by all instances. They are set by OnStartup, replaced by
        /// InitCommand and DocumentOpened, and read by every command.
        /// </summary>
        protected static UIApplication revitUiApp = null;
        protected static Autodesk.Revit.ApplicationServices.Application revitApp = null;
        protected static UIDocument revitUiDoc = null;
        ExternalCommandData extCommandData;
        /// <summary>
        /// Elements the user picked to define a room; checked by ValidateElements before room
        /// commands run.
        /// </summary>
        public List<Element> RoomSelectionElements { set; get; }
        #endregion

        public VentilationRevitApplication() : base()
        {
            // Reads settings through whatever static revitUiApp currently holds; OnStartup and
            // DocumentOpened read them again once the application is known.
            PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
        }
        //Revit commands set commandData externally, so no need to use onStartup
        public int InitCommand(ExternalCommandData commandData)
        {
            // Each service is initialized only if it is the Revit implementation created in
            // OnStartup; otherwise it is left as is. The method always returns 0.
            extCommandData = commandData;
            revitApp = commandData.Application.Application;
            revitUiDoc = commandData.Application.ActiveUIDocument;
            if (VentilationApplication.VentilationService is VentilationRevitService ventRevitService)
                ventRevitService.Initialize(revitApp, revitUiDoc);

            if (SpaceService is SpaceRevitService spaceService)
                spaceService.Initialize(extCommandData, this);

            if (PipingService is PipingRevitService pipingService)
                pipingService.Initialize(revitApp, revitUiDoc);

            return 0;
        }

        public virtual Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // The ventilation service must be created first, because SpaceRevitService is
                // built from it through the cast on the next line.
                VentilationApplication.VentilationService = new VentilationRevitService(application);
                VentilationApplication.SpaceService = new SpaceRevitService((VentilationRevitService)VentilationService);
                VentilationApplication.PipingService = new PipingRevitService();
                RevitUtils.GetRevitAppsAndDoc(application, out revitUiApp, out revitApp, out revitUiDoc);
                PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
                // These handlers keep revitUiDoc and platform settings current and save the ribbon
                // tab order when a document closes.
                application.ControlledApplication.DocumentOpened += DocumentOpened;
                application.ControlledApplication.DocumentClosed += DocumentClosed;

            }
            catch (Exception e)
            {
                // Any startup exception is shown to the user and reported to Revit as Failed.
                ShowException(e);
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        public virtual Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                // Closes telemetry, then clears the application's temporary files; a failure in
                // either returns Failed.
                TelemetryFactory.CloseTelemetry();
                CustomerData.ApplicationTempFilesClear();

            }
            catch
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        public override void CommandInsert(InsertMode insertMode, InsertProductsViewConfig viewConfig = null, int operation = 0)
        {
            // When the view check fails, the command ends silently with no message.
            if (!InitializeApp())
                return;
            base.CommandInsert(insertMode, viewConfig, operation);
        }

        public override void CommandInsertDuctAccessory(InsertProductsViewConfig viewConfig = null, uint productClass = 5462081u)
        {
            if (!InitializeApp())
                return;
            base.CommandInsertDuctAccessory(viewConfig, productClass);
        }

        public override void CommandLinkToProjectView()
        {
            if (!InitializeApp())
                return;
            base.CommandLinkToProjectView();
        }

        public override void CommandDesign(InsertProductsViewConfig viewConfig)
        {
            if (!InitializeApp())
                return;
            base.CommandDesign(viewConfig);
        }

        /// <summary>
        /// With an invalid boundary selection, the error is shown and the selected elements are
        /// deleted in their own transaction instead of opening the room editor.
        /// </summary>
        public override void EditRoom(RoomSelectionType selType = RoomSelectionType.Space, double roomHeight = 0, InsertProductsViewConfig viewConfig = null, Func<List<ProductInstance>, object[]> systemsSelectionAllowanceFunc = null, bool singleOnly = true, SupportedRoomShapes allowedRoomShapes = SupportedRoomShapes.Any, bool showErrorMessageForDisallowedShapes = false)
        {
            if (!InitializeApp())
                return;

            // For selection types other than SystemBoundaryLines, ValidateElements always returns
            // 1, so only boundary-line selections can be rejected.
            int status = ValidateElements(RoomSelectionElements, selType, allowedRoomShapes);
            if (status < 0)
            {
                ShowRoomSelectionError(status);
                using (Transaction transaction = new Transaction(revitUiDoc.Document, "Delete polygon area"))
                {
                    transaction.Start();
                    RevitUtils.DeleteFamilyInstances(revitUiDoc, RoomSelectionElements);
                    transaction.Commit();
                }
            }
            else
            {
                base.EditRoom(selType, roomHeight, viewConfig, systemsSelectionAllowanceFunc, singleOnly, allowedRoomShapes, showErrorMessageForDisallowedShapes);
            }
        }

        public override void ImportProductsToSpaces(List<BelviLixProjectSystem> ventilationSystems, List<BelviLixProjectSystem> pipingSystems, InsertProductsViewConfig config)
        {
            if (!InitializeApp())
                return;
            base.ImportProductsToSpaces(ventilationSystems, pipingSystems, config);
        }

        public override void ViewRoomAirDistribution(RoomSelectionType selType, double roomHeight, Func<List<ProductInstance>, object[]> systemsSelectionAllowanceFunc = null)
        {
            if (!InitializeApp())
                return;
            // Room shape is not restricted here, so only the line-type and closed-loop checks can
            // reject the selection.
            int status = ValidateElements(RoomSelectionElements, selType, SupportedRoomShapes.Any);
            if (status < 0)
            {
                ShowRoomSelectionError(status);
            }
            else
            {
                base.ViewRoomAirDistribution(selType, roomHeight, systemsSelectionAllowanceFunc);
            }
        }

        public override void ViewRoom(RoomSelectionType selType, double roomHeight)
        {
            if (!InitializeApp())
                return;
            int status = ValidateElements(RoomSelectionElements, selType, SupportedRoomShapes.Any);
            if (status < 0)
            {
                ShowRoomSelectionError(status);
            }
            else
            {
                base.ViewRoom(selType, roomHeight);
            }
        }

        public override void ViewRoomSound(RoomSelectionType selType, double roomHeight)
        {
            if (!InitializeApp())
                return;
            int status = ValidateElements(RoomSelectionElements, selType, SupportedRoomShapes.Any);
            if (status < 0)
            {
                ShowRoomSelectionError(status);
            }
            else
            {
                base.ViewRoomSound(selType, roomHeight);
            }
        }

        public override void ViewProduct()
        {
            if (!InitializeApp())
                return;
            base.ViewProduct();
        }

        public override void ViewProductSoundData()
        {
            if (!InitializeApp())
                return;
            base.ViewProductSoundData();
        }

        /// <summary>
        /// Reads each element's room settings XML from its metadata, deserializes it, and merges
        /// the list through RoomSettings.Validate. Any failure, such as an unknown ID or bad XML,
        /// returns null.
        /// </summary>
        public override RoomSettings GetRoomSettings(List<string> idList)
        {
            try
            {
                var roomSettingsList = new List<RoomSettings>();
                foreach(var id in idList)
                {
                    var room = revitUiDoc.Document.GetElement(id);
                    string settingsXmlStr = room.GetMetaData(RevitUtils.GetElementDataKeyForRoomSettings());
                    roomSettingsList.Add(XmlSerializeUtils.DeserializeObject<RoomSettings>(settingsXmlStr));
                }
                return new RoomSettings().Validate(roomSettingsList);
            }
            catch
            {
                return null;
            }
        }

        public override void CommandInsertFanCoil(InsertMode insertMode, bool userPipeSelection = true, PlatformSettings platformSettings = null, InsertProductsViewConfig viewConfig = null)
        {
            if (!InitializeApp())
                return;
            base.CommandInsertFanCoil(insertMode, userPipeSelection, platformSettings, viewConfig);
        }


        #region Log

        /// <summary>
        /// The same text goes to the Revit journal and to trace output; revitApp must already be
        /// set.
        /// </summary>
        public override void WriteLogComment(Exception e, string comment)
        {
            string eInfo = "\n\r" + CustomerSpecificData.ApplicationNameAndVersion + ": " + comment + " exception:\n" + e + "\n" + e.StackTrace;
            revitApp.WriteJournalComment(eInfo, false);
            Trace.WriteLine(eInfo);
        }
        #endregion

        #region Systems
        /// <summary>
        /// Opens systems selection dialog. Returns null, if the dialog is cancelled
        /// </summary>
        /// <param name="values">
        /// First value: bool (show dialog)
        /// Second value: pre-selected systems
        /// </param>
        /// <returns>
        /// Null or selected systems
        /// </returns>
        public override List<BelviLixProjectSystem> VentilationSystemsSelection(object[] values)
        {
            // values[0] must be a bool or the cast throws. values[1] becomes null if it is not the
            // expected dictionary.
            var showDialog = (bool)values[0];
            var defaultSystemIds = values[1] as Dictionary<PluginSystemTypes, string>;
            var selectedSystems = new List<BelviLixProjectSystem>();

            // The candidate list combines ventilation systems with heating and cooling systems
            // from the active document.
            var availableSystems = RevitSystemsService.GetVentilationSystems(revitUiDoc.Document);
            availableSystems.AddRange(RevitSystemsService.GetHeatingAndCoolingSystems(revitUiDoc.Document, false));

            if (showDialog)
            {
                var viewModel = new VentilationSystemsSelectionViewModel(defaultSystemIds, availableSystems);
                var view = new VentilationSystemsSelectionView(viewModel);

                // ShowDialog returns a nullable bool, so only an explicit false counts as a cancel
                // and returns null.
                if (view.ShowDialog() == false)
                    return null;

                // Opening without systems returns an empty list rather than null, which callers
                // can tell apart from a cancel.
                if (!view.OpenWithoutSystems)
                {
                    // Each chosen system is tagged with its role before return, in the fixed
                    // order: supply, extract, heating supply and return, cooling supply and
                    // return.
                    viewModel.SelectedHeatingSupplySystem.PluginSystemType = PluginSystemTypes.HeatingSupply;
                    viewModel.SelectedHeatingReturnSystem.PluginSystemType = PluginSystemTypes.HeatingReturn;
                    viewModel.SelectedCoolingSupplySystem.PluginSystemType = PluginSystemTypes.CoolingSupply;
                    viewModel.SelectedCoolingReturnSystem.PluginSystemType = PluginSystemTypes.CoolingReturn;
                    viewModel.SelectedVentilationSupplySystem.PluginSystemType = PluginSystemTypes.Supply;
                    viewModel.SelectedVentilationExtractSystem.PluginSystemType = PluginSystemTypes.Extract;

                    selectedSystems = new List<BelviLixProjectSystem>
                    {
                        viewModel.SelectedVentilationSupplySystem,
                        viewModel.SelectedVentilationExtractSystem,
                        viewModel.SelectedHeatingSupplySystem,
                        viewModel.SelectedHeatingReturnSystem,
                        viewModel.SelectedCoolingSupplySystem,
                        viewModel.SelectedCoolingReturnSystem
                    };
                }
            }
            else if (defaultSystemIds != null)
            {
                // Without a dialog, a system is added once for each default entry whose value
                // equals its ID. For example, if ID "A" is default for both Supply and Extract,
                // system A appears twice. The order follows availableSystems, not the dictionary.
                foreach (var system in availableSystems)
                {
                    selectedSystems.AddRange(defaultSystemIds.Where(defaultId => system.ID.Equals(defaultId.Value))
                        .Select(defaultId => system));
                }
            }
            return selectedSystems;
        }
        #endregion

        #region ProjectLink
        /// <summary>
        /// Stores the project ID and external ID as two string fields of an extensible storage
        /// entity on the document's project information, all in one transaction. An error is shown,
        /// rolled back and returns false.
        /// </summary>
        public override bool LinkSelectionToolProjectToCADProject(CADSelToolProjectLink projectLinkInfo)
        {
            using (Transaction createLinkTransaction = new Transaction(revitUiDoc.Document, "CreateProjectLink"))
            {
                createLinkTransaction.Start();

                try
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(new System.Guid(projectLinkInfo.StorageGuid));
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                    schemaBuilder.AddSimpleField(projectLinkInfo.FieldName, typeof(string));
                    schemaBuilder.AddSimpleField(projectLinkInfo.FieldNameProjExtId, typeof(string));
                    schemaBuilder.SetSchemaName(projectLinkInfo.StorageName);

                    // A schema with the same GUID that already exists in the session is reused;
                    // otherwise the builder creates it.
                    Schema schema = Schema.Lookup(new System.Guid(projectLinkInfo.StorageGuid)) ?? schemaBuilder.Finish();

                    Entity entity = new Entity(schema);
                    Field vsProjectIdField = schema.GetField(projectLinkInfo.FieldName);
                    entity.Set(vsProjectIdField, projectLinkInfo.ProjectId);

                    Field vsProjectExtIdField = schema.GetField(projectLinkInfo.FieldNameProjExtId);
                    entity.Set(vsProjectExtIdField, projectLinkInfo.ProjectExternalId);

                    ProjectInfo projectInfo = revitUiDoc.Document.ProjectInformation;
                    // Setting the entity replaces any earlier link stored under the same schema.
                    projectInfo.SetEntity(entity);

                    createLinkTransaction.Commit();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, CustomerData.ApplicationName);
                    createLinkTransaction.RollBack();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills projectLinkInfo in place from the stored entity. A missing schema, entity or field
        /// ends in the catch and returns false, possibly after ProjectId was already set.
        /// </summary>
        public override bool GetSelectionToolCADProjectLink(CADSelToolProjectLink projectLinkInfo)
        {
            try
            {
                var projectSchema = Schema.Lookup(new System.Guid(projectLinkInfo.StorageGuid));
                var projectLinkInfoEntity = revitUiDoc.Document.ProjectInformation.GetEntity(projectSchema);

                projectLinkInfo.ProjectId = projectLinkInfoEntity.Get<string>(projectLinkInfo.FieldName);
                projectLinkInfo.ProjectExternalId = projectLinkInfoEntity.Get<string>(projectLinkInfo.FieldNameProjExtId);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// With checkValidView false this always returns true. Otherwise the result comes from the
        /// view check, and an exception counts as an invalid view.
        /// </summary>
        private bool InitializeApp(bool checkValidView = true)
        {
            try
            {
                return !checkValidView || RevitUtils.CheckValidRevitView(revitUiDoc);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 1 for valid, -2 when any element is not a DetailLine, -3 for an open, branched
        /// or overlapping outline, and -4 for a non-rectangular shape when only rectangles are
        /// allowed.
        /// </summary>
        private int ValidateElements(List<Element> elements, RoomSelectionType selType, SupportedRoomShapes allowedRoomShapes)
        {
            if (selType != RoomSelectionType.SystemBoundaryLines)
                return 1;

            if (!RevitUtils.IsElementsTypeof<DetailLine>(elements))
            {
                return -2;
            }

            var curves = RevitUtils.GetStartAndEndPointsFromLineElements(elements, out var startPoints, out var endPoints);

            // Each start point must meet exactly one end point within 0.0001 model units. In a
            // closed four-line rectangle every start meets one end; in an open chain the first
            // start meets none, and a branch point meets two, both giving -3.
            foreach (var startPoint in startPoints)
            {
                var connections = 0;
                foreach (var endPoint in endPoints)
                {
                    if (startPoint.DistanceTo(endPoint) < 0.0001)
                    {
                        connections++;
                    }
                }
                if (!(connections == 1)) // connection count has to be exactly one, otherwise some error
                {
                    return -3;
                }
            }

            // Even a correctly closed loop fails when any of its lines overlap.
            if (RevitUtils.LinesOverlapping(curves))
            {
                return -3;
            }

            if (allowedRoomShapes == SupportedRoomShapes.OnlyRectangular && !RevitUtils.IsShapeRectangular(startPoints, endPoints))
            {
                return -4;
            }

            return 1;
        }

        /// <summary>
        /// Maps ValidateElements codes to messages. -1 and any unlisted code leave the message
        /// empty, so nothing is shown.
        /// </summary>
        private void ShowRoomSelectionError(int status)
        {
            string errorMessage = string.Empty;
            switch (status)
            {
                case -1: //no error
                    break;
                case -2:
                    errorMessage = "Wrong type of room definition.";
                    break;
                case -3:
                    errorMessage = "Invalid room area definition.";
                    break;
                case -4:
                    errorMessage = "Room shape is not rectangular. Only rectangular shapes are supported currently.";
                    break;
            }

            if (errorMessage == string.Empty)
            {
                return;
            }

            MessageBoxButton buttons = MessageBoxButton.OK;
            System.Windows.MessageBox.Show(errorMessage, "Room area selection", buttons, MessageBoxImage.Error);
        }

        #endregion

        #region Event handlers

        void DocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            // Only successfully opened documents update the shared state; the new document becomes
            // the active one for later commands.
            if (args.Status != RevitAPIEventStatus.Succeeded)
                return;
            revitUiDoc = revitUiApp.ActiveUIDocument;
            PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
        }

        void DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            try
            {
                // Saves the ribbon tab order whenever a document closes; errors are ignored so
                // closing is never interrupted.
                RibbonApplication.SaveTabOrderInfo();
            }
            catch
            {
                // ignored
            }
        }

        #endregion
    }

}
