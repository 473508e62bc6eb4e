/*
 * Hosts the piping commands inside Revit. OnStartup creates the Revit piping service and stores
 * the UI application, application and active document in static fields. It also subscribes to
 * document open and close events. Because the fields are static, every instance and event handler
 * uses the document stored last. InitCommand refreshes the application and document from the
 * command data and passes them to the service. Each command override checks the active view before
 * handing over to the base piping workflow.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.Piping;
using BelviLix.Plugins.Application.Telemetry;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Services;
using BelviLix.Plugins.Revit.Ribbon;
using BelviLix.Plugins.Models;
using Autodesk.Revit.DB;

namespace BelviLix.Plugins.Revit.Piping
{
    public class PipingRevitApplication : PipingApplication
    {
        #region Variables

        /// <summary>
        /// Static, so values stored by OnStartup and the event handlers are seen by every instance,
        /// including ones created later for commands.
        /// </summary>
        protected static UIApplication revitUiApp;
        protected static Autodesk.Revit.ApplicationServices.Application revitApp;
        protected static UIDocument revitUiDoc;
        private PipingRevitService revitService;

        #endregion Variables

        #region Constructors

        public PipingRevitApplication()
        {
            // Reads settings through the shared static revitUiApp, so the result depends on what
            // OnStartup or an earlier handler stored there.
            PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
        }

        public int InitCommand(ExternalCommandData commandData)
        {
            revitApp = commandData.Application.Application;
            revitUiDoc = commandData.Application.ActiveUIDocument;

            // The cast yields null when PipingService is not the Revit implementation; service
            // initialization is then skipped and 0 is still returned.
            revitService = PipingService as PipingRevitService;
            if (revitService != null) revitService.Initialize(revitApp, revitUiDoc);

            return 0;
        }

        #endregion Constructors

        #region MagicCAD functions

        public virtual Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // Any exception from creating the service, storing the apps or reading settings is
                // shown to the user and reported to Revit as Failed.
                PipingService = new PipingRevitService(application);
                RevitUtils.GetRevitAppsAndDoc(application, out revitUiApp, out revitApp, out revitUiDoc);
                PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));

                // The handlers keep revitUiDoc and the platform settings in step with the opened
                // document, and save the ribbon tab order when a document closes.
                application.ControlledApplication.DocumentOpened += DocumentOpened;
                application.ControlledApplication.DocumentClosed += DocumentClosed;
            }
            catch (Exception e)
            {
                ShowException(e);
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        public virtual Result OnShutdown(UIControlledApplication application)
        {
            // Always reports Succeeded; an exception from either call is not caught here and
            // passes to the caller.
            TelemetryFactory.CloseTelemetry();
            CustomerData.ApplicationTempFilesClear();
            return Result.Succeeded;
        }

        #endregion MagicCAD functions

        #region Commands

        public override void CommandInsertPumpProduct()
        {
            // Each command returns silently when InitializeApp reports no usable view, so the base
            // workflow runs only against a valid view.
            if (!InitializeApp()) return;
            base.CommandInsertPumpProduct();
        }

        public override void CommandInsertValveAndActuatorProducts(InsertProductsViewConfig config = null)
        {
            if (!InitializeApp()) return;
            base.CommandInsertValveAndActuatorProducts(config);
        }

        public override void CommandImportValveAndActuatorProducts(InsertProductsViewConfig config = null)
        {
            if (!InitializeApp()) return;
            base.CommandImportValveAndActuatorProducts(config);
        }

        public override void CommandViewPumpProduct(string userPrompt)
        {
            if (!InitializeApp()) return;
            base.CommandViewPumpProduct(userPrompt);
        }
        #endregion Commands

        #region Public/internal overrides
        public override List<BelviLixProjectSystem> GetPipingSystems()
        {
            // Collects heating and cooling, domestic water and sprinkler systems from the active
            // document into one list, in that order, passing the same true flag to each query.
            var systems = RevitSystemsService.GetHeatingAndCoolingSystems(revitUiDoc.Document, true);
            systems.AddRange(RevitSystemsService.GetDomesticWaterSystems(revitUiDoc.Document, true));
            systems.AddRange(RevitSystemsService.GetSprinklerSystems(revitUiDoc.Document, true));

            return systems;
        }
        #endregion Public/internal overrides
        #region Public/internal methods

        public override string GetProductHyperlink(string id)
        {
            // The id is the element id as text; long.Parse throws on non-numeric input, and that
            // is not caught here.
            long nativeId = long.Parse(id);
            var element = revitUiDoc.Document.GetElement(RevitUtils.NewElementId(nativeId));
            if (element == null) return string.Empty;
            // A missing element, or any element that is not a family instance, yields an empty
            // string.
            if (element is not FamilyInstance familyInstance) return string.Empty;
            string hyperlink = familyInstance.Symbol.GetModelUrl(out bool bHasProductUrl);
            // A URL is returned only when the type reports one and the text is non-empty.
            if (bHasProductUrl && !string.IsNullOrEmpty(hyperlink)) return hyperlink;
            else {
                return string.Empty;
            }

        }
        #endregion Public/internal methods


        #region Event handling

        private bool InitializeApp(bool checkValidView = true)
        {
            try
            {
                // With checkValidView false this returns true without touching revitUiDoc; any
                // exception from the view check counts as invalid.
                return !checkValidView || RevitUtils.CheckValidRevitView(revitUiDoc);
            }
            catch
            {
                return false;
            }
        }

        private void DocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            // Failed or cancelled opens leave the stored document and settings unchanged.
            if (args.Status != RevitAPIEventStatus.Succeeded) return;
            revitUiDoc = revitUiApp.ActiveUIDocument;
            PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
        }

        private void DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            try
            {
                // Errors while saving the tab order are swallowed, so this handler never
                // interrupts closing a document.
                RibbonApplication.SaveTabOrderInfo();
            }
            catch
            {
            }
        }

        #endregion Event handling

    }
}
