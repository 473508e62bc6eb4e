using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.QPD
{
    public partial class QPDManager
    {
        /// <summary>Opens a new temporary database holding the air device's product database (empty when it has none).</summary>
        public bool OpenTempDb(ref AirDevice airDevice)
        {
            airDevice.QpdTempFileName = OpenTempDb(airDevice.QpdMemoryStream == null ? null : QpdStreamReaders.Load(airDevice.QpdMemoryStream));
            return true;
        }
    }
}
