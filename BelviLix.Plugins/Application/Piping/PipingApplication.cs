using System;
using System.Collections.Generic;
using System.Globalization;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Piping;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.Application.Piping
{
    /// <summary>
    /// The piping plug-in: pumps, and valves with their actuators. Each command gets the product the user configures
    /// in the configurator (the plug-in UI program) and hands it to the platform's piping service to insert.
    /// </summary>
    public abstract class PipingApplication : BasePluginApplication
    {
        /// <summary>The platform's piping service; one for the session (OnStartup sets it), shared by the
        /// application instances each command creates.</summary>
        public static PipingService PipingService { get; set; }

        /// <summary>
        /// The user picks the pipe the pump goes in; the configurator is asked for a pump of that system, flow and
        /// pressure; the pump configured is inserted in that system.
        /// </summary>
        public virtual void CommandInsertPumpProduct()
        {
            try
            {
                PumpPipeworkData pipeData = PipingService.ReadPumpPipeData(GetPipingSystems());
                if (pipeData == null)
                    return;

                Pump pump = ConfiguredProduct.Open<Pump>("pump", false, out string folder,
                    ("system", pipeData.PumpSystemType.ToString()), ("flow", Text(pipeData.Flow)), ("pressure", Text(pipeData.PressureDrop)),
                    ("temperature", Text(pipeData.SupplyTemp)), ("circulationFlow", Text(pipeData.CirculationFlow)),
                    ("circulationPressure", Text(pipeData.CirculationPressureDrop)));
                if (pump?.GetSelectedVariant() == null)
                    return;
                pump.QpdFileName = ConfiguredProduct.FilePath(folder, pump.QpdFileName);

                pump.GetSelectedVariant().SystemUniqueId = pipeData.SystemUniqueId;
                PipingService.InsertPump(pump);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>A valve with its actuator configured anew is inserted.</summary>
        public virtual void CommandInsertValveAndActuatorProducts(InsertProductsViewConfig config = null)
        {
            InsertValveAndActuator(false, config);
        }

        /// <summary>The valve with its actuator of the configurator's last session is inserted.</summary>
        public virtual void CommandImportValveAndActuatorProducts(InsertProductsViewConfig config = null)
        {
            InsertValveAndActuator(true, config);
        }

        /// <summary>The user picks a placed pump; its product page (the hyperlink of its type) opens in the
        /// configurator.</summary>
        public virtual void CommandViewPumpProduct(string userPrompt)
        {
            try
            {
                string id = PipingService.PumpSelection(userPrompt);
                if (string.IsNullOrEmpty(id))
                    return;

                string hyperlink = GetProductHyperlink(id);
                if (string.IsNullOrEmpty(hyperlink))
                    return;

                new WebConnectorModule(new List<Type>()).OpenConfigurator(hyperlink, "pump.xml", true, out _);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>The piping systems of the project a pump can go in.</summary>
        public virtual List<BelviLixProjectSystem> GetPipingSystems()
        {
            return PipingService.GetHeatingAndCoolingSystems();
        }

        /// <summary>The product page of the placed product with the id; empty when it has none.</summary>
        public abstract string GetProductHyperlink(string id);

        private void InsertValveAndActuator(bool continueSession, InsertProductsViewConfig config)
        {
            try
            {
                Valve valve = ConfiguredProduct.Open<Valve>("valve", continueSession, out string folder);
                if (valve?.GetSelectedVariant() == null)
                    return;
                valve.QpdFileName = ConfiguredProduct.FilePath(folder, valve.QpdFileName);
                if (valve.Actuator != null)
                    valve.Actuator.QpdFileName = ConfiguredProduct.FilePath(folder, valve.Actuator.QpdFileName);

                PipingService.InsertValveAndActuator(valve, config);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        private static string Text(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
