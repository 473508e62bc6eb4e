namespace BelviLix.Plugins
{
    /// <summary>Kinds shared by the plug-ins and their platform parts.</summary>
    public partial class Utils
    {
        /// <summary>Kind of a liquid system (and of the pipe connection of a heating or cooling device).</summary>
        public enum PipeSystemType
        {
            Undefined,
            Undefined_PST,
            HydronicWater,
            HeatingHydronic,
            ChilledWater,
            Supply,
            ONEPIPESYSTEM,
            TWOPIPESYSTEM,
            FOURPIPESYSTEM,
            FOURPIPECOAXIALSYSTEM,
        }
    }
}
