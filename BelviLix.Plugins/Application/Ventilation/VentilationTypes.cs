namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>How a configured product is inserted: its selected variant, or every variant as a family type.</summary>
    public enum InsertMode
    {
        SelectedVariant,
        AllVariants
    }

    /// <summary>The role a project system has for the products of a room.</summary>
    public enum PluginSystemTypes
    {
        Supply,
        Extract,
        HeatingSupply,
        HeatingReturn,
        CoolingSupply,
        CoolingReturn
    }

    /// <summary>
    /// The link between the CAD project and the selection tool's (configurator's) project, kept in the
    /// project information under its storage schema.
    /// </summary>
    public class CADSelToolProjectLink
    {
        public string StorageGuid { get; set; } = "7C3F2B9E-5D41-4A6B-9E1F-3B8D2C6A4F10";
        public string StorageName { get; set; } = "SelectionToolProjectLink";
        public string FieldName { get; set; } = "SelectionToolProjectId";
        public string FieldNameProjExtId { get; set; } = "SelectionToolProjectExternalId";
        public string ProjectId { get; set; }
        public string ProjectExternalId { get; set; }
    }
}
