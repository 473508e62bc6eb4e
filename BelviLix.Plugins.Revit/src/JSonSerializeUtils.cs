using Newtonsoft.Json;

namespace BelviLix.Plugins.Revit
{
    /// <summary>The plug-in's JSON serialization.</summary>
    public static class JSonSerializeUtils
    {
        public static T DeserializeObject<T>(string json)
        {
            // This uses Json.NET with its default settings.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
