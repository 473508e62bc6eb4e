namespace BelviLix.Plugins.Common
{
    /// <summary>
    /// An additional property of a product: a named value (Item) or a shared parameter (Shared, by its Guid), set on the
    /// family type or, with InstanceParam, on each instance.
    /// </summary>
    public class KeyValueItem
    {
        public string Item { get; set; }
        public string Value { get; set; }
        public string Unit { get; set; }
        public string Guid { get; set; }
        public bool Shared { get; set; }
        public bool Visible { get; set; }
        public bool InstanceParam { get; set; }

        public static KeyValueItem SharedInstanceParam(string guid, string value)
        {
            return new KeyValueItem { Guid = guid, Value = value, Shared = true, Visible = true, InstanceParam = true };
        }

        public static KeyValueItem SharedTypeParam(string guid, string value)
        {
            return new KeyValueItem { Guid = guid, Value = value, Shared = true, Visible = true, InstanceParam = false };
        }
    }
}
