namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>A duct silencer; a bend silencer is installed into the elbow given by ElbowDuctUniqueId.</summary>
    public class Silencer : AirDevice
    {
        public string ElbowDuctUniqueId { get; set; }
        public string UserCode { get; set; }
    }
}
