using BelviLix.Plugins.Models.Hood;

namespace BelviLix.Plugins.Services
{
    /// <summary>What the hood application needs from the platform it runs on (the Revit side implements it).</summary>
    public abstract class HoodService
    {
        /// <summary>Inserts the hood; its product code, null when it is not inserted.</summary>
        public abstract string InsertHood(Hood hood);
    }
}
