using BelviLix.Plugins.Application.Ventilation;

namespace BelviLix.Plugins.Common
{
    public partial class BelviLixProjectSystem
    {
        /// <summary>The role the system was chosen for in a room's systems selection.</summary>
        public PluginSystemTypes PluginSystemType { get; set; }
    }
}
