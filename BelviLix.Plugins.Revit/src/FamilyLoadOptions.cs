using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit
{
    /// <summary>010's AutomaticFamilyLoadOptions (a loaded family is overwritten, parameter values too) under the name the plug-in uses.</summary>
    public class FamilyLoadOptions : AutomaticFamilyLoadOptions
    {
    }
}
