namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// What an install or update does with a unit or component.
    /// </summary>
    public enum UpdateActions
    {
        NoUpdate,
        NewAHU,
        AddAhuComponent,
        UpdateAHU,
        Replace,
        RevitParameterUpdate,
        NewInstance,
        Modify,
        Delete,
        Add
    }

    /// <summary>
    /// System kind of a unit connection, read from its system type.
    /// </summary>
    public enum EWA_SystemType
    {
        Invalid_System_Type,
        Supply,
        OutdoorAir,
        Extract,
        Exhaust,
        Water_Inlet,
        Water_Outlet,
        Related_AHU
    }

    /// <summary>
    /// Why the dimensioning software is opened; the add-ins name their insert and update runs
    /// differently.
    /// </summary>
    public enum ConnectionMode
    {
        Open,
        New,
        Insert,
        Update,
        InsertAHU,
        UpdateAHU
    }

    /// <summary>
    /// What the install dialog is shown for.
    /// </summary>
    public enum InstallViewMode
    {
        Insert,
        Install,
        Import,
        Modify,
        View
    }

    public enum PluginPlatform
    {
        AutoCAD,
        Revit
    }
}
