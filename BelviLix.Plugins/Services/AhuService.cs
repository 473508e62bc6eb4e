namespace BelviLix.Plugins.Services
{
    /// <summary>
    /// Base of the platform service the AHU application hands its drawing work to; the platform
    /// (Revit) derives from it and binds it to its document.
    /// </summary>
    public class AhuService
    {
    }
}
