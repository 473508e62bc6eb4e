/*
 * Hosts the shunt tools inside Revit by supplying the Revit-specific pieces that the shared
 * ShuntApplication commands need. OnStartup creates the Revit shunt service, stores the UI
 * application, application and UI document in static fields, reads platform settings and
 * subscribes to document open and close events. InitCommand refreshes those handles for each
 * command and initializes the service. The command overrides first check the active view, then, if
 * no shunt was passed in, let the user pick shunt elements. Each picked element becomes a Shunt
 * model by deserializing XML kept in its extensible storage and overwriting it with live parameter
 * values and connected piping system ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Revit.Filters;
using BelviLix.Plugins.Revit.Selections;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitCommonUtils;
using BelviLix.Plugins.Application;
using BelviLix.Plugins.Application.Shunt;
using BelviLix.Plugins.Application.Telemetry;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Shunt;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.Revit.Shunt
{
    /// <summary>
    /// Overrides supply element picking, system lookup, the system dialog and Revit lifecycle
    /// handling, and then hand the resulting models to the base command implementations.
    /// </summary>
    public class ShuntRevitApplication : ShuntApplication
    {
        #region Fields

        /// <summary>
        /// Static, so it is shared by every instance; OnStartup fills it through
        /// GetRevitAppsAndDoc, and the constructor and DocumentOpened read it.
        /// </summary>
        protected static UIApplication revitUiApp;
        private static Autodesk.Revit.ApplicationServices.Application revitApp;
        /// <summary>
        /// Active UI document used for picking, system lookup and the transaction in
        /// GetSystemIdsForShunt; InitCommand and DocumentOpened both replace it.
        /// </summary>
        private static UIDocument revitUiDoc;
        /// <summary>
        /// Assigned only in InitCommand by casting ShuntService, so it stays null when the service
        /// is of another type.
        /// </summary>
        private ShuntRevitService revitService;

        /// <summary>
        /// Key of the XML string that GetXmlData reads from the element's settings storage.
        /// </summary>
        private const string ShuntDimensioningXml = "ShuntDimensioningXml";

        #endregion

        public ShuntRevitApplication()
        {
            // Reads from the static revitUiApp, so the result depends on whether OnStartup has
            // already stored it.
            PlatformSettings = Common.PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
        }

        public int InitCommand(ExternalCommandData commandData)
        {
            revitApp = commandData.Application.Application;
            revitUiDoc = commandData.Application.ActiveUIDocument;
            // The `as` cast yields null for any other service type, and the null-conditional call
            // then skips initialization.
            revitService = ShuntService as ShuntRevitService;
            revitService?.Initialize(revitApp, revitUiDoc);
            return 0;
        }

        public virtual Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // This instance is the one InitCommand later casts and initializes with the
                // current application and document.
                ShuntService = new ShuntRevitService(application);
                RevitUtils.GetRevitAppsAndDoc(application, out revitUiApp, out revitApp, out revitUiDoc);
                PlatformSettings = Common.PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
                // These subscriptions keep revitUiDoc and PlatformSettings current for later
                // documents and save the ribbon tab order on close.
                application.ControlledApplication.DocumentOpened += DocumentOpened;
                application.ControlledApplication.DocumentClosed += DocumentClosed;
            }
            catch (Exception e)
            {
                // Any setup exception is shown and reported as Failed; handlers subscribed before
                // the throw stay attached.
                ShowException(e);
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        public virtual Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                TelemetryFactory.CloseTelemetry();
                CustomerData.ApplicationTempFilesClear();

            }
            catch
            {
                // An exception from closing telemetry or clearing temp files is swallowed and
                // reported as Failed.
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        public override void CommandInsert(int webApp = 1)
        {
            // Every command returns silently when the view check fails or throws.
            if (!InitializeApp()) return;
            base.CommandInsert(webApp);
        }
        public override void CommandCopy(Models.Shunt.Shunt shunt = null, string userPrompt = null)
        {
            if (!InitializeApp()) return;
            var prompt = userPrompt ?? "Select the shunt unit to be copied";
            // With no shunt passed, the user picks one; when nothing is picked, the base command
            // receives null.
            base.CommandCopy(shunt ?? ShuntSelection(prompt));
        }
        public override void CommandRecalculate(Models.Shunt.Shunts shunts = null, int webApp = 1, string userPrompt = null)
        {
            if (!InitializeApp()) return;
            var prompt = userPrompt ?? "Select the shunt unit(s) for recalculation";
            // ShuntSelections returns null when nothing is picked, so the base command also
            // receives null in that case.
            base.CommandRecalculate(shunts ?? ShuntSelections(prompt), webApp);
        }
        public override void CommandView(Models.Shunt.Shunt shunt = null, string userPrompt = null)
        {
            if (!InitializeApp()) return;
            var prompt = userPrompt ?? "Select the shunt unit to view the technical data";
            base.CommandView(shunt ?? ShuntSelection(prompt));
        }

        public override void GetHeatingAndCoolingSystems(ref List<BelviLixProjectSystem> supplySystems, ref List<BelviLixProjectSystem> returnSystems)
        {
            // The ref lists are replaced rather than appended to, and systems whose type ID
            // matches neither primary type end up in neither list.
            var systems = RevitSystemsService.GetHeatingAndCoolingSystems(revitUiDoc.Document, false);
            supplySystems = systems.FindAll(system => system.SystemTypeID == MagiDefines.NORVETRA_SystemType.SystemType_SupplyPrimary);
            returnSystems = systems.FindAll(system => system.SystemTypeID == MagiDefines.NORVETRA_SystemType.SystemType_ReturnPrimary);
        }
        public override List<string> PrimarySystemSelection(List<BelviLixProjectSystem> systems1, List<BelviLixProjectSystem> systems2)
        {
            List<string> ids = new List<string>();
            SystemSelectionDialogRevit dialog = new SystemSelectionDialogRevit(CustomerData.ApplicationName, systems1, systems2);
            // An unconfirmed dialog leaves the list empty; a confirmed one gives exactly two ids,
            // supply first and return second.
            if (dialog.ShowDialog()== true)
            {
                ids.Add(dialog.SupplySystemId);
                ids.Add(dialog.ReturnSystemId);
            }
            return ids;
        }

        #region Shunt

        protected Models.Shunt.Shunt ShuntSelection(string prompt)
        {
            var selection = new DeviceSelection(revitUiDoc);
            var element = selection.SelectDevice(prompt, new ShuntFilter(), out bool isCanceled);
            // A null element, whether from cancelling or from no pick, yields a null shunt.
            return element == null ? null : CreateShunt(element);
        }
        protected Models.Shunt.Shunts ShuntSelections(string prompt)
        {
            var selection = new DeviceSelection(revitUiDoc);
            var elements = selection.SelectDevices(prompt, new ShuntFilter());
            if (elements == null || !elements.Any()) return null;
            var shunts = new Models.Shunt.Shunts();
            // One model per picked element, in the order the selection returns them.
            shunts.AddRange(elements.Select(instance => CreateShunt(instance)));
            return shunts;
        }
        private Models.Shunt.Shunt CreateShunt(Element shuntFamilyInstance)
        {
            // This default is kept only when the element has no stored XML; otherwise it is
            // replaced wholesale by the deserialized object.
            var shunt = new Models.Shunt.Shunt
            {
                PrimCircuit = new PrimaryCircuit(),
                SecCircuit = new SecondaryCircuit(),
                CValve = new ControlValve(),
                BValve = new BalancingValve()
            };

            var xmlPynt = GetXmlData(shuntFamilyInstance);
            if (!string.IsNullOrEmpty(xmlPynt))
            {
                // Fields below are written onto whichever object is in use, so live element values
                // override what the XML carried.
                shunt = XmlSerializeUtils.DeserializeObject<Models.Shunt.Shunt>(xmlPynt);
            }

            shunt.Handle = shuntFamilyInstance.UniqueId;
            GetSystemIdsForShunt(ref shunt, shuntFamilyInstance);
            shunt.PrimCircuit.Flow_ls = shuntFamilyInstance.GetPrimaryFlow(out bool IsProvidePrimaryFlow);
            shunt.PrimCircuit.DrivingPressure_Pa = shuntFamilyInstance.GetPrimaryDrivingPressure(out bool IsProvidePrimaryDrivingPressure);
            shunt.SecCircuit.Flow_ls = shuntFamilyInstance.GetSecondaryFlow(out bool IsProvideSecondaryFlow);
            shunt.SecCircuit.PressureDrop_pa = shuntFamilyInstance.GetSecondaryPressureDrop(out bool IsProvideSecondaryPressureDrop);
            // Formatted with the invariant culture, so a difference of 5.5 is stored as "5.5"
            // whatever the user's locale.
            shunt.SecCircuit.TempReturn = shuntFamilyInstance.GetGivenTemperatureDifference(out bool IsProvideGivenTemperatureDifference).ToString(CultureInfo.InvariantCulture);
            if (shuntFamilyInstance is FamilyInstance shuntInstance)
            {
                // The valve configuration and location are type parameters (SetTypeParams).
                var valveType = shuntInstance.Symbol.GetValveConfiguration(out bool IsProvideValveConfiguration);
                // A configuration of 0 falls back to ControlAndBalancingValve; any other value is
                // used as given. Elements that are not FamilyInstance keep the type from the XML
                // or the default.
                shunt.CValve.Type = valveType == 0 ? (int)ControlValveTypesEnum.ControlAndBalancingValve : valveType;
                shunt.CValve.Position = (short)shuntInstance.Symbol.GetControlValveLocation(out bool IsProvideControlValveLocation);
            }

            // Types outside these three cases keep the valve pressure drop and Kv values that came
            // from the XML.
            switch (shunt.CValve.Type)
            {
                case (int)ControlValveTypesEnum.AdjustableControlValve:
                    GetInstanceParamsForAdjustableControlValveShunt(shuntFamilyInstance, ref shunt);
                    break;
                case (int)ControlValveTypesEnum.PressureIndependentControlValve:
                    GetInstanceParamsForPressureIndependentControlValveShunt(shuntFamilyInstance, ref shunt);
                    break;
                case (int)ControlValveTypesEnum.ControlAndBalancingValve:
                    GetInstanceParamsForControlAndBalancingValveShunt(shuntFamilyInstance, ref shunt);
                    break;
            }
            return shunt;
        }

        private void GetInstanceParamsForControlAndBalancingValveShunt(Element instance, ref Models.Shunt.Shunt shunt)
        {
            shunt.CValve.PressureDropPa = instance.GetControlValvePressureDrop(out bool useValue);
            // For this valve type the Kv value goes into KVS, whereas the adjustable case stores
            // it in KV.
            shunt.CValve.KVS = instance.GetControlValveKv(out useValue);
        }
        private void GetInstanceParamsForAdjustableControlValveShunt(Element instance, ref Models.Shunt.Shunt shunt)
        {
            shunt.CValve.PressureDropPa = instance.GetControlValvePressureDrop(out bool useValue);
            shunt.CValve.KV = instance.GetControlValveKv(out useValue);
        }
        private void GetInstanceParamsForPressureIndependentControlValveShunt(Element instance, ref Models.Shunt.Shunt shunt)
        {
            // Only the pressure drop is refreshed for this type; no Kv value is read.
            shunt.CValve.PressureDropPa = instance.GetControlValvePressureDrop(out bool useValue);
        }

        private string GetXmlData(Element element)
        {
            var shuntSettings = new ElementSettings(element, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings));

            // Storage is looked up through the SchemaId_ElementSettings schema under the
            // ShuntDimensioningXml key.
            var xmlPyntTasoKytkin = shuntSettings.GetValue(ShuntDimensioningXml);

            bool xmlDataMissing = string.IsNullOrEmpty(xmlPyntTasoKytkin);
            if (xmlDataMissing)
            {
                // Runs once per element, so picking several elements without data shows one
                // message box for each.
                System.Windows.MessageBox.Show("Cannot get xml data for shunt");
            }
            // Returns an empty string, never null, which CreateShunt treats as "keep the default
            // model".
            return xmlDataMissing ? string.Empty : xmlPyntTasoKytkin;
        }

        private void GetSystemIdsForShunt(ref Models.Shunt.Shunt product, Element element)
        {
            // The connector scan runs between Start and Commit of a transaction named "Get
            // systems".
            using (Transaction trans = new Transaction(revitUiDoc.Document, "Get systems"))
            {
                trans.Start();
                var elm = element as FamilyInstance;
                // Elements that are not FamilyInstance give a null elm and are skipped, leaving
                // the system ids from the XML.
                if (elm?.MEPModel.ConnectorManager != null)
                {
                    foreach (Connector connector in elm.MEPModel.ConnectorManager.Connectors)
                    {
                        // Only End, Curve and Physical connectors in the piping domain are
                        // considered.
                        if (connector.ConnectorType == ConnectorType.End || connector.ConnectorType == ConnectorType.Curve || connector.ConnectorType == ConnectorType.Physical)
                        {
                            if (connector.Domain == Domain.DomainPiping)
                            {
                                var cci = ConnectorInfo.Get(connector);
                                // Connectors without connector info or not attached to a system
                                // are skipped.
                                if (cci == null || connector.MEPSystem == null)
                                {
                                    continue;
                                }
                                // Supply connectors fill SystemId1 and return connectors fill
                                // SystemId2, on the primary or secondary circuit by
                                // isPrimaryCircuit; if several connectors match the same slot, the
                                // last one wins.
                                if (connector.PipeSystemType == PipeSystemType.SupplyHydronic)
                                {
                                    if (cci.isPrimaryCircuit)
                                        product.PrimCircuit.SystemId1 = connector.MEPSystem.UniqueId;
                                    else
                                        product.SecCircuit.SystemId1 = connector.MEPSystem.UniqueId;
                                }
                                else
                                    if (connector.PipeSystemType == PipeSystemType.ReturnHydronic)
                                {
                                    if (cci.isPrimaryCircuit)
                                        product.PrimCircuit.SystemId2 = connector.MEPSystem.UniqueId;
                                    else
                                        product.SecCircuit.SystemId2 = connector.MEPSystem.UniqueId;
                                }
                            }
                        }
                    }
                }
                trans.Commit();
            }
        }

        #endregion

        #region Application events

        private bool InitializeApp(bool checkValidView = true)
        {
            try
            {
                // All callers here use the default, so the result is the view check itself; any
                // exception counts as false.
                return !checkValidView || RevitUtils.CheckValidRevitView(revitUiDoc);
            }
            catch
            {
                return false;
            }
        }

        private void DocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs args)
        {
            // Opens that did not succeed leave the stored document and settings unchanged.
            if (args.Status != Autodesk.Revit.DB.Events.RevitAPIEventStatus.Succeeded) return;
            // Takes whichever UI document is active after the open, then rereads the platform
            // settings.
            revitUiDoc = revitUiApp.ActiveUIDocument;
            PlatformSettings = Common.PlatformSettings.Set(RevitUtils.ReadRevitPlatformSettings(revitUiApp));
        }

        private void DocumentClosed(object sender, Autodesk.Revit.DB.Events.DocumentClosedEventArgs args)
        {
            try
            {
                // Exceptions are swallowed so that a failure to save the tab order does not
                // disturb document closing.
                BelviLix.Plugins.Revit.Ribbon.RibbonApplication.SaveTabOrderInfo();
            }
            catch
            {
            }
        }

        #endregion Application events
    }
}
