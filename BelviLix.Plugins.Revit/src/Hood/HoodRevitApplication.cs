/*
 * Connects the hood plugin to Revit. OnStartup creates a Revit-specific HoodService, fills the
 * static Revit application, UI application and document fields, reads platform settings and
 * subscribes to document open and close events. InitCommand refreshes the application and active
 * document from command data and passes them to that service. CommandInsert fills any missing
 * system list from the active document and hands all four lists to the base class. Because the
 * fields are static, every instance shares whatever startup, InitCommand or DocumentOpened last
 * stored, and CommandInsert depends on revitUiDoc having been set by one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;
using System.Windows;
using System.Drawing;
using System.Runtime.CompilerServices;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;

using Image = System.Drawing.Image;

using BelviLix.Plugins.Application.Hood;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Revit.Ribbon;
using System.Reflection.Emit;
using BelviLix.Plugins.Application.Telemetry;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.Models;

namespace BelviLix.Plugins.Revit.Hood
{
    public class HoodRevitApplication : HoodApplication
    {
        /// <summary>
        /// Static so that references captured in OnStartup stay visible to instances created later.
        /// </summary>
        protected static UIApplication revitUiApp = null;
        protected static Autodesk.Revit.ApplicationServices.Application revitApp = null;
        protected static UIDocument revitUiDoc = null;

        private HoodRevitService revitService = null;

        public HoodRevitApplication() : base()
        {

            // Reads settings from the static revitUiApp, which stays null until OnStartup has
            // filled it.
            PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
            
        }

        public int InitCommand(ExternalCommandData commandData)
        {
            revitApp = commandData.Application.Application;
            revitUiDoc = commandData.Application.ActiveUIDocument;

            // If HoodService is not a HoodRevitService, the cast gives null and the service is not
            // initialized, yet the method still returns Succeeded.
            revitService = HoodService as HoodRevitService;
            if (revitService != null)
            {
                revitService.Initialize(revitApp, revitUiDoc);
            }

            return (int)Result.Succeeded;
        }

        public virtual Result OnStartup(UIControlledApplication application)
        {
            try
            {

                // The service is created before the static fields are filled, so it only receives
                // the controlled application.
                HoodService = new HoodRevitService(application);

                // The settings read on the next line depend on revitUiApp, which this call fills.
                RevitUtils.GetRevitAppsAndDoc(application, out revitUiApp, out revitApp, out revitUiDoc);
                PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));

                application.ControlledApplication.DocumentOpened    += new EventHandler<DocumentOpenedEventArgs>(DocumentOpened);
                application.ControlledApplication.DocumentClosed    += new EventHandler<DocumentClosedEventArgs>(DocumentClosed);
            }
            catch (Exception ex)
            {
                // Any failure in service creation, lookup or subscription shows the exception and
                // makes Revit treat startup as failed.
                ShowException(ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        public virtual Result OnShutdown(UIControlledApplication application)
        {
            try
            {

                TelemetryFactory.CloseTelemetry();

                // Any exception from closing telemetry or clearing temporary files makes shutdown
                // report Failed without showing a message.
                CustomerData.ApplicationTempFilesClear();

            }
            catch
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        #region ACTION HANDLERS

        public void CommandInsert(List<BelviLixProjectSystem> supplySystems = null,
                                  List<BelviLixProjectSystem> extractSystems = null,
                                  List<BelviLixProjectSystem> drainageSystems = null,
                                  List<BelviLixProjectSystem> waterSystems = null)
        {
            // Returns silently when the active view fails the check or the check throws.
            if (!InitializeApp())
                return;

            // Every defaulted list starts with this one shared placeholder, so its first entry
            // means no system is chosen.
            BelviLixProjectSystem dummySystem = BelviLixProjectSystem.DummySystem("Not selected",
                                                                                MagiDefines.EWA_SystemType.System_Undefined,
                                                                                Utils.PipeSystemType.Supply);

            // Queried even when both air lists are supplied, because the filtering happens only
            // inside the null branches.
            List<BelviLixProjectSystem> ventilationSystems = RevitSystemsService.GetVentilationSystems(revitUiDoc.Document);

           

            // Caller-supplied lists pass through unchanged and without the placeholder. Example:
            // two air-supply and one exhaust system give a 3-entry supply list and a 2-entry
            // extract list.
            if (supplySystems == null)
            {
                supplySystems = new List<BelviLixProjectSystem> { dummySystem };
                supplySystems.AddRange(ventilationSystems.Where(system => system.SystemTypeID == MagiDefines.EWA_SystemType.System_AirSupply).ToList());
            }
            if (extractSystems == null)
            {
                extractSystems = new List<BelviLixProjectSystem> { dummySystem };
                extractSystems.AddRange(ventilationSystems.Where(system => system.SystemTypeID == MagiDefines.EWA_SystemType.System_AirExhaust).ToList());
            }
            if (drainageSystems == null)
            {
                drainageSystems = new List<BelviLixProjectSystem> { dummySystem };
                drainageSystems.AddRange(RevitSystemsService.GetDrainageSystems(revitUiDoc.Document));
            }
            if (waterSystems == null)
            {
                waterSystems = new List<BelviLixProjectSystem> { dummySystem };
                waterSystems.AddRange(RevitSystemsService.GetDomesticWaterSystems(revitUiDoc.Document));
            }

            base.CommandInsert(supplySystems, extractSystems, drainageSystems, waterSystems);
        }
        #endregion

        #region INITIALIZATION METHODS
        /// <summary>
        /// Initializing the API and performing checks on supported view types.
        /// </summary>
        /// <returns>False if the current view does not support the API; otherwise true.</returns>
        private bool InitializeApp(bool checkValidView = true)
        {
            try
            {
                // With checkValidView false the method returns true without touching Revit.
                if (checkValidView)
                {
                    if (RevitUtils.CheckValidRevitView(revitUiDoc) == false)
                        return false;
                }

            }
            catch (Exception )
            {
                return false;
            }

            return true;
        }
        #endregion

        #region EVENT HANDLERS
        private void DocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            // Failed or cancelled opens leave the stored document and settings unchanged.
            if (args.Status != RevitAPIEventStatus.Succeeded)
                return;

            // Stores the active UI document rather than the opened document.
            revitUiDoc = revitUiApp.ActiveUIDocument;
            PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
        }

        private void DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            try
            {
                // Errors while saving the ribbon tab order are swallowed, so closing a document is
                // never interrupted.
                RibbonApplication.SaveTabOrderInfo();
            }
            catch { }
        }
        #endregion
    }
}
