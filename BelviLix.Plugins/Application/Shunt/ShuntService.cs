using System.Collections.Generic;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Shunt;

namespace BelviLix.Plugins.Services
{
    /// <summary>
    /// What the shunt application needs from the host program: the circuits read from the project's systems and
    /// pipes, and the shunt units placed, updated and replaced in the model.
    /// </summary>
    public abstract class ShuntService
    {
        /// <summary>Places the dimensioned shunt unit in the model; false when it could not be placed.</summary>
        public abstract bool InsertShunt(Models.Shunt.Shunt shunt);

        /// <summary>Writes the new dimensioning into the placed unit (same product).</summary>
        public abstract bool UpdateShuntUnit(Models.Shunt.Shunt belviLixShunt, Models.Shunt.Shunt updatedShunt);

        /// <summary>Replaces the placed unit with the newly dimensioned product where it stands.</summary>
        public abstract bool ReplaceShuntUnit(Models.Shunt.Shunt belviLixShunt, Models.Shunt.Shunt updatedShunt);

        /// <summary>Refreshes the circuits' temperatures from the project's systems.</summary>
        public abstract void UpdateShuntData(ref Models.Shunt.Shunt shunt, List<BelviLixProjectSystem> supplySystems, List<BelviLixProjectSystem> returnSystems);

        /// <summary>Sets the driving pressure left for the shunt from the primary pressure available.</summary>
        public abstract void UpdateShuntPressureReq(ref Models.Shunt.Shunt shunt, double? primaryPressure);

        public abstract PrimaryCircuit ReadPrimaryCircuitDataFromSystem(List<BelviLixProjectSystem> supplySystems, List<BelviLixProjectSystem> returnSystems, List<string> systemIds);

        /// <summary>The secondary circuit from the supply and return pipes the user picks; null when cancelled.</summary>
        public abstract SecondaryCircuit ReadSecCircuitPipeData(List<BelviLixProjectSystem> supplySystems, List<BelviLixProjectSystem> returnSystems);

        /// <summary>The pressure difference between the primary supply and return pipes the user picks; null when
        /// cancelled.</summary>
        public abstract double? ReadPrimCircuitPipeData(List<BelviLixProjectSystem> systems);

        /// <summary>
        /// A secondary pipe (or circuit) can be dimensioned for when the piping calculation has given it a
        /// pressure and a flow; otherwise the user is told that the dimensioning takes zero for them.
        /// </summary>
        protected bool CheckSecCircuitBalancing(double pressure, double flow)
        {
            if (pressure > 0 && flow > 0)
                return true;
            System.Windows.MessageBox.Show("The secondary circuit has no calculated pressure or flow. Calculate the piping, or the shunt is dimensioned with zero values.",
                CustomerSpecificData.MessageBoxCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return false;
        }
    }
}
