/*
 * Connects the air handling unit plugin to Revit. On startup it creates the Revit AHU service,
 * stores the Revit application and document handles in static fields, and subscribes to document
 * open and close events. Each insert, import, validate, update or view command first checks the
 * active document or view and re-reads platform settings. It then either asks the user to pick
 * units through BelviLixMgr or loads a project. The project goes into an install dialog built from
 * the document's ventilation, heating and cooling systems. When the user confirms, InstallProducts
 * places the units, components and air devices, then links units that share an ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.AHU;
using BelviLix.Plugins.Application.Telemetry;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Revit.AHU;
using BelviLix.Plugins.Services;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Revit.UI.ViewModels;
using BelviLix.Plugins.Revit.UI.Views;
using BelviLix.Plugins.Revit.Ventilation;
using RibbonApp = BelviLix.Plugins.Revit.Ribbon.RibbonApplication;

namespace BelviLix.Plugins.Revit.UI
{
    public class RevitAhuPluginApplication : AhuPluginApplication
    {
        /// <summary>
        /// These handles are static, so every instance and every command shares one application and
        /// document. OnStartup sets them, InitCommand refreshes the document and application, and
        /// DocumentOpened refreshes the document.
        /// </summary>
        protected static global::Autodesk.Revit.UI.UIApplication revitUiApp;
        protected static Autodesk.Revit.ApplicationServices.Application revitApp;
        protected static UIDocument revitUiDoc;
        /// <summary>
        /// Kept so InstallProducts can build a VentilationRevitService for air devices.
        /// </summary>
        protected static UIControlledApplication UiApp;

        /// <summary>
        /// Reads settings from the static revitUiApp as it is at construction, which is null before
        /// OnStartup has run; OnStartup reads them again once the handle is set.
        /// </summary>
        public RevitAhuPluginApplication()
        {
            base.PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
        }

        public AhuRevitService AhuService { get; set; }

        public bool BelviLixLoaded { get; set; }

        public virtual Result OnStartup(UIControlledApplication application)
        {
            try
            {
                AhuService = new AhuRevitService(application);
                // The same service goes to the base class's static AhuService, which InitCommand
                // later reads.
                AhuPluginApplication.AhuService = AhuService;
                UiApp = application;
                // Fills the static UI application, application and UI document through out
                // parameters.
                RevitUtils.GetRevitAppsAndDoc(application, out revitUiApp, out revitApp, out revitUiDoc);
                // Settings are read again here because revitUiApp has only just been assigned.
                base.PlatformSettings = PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));

                application.ControlledApplication.DocumentOpened += DocumentOpened;
                application.ControlledApplication.DocumentClosed += DocumentClosed;
            }
            catch (Exception ex)
            {
                // Any exception is shown to the user and Failed is returned; steps after the
                // failing one, such as the event subscriptions, do not happen.
                base.ShowException(ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        public virtual Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                // If CloseTelemetry throws, the temp files are not cleared and Failed is returned
                // without a message.
                TelemetryFactory.CloseTelemetry();
                this.CustomerData.ApplicationTempFilesClear();
            }
            catch
            {
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        public int InitCommand(ExternalCommandData commandData)
        {
            // Takes the active document and application from the command's data, since they can
            // differ from those captured at startup; revitUiApp is not changed here.
            revitUiDoc = commandData.Application.ActiveUIDocument;
            revitApp = commandData.Application.Application;
            // Initializes the service only when the base class's service is an AhuRevitService;
            // the method always returns 0.
            if (AhuPluginApplication.AhuService as AhuRevitService != null)
                (AhuPluginApplication.AhuService as AhuRevitService).Initialize(revitApp, revitUiDoc);

            return 0;
        }

        public override AhuProject CommandInsertAhu(ref bool validateSystems, CustomerData customerData, bool separateInletAndOutlet)
        {
            // Three guards run in order: family document, project browser view, then elevation or
            // section view. Each one shows a message and returns null.
            if (revitUiDoc.Document.IsFamilyDocument)
            {
                MessageBox.Show("Command is not allowed in family document.", customerData.ApplicationNameAndVersion);
                return null;
            }

            if (revitUiDoc.ActiveView.ViewType == ViewType.ProjectBrowser)
            {
                MessageBox.Show("Please select the floor plan view.", customerData.ApplicationNameAndVersion);
                return null;
            }
            if (revitUiDoc.ActiveView.ViewType == ViewType.Elevation ||
                revitUiDoc.ActiveView.ViewType == ViewType.Section)
            {
                MessageBox.Show("This type of component cannot be placed in elevation or section view.", customerData.ApplicationNameAndVersion);
                return null;
            }
            // Each insert gets a new session Guid.
            if(customerData != null)
                customerData.SessionGuid = Guid.NewGuid();
            PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
            // The caller learns through the ref parameter that systems are not to be validated for
            // an insert.
            validateSystems = false;
            // The project holds a single PluginAhu, and the selection below fills that unit at
            // index 0.
            var ahuProject = new AhuProject();
            var ahu = new PluginAhu { CustomerData = customerData };
            ahuProject.Ahus.Add(ahu);

            // Exceptions raised during the ductwork selection are not handled here and reach the
            // caller.
            try
            {
                BelviLixMgr.GetAirFlowsAndPressureDrops(
                    revitUiDoc,
                    "Select all ductworks for air handling unit and hit Finish button or continue without data by pressing Esc button",
                    ahuProject.Ahus[0], separateInletAndOutlet);
            }
            catch (ApplicationException ex)
            {
                throw ex;
            }
            return ahuProject;
        }

        public override AhuProject CommandImportAhu(CustomerData customerData, List<Type> knownTypes)
        {
            // These are the same three view and document guards as in CommandInsertAhu.
            if (revitUiDoc.Document.IsFamilyDocument)
            {
                MessageBox.Show("Command is not allowed in family document.", customerData.ApplicationNameAndVersion);
                return null;
            }

            if (revitUiDoc.ActiveView.ViewType == ViewType.ProjectBrowser)
            {
                MessageBox.Show("Please select the floor plan view.", customerData.ApplicationNameAndVersion);
                return null;
            }
            if (revitUiDoc.ActiveView.ViewType == ViewType.Elevation ||
                revitUiDoc.ActiveView.ViewType == ViewType.Section)
            {
                MessageBox.Show("This type of component cannot be placed in elevation or section view.", customerData.ApplicationNameAndVersion);
                return null;
            }

            var validateSystems = true;
            PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
            // A null project from the base means there is nothing to import, and null is returned.
            var project = base.CommandImportAhu(customerData, knownTypes);
            if (project != null)
            {
                // Overwrites every imported unit's SystemID with the fixed text.
                project.Ahus.ForEach(unit => unit.SystemID = "NOT IN USE");

                // A fresh unit built with this application's customer data supplies the part type
                // to compare against, once InitializeProperties has run.
                var ahuMagi = new BelviLixAhu { CustomerData = customerData };
                ahuMagi.InitializeProperties();
                // Only the first unit is checked, and only if it is a BelviLixAhu. The first word
                // of its part type must occur, ignoring case, in this application's part type. For
                // example, "Alpha 200" passes when ours contains "alpha".
                if (project.Ahus.First() is BelviLixAhu firstOrDefault)
                    if (!ahuMagi.MagiPartType.ToLower().Contains(firstOrDefault.MagiPartType.ToLower().Split(' ')
                        .First()))
                    {
                        MessageBox.Show(
                            "This file is not compatible for " + customerData.ApplicationName +
                            ". Import command will be cancelled.", customerData.ApplicationNameAndVersion);
                        // Clearing project both skips the install dialog and makes the method
                        // return null.
                        project = null;
                    }

                if (project != null)
                {
                    // The project is returned whether the user confirms or cancels this dialog.
                    ShowInstallDialog(validateSystems, customerData, project, InstallViewMode.Import);
                }
            }

            return project;
        }

        /// <summary>
        /// Prompts the user to select units, then rejects the selection if nothing is found, if any
        /// unit is not connected to ducts, or if any unit is not calculated. The casts require each
        /// selected item to be a BelviLixAhu.
        /// </summary>
        public virtual List<BaseBelviLixAhu> CommandValidateAhu(CustomerData customerData, bool separateInletAndOutlet = false)
        {
            PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
            var ahus = BelviLixMgr.SelectBelviLixAhuOrComponent(revitApp, revitUiDoc,
                "Select " + customerData.ManufacturerName + " air handling unit", true, customerData, false
                , separateInletAndOutlet);
            if (ahus == null || ahus.Count == 0)
            {
                MessageBox.Show("There is not found any " + customerData.ManufacturerName +
                                " part. Validate command will be cancelled.", customerData.ApplicationNameAndVersion);
                return null;
            }

            if (ahus.Find(ahu => !((BelviLixAhu)ahu).IsConnectedToDucts()) != null)
            {
                MessageBox.Show(
                    "The selected air handling unit is not connected to ducts. Please connect the air handling unit to ducts. Validate command will be cancelled.", customerData.ApplicationNameAndVersion);
                return null;
            }

            if (ahus.Find(ahu => !((BelviLixAhu)ahu).IsCalculated()) != null)
            {
                MessageBox.Show(
                    "The selected air handling unit is not calculated. Please balance ductwork before running this feature. Validate command will be cancelled.", customerData.ApplicationNameAndVersion);
                return null;
            }

            var warningTexts = new List<string>();
            // Collects the warnings from every selected unit into one list.
            ahus.ForEach(a => warningTexts.AddRange(a.Validate(customerData, true)));

            if (warningTexts.Count > 0)
            {
                // The warnings are joined with blank lines between them. The units are returned
                // only if the dialog closes with true.
                var warningView = new WarningView { DataContext = string.Join("\n\n", warningTexts.ToArray()) };
                if (warningView.ShowDialog() == true)
                {
                    return ahus;
                }
            }
            else
            {
                // With no warnings the user sees a confirmation and null is returned, so null
                // means both "all fine" and "cancelled".
                MessageBox.Show("Selected air handling unit matches to the requirements of the ductworks.",
                    customerData.ApplicationNameAndVersion);
            }

            return null;
        }

        /// <summary>
        /// Opens the update part modal view and updates parts if the user clicks finish in the modal.
        /// </summary>
        /// <param name="originalAhus">The selected part(s).</param>
        /// <param name="projectOut">An ahus and component that contains the modified values fetched from Mep.Solutions.</param>
        /// <param name="customerData">Given customer data.</param>
        /// <returns>True if the user clicks Finish or false if the user cancels the operation.</returns>
        public override bool OpenUpdateDialog(List<PluginAhu> originalAhus, AhuProject projectOut, CustomerData customerData)
        {
            // The systems offered in the dialog are gathered around the Revit instance of the
            // first original unit.
            var instance = ((BaseBelviLixAhu)originalAhus.FirstOrDefault()).Instance;
            PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
            SetCharacterEncodingToAnsiInDxf(projectOut.Ahus);
            var updated = false;
            var revitInstallVm =
                new RevitInstallViewModel(
                    RevitSystemsService.GetVentilationAndHeatingAndCoolingSystems(revitUiDoc, instance),
                    projectOut, InstallViewMode.Modify, true);
            // When the user confirms, each original unit is paired with its counterpart in
            // projectOut and updated.
            if (ShowInstallDialog(revitInstallVm, InstallViewMode.Modify) == true)
            {
                foreach (BelviLixAhu ahu in originalAhus)
                {
                    // Match the original part into the selected product using system type
                    var selected = FindPairBySystemType(ahu, projectOut.Ahus);
                    // Modify copies the chosen values into the original. Every action removes the
                    // unit's children from the document, and Delete then removes the unit itself.
                    if (selected.UpdateAction == UpdateActions.Modify)
                    {
                        ahu.Replace(selected);
                    }
                    ahu.RemoveChildren(revitUiDoc, revitApp, true);
                    if (selected.UpdateAction == UpdateActions.Delete)
                    {
                        ahu.Remove();
                    }
                }
                // Modify mode makes InstallProducts handle components marked Delete or Add.
                this.InstallProducts(revitInstallVm.AhusAndComponentsVM, InstallViewMode.Modify);
                updated = true;
            }
            // The view model is disposed whether or not the user confirmed.
            revitInstallVm.Dispose();
            return updated;
        }

        /// <summary>
        /// Copies the supplied units, or prompts for a selection when none are given, and returns
        /// them in a new project without showing a dialog. Only a null selection triggers the
        /// message; an empty one yields an empty project.
        /// </summary>
        public AhuProject CommandUpdateAhu(List<BaseBelviLixAhu> ahusToUpdate, CustomerData customerData, bool separateInletAndOutlet = false)
        {
            // The session Guid and the settings refresh happen only when customerData is not null.
            if (customerData != null)
            {
                customerData.SessionGuid = Guid.NewGuid();
                PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
            }
            List<BaseBelviLixAhu> ahus = null;
            if (ahusToUpdate != null)
            {
                ahus = new List<BaseBelviLixAhu>();
                ahus.AddRange(ahusToUpdate);
            }
            else
            {
                ahus = BelviLixMgr.SelectBelviLixAhuOrComponent(revitApp, revitUiDoc,
                    "Select " + customerData.ManufacturerName + " air handling unit", true, customerData, false
                    , separateInletAndOutlet);
            }

            if (ahus == null)
            {
                MessageBox.Show("There is not found any " + customerData.ManufacturerName +
                                " part. Update command will be cancelled.",
                    customerData.ApplicationNameAndVersion);
                return null;
            }

            var updateProject = new AhuProject();
            updateProject.Ahus.AddRange(ahus);

            return updateProject;

        }

        /// <summary>
        /// Only the first selected unit is shown. If nothing is selected, the method returns
        /// without a message.
        /// </summary>
        public override void CommandViewAhu(CustomerData customerData)
        {
            PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
            var ahus = BelviLixMgr.SelectBelviLixAhuOrComponent(revitApp, revitUiDoc,
                "Select " + customerData.ManufacturerName + " air handling unit", false, customerData, true, false);
            if (ahus == null || ahus.Count == 0)
            {
                return;
            }

            // A unit that is not a component copies connection systems from itself before display.
            if (!ahus[0].IsComponent)
            {
                ahus[0].CopyConnectionSystems(ahus[0]);
            }

            var project = new AhuProject();
            project.Ahus.Add(ahus[0]);

            var mode = InstallViewMode.View;
            ShowInstallDialog(true, customerData, project, mode);
        }

        /// <summary>
        /// Builds the view model with no instance filter for systems, shows it, installs in the
        /// default Import mode when the dialog returns true, and then disposes the view model.
        /// </summary>
        public void ShowInstallDialog(bool validateSystems, CustomerData customerData, AhuProject project,
            InstallViewMode viewMode)
        {
            PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
            SetCharacterEncodingToAnsiInDxf(project.Ahus);
            var autoCADInstallVm = new RevitInstallViewModel(
                RevitSystemsService.GetVentilationAndHeatingAndCoolingSystems(revitUiDoc, null), project,
                viewMode, validateSystems);

            if (ShowInstallDialog(autoCADInstallVm, viewMode) == true)
            {
                InstallProducts(autoCADInstallVm.AhusAndComponentsVM);
            }
            autoCADInstallVm.Dispose();
        }

        /// <summary>
        /// Gives the new unit the Revit instance of the selected one. It returns true and marks the
        /// new unit Selected when the selected unit has children marked Delete or the new unit has
        /// more children. For example, 3 old children and 4 new ones give true. Otherwise the new
        /// unit is installed at once and false is returned.
        /// </summary>
        protected override bool MapComponentsToAhu(PluginAhu selectedAhu, PluginAhu newAhu)
        {
            SetCharacterEncodingToAnsiInDxf(new List<PluginAhu> { newAhu });
            var belviLixAhu = (BelviLixAhu)newAhu;
            belviLixAhu.Instance = ((BelviLixAhu)selectedAhu).Instance;
            if (selectedAhu.Childs.FindAll(component => component.UpdateAction == UpdateActions.Delete).Count > 0 ||
                newAhu.Childs.Count > selectedAhu.Childs.Count)
            {
                newAhu.Selected = true;
                return true;
            }

            belviLixAhu.AddRevitCommandData(revitUiDoc, revitApp);
            belviLixAhu.Install();

            return false;
        }

        #region Private Functions
        /// <summary>
        /// Returns what ShowDialog returns. If ShowDialog throws, result keeps its initial true, so
        /// callers go on to install.
        /// </summary>
        private bool? ShowInstallDialog(RevitInstallViewModel autoCADInstallVm, InstallViewMode viewMode)
        {
            bool? result = true;
            var installDialog = new RevitInstallView(autoCADInstallVm);
            try
            {
                result = installDialog.ShowDialog();
            }
            catch (Exception)
            {
                // May be thrown if the open view is of type that the primitive Revit API does not support, or
                // if the view is not currently visible on the screen. Do not show the install view.
            }
            return result;
        }

        /// <summary>
        /// For each unit with a DXF name whose temp file exists, every occurrence of "UNDEFINED"
        /// anywhere in the text is replaced with "ANSI_1252" and the file is rewritten. Units with
        /// no name, no path or no such file are skipped.
        /// </summary>
        private void SetCharacterEncodingToAnsiInDxf(List<PluginAhu> units)
        {
            foreach (var unit in units)
            {
                var dxfFileName = unit.DxfFileName;
                if (string.IsNullOrEmpty(dxfFileName))
                    continue;
                var customTempFilePath = CustomerData.GetApplicationTempFilePath(dxfFileName);
                if (string.IsNullOrEmpty(customTempFilePath) || !System.IO.File.Exists(customTempFilePath))
                    continue;
                var fileContent = System.IO.File.ReadAllText(customTempFilePath);
                if (!fileContent.Contains("UNDEFINED"))
                    continue;
                fileContent = fileContent.Replace("UNDEFINED", "ANSI_1252");
                System.IO.File.WriteAllText(customTempFilePath, fileContent);
            }
        }

        /// <summary>
		/// Installs all product views to to Revit to install all products.
		/// </summary>
		private void InstallProducts(List<InstallPluginAhuViewModel> installPluginAhuViewModel, InstallViewMode mode = InstallViewMode.Import)
        {
            // Collects units whose ID appears in more than one view model, so they can be linked
            // to each other once all are installed.
            var magiAhusToSetRelatedId = new List<BelviLixAhu>();
            foreach (var plugin in installPluginAhuViewModel)
            {
                if (plugin.Ahu is BelviLixAhu)
                {
                    var magiAhu = plugin.Ahu as BelviLixAhu;
                    // Only selected view models holding a BelviLixAhu are installed; all others
                    // are passed over.
                    if (plugin.Ahu.Selected)
                    {
                        // The air device list is built from the unit before installation, and the
                        // devices are inserted after its components.
                        var ventilationAirDeviceList = CreateMcDatabaseComponentList(magiAhu);
                        magiAhu.AddRevitCommandData(revitUiDoc, revitApp);
                        // A failed install stops the whole loop, so later view models are not
                        // installed. Units already collected are still linked below.
                        if (!InstallProduct(magiAhu))
                            break;
                        // For example, two view models with ID "A" give a count of 2, so this unit
                        // is recorded.
                        var sameAhuExist =
                            installPluginAhuViewModel.Where(
                                ahu => ahu.Ahu is BelviLixAhu && ahu.Ahu.ID == magiAhu.ID);
                        if (sameAhuExist.Count() > 1)
                        {
                            magiAhusToSetRelatedId.Add(magiAhu);
                        }
                        foreach (BelviLixAhuComponent component in magiAhu.Childs)
                        {
                            component.AddRevitCommandData(revitUiDoc, revitApp);
                            // In Modify mode, a selected component marked Delete goes through
                            // InstallProduct, and a failure there stops only this component loop.
                            // A component marked Add passes its instance Id to every child with
                            // the same ID and gets its parameters and statistics set. Import mode
                            // updates statistics only.
                            if (mode == InstallViewMode.Modify && component.UpdateAction == UpdateActions.Delete &&
                                component.Selected)
                            {
                                if (!InstallProduct(component))
                                    break;
                            }
                            else if (mode == InstallViewMode.Modify && component.UpdateAction == UpdateActions.Add)
                            {
                                magiAhu.Childs.ToList().Cast<BelviLixAhuComponent>()
                                    .Where(c => c.ID == component.ID).ToList()
                                    .ForEach(d => d.ComponentId = component.Instance.Id);

                                component.SetDuctComponentParameters(component.Instance, component);
                                UpdateStatistics(component);
                            }
                            else if (mode == InstallViewMode.Import)
                            {
                                UpdateStatistics(component);
                            }
                        }

                        if (ventilationAirDeviceList.Count > 0)
                        {
                            // A separate ventilation service, initialized with the current
                            // application and document, inserts the air devices.
                            var ventilationRevitService = new VentilationRevitService(UiApp);
                            ventilationRevitService.Initialize(revitApp, revitUiDoc);
                            foreach (var airDevice in ventilationAirDeviceList)
                            {
                                ventilationRevitService.InsertAirDevice(airDevice, false, null, null, true);
                            }
                        }
                        // Component ids are set only after every child has been handled.
                        magiAhu.SetComponentIds();
                    }
                }
            }

            foreach (var magiAhu in magiAhusToSetRelatedId)
            {
                // Each recorded unit links to the first other recorded unit that has the same ID
                // and a different instance. With two such units, each one links to the other.
                var relatedMagiAhu = magiAhusToSetRelatedId.FirstOrDefault(ahu =>
                    ahu.ID == magiAhu.ID && ahu.Instance != magiAhu.Instance);
                if (relatedMagiAhu != null)
                {
                    magiAhu.SetRelatedAhuId(magiAhu.Instance, relatedMagiAhu.Instance);
                }
            }
        }
        #endregion

        #region Event Handlers
        private void DocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            // Only successful opens refresh the document handle from the active UI document and
            // re-read the settings.
            if (args.Status != RevitAPIEventStatus.Succeeded)
                return;

            revitUiDoc = revitUiApp.ActiveUIDocument;
            PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
        }
        private void DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            try
            {
                // Saves the ribbon tab order each time a document closes; any exception is
                // swallowed so the close event handler never throws.
                RibbonApp.SaveTabOrderInfo();
            }
            catch { }
        }
        #endregion
    }
}
