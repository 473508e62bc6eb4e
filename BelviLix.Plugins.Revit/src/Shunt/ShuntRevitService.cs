/*
 * Inserts, updates and replaces shunt-unit family instances in the open Revit document, and reads
 * circuit data from picked pipes or from project systems. An insert first builds a temporary
 * product database from the shunt model. It then creates a family from that database, places an
 * instance, writes type and instance parameters, serializes the shunt to XML in the element's
 * settings and adds its connectors to the primary and secondary piping systems. Initialize must
 * run before any document work, because revitDoc and RevitApp are only set there. The
 * family-creation steps share state through the transaction, familySymbol and newRfaName fields,
 * which the ProductToBelviLix overloads set and CreateFamily and the placement code then read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application.ProgressView;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.McRevClient;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Shunt;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Revit.Selections;
using BelviLix.Plugins.Services;
using Welvidor;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit.Shunt
{
    /// <summary>
    /// Holds one document, one database manager and the current transaction in fields, so calls on
    /// the same instance share that state and are not independent of each other.
    /// </summary>
    public class ShuntRevitService : ShuntService
    {
        /// <summary>
        /// This is the key under which the serialized shunt XML is stored in each element's
        /// settings. Inserts and UpdateShuntUnit both write it, so renaming it would leave data
        /// already stored under the old key unread by anything that reads the new one.
        /// </summary>
        private const string ShuntDimensioningXml = "ShuntDimensioningXml";
        private UIDocument revitDoc;
        private string rfaName;
        private string newRfaName;
        /// <summary>
        /// CreateTempDatabase replaces this with a new manager before each insert. The DeleteDB
        /// calls in AddShuntToBelviLixProject therefore act on the manager that created that
        /// insert's temporary database.
        /// </summary>
        private QPDManager qpdManager;

        /// <summary>
        /// CreateFamily fills this through a ref argument. Both ProductToBelviLix overloads then
        /// place their instance from it, so it must be set before placement.
        /// </summary>
        private FamilySymbol familySymbol;
        /// <summary>
        /// Shared with CreateFamily, which passes it to the family creator and rolls it back when
        /// creation reports an error.
        /// </summary>
        private Transaction transaction;
        /// <summary>
        /// Computed once from the part class name and passed to RenameRfa on every insert.
        /// </summary>
        private uint partClassId;

        public ShuntRevitService(UIControlledApplication revitUiApplication)
        {
            qpdManager = new QPDManager();
            string applicationName = CustomerData.CustomerSpecificData?.ApplicationName;
            // A null or empty application name falls back to a fixed client name. Otherwise the
            // name gets a suffix, so for example "X" becomes "X (Shunt)".
            McRevApi = new McRevApiClient(
                string.IsNullOrEmpty(applicationName) ? "Shunt plugin application" : $"{applicationName} (Shunt)");
            McRevApi.Initialize(revitUiApplication);
            partClassId = (uint)QpdUtils.partClassNameToId("hShuntStationType");
        }

        public McRevApiClient McRevApi { set; get; }
        protected Autodesk.Revit.ApplicationServices.Application RevitApp { get; set; }

        /// <summary>
        /// Must be called before any method that touches revitDoc or RevitApp. Without it, those
        /// calls fail on null references.
        /// </summary>
        public void Initialize(Autodesk.Revit.ApplicationServices.Application revitApplication, UIDocument revitUiDocument)
        {
            RevitApp = revitApplication;
            revitDoc = revitUiDocument;
        }


        #region Public methods

        /// <summary>
        /// Any failure inside the insert is reported to the user in a message box with the
        /// exception text, and the method returns false instead of throwing.
        /// </summary>
        public override bool InsertShunt(Models.Shunt.Shunt shunt)
        {
            try
            {
                AddShuntToBelviLixProject(shunt);
            }
            catch (Exception exc)
            {
                MessageBox.Show($"Cannot insert shunt unit to BelviLix project.{Environment.NewLine}{exc.Message}",
                    CustomerData.CustomerSpecificData.MessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rewrites only the primary-circuit parameters, the valve-configuration parameters and the
        /// stored XML of the existing element. Secondary-circuit and type parameters keep their old
        /// values. An exception before Commit leaves the transaction uncommitted, so disposing it
        /// rolls back, and the method returns false.
        /// </summary>
        public override bool UpdateShuntUnit(Models.Shunt.Shunt belviLixShunt, Models.Shunt.Shunt updatedShunt)
        {
            try
            {
                // The element is found through the handle stored on the previously inserted shunt
                // model.
                var instance = revitDoc.Document.GetElement(belviLixShunt.Handle);
                using (Transaction t = new Transaction(revitDoc.Document, "Update data for shunt instance"))
                {
                    t.Start();
                    SetInstancePrimaryCircuitParams(instance, updatedShunt);
                    SetInstanceParamsByValveConfig(instance, updatedShunt);
                    SetXmlData(instance, XmlSerializeUtils.SerializeObject(updatedShunt));
                    t.Commit();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Records the old instance's point, facing and hand orientations, offset and level before
        /// deleting it. The new unit is then inserted at the same spot.
        /// </summary>
        public override bool ReplaceShuntUnit(Models.Shunt.Shunt belviLixShunt, Models.Shunt.Shunt updatedShunt)
        {
            try
            {
                var instance = revitDoc.Document.GetElement(belviLixShunt.Handle);
                var level = revitDoc.Document.GetElement(instance.LevelId) as Level;
                RevitFamilyInstanceLocation location = null;
                double offset = 0;
                // For an element that is not a FamilyInstance, location stays null.
                // AddShuntToBelviLixProject then falls back to the placement path that does not
                // use a fixed location.
                if (instance is FamilyInstance familyInstance)
                {
                    location = new RevitFamilyInstanceLocation(
                        ((LocationPoint)familyInstance.Location).Point,
                        familyInstance.FacingOrientation,
                        familyInstance.HandOrientation);
                    offset = familyInstance.GetOffset(out _);
                }
                using (var tg = new TransactionGroup(revitDoc.Document, "Replace shunt instance"))
                {
                    tg.Start();
                    using (Transaction t = new Transaction(revitDoc.Document, "Delete the original shunt instance"))
                    {
                        t.Start();
                        // The old instance is deleted in its own transaction inside the group. If the
                        // later insert throws, disposing the unassimilated group rolls the deletion back.
                        revitDoc.DeleteFamilyInstance(instance.Id);
                        t.Commit();
                    }

                    AddShuntToBelviLixProject(updatedShunt, location, level, offset);
                    // Assimilate merges the delete and the insert into one undoable step.
                    tg.Assimilate();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshes supply and return temperatures on the shunt by matching its stored system ids
        /// against the given project systems. The system ids themselves stay unchanged.
        /// </summary>
        public override void UpdateShuntData(ref Models.Shunt.Shunt shunt, List<BelviLixProjectSystem> supplySystems, List<BelviLixProjectSystem> returnSystems)
        {
            var primaryCircuitSystemIds = new List<string>() { shunt.PrimCircuit.SystemId1, shunt.PrimCircuit.SystemId2 };
            if (primaryCircuitSystemIds.Count == 2)
            {
                // Only the two temperatures are copied from the circuit read from the systems.
                // When neither id matches, that circuit carries no temperature values.
                var primCircuit = ReadCircuitDataFromSystem<PrimaryCircuit>(supplySystems, returnSystems, primaryCircuitSystemIds);
                if (primCircuit != null)
                {
                    shunt.PrimCircuit.TempSupply = primCircuit.TempSupply;
                    shunt.PrimCircuit.TempReturn = primCircuit.TempReturn;
                }
            }
            var secondaryCircuitSystemIds = new List<string>() { shunt.SecCircuit.SystemId1, shunt.SecCircuit.SystemId2 };
            if (secondaryCircuitSystemIds.Count == 2)
            {
                var secCircuit = ReadCircuitDataFromSystem<SecondaryCircuit>(supplySystems, returnSystems, secondaryCircuitSystemIds);
                if (secCircuit != null)
                {
                    shunt.SecCircuit.TempSupply = secCircuit.TempSupply;
                    if (double.TryParse(shunt.SecCircuit.TempReturn, NumberStyles.Float, CultureInfo.InvariantCulture, out var tempSupply) &&
                        double.TryParse(shunt.PrimCircuit.TempSupply, NumberStyles.Float, CultureInfo.InvariantCulture, out var tempReturn))
                    {
                        // TryParse here uses the invariant culture, matching the culture the stored
                        // strings are written with. A non-zero secondary return value is
                        // replaced by the primary supply minus that value. For example, primary
                        // supply 70 and stored value 20 gives 50. A value within 0.0001 of zero
                        // falls back to the temperature read from the system.
                        shunt.SecCircuit.TempReturn = Math.Abs(tempSupply) > 0.0001 ? (tempReturn - tempSupply).ToString(CultureInfo.InvariantCulture) : secCircuit.TempReturn;
                    }
                    else
                    {
                        shunt.SecCircuit.TempReturn = secCircuit.TempReturn;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the stored driving pressure with the available primary pressure minus the
        /// stored value, clamped at zero. For example, 30000 minus 12000 gives 18000. A null
        /// pressure counts as 0, so 0 minus 12000 is clamped to 0.
        /// </summary>
        public override void UpdateShuntPressureReq(ref Models.Shunt.Shunt shunt, double? primaryPressure)
        {
            // Each call subtracts from whatever value the previous call left, so calling twice
            // gives a different result than calling once.
            shunt.PrimCircuit.DrivingPressure_Pa = Math.Max((primaryPressure ?? 0) - shunt.PrimCircuit.DrivingPressure_Pa, 0);
        }

        public override PrimaryCircuit ReadPrimaryCircuitDataFromSystem(List<BelviLixProjectSystem> supplySystems, List<BelviLixProjectSystem> returnSystems,
            List<string> systemIds)
        {
            return ReadCircuitDataFromSystem<PrimaryCircuit>(supplySystems, returnSystems, systemIds);
        }

        /// <summary>
        /// Asks the user to pick the secondary supply pipe and then the return pipe. The circuit is
        /// assembled only while the return pick is handled, and cancelling either pick returns
        /// null.
        /// </summary>
        public override SecondaryCircuit ReadSecCircuitPipeData(List<BelviLixProjectSystem> supplySystems, List<BelviLixProjectSystem> returnSystems)
        {
            var pipeDatas = new List<PipeSelectionData>()
            {
                new PipeSelectionData("Select the SUPPLY pipe in the secondary system to be connected to the shunt unit", "Shunt secondary supply pipe selection"),
                new PipeSelectionData("Select the RETURN pipe in the secondary system to be connected to the shunt unit", "Shunt secondary return pipe selection")
            };
            var secondaryCircuit = new SecondaryCircuit();
            var pipeSelection = new PipeSelection(revitDoc);
            foreach (var data in pipeDatas)
            {
                // The pipe-type filter is chosen from whether the prompt text contains "SUPPLY",
                // so rewording the prompts changes which pipes can be picked.
                var supplyPipes = new List<PipeSystemType>() { data.Prompt.Contains("SUPPLY") ? PipeSystemType.SupplyHydronic : PipeSystemType.ReturnHydronic };
                var element = pipeSelection.SelectSingle(data.Caption, data.Prompt, supplyPipes);
                // A null selection means the user cancelled. Anything read from an earlier pick is
                // discarded.
                if (element == null) return null;
                // A picked element that is not a Pipe is skipped without a message. If that
                // happens on the return pick, the circuit is returned with default values.
                if (element is Pipe pipe)
                {
                    data.Pressure = pipe.GetMcPipingTotalPressure(out _);
                    var connectors = pipe.ConnectorManager.Connectors;
                    // Temperature and system id come from the first end connector that belongs to
                    // a system. The temperature is the piping system type's fluid temperature,
                    // converted from Revit internal units to Celsius.
                    foreach (Connector connector in connectors)
                    {
                        if (connector.ConnectorType == ConnectorType.End && connector.MEPSystem != null)
                        {
                            long systemTypeId = connector.MEPSystem.GetTypeId().ElementIdValue();
                            var pipingSystemType = (PipingSystemType)revitDoc.Document.GetElement(systemTypeId.NewElementId());
                            data.Temperature = UnitUtils.ConvertFromInternalUnits(pipingSystemType.FluidTemperature, UnitTypeId.Celsius);
                            data.SystemId = connector.MEPSystem.UniqueId;
                            break;
                        }
                    }
                    // For the supply pick, balancing is checked with that pipe's own total
                    // pressure and flow. Data for the supply side was already stored in
                    // pipeDatas[0] on the first iteration.
                    if (data.Prompt.Contains("SUPPLY"))
                    {
                        CheckSecCircuitBalancing(data.Pressure, pipe.GetPipingFlow(out _));
                    }
                    else
                    {
                        // Flow is taken from the return pipe, and pipeDatas[0] holds the supply
                        // values gathered on the previous iteration.
                        secondaryCircuit.Flow_ls = pipe.GetPipingFlow(out _);
                        secondaryCircuit.SystemId1 = pipeDatas[0].SystemId;
                        secondaryCircuit.SystemId2 = pipeDatas[1].SystemId;
                        secondaryCircuit.TempSupply = pipeDatas[0].Temperature.ToString(CultureInfo.InvariantCulture);
                        secondaryCircuit.TempReturn = pipeDatas[1].Temperature.ToString(CultureInfo.InvariantCulture);
                        // The absolute value makes the pick order irrelevant. For example, supply
                        // 25000 Pa and return 10000 Pa give 15000 Pa, and the reverse gives the
                        // same.
                        secondaryCircuit.PressureDrop_pa = Math.Abs(pipeDatas[0].Pressure - pipeDatas[1].Pressure);
                        CheckSecCircuitBalancing(secondaryCircuit.PressureDrop_pa, secondaryCircuit.Flow_ls);
                    }
                }
            }

            return secondaryCircuit;
        }

        /// <summary>
        /// Returns the absolute total-pressure difference between the picked primary supply and
        /// return pipes. It returns null when the user cancels, the pick is not a pipe, or the
        /// pressure cannot be read.
        /// </summary>
        public override double? ReadPrimCircuitPipeData(List<BelviLixProjectSystem> systems)
        {
            var caption = "Primary circuit pipe selection";
            var buttons = MessageBoxButton.OK;
            var icon = MessageBoxImage.Error;
            var pipeDatas = new List<PipeSelectionData>()
            {
                new PipeSelectionData("Select the outermost part of SUPPLY pipe in the primary circuit"),
                new PipeSelectionData("Select the outermost part of RETURN pipe in the primary circuit")
            };
            var pipeSelection = new PipeSelection(revitDoc);
            foreach (var data in pipeDatas)
            {
                // Same rule as for the secondary pipes: the prompt containing "SUPPLY" selects the
                // supply filter, and any other prompt selects the return filter.
                var supplyPipes = new List<PipeSystemType>() { data.Prompt.Contains("SUPPLY") ? PipeSystemType.SupplyHydronic : PipeSystemType.ReturnHydronic };
                var element = pipeSelection.SelectSingle(data.Caption, data.Prompt, supplyPipes);
                if (element == null) return null;
                var pipe = element as Pipe;
                var instanceParams = new CElementParameters(pipe);
                if (pipe == null) return null;
                const string errorMessage = "Selected element is not a supply or return pipe\r\nor element has no defined system.";
                try
                {
                    data.Pressure = pipe.GetMcPipingTotalPressure(out var isTotalPressureCalculated);
                    // A pressure that was not actually calculated is treated like a failure. It
                    // leads to the same message, and the method returns no result without reading
                    // the return pipe.
                    if (!isTotalPressureCalculated) throw new Exception();
                }
                catch (Exception)
                {
                    MessageBox.Show(errorMessage, caption, buttons, icon);
                    return null;
                }
            }

            // Both picks have been read successfully at this point, so the difference uses two
            // calculated pressures.
            return Math.Abs(pipeDatas[0].Pressure - pipeDatas[1].Pressure);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Throws on every failure, and callers turn that into a false result or a message. The
        /// temporary database is built first because family creation reads the shunt's memory
        /// stream.
        /// </summary>
        private void AddShuntToBelviLixProject(Models.Shunt.Shunt shunt, RevitFamilyInstanceLocation location = null, Level level = null, double offset = 0)
        {
            CreateTempDatabase(ref shunt);

            if (PlatformSettings.Get().IsRevitWithMc)
            {
                // The fixed-position overload is used only when both location and level are given.
                // A missing level falls back to the other placement path even if a location is
                // known.
                if (!(location != null && level != null ? ProductToBelviLix(shunt, location, level, offset) : ProductToBelviLix(shunt)))
                    throw new Exception($"Adding shunt product failed.");
            }
            else
            {
                // The temporary database is deleted on both the failure path and the normal path.
                // When ProductToBelviLix returns false, the exception thrown just above skips the
                // delete on the normal path.
                qpdManager.DeleteDB(shunt.QpdTempFileName);
                throw new Exception("BelviLix is not loaded. Open BelviLix project and try again.");
            }

            qpdManager.DeleteDB(shunt.QpdTempFileName);
        }

        /// <summary>
        /// Fills a new T from project systems only when T is a PipeCircuitData. For any other T, an
        /// empty new object is returned, never null.
        /// </summary>
        private T ReadCircuitDataFromSystem<T>(List<BelviLixProjectSystem> supplySystems, List<BelviLixProjectSystem> returnSystems, IReadOnlyList<string> systemIds)
            where T: class, new()
        {
            var circuit = new T();
            var cultureInfo = System.Globalization.CultureInfo.InvariantCulture;

            // With two ids, the first is looked up among supply systems and the second among
            // return systems. If either one is not found, the circuit is returned unfilled.
            if (systemIds.Count == 2)
            {
                var supSystem = supplySystems.Find(system => system.ID.Equals(systemIds[0]));
                var retSystem = returnSystems.Find(system => system.ID.Equals(systemIds[1]));

                if (circuit is PipeCircuitData pipeCircuit && supSystem != null && retSystem != null)
                {
                    pipeCircuit.SystemId1 = supSystem.ID;
                    pipeCircuit.SystemId2 = retSystem.ID;
                    pipeCircuit.TempSupply = supSystem.Temp1.ToString(cultureInfo);
                    pipeCircuit.TempReturn = retSystem.Temp1.ToString(cultureInfo);
                }
            }
            else
            {
                // With any other count, only the first id is used and only the supply list is
                // searched. The circuit then gets "0" as its second system id, and its return
                // temperature is Temp2 or "0" when Temp2 has no value.
                var cSystem = supplySystems.Find(system => system.ID == systemIds[0]);
                if (circuit is PipeCircuitData pipeCircuit && cSystem != null)
                {
                    pipeCircuit.SystemId1 = cSystem.ID;
                    pipeCircuit.SystemId2 = "0";
                    pipeCircuit.TempSupply = cSystem.Temp1.ToString(cultureInfo);
                    pipeCircuit.TempReturn = cSystem.Temp2.HasValue ? (cSystem.Temp2.Value).ToString(cultureInfo) : 0.ToString();
                }
            }

            return circuit;
        }

        /// <summary>
        /// The database is opened, filled with shunt records, given to SetDatabaseStream and only
        /// then closed. The shunt is passed by ref so these calls can update it.
        /// </summary>
        private void CreateTempDatabase(ref Models.Shunt.Shunt shunt)
        {
            qpdManager = new QPDManager();
            qpdManager.OpenTempDb(ref shunt);
            qpdManager.CreateShuntRecords(shunt);
            qpdManager.SetDatabaseStream(ref shunt);
            qpdManager.CloseDB();
        }

        /// <summary>
        /// Creates the family in one transaction and commits it before placing the instance.
        /// Parameters and systems are then written in a second transaction. Both sit inside one
        /// group, so a failure rolls back the family as well.
        /// </summary>
        private bool ProductToBelviLix(Models.Shunt.Shunt product)
        {
            using (var tg = new TransactionGroup(revitDoc.Document, $"Insert {product.ProductCode}"))
            {
                var progressbar = new ProgressViewRunner(() =>
                    new ProgressbarView("Creating the families...", null, ""));
                tg.Start();
                try
                {
                    transaction = new Transaction(revitDoc.Document, $"Create family symbol");
                    using (transaction)
                    {
                        transaction.Start();

                        rfaName = product.ProductId;
                        // The renamed family name is stored in a field that CreateFamily reads for
                        // the new family file.
                        newRfaName = revitDoc.RenameRfa(rfaName, partClassId);

                        #region Create family --------------------------
                        progressbar.Start(1000);
                        if (CreateFamily(product))
                        {
                            // The family transaction is committed before placeInstances is called,
                            // so placement runs with none of this method's transactions open.
                            transaction.Commit();
                            progressbar.Stop(2000);

                            #region Place instance in the document ---------
                            var instanceCreator = new CInstanceCreator(RevitApp, revitDoc, familySymbol);
                            // When placement returns null, no parameters are written, but the
                            // group is still assimilated and the method returns true with only the
                            // family created.
                            var shuntElement = instanceCreator.placeInstances(true);
                            if (shuntElement != null)
                            {
                                transaction = new Transaction(revitDoc.Document, $"Set instance parameters");
                                using (transaction)
                                {
                                    transaction.Start();
                                    SetParametersForShunts(product, shuntElement);
                                    SetSystemsForShuntPrimary(product, shuntElement);
                                    transaction.Commit();
                                }
                            }
                            #endregion
                        }
                        else
                            throw new Exception("Family creation failed.");
                        #endregion
                    }
                    tg.Assimilate();

                    return true;
                }
                catch (Exception)
                {
                    // Stopping the progress view is wrapped in its own try so that an error there
                    // cannot skip the rollback below.
                    try 
                    {
                        progressbar.Stop(2000);
                    }
                    catch 
                    {

                    }
                    // Rolling back the group also undoes the family transaction that was already
                    // committed within it.
                    tg.RollBack();
                }

                return false;
            }
        }
        
        /// <summary>
        /// Places the instance at a known point and level instead of interactively. Creation,
        /// rotation, offset, parameters and systems all happen in a single transaction inside the
        /// group.
        /// </summary>
        private bool ProductToBelviLix(Models.Shunt.Shunt product, RevitFamilyInstanceLocation location, Level level, double offset)
        {
            using (var tg = new TransactionGroup(revitDoc.Document, $"Insert {product.ProductCode}"))
            {
                var progressbar = new ProgressViewRunner(() =>
                    new ProgressbarView("Creating the families...", null, ""));
                tg.Start();
                try
                {
                    transaction = new Transaction(revitDoc.Document, $"Create family");
                    using (transaction)
                    {
                        transaction.Start();

                        rfaName = product.ProductId;
                        newRfaName = revitDoc.RenameRfa(rfaName, partClassId);

                        #region Create family -----------------------------
                        progressbar.Start(1000);
                        if (CreateFamily(product))
                        {
                            progressbar.Stop(2000);

                            // The instance is created at the captured point on the given level as
                            // a non-structural family instance.
                            var elementData = new List<FamilyInstanceCreationData>() { new (location.Location, familySymbol, level, StructuralType.NonStructural) };
                            var elementIds = revitDoc.Document.Create.NewFamilyInstances2(elementData);
                            // Regenerating makes the new element current before it is rotated and
                            // offset.
                            revitDoc.Document.Regenerate();

                            // Only the first created id is used. If that element is not a
                            // FamilyInstance, the transaction still commits with a family but no
                            // configured instance.
                            if (revitDoc.Document.GetElement(elementIds.First()) is FamilyInstance instance)
                            {
                                CInstanceCreator.rotateInstance(instance, location.HandOrientation, location.Normal);
                                // Reapplies the offset captured from the replaced instance, so the
                                // new unit keeps the old elevation relative to its level.
                                instance.SetOffset(offset);
                                var shuntElement = new List<Element>() { instance };
                                SetParametersForShunts(product, shuntElement);
                                SetSystemsForShuntPrimary(product, shuntElement);
                            }
                            transaction.Commit();
                        }
                        else
                            throw new Exception("Family creation failed.");
                        #endregion
                    }
                    tg.Assimilate();

                    return true;
                }
                catch (Exception)
                {
                    try 
                    {
                        progressbar.Stop(2000);
                    }
                    catch 
                    { 
                    
                    }
                    tg.RollBack();
                }

                return false;
            }
        }
        
        /// <summary>
        /// Type parameters are taken from the first element's symbol only, so the list must not be
        /// empty. Every element then gets the same instance parameters and the same XML, which is
        /// serialized once.
        /// </summary>
        private void SetParametersForShunts(Models.Shunt.Shunt product, List<Element> elements)
        {
            if (elements[0] is FamilyInstance familyInstance)
                SetTypeParams(familyInstance.Symbol, product);
            
            elements.ForEach(e => SetInstanceParams(e, product));

            var xmlData = XmlSerializeUtils.SerializeObject(product);
            elements.ForEach(e => SetXmlData(e, xmlData));
        }

        /// <summary>
        /// Adds each recognized connector to the primary or secondary supply or return system. Any
        /// failure, including a stored system id that is missing or matches more than once, ends in
        /// an information message instead of an exception, so the insert still succeeds.
        /// </summary>
        private void SetSystemsForShuntPrimary(Models.Shunt.Shunt product, List<Element> elements)
        {
            try
            {
                var collector = new FilteredElementCollector(revitDoc.Document).OfClass(typeof(PipingSystem));
                // Single throws when no system, or more than one, has the stored UniqueId. That
                // throw is caught below.
                var supplySystem1 = collector.Single(system => system.UniqueId.Equals(product.PrimCircuit.SystemId1)) as PipingSystem;
                var returnSystem1 = collector.Single(system => system.UniqueId.Equals(product.PrimCircuit.SystemId2)) as PipingSystem;
                var supplySystem2 = collector.Single(system => system.UniqueId.Equals(product.SecCircuit.SystemId1)) as PipingSystem;
                var returnSystem2 = collector.Single(system => system.UniqueId.Equals(product.SecCircuit.SystemId2)) as PipingSystem;
                foreach (var element in elements)
                {
                    // Connectors for which ConnectorInfo.Get returns null are skipped. Connectors
                    // of pipe system types other than hydronic supply or return match no case and
                    // are left unconnected.
                    if (element is FamilyInstance instance && instance.MEPModel.ConnectorManager != null)
                    {
                        foreach (Connector con in instance.MEPModel.ConnectorManager.Connectors)
                        {
                            var ci = ConnectorInfo.Get(con);
                            if (ci == null)
                                continue;

                            // Each connector is added to its system on its own, so one instance
                            // can join up to four different systems.
                            var conSet = new ConnectorSet();
                            conSet.Insert(con);

                            switch (con.PipeSystemType)
                            {
                                case PipeSystemType.SupplyHydronic:
                                    if (ci.isPrimaryCircuit)
                                        supplySystem1?.Add(conSet);
                                    else if (ci.isSecondaryCircuit)
                                        supplySystem2?.Add(conSet);
                                    break;
                                case PipeSystemType.ReturnHydronic:
                                    if (ci.isPrimaryCircuit)
                                        returnSystem1?.Add(conSet);
                                    else if (ci.isSecondaryCircuit)
                                        returnSystem2?.Add(conSet);
                                    break;
                            }
                        }
                    }
                }
            }
            catch
            {
                const string message = "Setting of the shunt unit systems was not successful. Set the systems manually.";
                // The caption joins the application name with its version formatted through
                // ToStringType.
                var caption = $"{CustomerData.CustomerSpecificData.ApplicationName} {CustomerData.CustomerSpecificData.PluginAppVersion.ToStringType(".", 1)}";
                MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// These values are written to the family symbol, so they apply to every instance of that
        /// type, not just one.
        /// </summary>
        private void SetTypeParams(Element element, Models.Shunt.Shunt shunt)
        {
            // Valve type 3 is stored as configuration 0, and other types are stored as their own
            // number. For example, 2 is stored as 2 and 3 is stored as 0.
            element.SetValveConfiguration(shunt.CValve.Type == 3 ? 0 : (int)shunt.CValve.Type);
            element.SetControlValveLocation(shunt.CValve.Position);
        }

        /// <summary>
        /// Writes secondary-circuit parameters, then primary-circuit parameters, then the
        /// valve-specific parameters.
        /// </summary>
        private void SetInstanceParams(Element element, Models.Shunt.Shunt shunt)
        {
            SetInstanceSecondaryCircuitParams(element, shunt);
            SetInstancePrimaryCircuitParams(element, shunt);
            SetInstanceParamsByValveConfig(element, shunt);
        }

        private void SetInstanceSecondaryCircuitParams(Element element, Models.Shunt.Shunt shunt)
        {
            element.SetSecondaryFlow(shunt.SecCircuit.Flow_ls);
            element.SetSecondaryPressureDrop(shunt.SecCircuit.PressureDrop_pa);
        }

        private void SetInstancePrimaryCircuitParams(Element element, Models.Shunt.Shunt shunt)
        {
            element.SetPrimaryFlow(shunt.PrimCircuit.Flow_ls);
            element.SetPrimaryPressureDrop(shunt.PrimCircuit.DrivingPressure_Pa);
        }

        /// <summary>
        /// Types 0 and 3 share the control-and-balancing path. Any other type value writes no valve
        /// parameters.
        /// </summary>
        private void SetInstanceParamsByValveConfig(Element element, Models.Shunt.Shunt shunt)
        {
            switch (shunt.CValve.Type)
            {
                case 0:
                case 3:
                    SetInstanceParamsForControlAndBalancingValveShunt(element, shunt);
                    break;
                case 1:
                    SetInstanceParamsForAdjustableControlValveShunt(element, shunt);
                    break;
                case 2:
                    SetInstanceParamsForPressureIndependentControlValveShunt(element, shunt);
                    break;
            }
        }

        /// <summary>
        /// Control-valve Kvs and pressure drop are always written. The balancing-valve values are
        /// written only when a balancing valve exists, and their pressure drops are computed at the
        /// primary flow and passed in kilopascals.
        /// </summary>
        private void SetInstanceParamsForControlAndBalancingValveShunt(Element element, Models.Shunt.Shunt shunt)
        {
            element.SetControlValveKv(shunt.CValve.KVS);
            element.SetControlValvePressureDrop(shunt.CValve.PressureDropPa);
            if (shunt.BValve != null)
            {
                element.SetAdjustableValveKvForMinPressureDrop(shunt.BValve.KvForMinDp);
                // The minimum and maximum pressure drops are derived from the valve's Kv at the
                // current primary flow, so a change in primary flow changes both values.
                var valveData = shunt.BValve.CalcMinPressureDropWithKv(shunt.PrimCircuit.Flow_ls);
                element.SetAdjustableValveMinPressureDrop(valveData, UnitTypeId.Kilopascals);

                element.SetAdjustableValveKvForMaxPressureDrop(shunt.BValve.KvForMaxDp);
                valveData = shunt.BValve.CalcMaxPressureDropWithKv(shunt.PrimCircuit.Flow_ls);
                element.SetAdjustableValveMaxPressureDrop(valveData, UnitTypeId.Kilopascals);
            }
        }

        private void SetInstanceParamsForAdjustableControlValveShunt(Element element, Models.Shunt.Shunt shunt)
        {
            element.SetControlValveKv(shunt.CValve.KV);
            element.SetAdjustableValveKvForMinPressureDrop(shunt.CValve.KVSMin);
            element.SetAdjustableValveKvForMaxPressureDrop(shunt.CValve.KVSMax);
        }

        /// <summary>
        /// The control-valve pressure drop is set to zero, and the adjustable range is taken from
        /// the valve's DPMinPa and DPMaxPa.
        /// </summary>
        private void SetInstanceParamsForPressureIndependentControlValveShunt(Element element, Models.Shunt.Shunt shunt)
        {
            element.SetControlValvePressureDrop(0);
            element.SetAdjustableValveMinPressureDrop(shunt.CValve.DPMinPa);
            element.SetAdjustableValveMaxPressureDrop(shunt.CValve.DPMaxPa);
        }
        
        /// <summary>
        /// Builds the family from the shunt's database stream inside the shared transaction. On an
        /// Error result it rolls that transaction back and returns false, and the caller turns that
        /// into an exception. Any other result type counts as success.
        /// </summary>
        private bool CreateFamily(Models.Shunt.Shunt shunt)
        {
            // The template folder and the dictionary file are both resolved next to the running
            // assembly, so they must be deployed alongside it.
            var assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var templateDir = Path.Combine(assemblyPath, "FamilyTemplates");
            var familyCreator = new CFamilyCreator(RevitApp, revitDoc.Document, templateDir, "Consolas", 1.161);
            var settings = new CProductDataSettings
            {
                SourceQb = shunt.QpdMemoryStream,
                ProductID = shunt.ProductId,
                VariantID = shunt.ProductId,
                SizingMode = shunt.SizingMode,
                RfaName = newRfaName,
                Dictionary = Path.Combine(assemblyPath, RevitProductServiceBase.DatabaseDictionaryFile)
            };
            // The product id is also passed as the variant id, and the created symbol comes back
            // through the familySymbol field.
            var result = familyCreator.CreateFamily(settings, transaction, ref familySymbol);
            if (result.result == COperationResult.ResultType.Error)
            {
                transaction.RollBack();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the XML under the ShuntDimensioningXml key in the element-settings schema. Every
        /// caller invokes this inside an open transaction.
        /// </summary>
        private void SetXmlData(Element element, string xmlData)
        {
            var elementSettings = new ElementSettings(element,
                CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings));
            elementSettings.SetValue(ShuntDimensioningXml, xmlData);
            elementSettings.SaveSettings();
        }
        #endregion
    }
}
