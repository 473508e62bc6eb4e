/*
 * Describes one ribbon button: its ID, captions, command class and images. Name joins ModuleId and
 * Id with a hyphen, so ModuleId "Tools" and Id "Export" give "Tools-Export".
 */
using BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Revit.Ribbon;

public class RibbonCommand
{
    #region methods

    public string Name() => $"{CustomerSpecificData.ModuleId}-{Id}";

    #endregion

    #region properties

    public System.Drawing.Bitmap LargeImage { get; set; }
    public System.Drawing.Bitmap SmallImage { get; set; }
    public System.Drawing.Bitmap ToolTipImage { get; set; }

    public string Id { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public string ClassName { get; set; } = string.Empty;
    public string ToolTip { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;

    #endregion
}
