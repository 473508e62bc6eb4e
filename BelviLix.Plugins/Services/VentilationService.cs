using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Services
{
    /// <summary>
    /// The platform side of the ventilation products: inserting a configured air device and updating a
    /// placed one with the values the configurator gave.
    /// </summary>
    public abstract class VentilationService
    {
        /// <summary>
        /// Inserts the configured device (all its variants when withVariants) as a family named familyName
        /// (the product's name when null), its instances serving the system systemId; returns the product
        /// code of the selected variant, null on failure.
        /// </summary>
        public abstract string InsertAirDevice(AirDevice airDevice, bool withVariants = false, string familyName = null, string systemId = null, bool oneInstanceOnly = false);

        /// <summary>Writes the new instance's variant, airflow, pressure drop and system to the placed instance origInst.</summary>
        public abstract bool UpdateDevice(AirDeviceInstance origInst, AirDeviceInstance newInst, AirDevice newDevice);
    }
}
