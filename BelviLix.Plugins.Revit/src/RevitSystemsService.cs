/*
 * Collects the MEP systems of a Revit document and turns each one into a BelviLixProjectSystem
 * entry. Each entry carries the system's unique id, its name, a mapped EWA system type and a pipe
 * medium, and piping entries also carry fluid data. The Document-based getters select piping
 * system types by MEPSystemClassification through GetRevitPipingSystemTypes and then list the
 * systems of each type. The UIDocument-based path walks every mechanical or piping system and
 * classifies it from its connected equipment. The extension methods resolve a system from a unique
 * id string or an element id. Apart from constants, no state is kept between calls, and every
 * getter builds a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Revit.Fluid;
using Welvidor.RevitAPI.Element;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Contains methods that are produced based on BelviLix revit plugin systems
    /// service.
    /// </summary>
    public static class RevitSystemsService
    {
        /// <summary>
        /// Connection ids for heating and cooling supply and return. GetPipeSystem(Document,
        /// Element, int) compares a connection id with Connector.Description as decimal text, so
        /// passing HeatingSupplyConnId matches only a connector whose Description is exactly "331".
        /// </summary>
        public const int HeatingSupplyConnId = 331;
        public const int HeatingReturnConnId = 361;
        public const int CoolingSupplyConnId = 341;
        public const int CoolingReturnConnId = 371;
        /// <summary>
        /// Marker searched for case-sensitively inside family instance names. A MechanicalEquipment
        /// instance whose name contains it is treated as a circulation point by
        /// IsHotWaterCirculationSystem and GetDomesticHotWaterCirculationSystemId.
        /// </summary>
        private const string HotWaterCirculationPoint = "BelviLix_Circulation_Point";

        /// <summary>
        /// Builds a combined list in a fixed order: four ventilation placeholders, the
        /// equipment-derived ventilation systems, two hydronic placeholders, then the
        /// equipment-derived hydronic systems. Passing ahuInstance lets that one element qualify as
        /// ventilation equipment even outside the two fixed categories.
        /// </summary>
        public static List<BelviLixProjectSystem> GetVentilationAndHeatingAndCoolingSystems(UIDocument activeDocument, Instance ahuInstance = null)
        {
            var systems = new List<BelviLixProjectSystem>();
            // Ventilation runs first on the shared list, so its duplicate check by unique id
            // already sees the placeholders. The hydronic step then appends after all ventilation
            // entries.
            GetVentilationSystems(activeDocument, ref systems, ahuInstance);
            GetHeatingAndCoolingSystems(activeDocument, ref systems);
            return systems;
        }

        /// <summary>
        /// Lists every supply, return and exhaust air system once, without looking at equipment and
        /// without placeholders. The EWA type is fixed per query with FlowDirectionType.In, so a
        /// connector's real flow direction plays no part here, unlike in the UIDocument path.
        /// </summary>
        public static List<BelviLixProjectSystem> GetVentilationSystems(Document document)
        {
            var systems = new List<BelviLixProjectSystem>();

            // Three separate queries keep the output grouped: all supply systems first, then all
            // return systems, then all exhaust systems.
            var supplies = ElementIter.MechanicalSystems(document, DuctSystemType.SupplyAir);
            var returns = ElementIter.MechanicalSystems(document, DuctSystemType.ReturnAir);
            var exhausts = ElementIter.MechanicalSystems(document, DuctSystemType.ExhaustAir);

            foreach (MechanicalSystem system in supplies)
            {
                var systemType = SystemTypeConverter.ConvertDuctSystemTypeToEWASystemType(DuctSystemType.SupplyAir, FlowDirectionType.In);
                systems.Add(new BelviLixProjectSystem(system.UniqueId, system.Name, systemType, Utils.PipeSystemType.Undefined));
            }
            foreach (MechanicalSystem system in returns)
            {
                var systemType = SystemTypeConverter.ConvertDuctSystemTypeToEWASystemType(DuctSystemType.ReturnAir, FlowDirectionType.In);
                systems.Add(new BelviLixProjectSystem(system.UniqueId, system.Name, systemType, Utils.PipeSystemType.Undefined));
            }
            foreach (MechanicalSystem system in exhausts)
            {
                var systemType = SystemTypeConverter.ConvertDuctSystemTypeToEWASystemType(DuctSystemType.ExhaustAir, FlowDirectionType.In);
                systems.Add(new BelviLixProjectSystem(system.UniqueId, system.Name, systemType, Utils.PipeSystemType.Undefined));
            }

            return systems;
        }

        /// <summary>
        /// Runs the equipment-based scan without placeholders and without a specific instance. As a
        /// result, only systems holding equipment in the two fixed categories appear.
        /// </summary>
        public static List<BelviLixProjectSystem> GetVentilationSystems(UIDocument uiDoc)
        {
            var systems = new List<BelviLixProjectSystem>();
            GetVentilationSystems(uiDoc, ref systems, null, false);
            return systems;
        }

        /// <summary>
        /// Lists supply and return hydronic systems with fluid data and skips any system that holds
        /// a circulation point. Any exception drops the partial list and returns an empty one, so
        /// an empty result can mean either no systems or a failure. When useRevitUnitTypes is
        /// false, null unit ids are passed to the temperature and density helpers.
        /// </summary>
        public static List<BelviLixProjectSystem> GetHeatingAndCoolingSystems(Document document, bool useRevitUnitTypes = false)
        {
            try
            {
                var systems = new List<BelviLixProjectSystem>();
                // Supply types are queried before return types, so supply systems come first in
                // the result.
                var revitSystemTypeList = GetRevitPipingSystemTypes(document, [MEPSystemClassification.SupplyHydronic, MEPSystemClassification.ReturnHydronic]);

                ForgeTypeId? tempFormatUnitTypeId = null;
                ForgeTypeId? densityUnitTypeId = null;
                if (useRevitUnitTypes)
                {
                    tempFormatUnitTypeId = RevitUtils.GetRevitPipingTemperatureUnit(document);
                    densityUnitTypeId = RevitUtils.GetRevitPipingDensityUnit(document);
                }

                foreach (PipingSystemType systemType in revitSystemTypeList)
                {
                    foreach (var pipingSystem in ElementIter.PipingSystems(document, systemType.Id))
                    {
                        if (!IsHotWaterCirculationSystem(pipingSystem.Elements))
                        {
                            // Only the two hydronic classifications are queried. A supply hydronic
                            // type therefore gives Heating_Supply, and any other type, which can
                            // only be return hydronic, gives Heating_Return.
                            MagiDefines.EWA_SystemType magiSystemType = systemType.SystemClassification == MEPSystemClassification.SupplyHydronic
                                ? MagiDefines.EWA_SystemType.Heating_Supply
                                : MagiDefines.EWA_SystemType.Heating_Return;
                            // The cast lets null through when GetElement finds no fluid element
                            // for the id. If the id points at an element that is not a FluidType,
                            // the cast throws and the method ends in the catch with an empty list.
                            FluidType fluidType = (FluidType)document.GetElement(systemType.FluidType);

                            double specificHeatCapacity = 4.186; // water proposed value
                            // Stays true only when the capacity came from Revit's own fluid type
                            // data. A plugin-stored value or the default leaves it false.
                            bool hasOwnHeatingValue = false;

                            // Without a fluid type, the 4.186 default is kept and
                            // hasOwnHeatingValue stays false.
                            if (fluidType != null)
                            {
                                // When IsRevitWithMc is set, Revit's fluid data is tried first and
                                // the plugin-stored value is only the fallback. Otherwise, the
                                // stored value is used directly.
                                if (PlatformSettings.Get().IsRevitWithMc)
                                {
                                    // get material value from fluid type parameter
                                    var temperatureValue = UnitUtils.ConvertFromInternalUnits(systemType.FluidTemperature, UnitTypeId.Celsius);
                                    // Reads the capacity at the system's fluid temperature
                                    // converted from internal units to Celsius, for example 60 for
                                    // a 60 °C system. This conversion does not depend on
                                    // useRevitUnitTypes.
                                    specificHeatCapacity = FluidTypeHeatCapacityUtils.ReadFluidSpecificHeatCapacity(fluidType, temperatureValue);
                                    // Results at or below 0.1 are taken to mean that Revit holds
                                    // no usable value, which triggers the fallback below.
                                    if (specificHeatCapacity > 0.1)
                                    {
                                        hasOwnHeatingValue = true;
                                    }
                                    else
                                    { // check plugin material value saved on revit side.
                                        // The fallback also replaces the 4.186 default. If no
                                        // value was stored, it yields 0, so the entry then carries
                                        // 0 rather than the water value.
                                        specificHeatCapacity = ReadPluginStoredSpecificHeatCapacityValue(systemType, tempFormatUnitTypeId, fluidType);
                                    }
                                }
                                else
                                { // Revit standalone edition do not have a UI for heat capacity in Fluid types. Use plugin stored value
                                    hasOwnHeatingValue = false;
                                    specificHeatCapacity = ReadPluginStoredSpecificHeatCapacityValue(systemType, tempFormatUnitTypeId, fluidType);
                                }
                            }

                            // Fluid name and fluid unique id fall back to empty strings when the
                            // system type has no fluid type.
                            systems.Add(new BelviLixProjectSystem(
                                pipingSystem.UniqueId, pipingSystem.Name, magiSystemType, Utils.PipeSystemType.HydronicWater,
                                systemType.GetFluidTemperature(out _, tempFormatUnitTypeId), systemType.GetFluidDensity(document, out _, densityUnitTypeId),
                                fluidType != null ? fluidType.Name : string.Empty,
                                fluidType != null ? fluidType.UniqueId : string.Empty,
                                specificHeatCapacity, hasOwnHeatingValue));
                        }
                    }
                }
                return systems;
            }
            catch
            {
                return new List<BelviLixProjectSystem>();
            }
        }

        /// <summary>
        /// Lists every system of a supply hydronic type as Heating_Supply. Unlike the return
        /// variant, it does no circulation check and no heat capacity lookup: the fluid unique id
        /// is empty, the capacity is 0 and the own-value flag is false. Exceptions are not caught
        /// here.
        /// </summary>
        public static List<BelviLixProjectSystem> GetHeatingAndCoolingSupplySystems(Document document, bool useRevitUnitTypes = false)
        {
            var systems = new List<BelviLixProjectSystem>();
            var revitSystemTypeList = GetRevitPipingSystemTypes(document, [MEPSystemClassification.SupplyHydronic]);

            ForgeTypeId? tempFormatUnitTypeId = null;
            ForgeTypeId? densityUnitTypeId = null;
            if (useRevitUnitTypes)
            {
                tempFormatUnitTypeId = RevitUtils.GetRevitPipingTemperatureUnit(document);
                densityUnitTypeId = RevitUtils.GetRevitPipingDensityUnit(document);
            }

            foreach (PipingSystemType systemType in revitSystemTypeList)
            {
                foreach (var pipingSystem in ElementIter.PipingSystems(document, systemType.Id))
                {
                    systems.Add(new BelviLixProjectSystem(
                            pipingSystem.UniqueId, pipingSystem.Name, MagiDefines.EWA_SystemType.Heating_Supply, Utils.PipeSystemType.HydronicWater,
                            systemType.GetFluidTemperature(out _, tempFormatUnitTypeId), systemType.GetFluidDensity(document, out _, densityUnitTypeId),
                            document.GetElement(systemType.FluidType) is FluidType fluidType ? fluidType.Name : string.Empty, "", 0, false));
                }
            }

            return systems;
        }

        /// <summary>
        /// Works like the supply variant but for return hydronic types. Systems holding a
        /// circulation point are skipped, as in GetHeatingAndCoolingSystems.
        /// </summary>
        public static List<BelviLixProjectSystem> GetHeatingAndCoolingReturnSystems(Document document, bool useRevitUnitTypes = false)
        {
            var systems = new List<BelviLixProjectSystem>();
            var revitSystemTypeList = GetRevitPipingSystemTypes(document, [MEPSystemClassification.ReturnHydronic]);

            ForgeTypeId? tempFormatUnitTypeId = null;
            ForgeTypeId? densityUnitTypeId = null;
            if (useRevitUnitTypes)
            {
                tempFormatUnitTypeId = RevitUtils.GetRevitPipingTemperatureUnit(document);
                densityUnitTypeId = RevitUtils.GetRevitPipingDensityUnit(document);
            }

            foreach (PipingSystemType systemType in revitSystemTypeList)
            {
                foreach (var pipingSystem in ElementIter.PipingSystems(document, systemType.Id))
                {
                    if (!IsHotWaterCirculationSystem(pipingSystem.Elements))
                    { 
                        systems.Add(new BelviLixProjectSystem(
                            pipingSystem.UniqueId, pipingSystem.Name, MagiDefines.EWA_SystemType.Heating_Return, Utils.PipeSystemType.HydronicWater,
                            systemType.GetFluidTemperature(out _, tempFormatUnitTypeId), systemType.GetFluidDensity(document, out _, densityUnitTypeId),
                            document.GetElement(systemType.FluidType) is FluidType fluidType ? fluidType.Name : string.Empty, "", 0, false));
                    }
                }
            }

            return systems;
        }

        /// <summary>
        /// Rebuilds the whole hydronic list on every call and returns the first entry whose ID
        /// equals uniqueId, or null. Domestic, sprinkler, drainage, ventilation and circulation
        /// systems are not in that list, so they never match.
        /// </summary>
        public static BelviLixProjectSystem GetPipingSystem(Document document, string uniqueId, bool useRevitUnitTypes = false)
        {
            var pHeatingAndCoolingSystems = GetHeatingAndCoolingSystems(document, useRevitUnitTypes);
            return pHeatingAndCoolingSystems.Find(sys => sys.ID == uniqueId);
        }

        /// <summary>
        /// Returns domestic hot and cold water systems (NOT Drain water systems)
        /// </summary>
        public static List<BelviLixProjectSystem> GetDomesticWaterSystems(Document document, bool useRevitUnitTypes = false)
        {
            var systems = new List<BelviLixProjectSystem>();
            // Hot water types are queried before cold water types. Below, any classification other
            // than DomesticHotWater is mapped to DomesticColdWater. The pipe medium stays
            // Undefined and no heat capacity is read.
            var revitSystemTypeList = GetRevitPipingSystemTypes(document, [MEPSystemClassification.DomesticHotWater, MEPSystemClassification.DomesticColdWater]);

            ForgeTypeId? tempFormatUnitTypeId = null;
            ForgeTypeId? densityUnitTypeId = null;
            if (useRevitUnitTypes)
            {
                tempFormatUnitTypeId = RevitUtils.GetRevitPipingTemperatureUnit(document);
                densityUnitTypeId = RevitUtils.GetRevitPipingDensityUnit(document);
            }

            foreach (PipingSystemType systemType in revitSystemTypeList)
            {
                foreach (var pipingSystem in ElementIter.PipingSystems(document, systemType.Id))
                {
                    var systemClassification = systemType.SystemClassification == MEPSystemClassification.DomesticHotWater 
                        ? MagiDefines.EWA_SystemType.DomesticHotWater
                        : MagiDefines.EWA_SystemType.DomesticColdWater;
                    systems.Add(new BelviLixProjectSystem(
                            pipingSystem.UniqueId, pipingSystem.Name, systemClassification, Utils.PipeSystemType.Undefined,
                            systemType.GetFluidTemperature(out _, tempFormatUnitTypeId), systemType.GetFluidDensity(document, out _, densityUnitTypeId),
                            document.GetElement(systemType.FluidType) is FluidType fluidType ? fluidType.Name : string.Empty, "", 0, false));
                }
            }

            return systems;
        }

        /// <summary>
        /// Retrieves sprinkler systems.
        /// </summary>
        public static List<BelviLixProjectSystem> GetSprinklerSystems(Document document, bool useRevitUnitTypes = false)
        {
            var systems = new List<BelviLixProjectSystem>();
            // Only the FireProtectWet classification is queried, so fire protection systems of
            // other classifications are not listed.
            var revitSystemTypeList = GetRevitPipingSystemTypes(document, [MEPSystemClassification.FireProtectWet]);

            ForgeTypeId? tempFormatUnitTypeId = null;
            ForgeTypeId? densityUnitTypeId = null;
            if (useRevitUnitTypes)
            {
                tempFormatUnitTypeId = RevitUtils.GetRevitPipingTemperatureUnit(document);
                densityUnitTypeId = RevitUtils.GetRevitPipingDensityUnit(document);
            }

            foreach (PipingSystemType systemType in revitSystemTypeList)
            {
                foreach (var pipingSystem in ElementIter.PipingSystems(document, systemType.Id))
                {
                    systems.Add(new BelviLixProjectSystem(
                            pipingSystem.UniqueId, pipingSystem.Name, MagiDefines.EWA_SystemType.Sprinkler, Utils.PipeSystemType.Undefined,
                            systemType.GetFluidTemperature(out _, tempFormatUnitTypeId), systemType.GetFluidDensity(document, out _, densityUnitTypeId),
                            document.GetElement(systemType.FluidType) is FluidType fluidType ? fluidType.Name : string.Empty, "", 0, false));
                }
            }

            return systems;
        }

        /// <summary>
        /// Lists sanitary systems as Drainage with zero temperature and density and empty fluid
        /// fields. No unit or fluid lookup is done.
        /// </summary>
        public static List<BelviLixProjectSystem> GetDrainageSystems(Document document)
        {
            var systems = new List<BelviLixProjectSystem>();
            var revitSystemTypeList = GetRevitPipingSystemTypes(document, [MEPSystemClassification.Sanitary]);

            foreach (PipingSystemType systemType in revitSystemTypeList)
            {
                foreach (var pipingSystem in ElementIter.PipingSystems(document, systemType.Id))
                {
                    systems.Add(new BelviLixProjectSystem(pipingSystem.UniqueId, pipingSystem.Name, MagiDefines.EWA_SystemType.Drainage, Utils.PipeSystemType.Undefined, 0, 0, "", "", 0, false));
                }
            }

            return systems;
        }

        /// <summary>
        /// Finds the system on a family instance connector by connection id and returns that
        /// system's hydronic entry. Returns null in any of these cases: the element is not a family
        /// instance, no connector's Description equals the id as text, the connector has no system,
        /// the system is not in the hydronic list, or an exception occurs.
        /// </summary>
        public static BelviLixProjectSystem GetPipeSystem(Document document, Element element, int connectionId)
        {
            FamilyInstance pipeEquipment = element as FamilyInstance;
            try
            {
                // If several connectors share the same Description, the first one in connector set
                // order wins.
                Connector connector = pipeEquipment?.MEPModel.ConnectorManager?.Connectors.Cast<Connector>()
                ?.Where(connector => connector.Description == connectionId.ToString())
                ?.ToList().FirstOrDefault();
                // The lookup goes through GetPipeSystem(Document, string), which reads temperature
                // and density in Revit unit types.
                return connector?.MEPSystem != null ? GetPipeSystem(document, connector.MEPSystem.UniqueId) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Given a pipe of a domestic hot water system, finds a circulation point equipment in that
        /// system and returns the unique id of the other system attached to it. Returns an empty
        /// string for any other element, when no such equipment exists, or when an exception is
        /// swallowed, for example from a connector without a system.
        /// </summary>
        public static string GetDomesticHotWaterCirculationSystemId(Element pipeElement)
        {
            try
            {
                if (pipeElement is Pipe pipe && pipe.MEPSystem is PipingSystem pipingSystem && pipingSystem.SystemType == Autodesk.Revit.DB.Plumbing.PipeSystemType.DomesticHotWater)
                {
                    // Iterate all elements in parent system to find possible circulation points
                    foreach (var elem in pipingSystem.ElementList())
                    {
                        if (elem is FamilyInstance familyInstance && familyInstance.MEPModel.GetType() == typeof(MechanicalEquipment) 
                            && familyInstance.Name.Contains(HotWaterCirculationPoint))
                        {
                            // Found a suitable instance, check its connections
                            ConnectorManager manager = familyInstance.MEPModel.ConnectorManager;
                            ConnectorSet connectors = manager.Connectors;
                            // A circulation point must have exactly two connectors. An instance
                            // with any other count is ignored, and the search moves on to the next
                            // element.
                            if (connectors.Size != 2)
                            {
                                continue;
                            }
                            foreach (Connector connector in manager.Connectors)
                            {
                                // The connector on the pipe's own system is skipped, and the
                                // system on the other connector is returned. If both connectors
                                // sit on the pipe's system, the search continues with later
                                // elements.
                                if (connector.MEPSystem.UniqueId != pipe.MEPSystem.UniqueId)
                                {
                                    return connector.MEPSystem.UniqueId;
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }
            return string.Empty;
        }

        /// <summary>
        /// Does the same lookup as GetPipingSystem but always uses Revit unit types, so
        /// temperatures and densities follow the document's piping unit settings.
        /// </summary>
        public static BelviLixProjectSystem GetPipeSystem(Document document, string uniqueId)
        {
            var pHeatingAndCoolingSystems = GetHeatingAndCoolingSystems(document, true);
            return pHeatingAndCoolingSystems.Find(sys => sys.ID == uniqueId);
        }

        /// <summary>
        /// Single throws when no mechanical system has this unique id or when more than one does.
        /// Callers get an exception, not null, for a missing id.
        /// </summary>
        public static MechanicalSystem MechanicalSystemWithId(this Document doc, string systemId)
        {
            return new FilteredElementCollector(doc)
                .WherePasses(new ElementClassFilter(typeof(MechanicalSystem)))
                .ToElements()
                .Cast<MechanicalSystem>()
                .Single(system => system.UniqueId.Equals(systemId));
        }

        /// <summary>
        /// Performs the same unique id lookup over MEPSystem elements. The same Single rule
        /// applies: a missing or duplicate match throws.
        /// </summary>
        public static MEPSystem MepSystemWithId(this Document doc, string systemId)
        {
            return new FilteredElementCollector(doc)
                .WherePasses(new ElementClassFilter(typeof(MEPSystem)))
                .ToElements()
                .Cast<MEPSystem>()
                .Single(system => system.UniqueId.Equals(systemId));
        }

        /// <summary>
        /// Matches by ElementId instead of unique id. Single throws when nothing matches.
        /// </summary>
        public static MEPSystem GetMepSystemWithId(this Document doc, ElementId systemId)
        {
            return new FilteredElementCollector(doc)
                .WherePasses(new ElementClassFilter(typeof(MEPSystem)))
                .ToElements()
                .Cast<MEPSystem>()
                .Single(system => system.Id == systemId);
        }

        /// <summary>
        /// Returns the type id of the system with this unique id. Any failure returns null,
        /// including a missing or duplicate id, or a system that is not a PipingSystem (the as cast
        /// gives null and the next member access throws).
        /// </summary>
        public static ElementId MepSystemTypeWithId(this Document doc, string systemId)
        {
            try
            {
                var system = new FilteredElementCollector(doc)
                    .WherePasses(new ElementClassFilter(typeof(MEPSystem)))
                    .ToElements()
                    .Cast<MEPSystem>()
                    .Single(system => system.UniqueId.Equals(systemId));

                var pipingSystem = system as PipingSystem;
                // Resolves the type id through GetElement, so a type id that points at no element
                // throws and also ends in null.
                return pipingSystem.Document.GetElement(pipingSystem.GetTypeId()).Id;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Maps a duct's system to a label: return air becomes "extract", supply becomes "supply",
        /// exhaust becomes "exhaust", and anything else becomes an empty string. A supply duct is
        /// relabelled "outdoor" when an Out-direction connector of a duct terminal is linked to the
        /// duct's system. activeDocument is used only for that terminal search.
        /// </summary>
        public static string DetermineSystemType(Duct duct, UIDocument activeDocument)
        {
            DuctSystemType ductSystem = DuctSystemType.UndefinedSystemType;
            string systemType = "";
            try
            {
                // The first connector decides the duct system type. A duct without connectors
                // keeps UndefinedSystemType and yields an empty string.
                foreach (Connector connector in duct.ConnectorManager.Connectors)
                {
                    if (connector != null)
                    {
                        ductSystem = connector.DuctSystemType;
                        break;
                    }
                }
                switch (ductSystem)
                {
                    case DuctSystemType.ReturnAir:
                        systemType = "extract";
                        break;
                    case DuctSystemType.SupplyAir:
                        systemType = "supply";
                        break;
                    case DuctSystemType.ExhaustAir:
                        systemType = "exhaust";
                        break;
                    default:
                        systemType = "";
                        break;
                }

                if (systemType == "supply")
                {
                    // Gathers every element of the duct terminal category. Only the family
                    // instances among them are examined below.
                    IList<Element> airHandlingUnits = new FilteredElementCollector(activeDocument.Document)
                        .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_DuctTerminal))
                        .ToElements();
                    foreach (Element collectorElem in airHandlingUnits)
                    {
                        if (collectorElem is FamilyInstance ahu)
                        {
                            foreach (Connector connector in ahu.ConnectorManager().Connectors)
                            {
                                // AllRefs yields the connectors this one is linked to. A reference
                                // owned by a MechanicalSystem identifies the system the terminal
                                // connector belongs to.
                                foreach (Connector connected in connector.AllRefs)
                                {
                                    if (connected.Owner is not MechanicalSystem mechanicalSystem)
                                    {
                                        continue;
                                    }
                                    if (duct.MEPSystem.UniqueId == mechanicalSystem.UniqueId)
                                    {
                                        try
                                        {
                                            // Reading Direction can throw for some connectors.
                                            // That exception is swallowed, so the remaining
                                            // references are still checked.
                                            if (connector.Direction == FlowDirectionType.Out)
                                            {
                                                systemType = "outdoor";
                                                break;
                                            }
                                        }
                                        catch (Exception)
                                        { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }

            // Because failures are swallowed, the label set before a failure is returned, for
            // example "supply" if the terminal search threw.
            return systemType;
        }

        /// <summary>
        /// Scans every mechanical system for equipment that is either in one of two fixed category
        /// ids or is the given ahuInstance. Each qualifying system is added once, typed from the
        /// duct system type and assigned flow direction of the first qualifying connector. With
        /// addEmptySystems, the four placeholder entries come first.
        /// </summary>
        private static void GetVentilationSystems(UIDocument activeDocument, ref List<BelviLixProjectSystem> systems, Instance ahuInstance = null, bool addEmptySystems = true)
        {
            if (addEmptySystems)
            {
                // One placeholder is added per ventilation role, ahead of any real system, so
                // these four entries always lead the list.
                systems.Add(BelviLixProjectSystem.DummySystem("Can be defined later", MagiDefines.EWA_SystemType.OutdoorAir, Utils.PipeSystemType.Undefined));
                systems.Add(BelviLixProjectSystem.DummySystem("Can be defined later", MagiDefines.EWA_SystemType.ExtractAir, Utils.PipeSystemType.Undefined));
                systems.Add(BelviLixProjectSystem.DummySystem("Can be defined later", MagiDefines.EWA_SystemType.Exhaust, Utils.PipeSystemType.Undefined));
                systems.Add(BelviLixProjectSystem.DummySystem("Can be defined later", MagiDefines.EWA_SystemType.SupplyAir, Utils.PipeSystemType.Undefined));
            }

            var collector = new FilteredElementCollector(activeDocument.Document);
            collector.WherePasses(new ElementClassFilter(typeof(MechanicalSystem)));
            IList<Element> eList = collector.ToElements();

            foreach (Element element in eList)
            {
                MechanicalSystem system = element as MechanicalSystem;

                if (system != null)
                {
                    try
                    {
                        foreach (Element equipment in system.Elements)
                        {
                            // Equipment qualifies if its category matches one of the two ids, or
                            // if it is the passed instance. With ahuInstance null, only the
                            // categories count.
                            if (equipment.CategoryIdValue() != -2008013L && equipment.CategoryIdValue() != -2001140L &&
                                (ahuInstance == null || !ahuInstance.UniqueId.Equals(equipment.UniqueId)))
                            {
                                continue;
                            }

                            var familyInstance = (FamilyInstance)equipment;
                            foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
                            {
                                // Only connectors that belong to the system being scanned count.
                                // Equipment shared by several systems is therefore read through
                                // the connector of each system in turn.
                                if (connector.MEPSystem == null ||
                                    connector.MEPSystem.Id.ElementIdValue() != system.Id.ElementIdValue())
                                {
                                    continue;
                                }

                                // Supply air connectors on equipment of the second category id are
                                // ignored, so that category contributes only its other air
                                // connectors.
                                if (equipment.CategoryIdValue() == -2001140L && connector.DuctSystemType == DuctSystemType.SupplyAir)
                                {
                                    continue;
                                }

                                MagiDefines.EWA_SystemType systemType = SystemTypeConverter.ConvertDuctSystemTypeToEWASystemType(connector.DuctSystemType,
                                    connector.AssignedFlowDirection);

                                // The duplicate check uses the unique id alone. The first
                                // qualifying connector therefore fixes the type, and later
                                // connectors or equipment in the same system add nothing.
                                if (!systems.Any(m => m.ID == system.UniqueId))
                                    systems.Add(new BelviLixProjectSystem(system.UniqueId, system.Name, systemType, Utils.PipeSystemType.Undefined));
                            }
                        }
                    }
                    catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                    { }
                }
            }
        }

        /// <summary>
        /// For each supply or return hydronic piping system, finds the first family instance with
        /// connectors for which BelviLixMgr reports a defined pipe medium. The system is added with
        /// the temperatures from that call. When addEmptySystems is true, heating supply and return
        /// placeholders are added first.
        /// </summary>
        private static void GetHeatingAndCoolingSystems(UIDocument activeDocument, ref List<BelviLixProjectSystem> systems, bool addEmptySystems = true)
        {
            if (addEmptySystems)
            {
                systems.Add(BelviLixProjectSystem.DummySystem("Can be defined later", MagiDefines.EWA_SystemType.Heating_Supply, Utils.PipeSystemType.HydronicWater));
                systems.Add(BelviLixProjectSystem.DummySystem("Can be defined later", MagiDefines.EWA_SystemType.Heating_Return, Utils.PipeSystemType.HydronicWater));
            }

            var collector = new FilteredElementCollector(activeDocument.Document);
            collector.WherePasses(new ElementClassFilter(typeof(PipingSystem)));
            IList<Element> eList = collector.ToElements();

            for (int i = 0; i < eList.Count; i++)
            {
                var system = eList[i] as PipingSystem;

                if (system != null)
                {
                    if (system.SystemType == Autodesk.Revit.DB.Plumbing.PipeSystemType.SupplyHydronic || system.SystemType == Autodesk.Revit.DB.Plumbing.PipeSystemType.ReturnHydronic)
                    {
                        try
                        {
                            foreach (Element equipment in system.Elements)
                            {
                                if (equipment is not FamilyInstance)
                                {
                                    continue;
                                }

                                List<Connector> connectors = BelviLixMgr.GetConnectors(equipment);

                                // Elements that yield no connector list are skipped.
                                if (connectors == null)
                                {
                                    continue;
                                }

                                var pipeSystemType = BelviLixMgr.GetPipeSystemType(activeDocument, system, connectors, out var heatingSupplyTemp, out var heatingReturnTemp, out var coolingSupplyLowest, out var coolingReturnTemp);

                                if (pipeSystemType == Utils.PipeSystemType.Undefined)
                                {
                                    continue;
                                }

                                // The EWA type comes from the piping system itself, not from the
                                // equipment. Only the pipe medium and the temperatures come from
                                // the equipment.
                                MagiDefines.EWA_SystemType systemType = SystemTypeConverter.ConvertPipingSystemTypeToEWASystemType(system);
                                double temp = 0;
                                double returnTemp = 0;

                                // Only Heating_Supply and Heating_Return take temperatures from
                                // the out values. Any other EWA type leaves temp and returnTemp at
                                // 0.
                                switch (systemType)
                                {
                                    case MagiDefines.EWA_SystemType.Heating_Supply:
                                        temp = heatingSupplyTemp;
                                        returnTemp = coolingSupplyLowest;
                                        break;
                                    case MagiDefines.EWA_SystemType.Heating_Return:
                                        temp = heatingReturnTemp;
                                        returnTemp = coolingReturnTemp;
                                        break;
                                }

                                // The duplicate check uses both the unique id and the pipe medium.
                                // An Undefined EWA type is never added.
                                if (!systems.Any(m => m.ID == system.UniqueId && m.PipeSystemType == pipeSystemType) && systemType != MagiDefines.EWA_SystemType.Undefined)
                                {
                                    systems.Add(new BelviLixProjectSystem(system.UniqueId, system.Name, systemType, pipeSystemType, temp, returnTemp, "", "", 0, false));
                                }

                                // Only the first equipment with a defined medium is evaluated per
                                // system, whether or not it produced a new entry.
                                break;
                            }
                        }
                        catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                        { }
                    }
                }
            }
        }
                
        /// <summary>
        /// Concatenates the piping system types of each classification in the given order. An empty
        /// classification list gives an empty list.
        /// </summary>
        private static List<PipingSystemType> GetRevitPipingSystemTypes(Document document, 
            List<MEPSystemClassification> mepSystemClassifications)
        {
            var revitPipingSystemTypes = new List<PipingSystemType>();
            foreach (var mepSystemClassification in mepSystemClassifications)
            {
                revitPipingSystemTypes.AddRange(ElementIter.PipingSystemTypes(document, mepSystemClassification));
            }
            return revitPipingSystemTypes;
        }

        /// <summary>
        /// Returns true as soon as one element is a family instance whose MEP model is exactly
        /// MechanicalEquipment and whose name contains the marker. An empty set gives false.
        /// </summary>
        private static bool IsHotWaterCirculationSystem(ElementSet elementSet)
        {
            foreach (var element in elementSet)
            {
                if (element is FamilyInstance familyInstance && familyInstance.MEPModel.GetType() == typeof(MechanicalEquipment)
                    && familyInstance.Name.Contains(HotWaterCirculationPoint))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Read previously stored constant specific heat capacity parameter in target fluid type on Revit application.
        /// </summary>
        private static double ReadPluginStoredSpecificHeatCapacityValue(PipingSystemType systemType, ForgeTypeId? fluidTempUnit, FluidType fluid)
        {
            double specificCapacityValue = 0;
            // The key embeds the fluid temperature as returned in the given unit and formatted by
            // string interpolation. The same fluid at 60 and 80 degrees therefore has separate
            // stored values, and a different unit gives a different key. The key text must match
            // the stored key exactly.
            var key = $"storage_key_heat_specifc_capacity_temp_{systemType.GetFluidTemperature(out _, fluidTempUnit)}";
            var pluginStoredValue = fluid.GetMetaData(key);
            try
            {
                // A null stored value converts to 0. Text that cannot be converted throws, the
                // exception is swallowed, and the result is also 0.
                specificCapacityValue = System.Convert.ToDouble(pluginStoredValue);
            }
            catch
            { }
            return specificCapacityValue;
        }
    }
}
