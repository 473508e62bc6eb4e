/*
 * Configures the Revit family instances of a heating and cooling climate beam (or fan coil) after
 * insertion. Each constructor captures the heating and cooling powers and four piping systems into
 * fields. The first takes them from the beam's selected variant, for a new insertion. The second
 * takes them from a saved instance, so that instance's own values win. SetFamilyInstanceParams
 * writes offset, powers, air flow, computed pipe flows and metadata inside one transaction.
 * SetFamilyInstanceSystems then attaches the air connectors and the piping connectors to their
 * project systems.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Ventilation;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit.Ventilation
{
    /// <summary>
    /// Extends the ventilation product service with the water side: heating and cooling powers,
    /// supply and return piping systems, and pipe flows derived from them.
    /// </summary>
    public class RevitHeatCoolVentilationProductService : RevitVentilationProductService
    {
        /// <summary>
        /// The ClimateBeamVariant the powers and device data come from; it is null when the beam's
        /// variant is of another type.
        /// </summary>
        private readonly ClimateBeamVariant variant;
        private readonly ClimateBeam heatingCoolingProduct;

        /// <summary>
        /// Powers written to the instances and used for the pipe flow calculation; a value of zero
        /// or less is not written as a power.
        /// </summary>
        private double heatingPower;
        private double coolingPower;
        /// <summary>
        /// Supply and return systems per side. Their IDs route the piping connectors, and a
        /// complete supply/return pair is needed before that side gets a flow.
        /// </summary>
        private BelviLixProjectSystem heatingSystem;
        private BelviLixProjectSystem heatingReturnSystem;
        private BelviLixProjectSystem coolingSystem;
        private BelviLixProjectSystem coolingReturnSystem;

        public RevitHeatCoolVentilationProductService(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitUiDoc, ClimateBeam beam, string familyName) : base(revitApp, revitUiDoc, beam, familyName)
        {
            // A selected variant that is not a ClimateBeamVariant ends the constructor here,
            // leaving all heating/cooling fields at their defaults.
            variant = beam.GetSelectedVariant() as ClimateBeamVariant;
            if (variant is null)
                return;

            heatingCoolingProduct = beam;
            coolingPower = variant.CoolingPower;
            heatingPower = variant.HeatingPower;
            coolingSystem = variant.CoolingSupplySystem;
            coolingReturnSystem = variant.CoolingReturnSystem;
            heatingSystem = variant.HeatingSupplySystem;
            heatingReturnSystem = variant.HeatingReturnSystem;

            // Fan coils also get the variant's full product code as assembly name and a
            // ConnectorCreator with a single Sewer connector on the variant's drainage system.
            if (beam is FanCoil)
            {
                assemblyName = variant.ProductCodeAll;
                ConnectorCreator = new ConnectorCreator(RevitDoc,
                    new List<ConnectorTypeAndSystemId>{new ConnectorTypeAndSystemId(ConnectorFamily.ConnectorType.Sewer, variant.DrainageSystemId)}, heatingCoolingProduct.GetModelStream(), variant.GeometryModelParams);
            }
        }

        /// <summary>
        /// Constructor for an already placed instance: the variant is looked up by the instance's
        /// VariantId, and powers and systems come from the instance, not from the variant.
        /// </summary>
        public RevitHeatCoolVentilationProductService(string appName, Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitDoc, ClimateBeam beam,
            Models.Spaces.ClimateBeamInstance instance, string familyName, FamilyInstance familyInstance = null) : base(
            appName, revitApp, revitDoc, beam, instance, familyName, familyInstance)
        {
            heatingCoolingProduct = beam;
            variant = beam.GetVariantById(instance.VariantId) as ClimateBeamVariant;

            coolingPower = instance.CoolingPower;
            heatingPower = instance.HeatingPower;
            coolingSystem = instance.CoolingSystem;
            coolingReturnSystem = instance.CoolinRetSystem;
            heatingSystem = instance.HeatingSystem;
            heatingReturnSystem = instance.HeatingRetSystem;
        }

        /// <summary>
        /// Null when the product is a climate beam that is not a FanCoil.
        /// </summary>
        public FanCoil FanCoilProduct => heatingCoolingProduct as FanCoil;

        /// <summary>
        /// All instances are updated in one transaction. Any failed setter throws before Commit, so
        /// no instance change from this call is committed, and the exception is swallowed by the
        /// catch below.
        /// </summary>
        public override void SetFamilyInstanceParams()
        {
            try
            {
                // With no instances there is nothing to write, so no transaction is opened.
                if (!FamilyInstances.Any())
                    return;

                using (Transaction transaction = new Transaction(RevitDoc, "Set instance parameters"))
                {
                    transaction.Start();

                    foreach (var familyInstance in FamilyInstances)
                    {
                        if (!familyInstance.SetOffset(offset))
                            throw new Exception("Family instance offset setting failed.");

                        // A power is written only when the variant has device dimension data for
                        // that side and the power is positive, so a heating-only beam never gets a
                        // cooling power.
                        if (variant.HeatingDeviceDimData != null && heatingPower > 0)
                            if (!familyInstance.SetPipingHeatingPower(heatingPower))
                                throw new Exception("Family instance heating power setting failed.");

                        if (variant.CoolingDeviceDimData != null && coolingPower > 0)
                            if (!familyInstance.SetPipingCoolingPower(coolingPower))
                                throw new Exception("Family instance cooling power setting failed.");

                        if (airFlow > 0)
                            if (!familyInstance.SetAirFlow(airFlow))
                                throw new Exception("Family instance air flow setting failed.");

                        //Heating/Cooling flows are calculated and set to prevent RevitCommonUtils plugin from calculating them. (On default, RevitCommonUtils sets piping flow in clima beams to 0, which causes problems in calculation services)
                        CalculateAndSetPipeFlows(familyInstance);

                        StoreProductMetadata(familyInstance);
                        HandleMcLockDp(familyInstance);
                    }

                    transaction.Commit();
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Air connectors join the supply air system only when there is an air flow. Piping is
        /// always attempted, and a missing system passes a null ID, which
        /// SetPipingSystemsForInstances skips.
        /// </summary>
        public override void SetFamilyInstanceSystems()
        {
            try
            {
                if (airFlow > 0)
                    SetVentilationSystemsForInstances(FamilyInstances, systemId, DuctSystemType.SupplyAir, FlowDirectionType.In);
                SetPipingSystemsForInstances(heatingSystem?.ID, heatingReturnSystem?.ID, coolingSystem?.ID, coolingReturnSystem?.ID);
            }
            catch
            {
                // ignored
            }
        }

        public override void SetFamilyParams()
        {
            //Base SetFamilyParams
            base.SetFamilyParams();
        }

        protected override CProductDataSettings ProductDataSettings()
        {
            // ProductID and VariantID both take the variant's ID here.
            return new CProductDataSettings
            {
                SourceQb = heatingCoolingProduct.QpdMemoryStream,
                ProductID = variant.ID,
                VariantID = variant.ID,
                SizingMode = heatingCoolingProduct.SizingMode,
                RfaName = FamilyName,
                Dictionary = Get2DSymbolDictionary(),
                SymbolPath = Get2DSymbolFolder(),
                SymbolId = symbolId,
                AdditionalSymbolId = airflowArrowSymbolId,
                ParametricSymbolRfaPath = string.Empty
            };
        }

        /// <summary>
        /// Moves each piping connector of every non-null instance into the system chosen by its
        /// connector ID. All moves happen in one transaction, which is rolled back if any step
        /// throws.
        /// </summary>
        protected void SetPipingSystemsForInstances(string heatingSupplySystemId, string heatingReturnSystemId,
            string coolingSupplySystemId, string coolingReturnSystemId)
        {
            Transaction transaction = null;
            try
            {
                using (transaction = new Transaction(RevitDoc, "Set piping systems"))
                {
                    transaction.Start();
                    foreach (FamilyInstance item in FamilyInstances.Where(i => i != null))
                    {
                        item.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Where(connector =>
                            connector.Domain == Domain.DomainPiping).ToList().ForEach(connector =>
                        {
                            // A Description that is not a number leaves modelConnectorId at 0,
                            // which maps to an empty ID, so that connector is left alone.
                            short.TryParse(connector.Description, out short modelConnectorId);

                            string targetSystemId = modelConnectorId switch
                            {
                                331 => heatingSupplySystemId,
                                341 => coolingSupplySystemId,
                                361 => heatingReturnSystemId,
                                371 => coolingReturnSystemId,
                                _ => string.Empty,
                            };

                            // Empty or null IDs (unknown connector or missing system) skip the
                            // connector and keep whatever system it already has.
                            if (!string.IsNullOrEmpty(targetSystemId))
                            {
                                //Initialize a connector set with the connector
                                var tempConnectorSet = new ConnectorSet();
                                // The system Add and Remove calls take a ConnectorSet, so each
                                // connector is wrapped in its own one-element set.
                                tempConnectorSet.Insert(connector);
                                //Remove connector if in connected to some other system
                                if (connector.MEPSystem != null && connector.MEPSystem.UniqueId != string.Empty)
                                    RevitSystemsService.MepSystemWithId(RevitDoc, connector.MEPSystem.UniqueId).Remove(tempConnectorSet);
                                //Add the connector to right system
                                RevitSystemsService.MepSystemWithId(RevitDoc, targetSystemId).Add(tempConnectorSet);
                            }
                        });
                    }
                    transaction.Commit();
                }
            }
            catch
            {
                // Rollback only applies to a transaction that still exists and was started; a
                // failure before Start has nothing to undo.
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                    transaction.RollBack();
            }
        }

        /// <summary>
        /// Computes each side's flow from the power, the supply fluid's density and specific heat
        /// capacity, and the supply and return Temp1 values. A side without both systems gets flow
        /// 0.
        /// </summary>
        private void CalculateAndSetPipeFlows(FamilyInstance familyInstance)
        {
            double coolingFlow = 0;
            double heatingFlow = 0;

            if (coolingSystem != null && coolingReturnSystem != null)
            {
                var density = coolingSystem.FluidDensity;

                // This uses the coolingPower field, so a power overridden on the instance also
                // changes the flow.
                coolingFlow = Calculations.CalculateFlowForHeatingOrCoolingSystem(coolingPower, density, coolingSystem.Temp1,
                    coolingReturnSystem.Temp1, coolingSystem.SpecificHeatCapacity);
            }

            if (heatingSystem != null && heatingReturnSystem != null)
            {
                var density = heatingSystem.FluidDensity;
                heatingFlow = Calculations.CalculateFlowForHeatingOrCoolingSystem(heatingPower, density, heatingSystem.Temp1,
                    heatingReturnSystem.Temp1, heatingSystem.SpecificHeatCapacity);
            }

            // Both flows are always written, so a side without systems is explicitly set to 0
            // rather than left unset.
            familyInstance.SetPipingCoolingFlow(coolingFlow);
            familyInstance.SetPipingHeatingFlow(heatingFlow);
        }
    }
}
