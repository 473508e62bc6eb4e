using System.Collections.Generic;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Piping;

namespace BelviLix.Plugins.Services
{
    /// <summary>
    /// What the piping application needs from the platform it runs on (the Revit side implements it): the pipe
    /// and pump picks, the piping systems, and the insertion of the configured products.
    /// </summary>
    public abstract class PipingService
    {
        /// <summary>The data of the pipe the user picks for the pump's sizing; null when the pick is cancelled.</summary>
        public abstract PumpPipeworkData ReadPumpPipeData(List<BelviLixProjectSystem> projectSystems);

        /// <summary>Inserts the pump; its product code, null when it is not inserted.</summary>
        public abstract string InsertPump(Pump pump);

        /// <summary>Inserts the valve with its actuator; its product code, null when it is not inserted.</summary>
        public abstract string InsertValveAndActuator(Valve valve, object config = null);

        /// <summary>The id of the pump the user picks; empty when the pick is cancelled.</summary>
        public abstract string PumpSelection(string userPrompt);

        public abstract bool SelectHeatingAndCoolingPipes(out List<BelviLixProjectSystem> selectedSystems);

        public abstract List<BelviLixProjectSystem> GetHeatingAndCoolingSystems();
    }
}
