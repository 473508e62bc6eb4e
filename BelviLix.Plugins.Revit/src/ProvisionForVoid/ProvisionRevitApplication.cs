/*
 * Hosts the provision-for-void commands inside Revit. OnStartup creates the Revit provision
 * service and stores the UI application, application and active document in static fields. It
 * subscribes to document open and close events so the stored document and platform settings follow
 * the user's documents. InitCommand replaces all three statics from a given UI application and
 * passes that application to the service. CommandInsert then hands over to the base insert
 * workflow.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.Provision;
using BelviLix.Plugins.Application.Telemetry;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Revit.Ribbon;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.Revit.ProvisionForVoid
{
    public class ProvisionRevitApplication : ProvisionApplication
    {
        #region Variables

        /// <summary>
        /// Static, so values from OnStartup, InitCommand and the event handlers are shared by every
        /// instance of this class.
        /// </summary>
        protected static UIApplication revitUiApp;
        protected static Autodesk.Revit.ApplicationServices.Application revitApp;
        protected static UIDocument revitUiDoc;

        #endregion Variables

        #region Constructors

        public ProvisionRevitApplication()
        {
            // Uses whatever UI application the statics hold when the instance is constructed.
            PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
        }

        #endregion Constructors

        #region Public methods

        public int InitCommand(UIApplication uiApp)
        {
            revitUiApp = uiApp;
            revitApp = uiApp.Application;
            revitUiDoc = uiApp.ActiveUIDocument;

            // Only the Revit service implementation is initialized; in either case the method
            // returns 0.
            if (ProvisionService is ProvisionRevitService provisionService) provisionService.Initialize(revitUiApp);

            return 0;
        }

        #region MagicCAD functions

        public virtual Result OnStartup(UIControlledApplication application)
        {
            try
            {
                ProvisionService = new ProvisionRevitService();
                RevitUtils.GetRevitAppsAndDoc(application, out revitUiApp, out revitApp, out revitUiDoc);
                PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
                //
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
            try
            {
                // A telemetry failure during shutdown is reported to Revit as Failed rather than
                // thrown.
                TelemetryFactory.CloseTelemetry();
            }
            catch
            {
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        public override void CommandInsert(bool showDialog = true, bool selectSingle = false)
        {
            // Passing false skips the view and customer-data checks, so insertion goes ahead
            // whatever the active view is.
            if (!InitializeApp(false)) return;
            base.CommandInsert(showDialog, selectSingle);
        }

        #endregion MagicCAD functions

        #endregion Public methods

        #region Event handling

        private bool InitializeApp(bool checkValidView = true)
        {
            try
            {
                if (!checkValidView) return true;
                // Both customer data and a valid active view are required; an exception from the
                // check counts as not ready.
                return CustomerData != null && RevitUtils.CheckValidRevitView(revitUiDoc);
            }
            catch
            {
                return false;
            }
        }

        private void DocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            // Only a successful open updates the stored document and settings.
            if (args.Status != RevitAPIEventStatus.Succeeded) return;
            revitUiDoc = revitUiApp.ActiveUIDocument;
            PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
        }

        private void DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            try
            {
                // Any error while saving the tab order is ignored, so document closing is not
                // affected.
                RibbonApplication.SaveTabOrderInfo();
            }
            catch
            {
            }
        }

        #endregion Event handling

    }
}
