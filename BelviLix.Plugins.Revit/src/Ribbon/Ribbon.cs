/*
 * Holds one plugin's ribbon settings, which RibbonApplication reads to pick the panel and to
 * choose between one push button and a split button. With zero commands both flags are false, so
 * no button is added.
 */
#region namespaces

using System.Collections.Generic;
using BelviLix.Plugins.Models.CustomerData;

#endregion

namespace BelviLix.Plugins.Revit.Ribbon;

public class Ribbon
{
    #region properties

    public string SplitButtonId { get; set; }
    public List<RibbonCommand> Commands { get; set; } = new();
    public string PanelTitle { get; set; } = CustomerSpecificData.ManufacturerName;
    public bool PanelVisibility { get; set; } = true;

    public bool SplitButton => Commands.Count >= 2;
    public bool SingleButton => Commands.Count == 1;

    #endregion
}
