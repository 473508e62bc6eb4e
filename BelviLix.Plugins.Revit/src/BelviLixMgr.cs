/*
 * Static helpers link Revit model elements to the plugin's unit, device and product models. A unit
 * or component is picked, its stored XML is read and deserialized, and Revit context and instances
 * are attached; a related unit is then loaded the same way. The duct-picking helpers collect air
 * flows, pressure drops, sizes and sound values through the two private GetDataFromRevitObjects
 * overloads and write them into a unit or device. Connector helpers classify pipe systems and find
 * end connectors. A group of property builders turns a product model into serialized XML for
 * product dialogs. The class holds no state, so data passes only through parameters, ref and out
 * arguments, and the models themselves.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelviLix.Plugins.McRevClient;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.Models.Piping;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Revit.AHU;
using BelviLix.Plugins.Revit.Filters;
using BelviLix.Plugins.Revit.Selections;
using Newtonsoft.Json.Serialization;
using Welvidor.RevitCommonUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using MagiDefines = BelviLix.Plugins.Common.MagiDefines;
using PipeSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Has no fields. Every member is static and works only on the objects passed to it.
    /// </summary>
    public class BelviLixMgr
    {
        /// <summary>
        /// Prompts with the given filter and returns the picked element as a FamilyInstance, or
        /// null when the picked element is not a family instance. Cancelling the pick in Revit
        /// throws from PickObject, and that exception reaches the caller unhandled.
        /// </summary>
        public static FamilyInstance SelectFamilyInstance(UIDocument uiDocument, ISelectionFilter selectionFilter, string prompt)
        {
            var pRdc = uiDocument.Selection.PickObject(ObjectType.Element, selectionFilter, prompt);
            return uiDocument.Document.GetElement(pRdc) as FamilyInstance;
        }

        /// <summary>
        /// Returns zero, one or two models. A matching pick adds the picked unit or component
        /// first. A second unit is added only when the pick has a related instance and viewOnly is
        /// false. The only_unit flag limits the pick to the AhuFilter and changes the wording of
        /// the error message. separateInletAndOutlet is passed unchanged to each model's
        /// GetDataFromConnections. A pick that is not a family instance ends the method with an
        /// empty list. A pick without plugin XML, or with XML that fits neither model type, shows a
        /// message and prompts again.
        /// </summary>
        public static List<BaseBelviLixAhu> SelectBelviLixAhuOrComponent(Autodesk.Revit.ApplicationServices.Application app, UIDocument document, string prompt, bool only_unit, CustomerData customerData, bool viewOnly = false, bool separateInletAndOutlet = false)
        {
            var results = new List<BaseBelviLixAhu>();
            BaseBelviLixAhu ahu = null;
            // The loop ends once ahu is set, or earlier through one of the break statements. The
            // error branches that do not break leave ahu null, so the user is asked to pick again.
            while (ahu == null)
            {
                Reference pRdc = null;
                // Select object
                if (only_unit)
                {
                    // The AhuFilter limits what can be picked. The null check below still guards
                    // against a pick that is not a family instance.
                    pRdc = document.Selection.PickObject(ObjectType.Element, new AhuFilter(), prompt);
                }
                else
                {
                    pRdc = document.Selection.PickObject(ObjectType.Element, prompt);
                }

                // Check correct selection, only from given document
                FamilyInstance selectedInstance = document.Document.GetElement(pRdc) as FamilyInstance;

                // Unlike the cases where the XML is missing, this case does not prompt again. It
                // breaks out of the loop and returns the still-empty list.
                if (selectedInstance == null && only_unit)
                {
                    System.Windows.MessageBox.Show($"Selected object is not {customerData.ManufacturerName} air handling unit.\nPlease, point out one of {customerData.ManufacturerName} ahu.");
                    break;
                }

                if (selectedInstance == null && !only_unit)
                {
                    System.Windows.MessageBox.Show($"Selected object is not {customerData.ManufacturerName} air handling unit or part.\nPlease, point out one of {customerData.ManufacturerName} ahu or part.");
                    break;
                }

                // Read xml data

                string xmlData = CPluginAhuCreator.getXmlData(selectedInstance);
                // Null or empty XML means the instance carries no plugin data. The else branch
                // shows a message and the loop asks for another pick.
                if (xmlData != null && xmlData.Length > 0)
                {
                    // The XML is tried as a full unit first and, only if that fails, as a single
                    // component. Both attempts pass the unit's or component's known-type list so
                    // that derived classes can be deserialized.
                    BelviLixAhu mg_ahu = null;

                    //Try deserialize
                    if (XmlSerializeUtils.TryDeserialize<BelviLixAhu>(xmlData, BelviLixAhu.GetKnownTypes().ToArray(), out mg_ahu))
                    {
                        ahu = mg_ahu;
                    }
                    else
                    {
                        BelviLixAhuComponent comp = null;
                        // Try deserialize as BelviLixAhuComponent
                        if (XmlSerializeUtils.TryDeserialize<BelviLixAhuComponent>(xmlData, BelviLixAhuComponent.GetKnownTypes().ToArray(), out comp))
                        {
                            ahu = comp;
                        }
                    }


                    // The vendor must match the manufacturer name exactly. If the XML deserializes
                    // but the vendor differs, the message is shown. Because ahu is then non-null,
                    // the loop stops and the method returns an empty list.
                    if (ahu != null && (ahu.Vendor == customerData.ManufacturerName))
                    {
                        // Customer data stored in the XML is kept when it already has an
                        // application name. Otherwise the caller's customerData replaces it.
                        if (string.IsNullOrEmpty(ahu.CustomerData.ApplicationName))
                        {
                            ahu.CustomerData = customerData;
                        }

                        // The document context and the picked instance are attached before the
                        // connection data is read. This way both are on the model when
                        // GetDataFromConnections runs.
                        ahu.AddRevitCommandData(document, app);

                        ahu.Instance = selectedInstance;
                        ahu.GetDataFromConnections(separateInletAndOutlet);

                        // Check reference
                        ElementId pRdc_rel = null;
                        List<ElementId> elementIds = new List<ElementId>();

                        // Fills two ref values from the selected instance: an id of a related
                        // instance, which stays null when there is none, and the ids of component
                        // instances. Both are used below.
                        CPluginAhuCreator.getRelatedInstanceIds(selectedInstance, ref pRdc_rel, ref elementIds);
                        // This lookup has to run before Childs is cleared, because
                        // AddDuctComponentInstance matches each component id against the unit's
                        // existing Childs by ID.
                        var ducts = AddDuctComponentInstance(document, elementIds, ahu);

                        // Childs is always replaced by the matched children that have instances in
                        // the model. For example, a unit deserialized with three children, of
                        // which only two match placed instances, ends with two children. With no
                        // matches, it ends with none.
                        ahu.Childs.Clear();

                        if (ducts.Count > 0)
                        {
                            ahu.Childs.AddRange(ducts);
                        }

                        ahu.GetOffset();
                        results.Add(ahu);

                        // The related unit is loaded only when the caller allows editing and
                        // getRelatedInstanceIds returned an id. The element is cast directly to
                        // FamilyInstance.
                        if (!viewOnly && pRdc_rel != null)
                        {
                            Element elem = document.Document.GetElement(pRdc_rel);
                            FamilyInstance instance = (FamilyInstance)elem;

                            string xmlData_rel = CPluginAhuCreator.getXmlData(instance);
                            if (xmlData_rel != null && xmlData_rel.Length > 0)
                            {
                                // This path uses DeserializeObject rather than TryDeserialize. The
                                // caller's customerData is always assigned here, and
                                // ReadChildComponents runs before the instance matching below.
                                // Unlike the first unit, Childs is replaced only when at least one
                                // match is found.
                                BelviLixAhu ahu2 = XmlSerializeUtils.DeserializeObject<BelviLixAhu>(xmlData_rel, BelviLixAhu.GetKnownTypes().ToArray());
                                ahu2.Instance = instance;
                                ahu2.ReadChildComponents();
                                ahu2.CustomerData = customerData;
                                ahu2.AddRevitCommandData(document, app);
                                ahu2.GetDataFromConnections(separateInletAndOutlet);

                                // Both ref values are reset before they are reused, so the related
                                // unit's lookup does not keep ids from the first unit.
                                pRdc_rel = null;
                                elementIds.Clear();

                                CPluginAhuCreator.getRelatedInstanceIds(instance, ref pRdc_rel, ref elementIds);
                                ducts.Clear();
                                ducts = AddDuctComponentInstance(document, elementIds, ahu2);
                                if (ducts.Count > 0)
                                {
                                    ahu2.Childs.Clear();
                                    ahu2.Childs.AddRange(ducts);
                                }

                                ahu2.GetOffset();
                                results.Add(ahu2);
                            }
                        }

                        // A successful selection always leaves the loop here, with one or two
                        // entries in results.
                        break;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show($"Selected object is not {customerData.ManufacturerName} part. Please, point out one of {customerData.ManufacturerName} part.");
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show($"Selected object is not {customerData.ManufacturerName} part. Please, point out one of {customerData.ManufacturerName} part.");
                }
            }

            // After a break, results may be empty, and callers need to handle that case.
            return results;
        }



        /// <summary>
        /// Asks the user to pick ducts repeatedly and adds each pick's systems to one shared
        /// AirSides object. The result is then passed to the unit's configurator input. It always
        /// returns true. An empty or null pick clears both sides, so the unit then receives empty
        /// sides.
        /// </summary>
        public static bool GetAirFlowsAndPressureDrops(UIDocument activeDocument, string prompt, PluginAhu ahu, bool separateInletAndOutlet)
        {
            // Possibly same systems in other elements in the project
            AirSides airSides = new AirSides();

            // The loop continues while supply, outdoor air or extract is missing, or while exhaust
            // is missing. The break below also ends it as soon as supply and extract are both
            // found. For example, a first pick that finds only a supply system loops again. A
            // second pick that adds an extract system then breaks, even if outdoor air and exhaust
            // are still missing.
            while ((!(airSides.SupplyAirSide.SystemFound(MagiDefines.EWA_SystemType.EWAS_Supply) &&
                      airSides.SupplyAirSide.SystemFound(MagiDefines.EWA_SystemType.EWAS_OutdoorAir) &&
                      airSides.ExtractAirSide.SystemFound(MagiDefines.EWA_SystemType.EWAS_Extract))) ||
                      !airSides.ExtractAirSide.SystemFound(MagiDefines.EWA_SystemType.EWAS_Exhaust))
            {
                DuctSelection selectionHelper = new DuctSelection(activeDocument);
                List<Element> ductElements = selectionHelper.SelectDucts(prompt, true);

                // A null or empty pick stops the search. Clearing discards the systems collected
                // by earlier picks.
                if (ductElements == null || !(ductElements.Count > 0))
                {
                    airSides.SupplyAirSide.ClearSystems();
                    airSides.ExtractAirSide.ClearSystems();
                    break;
                }

                // Each pick adds to the same airSides, so systems found in earlier rounds stay
                // found.
                GetDataFromRevitObjects(ductElements, ref airSides);

                // This is the usual exit. Only supply and extract are required here, which is
                // fewer than the loop condition checks.
                if (airSides.SupplyAirSide.SystemFound(MagiDefines.EWA_SystemType.EWAS_Supply) &&
                    airSides.ExtractAirSide.SystemFound(MagiDefines.EWA_SystemType.EWAS_Extract))
                {
                    break;
                }
            }

            // Runs on both exits: with the collected systems, or with cleared sides after an empty
            // pick.
            ahu.SetConfiguratorInputValues(airSides, separateInletAndOutlet);

            return true;
        }

        public static T GetAhuObjectByHandle<T>(string handle, CustomerData customerData)
        {
            T ahu = default;
            string jsonData = string.Empty;
            if (jsonData.Length > 0)
            {
                ahu = JSonSerializeUtils.DeserializeObject<T>(jsonData);
            }

            return ahu;
        }


        /// <summary>
        /// Check if McRevit addin is loaded.
        /// </summary>
        /// <param name="platformVersion"></param>
        /// <returns>True if McRevit addin is loaded to revit.</returns>
        public static bool IsMcRevitLoaded(string platformVersion)
        {
            bool isEnabled = false;

            try
            {
                int year;
                // The platform version must be a plain integer year, such as the folder name used
                // under Addins. A non-numeric value gives false before any file access.
                if (!int.TryParse(platformVersion, out year))
                {
                    return false;
                }

                // Years at or below the limit in the code look in the ProgramData folder. The
                // environment variable is tried first, and CommonApplicationData is used when it
                // is unset. Later years look under Program Files.
                string basePath = year <= 2026
                    ? Environment.GetEnvironmentVariable("ProgramData") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                    : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                // The manifest path has the form
                // <base>\Autodesk\Revit\Addins\<version>\BelviLix.addin. A missing file gives
                // false.
                string mcRevitPath = System.IO.Path.Combine(basePath,
                    "Autodesk", "Revit", "Addins",
                    platformVersion, "BelviLix.addin");

                //path not found
                if (string.IsNullOrEmpty(mcRevitPath) ||
                   !System.IO.File.Exists(mcRevitPath))
                {
                    return isEnabled;
                }

                // Only the Assembly element of the first AddIn entry in the manifest is checked. A
                // manifest without one leaves the result false.
                XDocument doc = XDocument.Load(mcRevitPath);
                XElement addIn = doc.Root?.Elements("AddIn")?.FirstOrDefault();
                // The assembly path is compared with each loaded, non-dynamic assembly's module
                // path using an exact, case-sensitive string match. A path written differently in
                // the manifest, for example with other casing, therefore counts as not loaded.
                XElement dllPath = addIn?.Element("Assembly");

                // Check if dll is already loaded to revit
                if (dllPath != null)
                    isEnabled = AppDomain.CurrentDomain.GetAssemblies()
                        .Any(a => !a.IsDynamic && dllPath.Value.Equals(a.ManifestModule.FullyQualifiedName));
            }
            catch (Exception)
            {
            }

            // Any exception while reading or parsing is swallowed, and the method then returns
            // false.
            return isEnabled;
        }


        /// <summary>
        /// Check if BelviLix Revit addin is loaded to model
        /// </summary>
        /// <param name="uiDocument"></param>
        /// <returns>True if BelviLix addin is loaded to model</returns>
        public static bool IsBelviLixLoaded(UIDocument uiDocument)
        {
            // Matches the full type name of each loaded external application exactly against a
            // fixed string. The first match returns true.
            foreach (object obj in uiDocument.Application.LoadedApplications)
            {
                if (obj.GetType().FullName.ToString() == "Welvidor.BelviLix.BelviLixforRevit")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the device's first HVAC end connector with the given flow direction to the first
        /// end connector it is joined to. A duct there is returned directly. For a duct fitting,
        /// only the fitting's first end connector is examined, and the duct joined on that side is
        /// returned. Any other owner category, a missing connector or an unconnected connector
        /// gives null.
        /// </summary>
        public static Element GetElementWhereDeviceIsConnected(FamilyInstance instance, FlowDirectionType directionType)
        {
            // Connectors are taken in the order the ConnectorManager yields them, so with several
            // matches only the first is used.
            var conn = instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().FirstOrDefault(conn => conn.Domain == Domain.DomainHvac && conn.ConnectorType == ConnectorType.End && conn.Direction == directionType);
            var instConnRef = conn != null ? conn.AllRefs.Cast<Connector>().FirstOrDefault(conn => conn.ConnectorType == ConnectorType.End) : null;

            if (instConnRef == null)
                return null;

            // The owner's category id is cast to BuiltInCategory. Only duct curves and duct
            // fittings are handled, and every other category falls through to null.
            switch ((BuiltInCategory)instConnRef.Owner.CategoryIdValue())
            {
                case BuiltInCategory.OST_DuctCurves:
                    {
                        return instConnRef.Owner;
                    }

                case BuiltInCategory.OST_DuctFitting:
                    {
                        FamilyInstance famInst = instConnRef.Owner as FamilyInstance;
                        if (famInst == null)
                            return null;
                        // The fitting's first end connector may be the one that faces back to the
                        // device. In that case no duct connector matches, and the method returns
                        // null.
                        var fittingConnector = famInst.MEPModel.ConnectorManager.Connectors.Cast<Connector>().FirstOrDefault(conn => conn.ConnectorType == ConnectorType.End);
                        var ductConnector = fittingConnector != null ? fittingConnector.AllRefs.Cast<Connector>().FirstOrDefault(conn => conn.ConnectorType == ConnectorType.End && conn.Owner.CategoryIdValue() == (int)BuiltInCategory.OST_DuctCurves) : null;
                        return ductConnector?.Owner;
                    }
            }

            return null;
        }



        /// <summary>
        /// Classifies the piping connected to an element. The outputs are zero unless both a supply
        /// and a return system type are found. Temperatures come out in degrees Celsius and
        /// densities in kilograms per cubic metre.
        /// </summary>
        public static Utils.PipeSystemType GetPipeSystemType(UIDocument uiDoc, PipingSystem system, List<Connector> connectors, out double supplyTemp, out double returnTemp, out double supplyDensity, out double returnDensity)
        {
            Utils.PipeSystemType type = Utils.PipeSystemType.ONEPIPESYSTEM;
            supplyTemp = 0.0;
            returnTemp = 0.0;
            supplyDensity = 0.0;
            returnDensity = 0.0;

            // Check for 4-pipe coaxial systems: Has at least 3 connectors, all of them have PipeSystemType flow
            if (connectors.Count > 2 && connectors.All(flow => flow.Domain == Domain.DomainPiping && flow.AssignedFlowDirection == FlowDirectionType.Bidirectional))
            {
                // More than two connectors, all piping and all bidirectional, mark a four-pipe
                // coaxial system. In that case the temperature and density outputs stay zero.
                type = Utils.PipeSystemType.FOURPIPECOAXIALSYSTEM;
            }
            else
            {
                // Holds the last supply and return system types seen. A later connector of the
                // same kind replaces an earlier one.
                PipingSystemType supplyType = null;
                PipingSystemType returnType = null;
                foreach (var connector in connectors)
                {
                    if (connector.Domain != Domain.DomainPiping)
                        continue;
                    // Connectors from other domains, and connectors not assigned to any system, do
                    // not count.
                    if (connector.MEPSystem == null)
                        continue;
                    var pipingSystem = (PipingSystem)connector.MEPSystem;
                    if (pipingSystem == null)
                        continue;

                    //Hydronics or Heating depending on system the connector directs to. It is HVAC -> come as a part of Heating it has to go there.
                    if (system.SystemType == PipeSystemType.ReturnHydronic && pipingSystem.SystemType == PipeSystemType.OtherPipe)
                        continue;

                    // Both branches assign supplyType and returnType the same way, so whether the
                    // categories match does not change which types are kept.
                    if (system.CategoryIdValue() == connector.MEPSystem.CategoryIdValue())
                    {
                        // Pipe in this system has same system type
                        if (connector.PipeSystemType == PipeSystemType.SupplyHydronic)
                            supplyType = pipingSystem.Document.GetElement(pipingSystem.GetTypeId()) as PipingSystemType;
                        else if (connector.PipeSystemType == PipeSystemType.ReturnHydronic)
                            returnType = pipingSystem.Document.GetElement(pipingSystem.GetTypeId()) as PipingSystemType;
                    }
                    else
                    {
                        // system not recognized by the connector
                        if (connector.PipeSystemType == PipeSystemType.SupplyHydronic)
                            supplyType = pipingSystem.Document.GetElement(pipingSystem.GetTypeId()) as PipingSystemType;
                        else if (connector.PipeSystemType == PipeSystemType.ReturnHydronic)
                            returnType = pipingSystem.Document.GetElement(pipingSystem.GetTypeId()) as PipingSystemType;
                    }
                }

                // Type selection compares the two fluid temperatures. A warmer supply gives
                // FOURPIPESYSTEM and a colder supply gives TWOPIPESYSTEM. Equal temperatures keep
                // ONEPIPESYSTEM. For example, supply at 7 °C and return at 12 °C gives
                // TWOPIPESYSTEM. The temperature and density outputs are filled in whenever both
                // types were found.
                if (supplyType != null && returnType != null)
                {
                    // Different system types
                    if (supplyType.FluidTemperature > returnType.FluidTemperature)
                        type = Utils.PipeSystemType.FOURPIPESYSTEM;
                    else if (supplyType.FluidTemperature < returnType.FluidTemperature)
                        type = Utils.PipeSystemType.TWOPIPESYSTEM;

                    // FluidTemperature is stored in Revit's internal unit, Kelvin, and is
                    // converted to Celsius here.
                    supplyTemp = UnitUtils.ConvertFromInternalUnits(supplyType.FluidTemperature, UnitTypeId.Celsius);
                    returnTemp = UnitUtils.ConvertFromInternalUnits(returnType.FluidTemperature, UnitTypeId.Celsius);

                    // Read density parameters from systems
                    var parameterHelper = new CParameterManager(uiDoc.Document);
                    // Density is read from each system type's built-in fluid density parameter and
                    // converted from internal units to kilograms per cubic metre.
                    var densityParameter = parameterHelper.parameter(BuiltInParameter.RBS_PIPINGSYSTEM_FLUID_DENSITY, supplyType);
                    supplyDensity = UnitUtils.ConvertFromInternalUnits(densityParameter.asDouble(), UnitTypeId.KilogramsPerCubicMeter);

                    densityParameter = parameterHelper.parameter(BuiltInParameter.RBS_PIPINGSYSTEM_FLUID_DENSITY, returnType);
                    returnDensity = UnitUtils.ConvertFromInternalUnits(densityParameter.asDouble(), UnitTypeId.KilogramsPerCubicMeter);
                }

            }

            return type;
        }



        /// <summary>
        /// Always returns a new list. Elements that are not family instances, or that have no MEP
        /// connector manager, give an empty list.
        /// </summary>
        public static List<Connector> GetConnectors(Element element)
        {
            ConnectorSet conn_set = null;
            var result = new List<Connector>();

            var instance = element as FamilyInstance;
            if (instance != null && instance.MEPModel?.ConnectorManager != null)
                conn_set = instance.MEPModel.ConnectorManager.Connectors;

            if (conn_set != null)
                result.AddRange(conn_set.Cast<Connector>());

            return result;
        }



        /// <summary>
        /// Ask user to pick an duct or bend that is the input for air flow, 
        /// diameter for round ducts or width and height for rectangular ducts and clr sounds for round or rectangular ducts.
        /// </summary>
        /// <param name="activeDocument"></param>
        /// <param name="prompt"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool GetDataFromDuctOrBend(UIDocument activeDocument, string prompt, BelviLix.Plugins.Models.Device.PluginDevice device, CustomerData customerData, bool separateInletAndOutlet)
        {
            // invalid values
            DeviceShape shape = DeviceShape.Round;
            // These are the values written to the device when nothing usable is picked: round
            // shape, zero sizes and flow, and empty sounds.
            double diameter = 0;
            double width = 0;
            double height = 0;
            double airFlow_ls = 0;
            string sounds_dB = string.Empty;
            FamilyInstance ductPart = null;

            DuctSelection selectionHelper = new DuctSelection(activeDocument);
            List<Element> ductElements = selectionHelper.SelectDucts(prompt, true);

            if (ductElements.Count > 0)
            {
                // The returned bool is not checked. Values assigned before an early false return
                // are still written to the device below.
                GetDataFromRevitObjects(ductElements, customerData, ref shape, ref diameter, ref width, ref height, ref airFlow_ls, ref sounds_dB, ref ductPart);
            }

            if (device != null)
            {
                // The shape is stored as its integer enum value. Sizes are in millimetres and flow
                // in litres per second, as produced by GetDataFromRevitObjects.
                device.Properties.SetPropertyValue("Shape_ID", (int)shape);
                device.Properties.SetPropertyValue("Diameter_mm", diameter);
                device.Properties.SetPropertyValue("Width_mm", width);
                device.Properties.SetPropertyValue("Height_mm", height);
                device.Properties.SetPropertyValue("AirFlow_ls", airFlow_ls);
                device.Properties.SetPropertyValue("Sounds_dB", sounds_dB);
                device.ReplaceableElement = ductPart;
            }

            // Returns true whether or not anything was picked or read.
            return true;
        }

        /// <summary>
        /// Collects end connectors in ConnectorManager order. Returns null unless there are exactly
        /// two, so a tee with three end connectors, or a cap with one, gives null.
        /// </summary>
        public static List<Connector> GetEndConnectors(FamilyInstance instance)
        {
            List<Connector> connectors = new List<Connector>();

            foreach (Connector connector in instance.MEPModel.ConnectorManager.Connectors)
            {
                if (connector.ConnectorType == ConnectorType.End)
                {
                    connectors.Add(connector);
                }
            }

            if (connectors.Count != 2)
            {
                return null;
            }
            return connectors;
        }

        /// <summary>
        /// Needs a point-based instance with exactly two end connectors. Otherwise it returns null.
        /// </summary>
        public static Connector GetLongerEndConnector(FamilyInstance instance)
        {
            LocationPoint locationPoint = instance.Location as LocationPoint;
            if (locationPoint == null)
            {
                return null;
            }

            List<Connector> connectors = GetEndConnectors(instance);
            if (connectors == null)
            {
                return null;
            }

            double num = locationPoint.Point.DistanceTo(connectors[0].Origin);
            double num2 = locationPoint.Point.DistanceTo(connectors[1].Origin);
            // The tolerance 0.00328084 ft is one millimetre. If the two distances differ by more
            // than that, the farther connector is returned. For example, distances of 0.5 ft and
            // 0.8 ft give index 1. When the distances differ by one millimetre or less, the second
            // connector is returned.
            if (Math.Abs(Math.Abs(num) - Math.Abs(num2)) > 0.00328084)
            {
                var index = 0;
                if (num < num2)
                {
                    index = 1;
                }
                return connectors[index];
            }

            return connectors[1];
        }

        /// <summary>
        /// Returns an empty string when no properties apply, and also when building or serializing
        /// throws. Callers therefore cannot tell a failure from an empty result.
        /// </summary>
        public static string GetPredefinedProperties(DBCommon productModel, Document document)
        {
            try
            {
                var dialogProperties = new ProductDialogProperties();

                List<ProductProperty> itemSet = GetInsertProductItems(productModel, document);
                // A null item set leaves the dialog's default ItemSet unchanged.
                if (itemSet != null) dialogProperties.ItemSet = itemSet;

                return dialogProperties.ItemSet.Any() ? SerializePredefinedProperties(dialogProperties) : string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Drops entries whose value is null before serializing. This method has no catch, so
        /// exceptions from the item builders reach the caller.
        /// </summary>
        public static string GetDatasetDialogProperties(DBCommon productModel)
        {
            var dialogProperties = new DatasetDialogProperties();

            List<DatasetDialogProperty> itemSet = GetDatasetProductItems(productModel);
            if (itemSet != null) dialogProperties.ItemSet = itemSet.Where(item => item.ObjectValue != null).ToList();

            return dialogProperties.ItemSet.Any() ? SerializePredefinedProperties(dialogProperties) : string.Empty;
        }

        /// <summary>
        /// Exceptions from serialization are caught and turned into an empty string, the same value
        /// that means no properties.
        /// </summary>
        public static string SerializePredefinedProperties<T>(T dialogProps)
        {
            try
            {
                var encodedProperties = XmlSerializeUtils.SerializeObject(dialogProps);
                return encodedProperties;
            }
            catch
            {
                return string.Empty;
            }
        }



        /// <summary>
        /// Only air devices produce properties. Any other model gives null. The fan coil and
        /// climate beam cases are checked before the default and need a document to resolve system
        /// ids. Without a document they give null instead of falling back to the flow-only list.
        /// </summary>
        private static List<ProductProperty> GetInsertProductItems(DBCommon productModel, Document document = null)
        {
            if (productModel is AirDevice airDevice)
            {
                switch (airDevice)
                {
                    case FanCoil fanCoil:
                        return document == null ? null : GetProperties(document, fanCoil);
                    case ClimateBeam climateBeam:
                        return document == null ? null : GetProperties(document, climateBeam);
                    default:
                        return GetProperties(airDevice);
                }
            }

            return null;
        }

        private static List<ProductProperty> GetProperties(AirDevice airDevice)
        {
            // The flow is always added for other air devices. It is rounded half away from zero to
            // a whole number, so 12.5 becomes "13" and 12.4 becomes "12".
            string airflow = Convert.ToInt64(Math.Round(airDevice.GetSelectedVariant().AirFlow, MidpointRounding.AwayFromZero)).ToString();

            return new List<ProductProperty>()
            {
                new ProductProperty(
                    ProductPropertyTypeEnum.Flow,
                    airflow)
            };
        }

        private static List<ProductProperty> GetProperties(Document document, ClimateBeam climateBeam)
        {
            // A selected variant that is not a ClimateBeamVariant, including null, gives null, not
            // an empty list.
            if (!(climateBeam.GetSelectedVariant() is ClimateBeamVariant variant))
                return null;

            var productProperties = new List<ProductProperty>();

            // Flow is added only when positive. Powers and systems follow, in that order.
            if (variant.AirFlow > 0)
            {
                string airFlow = Convert.ToInt64(Math.Round(variant.AirFlow, MidpointRounding.AwayFromZero)).ToString();
                productProperties.Add(new ProductProperty(ProductPropertyTypeEnum.Flow, airFlow));
            }

            productProperties.AddRange(GetPowers(variant.HeatingPower, variant.CoolingPower));
            productProperties.AddRange(GetHeatingAndCoolingSystems(document, variant.CoolingSupplySystem?.ID,
                variant.CoolingReturnSystem?.ID, variant.HeatingSupplySystem?.ID, variant.HeatingReturnSystem?.ID));

            return productProperties;
        }

        /// <summary>
        /// Fan coils get no flow entry, only powers and system types.
        /// </summary>
        private static List<ProductProperty> GetProperties(Document document, FanCoil fanCoil)
        {
            if (!(fanCoil.GetSelectedVariant() is FanCoilVariant variant))
                return null;

            var productProperties = new List<ProductProperty>();
            productProperties.AddRange(GetPowers(variant.HeatingPower, variant.CoolingPower));
            productProperties.AddRange(GetHeatingAndCoolingSystems(document, variant.CoolingSupplySystem?.ID,
                variant.CoolingReturnSystem?.ID, variant.HeatingSupplySystem?.ID, variant.HeatingReturnSystem?.ID));

            return productProperties;
        }

        /// <summary>
        /// Each power is added only when greater than zero. It is formatted with no decimals, so
        /// 1234.6 becomes "1235". Heating comes before cooling.
        /// </summary>
        private static List<ProductProperty> GetPowers(double heatingPower, double coolingPower)
        {
            var powers = new List<ProductProperty>();

            if (heatingPower > 0)
            {
                string heatingPowerDefinedByUser = heatingPower.ToString("F0");
                powers.Add(new ProductProperty(ProductPropertyTypeEnum.Power, heatingPowerDefinedByUser));
            }

            if (coolingPower > 0)
            {
                string coolingPowerDefinedByUser = coolingPower.ToString("F0");
                powers.Add(new ProductProperty(ProductPropertyTypeEnum.PowerCooling, coolingPowerDefinedByUser));
            }

            return powers;
        }

        /// <summary>
        /// Each of the four ids is resolved separately against the document. Empty ids and ids that
        /// resolve to nothing are skipped. The rest are added in the order cooling supply, cooling
        /// return, heating supply, heating return.
        /// </summary>
        private static List<ProductProperty> GetHeatingAndCoolingSystems(Document document, string coolingSupplyId, string coolingReturnId, string heatingSupplyId, string heatingReturnId)
        {
            var plumbingSystems = new List<ProductProperty>();

            if (!string.IsNullOrEmpty(coolingSupplyId))
            {
                var coolingSupply = RevitSystemsService.MepSystemTypeWithId(document, coolingSupplyId);
                if (coolingSupply != null)
                    plumbingSystems.Add(new ProductProperty(ProductPropertyTypeEnum.SystemTypeCoolingSupply, coolingSupply.ToString()));
            }

            if (!string.IsNullOrEmpty(coolingReturnId))
            {
                var coolingReturn = RevitSystemsService.MepSystemTypeWithId(document, coolingReturnId);
                if (coolingReturn != null)
                    plumbingSystems.Add(new ProductProperty(ProductPropertyTypeEnum.SystemTypeCoolingReturn, coolingReturn.ToString()));
            }

            if (!string.IsNullOrEmpty(heatingSupplyId))
            {
                var heatingSupply = RevitSystemsService.MepSystemTypeWithId(document, heatingSupplyId);
                if (heatingSupply != null)
                    plumbingSystems.Add(new ProductProperty(ProductPropertyTypeEnum.SystemTypeHeatingSupply, heatingSupply.ToString()));
            }

            if (!string.IsNullOrEmpty(heatingReturnId))
            {
                var heatingReturn = RevitSystemsService.MepSystemTypeWithId(document, heatingReturnId);
                if (heatingReturn != null)
                    plumbingSystems.Add(new ProductProperty(ProductPropertyTypeEnum.SystemTypeHeatingReturn, heatingReturn.ToString()));
            }

            return plumbingSystems;
        }

        /// <summary>
        /// Other product kinds give an empty list. For air devices, pumps and valves, the same
        /// variant is passed twice: once typed as ProductVariant, for code and offset, and once
        /// typed as DBCommon, for national code, names, links, product variables and symbols. The
        /// static type of the variable picks the overload at compile time.
        /// </summary>
        private static List<DatasetDialogProperty> GetDatasetProductItems(DBCommon productModel)
        {
            var datasetProperties = new List<DatasetDialogProperty>();
            switch (productModel)
            {
                case AirDevice airDevice:
                    datasetProperties.AddRange(GetProductProperties(productModel));
                    const string codeUtf8 = "CodeUtf8";
                    ProductVariant productVariant = airDevice.GetSelectedVariant();
                    datasetProperties.AddRange(GetProductVariantProperties(productVariant));

                    // Assigning the variant to a DBCommon variable makes this call resolve to the
                    // DBCommon overload and not the ProductVariant one.
                    DBCommon productVariantDbCommon = productVariant;
                    if (productVariantDbCommon != null)
                        datasetProperties.AddRange(GetProductVariantProperties(productVariantDbCommon));

                    // A silencer with its own user code gets a second CodeUtf8 entry after the one
                    // taken from the variant.
                    if (airDevice is Silencer silencer && !string.IsNullOrEmpty(silencer.UserCode))
                        datasetProperties.Add(new DatasetDialogProperty(1576, codeUtf8, silencer.UserCode));

                    break;
                // Only a PumpVariant adds variant entries. Any other variant type adds just the
                // model's symbol entries.
                case Pump pump:
                {
                    datasetProperties.AddRange(GetProductProperties(productModel));
                    var variant = pump.GetSelectedVariant();

                    if (variant is PumpVariant pumpVariant)
                    {
                        ProductVariant pumpProductVariant = pumpVariant;
                        if (pumpProductVariant != null) 
                            datasetProperties.AddRange(GetProductVariantProperties(pumpProductVariant));
                        
                        DBCommon pumpVariantDbCommon = pumpVariant;
                        if (pumpVariantDbCommon != null) 
                            datasetProperties.AddRange(GetProductVariantProperties(pumpVariantDbCommon));
                    }

                    break;
                }

                // GetSelectedVariant is called twice, and each result is checked for null
                // separately before its overload is used.
                case Valve valve:
                {
                    datasetProperties.AddRange(GetProductProperties(productModel));
                    ProductVariant variant = valve.GetSelectedVariant();
                    if (variant != null) datasetProperties.AddRange(GetProductVariantProperties(variant));

                    DBCommon valveVariantDbCommon = valve.GetSelectedVariant();
                    if (valveVariantDbCommon != null) datasetProperties.AddRange(GetProductVariantProperties(valveVariantDbCommon));

                    break;
                }
            }

            return datasetProperties;
        }

        /// <summary>
        /// Reads five entries from ProductVariables, so that collection needs at least five items.
        /// Symbol2D and AdditionalSymbol2D must be non-null. The numeric ids and keys are passed on
        /// unchanged.
        /// </summary>
        private static List<DatasetDialogProperty> GetProductVariantProperties(DBCommon dbCommon)
        {
            var productProperties = new List<DatasetDialogProperty>()
            {
                new DatasetDialogProperty(1566, "qpdNationalCode", dbCommon.NationalCode),
                new DatasetDialogProperty(1508, "NameUtf8", dbCommon.GetDescriptionAll()),
                new DatasetDialogProperty(8529, "qpdWeblink", dbCommon.GetWebLinkAll()),
                new DatasetDialogProperty(1570, "QPDPRODUCTVAR1", dbCommon.ProductVariables[0]),
                new DatasetDialogProperty(1571, "QPDPRODUCTVAR2", dbCommon.ProductVariables[1]),
                new DatasetDialogProperty(1572, "QPDPRODUCTVAR3", dbCommon.ProductVariables[2]),
                new DatasetDialogProperty(1573, "QPDPRODUCTVAR4", dbCommon.ProductVariables[3]),
                new DatasetDialogProperty(1574, "QPDPRODUCTVAR5", dbCommon.ProductVariables[4]),
                new DatasetDialogProperty(1567, "Ref2DSymbol_", dbCommon.Symbol2D.Id),
                new DatasetDialogProperty(1599, "additionalSymbol", dbCommon.AdditionalSymbol2D.Id)
            };

            return productProperties;
        }

        /// <summary>
        /// Only the two symbol references of the model itself are used.
        /// </summary>
        private static List<DatasetDialogProperty> GetProductProperties(DBCommon dbCommon)
        {
            var productProperties = new List<DatasetDialogProperty>()
            {
                new DatasetDialogProperty(1567, "Ref2DSymbol_", dbCommon.Symbol2D.Id),
                new DatasetDialogProperty(1599, "additionalSymbol", dbCommon.AdditionalSymbol2D.Id)
            };

            return productProperties;
        }

        /// <summary>
        /// Gives the user code and the offset of the variant.
        /// </summary>
        private static List<DatasetDialogProperty> GetProductVariantProperties(ProductVariant productVariant)
        {
            var productProperties = new List<DatasetDialogProperty>()
            {
               new DatasetDialogProperty(1576, "CodeUtf8", productVariant.UserCode),
               new DatasetDialogProperty(1306, "deviceH", productVariant.Offset)
            };

            return productProperties;
        }

        /// <summary>
        /// Returns the unit's own existing child objects, not the freshly deserialized copies, each
        /// with its Instance set. Ids whose component ID matches no child are skipped.
        /// </summary>
        private static List<BelviLixAhuComponent> AddDuctComponentInstance(UIDocument uiDoc, List<ElementId> componentIds, PluginAhu ahu)
        {
            var returnLst = new List<BelviLixAhuComponent>();
            foreach (ElementId id in componentIds)
            {
                Element elem = uiDoc.Document.GetElement(id);
                // The direct cast throws for an element that is not a family instance. A null
                // element passes through as null and is skipped by the check below.
                FamilyInstance instance = (FamilyInstance)elem;
                if (null != instance)
                {
                    string xmlData = CPluginAhuCreator.getXmlData(instance);

                    BelviLixAhuComponent tempComponent = XmlSerializeUtils.DeserializeObject<BelviLixAhuComponent>(xmlData, BelviLixAhu.GetKnownTypes().ToArray());

                    // Children are matched by their ID only. If the unit lists two children with
                    // the same ID, the first one wins.
                    var comp = (BelviLixAhuComponent)ahu.Childs.FirstOrDefault(comp => comp.ID == tempComponent.ID);
                    if (comp != null)
                    {
                        comp.Instance = instance;
                        returnLst.Add(comp);
                    }

                }
            }

            return returnLst;
        }

        /// <summary>
        /// Each selected element must be an MEPCurve, because the direct cast throws otherwise.
        /// Curves without a mechanical system are skipped. An InvalidOperationException while
        /// walking a system's elements skips that curve and leaves the entries already added in
        /// place.
        /// </summary>
        private static void GetDataFromRevitObjects(List<Element> ductElements, ref AirSides airSides)
        {
            foreach (var currentElement in ductElements)
            {
                var currentDuct = (MEPCurve)currentElement;
                Autodesk.Revit.DB.Mechanical.MechanicalSystem mechanicalSystem = null;
                // 01.08.2017. currentDuct.MEPSystem -> NullReferenceException - not get system from loaded elements.
                mechanicalSystem = currentDuct.MEPSystem as Autodesk.Revit.DB.Mechanical.MechanicalSystem;
                if (mechanicalSystem == null)
                {
                    continue;
                }

                //06.06.2019. added try catch for Revit.Exceptions.InvalidOperationException. See HSAEC-953 for more info.
                try
                {
                    // Only the first system element that passes IsSystemElementValid is used,
                    // because of the break after it.
                    foreach (Element systemElement in mechanicalSystem.Elements)
                    {
                        // 19.07.2016. Check that device is actual device and not duct,
                        // because FamilyInstance type is also for ducts.
                        if (IsSystemElementValid(systemElement))
                        {
                            FamilyInstance deviceComponent = (FamilyInstance)systemElement;

                            // Search Connection reference from Connectors, if connector.Type == End if place to duct
                            foreach (Connector c in deviceComponent.MEPModel.ConnectorManager.Connectors)
                            {
                                // Check if connector is on the same system.
                                if (c.MEPSystem == null || c.MEPSystem.CategoryIdValue() != mechanicalSystem.CategoryIdValue())
                                {
                                    continue;
                                }
                                // Check only end connectors == where it is connected to...
                                if (c.ConnectorType != ConnectorType.End && c.ConnectorType != ConnectorType.Curve && c.ConnectorType != ConnectorType.Physical)
                                {
                                    continue;
                                }

                                // Get parameterValues
                                CElementParameters ePs = new CElementParameters(currentElement);

                                // Flow and pressure drop are read from the picked curve, not from
                                // the device. They stay zero when a parameter cannot be read.
                                double airFlow_ls = 0;
                                ePs.tryGetValue(BuiltInParameter.RBS_DUCT_FLOW_PARAM, ref airFlow_ls, UnitTypeId.LitersPerSecond);
                                double pressureDrop = 0;
                                ePs.tryGetValue(CSharedParamId.RBS_DUCT_AHU_TOOL_PRESSURE_DROP_PARAM, ref pressureDrop, UnitTypeId.Pascals);

                                // The connector's duct system type and flow direction decide which
                                // air side the entry belongs to.
                                MagiDefines.EWA_SystemType systemType = SystemTypeConverter.ConvertDuctSystemTypeToEWASystemType(c.DuctSystemType, c.AssignedFlowDirection);

                                // Add ID & name
                                string systemID = ((Element)mechanicalSystem).UniqueId;
                                // One entry is added for each qualifying connector, so a device
                                // with two connectors on the system adds the same curve's values
                                // twice. Entries are keyed by the system's UniqueId.
                                airSides.AddSystem(systemID, systemType, airFlow_ls, pressureDrop);
                            }
                            // Stops at the first valid device in this system and moves on to the
                            // next picked curve.
                            break;
                        }
                    }
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// A duct terminal is always accepted. Mechanical equipment is accepted only when its
        /// connected end connectors map to exactly one system type. For example, a unit with both
        /// supply and extract connectors gives two types and is rejected, while a fan on one system
        /// gives one type and is accepted. Other categories are rejected.
        /// </summary>
        private static bool IsSystemElementValid(Element element)
        {
            BuiltInCategory builtInCategory = (BuiltInCategory)element.CategoryIdValue();
            switch (builtInCategory)
            {
                case BuiltInCategory.OST_MechanicalEquipment:
                    // Valid only if all connected end connectors belong to one system type.
                    List<int> systems = new List<int>();
                    FamilyInstance equipmentComponent = (FamilyInstance)element;
                    foreach (Connector connector in equipmentComponent.MEPModel.ConnectorManager.Connectors)
                    {
                        if (connector.MEPSystem == null) continue;
                        if (connector.ConnectorType != ConnectorType.End) continue;
                        int type = (int)SystemTypeConverter.ConvertDuctSystemTypeToEWASystemType(connector.DuctSystemType, connector.AssignedFlowDirection);
                        if (!systems.Contains(type))
                        {
                            systems.Add(type);
                        }
                    }
                    // Zero types, when nothing is connected, or two or more types both fall
                    // through to false.
                    if (systems.Count == 1)
                    {
                        return true;
                    }
                    break;
                case BuiltInCategory.OST_DuctTerminal:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Processes every picked element in turn. Later elements overwrite the size, flow and
        /// sound values, so the last element's values are returned, and bend holds the last family
        /// instance seen. It returns false at the first element that is rejected, and values
        /// assigned before that point stay set.
        /// </summary>
        private static bool GetDataFromRevitObjects(List<Element> elements, CustomerData customerData,
            ref DeviceShape deviceShape, ref double diameter, ref double width, ref double height, ref double airFlow_ls, ref string sounds_dB, ref FamilyInstance bend)
        {
            foreach (var element in elements)
            {
                FamilyInstance deviceComponent = element as FamilyInstance;
                var ductPart = element as Autodesk.Revit.DB.Mechanical.Duct;
                if (null != deviceComponent)
                {
                    // Check if duct part is bend
                    int id = 0;
                    // The check applies only when the family has the duct system type parameter. A
                    // value other than Fitting rejects the pick with a message. A family without
                    // the parameter is accepted.
                    if (new CElementParameters(deviceComponent).tryGetValue(BuiltInParameter.RBS_FAMILY_CONTENT_DUCT_SYSTEM_TYPE, ref id))
                    {
                        // Could be om family name vs. type instead.. like "Bend" and "Curve Bend" etc.
                        if (id != (int)Autodesk.Revit.DB.Mechanical.DuctSystemType.Fitting)
                        {
                            System.Windows.MessageBox.Show("Invalid part type", customerData.ApplicationName, System.Windows.MessageBoxButton.OK);
                            return false;
                        }
                    }

                    // Get sound data
                    new CElementParameters(deviceComponent).tryGetValue(CSharedParamId.RBS_DUCT_AHU_TOOL_SOUND_VALUES_PARAM, ref sounds_dB);

                    // get attributes from connectors
                    List<Connector> conns = GetEndConnectors(deviceComponent);
                    // Size and flow are read from the first of exactly two end connectors. With
                    // any other count, the values from the previous element, or the caller's
                    // defaults, remain.
                    if (conns != null)
                    {
                        {
                            var connector = conns[0];
                            // Connector flow is in Revit's internal cubic feet per second.
                            // Multiplying by the litres in a cubic foot gives litres per second,
                            // so 5 ft³/s becomes about 141.58 L/s, which rounds to 142 below.
                            airFlow_ls = connector.Flow * 28.3168465920E0;

                            if (connector.Shape == ConnectorProfileType.Round)
                            {
                                // Connector sizes are in feet, and 304.8 converts them to
                                // millimetres. A radius of 0.5 ft gives a diameter of 304.8 mm.
                                diameter = connector.Radius * 2 * 304.8;
                            }
                            else
                            {
                                // Non-round fittings are marked Square. A round fitting leaves the
                                // shape as it was, which is Round when the caller's default is
                                // unchanged.
                                deviceShape = DeviceShape.Square;
                                width = connector.Width * 304.8;
                                height = connector.Height * 304.8;
                            }
                        }
                    }

                    // The family instance is kept as the element the device can replace.
                    bend = deviceComponent;
                }
                else if (null != ductPart)
                {
                    foreach (var connector in ductPart.ConnectorManager.Connectors.Cast<Connector>())
                    {
                        // Any oval end connector rejects the duct with a message before any size
                        // is read.
                        if (connector.ConnectorType == ConnectorType.End && connector.Shape == ConnectorProfileType.Oval)
                        {
                            System.Windows.MessageBox.Show($"No products available for oval ducts.", customerData.ApplicationName, System.Windows.MessageBoxButton.OK);
                            return false;
                        }
                    }

                    var eP = new CElementParameters(ductPart);
                    // A duct with a readable diameter parameter is round. Otherwise it is taken as
                    // rectangular, and width and height are read in millimetres.
                    if (eP.tryGetValue(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, ref diameter, UnitTypeId.Millimeters))
                    {
                        deviceShape = DeviceShape.Round;
                    }
                    else
                    {
                        deviceShape = DeviceShape.Rectangular;
                        eP.tryGetValue(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, ref width, UnitTypeId.Millimeters);
                        eP.tryGetValue(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, ref height, UnitTypeId.Millimeters);
                    }

                    eP.tryGetValue(BuiltInParameter.RBS_DUCT_FLOW_PARAM, ref airFlow_ls, UnitTypeId.LitersPerSecond);
                    
                    eP.tryGetValue(CSharedParamId.RBS_DUCT_AHU_TOOL_SOUND_VALUES_PARAM, ref sounds_dB);
                }
                else
                {
                    return false;
                }

                // An element that gives neither a width nor a diameter, both under 0.001 mm,
                // rejects the whole pick.
                if (Math.Abs(width) < 0.001 && Math.Abs(diameter) < 0.001)
                {
                    return false;
                }

                // Math.Round uses round-half-to-even here, so a flow of 120.5 becomes 120 and
                // 121.5 becomes 122, and a diameter of 249.6 mm becomes 250.
                diameter = Math.Round(diameter);
                width = Math.Round(width);
                height = Math.Round(height);
                airFlow_ls = Math.Round(airFlow_ls);
            }

            return true;
        }

        private static void GetDataFromACADObjects(ref bool straightOrBendFound, ref DeviceShape shape,
            ref double width, ref double height, ref double diameter, ref double airFlow_ls, ref string sounds_dB, object selected_handles)
        {
        }

        /// <summary>
        /// Gets the selected duct's system reference for a device.
        /// </summary>
        /// <param name="ahu">The ahu.</param>
        /// <param name="systemID">The system unique id.</param>
        /// <param name="systemType">The system type.</param>
        private static void SetSystemID(PluginAhu ahu, string systemID, string systemType)
        {
            // Try update ID to every Connection
            if (!string.IsNullOrEmpty(systemID))
            {
                // An empty or null systemID leaves the unit unchanged. Otherwise, connections
                // whose ID equals the system id are looked up.
                List<AhuConnection> connectionsWithThisSystemID = null;
                if (ahu != null && ahu.Connections != null)
                {
                    connectionsWithThisSystemID = ahu.Connections.FindAll((conn) => conn.ID == systemID);
                }

                // When no connection has this ID, a new duct connection is added. The system id is
                // used both as its ID and as its system id, with zero values and default point and
                // vectors.
                if (connectionsWithThisSystemID.Count == 0)
                {
                    ahu.Connections.Add(new AhuConnection(
                        systemID,
                        systemType,
                        systemID,
                        0.0,
                        0.0,
                        new Point3D(),
                        new Vector3D(),
                        new Vector3D(),
                        "duct"));
                }
                else
                {
                    // Each matching connection gets SystemID set to the same string as its ID.
                    connectionsWithThisSystemID.ForEach(conn => conn.SystemID = systemID);
                }
            }
        }
    }
}
