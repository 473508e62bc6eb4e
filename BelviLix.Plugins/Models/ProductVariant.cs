namespace BelviLix.Plugins.Models
{
    /// <summary>One size or type of a product: a family type of the product's family.</summary>
    public class ProductVariant : DBCommon
    {
        /// <summary>The user's own code of the variant.</summary>
        public string UserCode { get; set; } = string.Empty;
        /// <summary>Installation height offset, mm.</summary>
        public float Offset { get; set; }
    }
}
