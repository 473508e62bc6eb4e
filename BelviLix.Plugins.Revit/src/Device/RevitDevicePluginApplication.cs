/*
 * Hooks the device plugin into Revit as an external application. OnStartup creates the ventilation
 * service, stores the Revit application and active document in static fields, and subscribes to
 * document-opened events that later refresh those fields and the platform settings. Because the
 * fields are static, every instance reads whatever OnStartup, InitCommand or the latest
 * DocumentOpened left there. Ribbon helpers create or reuse the manufacturer panel and add buttons
 * to it, and CommandInsertDevice builds a one-device project from a duct or bend the user picks.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using BelviLix.Plugins.Application.Telemetry;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.Revit.Ventilation;

namespace BelviLix.Plugins.Revit.Device
{
    /// <summary>
    /// A plugin that provides basic level functionality.
    /// </summary>
    public class RevitDevicePluginApplication : BelviLix.Plugins.Application.Device.DevicePluginApplication, Autodesk.Revit.UI.IExternalApplication
    {
        protected static VentilationRevitService ventilationService;
        /// <summary>
        /// Assigned only in OnStartup within this class; the constructor and DocumentOpened both
        /// reach the active document and settings through it.
        /// </summary>
        protected static Autodesk.Revit.UI.UIApplication revitUiApp;
        protected static Autodesk.Revit.ApplicationServices.Application revitApp;
        protected static Autodesk.Revit.UI.UIDocument revitUiDoc;

        public RevitDevicePluginApplication()
        {
            // Reads settings from the static UI application as it stands when the instance is
            // constructed.
            this.PlatformSettings = BelviLix.Plugins.Common.PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(RevitDevicePluginApplication.revitUiApp));
        }

        /// <summary>
        /// The implementation for IExternalApplication.OnStartup.
        /// </summary>
        public virtual Result OnStartup(UIControlledApplication application)
        {
            try
            {
                ventilationService = new VentilationRevitService(application);
                // Must run before the settings read below, which uses the revitUiApp it fills.
                RevitUtils.GetRevitAppsAndDoc(application, out revitUiApp, out revitApp, out revitUiDoc);
                this.PlatformSettings = BelviLix.Plugins.Common.PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
                // Keeps revitUiDoc and PlatformSettings in step with each document opened later in
                // the session.
                application.ControlledApplication.DocumentOpened += DocumentOpened;
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ShowException(exception);
                return Result.Failed;
            }
        }

        /// <summary>
        /// The implementation for IExternalApplication.OnShutdown.
        /// </summary>
        public virtual Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                TelemetryFactory.CloseTelemetry();
                // Try to clear the temporary data every time when the Revit is closed, just in case that some temporary files or images were not deleted properly
                CustomerData.ApplicationTempFilesClear();
            }
            catch
            {
                // An exception from either step ends shutdown with Failed; if closing telemetry
                // throws, clearing temp files is skipped.
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Returns the Add-Ins panel titled with the manufacturer name. Creation is tried first,
        /// and when Revit rejects it with ArgumentException, the existing panels are scanned
        /// instead. The result is null if no panel matches, and with several matches the last one
        /// wins.
        /// </summary>
        public RibbonPanel GetPluginRibbonPanel(UIControlledApplication application)
        {
            RibbonPanel ribbonPanel = null;

            try
            {
                // Create custom ribbon panel
                ribbonPanel = application.CreateRibbonPanel(Autodesk.Revit.UI.Tab.AddIns, CustomerData.ManufacturerName);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // Custom ribbon panel may already exist, try to get existing panel
                List<RibbonPanel> panels = application.GetRibbonPanels(Autodesk.Revit.UI.Tab.AddIns);
                foreach (RibbonPanel panel in panels)
                {
                    // Check if the ribbon panel name is already created
                    if (panel.Name.Equals(CustomerData.ManufacturerName))
                    {
                        ribbonPanel = panel;
                    }
                }
            }
            return ribbonPanel;
        }

        public void AddPluginButton(System.Reflection.Assembly assembly, RibbonPanel panel, string commandName, string className, ImageSource largeImage = null, ImageSource image = null, string toolTip = null, string longDescription = null, ImageSource toolTipImage = null)
        {
            // The internal button name is the command name with every space removed, e.g. "Insert
            // Device" becomes "InsertDevice", while the shown text keeps the spaces.
            PushButton pushButton = panel.AddItem(new PushButtonData(commandName.Replace(" ", string.Empty), commandName, assembly.Location, className)) as PushButton;
            pushButton.Image = image;
            pushButton.LargeImage = largeImage;
            pushButton.ToolTip = toolTip;
            pushButton.LongDescription = longDescription;
            pushButton.ToolTipImage = toolTipImage;
        }

        public void AddPluginButton(System.Reflection.Assembly assembly, SplitButton splitButton, string commandName, string className, ImageSource largeImage = null, ImageSource image = null, string toolTip = null, string longDescription = null, ImageSource toolTipImage = null)
        {
            // Here only outer spaces are trimmed for the internal name, so " Insert Device "
            // becomes "Insert Device" with its inner space kept.
            PushButtonData pushButtonData = new PushButtonData(commandName.Trim(), commandName, assembly.Location, className);
            pushButtonData.ToolTip = toolTip;
            pushButtonData.LongDescription = longDescription;
            pushButtonData.Image = image;
            pushButtonData.LargeImage = largeImage;
            pushButtonData.ToolTipImage = toolTipImage;
            splitButton.AddPushButton(pushButtonData);
        }

        /// <summary>
        /// Refreshes the shared active document and application from the command's data; revitUiApp
        /// is left unchanged, and the result is always 0.
        /// </summary>
        public int InitCommand(ExternalCommandData commandData)
        {
            revitUiDoc = commandData.Application.ActiveUIDocument;
            revitApp = commandData.Application.Application;
            return 0;
        }

        public override DeviceProject CommandInsertDevice(ref bool validateSystems, CustomerData customerData)
        {
            // A view check that fails or throws yields null, so the caller gets no project.
            if (!InitializeApp())
            {
                return null;
            }

            // Init customerData.SessionGuid guid for billing purpose only.
            customerData.SessionGuid = Guid.NewGuid();

            // Do not validate systems in Procotol calculation, here is just placeholder data
            validateSystems = false;

            DeviceProject deviceProject = new DeviceProject();
            PluginDevice pluginDevice = new PluginDevice();
            pluginDevice.CustomerData = customerData; // Assign customer data
            // The project holds exactly one device, which the call below reaches as Devices[0].
            deviceProject.Devices.Add(pluginDevice);


            try
            {
                // The chosen duct or bend is used to fill the device and customer data; an
                // ApplicationException from the call is passed on to the caller.
                BelviLixMgr.GetDataFromDuctOrBend(revitUiDoc, "Select duct or bend where device will be connected or continue without data by pressing Esc button", deviceProject.Devices[0], customerData, false);
            }
            catch (ApplicationException e)
            {
                throw e;
            }
            return deviceProject;
        }
        /// <summary>
        /// With checkValidView false the check is skipped and the result is always true; any
        /// exception from the check becomes false.
        /// </summary>
        private bool InitializeApp(bool checkValidView = true)
        {
            try
            {
                if (checkValidView) return RevitUtils.CheckValidRevitView(revitUiDoc);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void DocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs args)
        {
            // Check that the document has been opened without any error
            if (args.Status != Autodesk.Revit.DB.Events.RevitAPIEventStatus.Succeeded)
            {
                return;
            }

            // Reached only after a successful open; the document is taken from the UI
            // application's active document rather than from the event arguments.
            revitUiDoc = revitUiApp.ActiveUIDocument;

            this.PlatformSettings = BelviLix.Plugins.Common.PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(RevitDevicePluginApplication.revitUiApp));
        }
    }
}
