namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>How the insert-products view of a command shows the configurator's answer.</summary>
    public class InsertProductsViewConfig
    {
        /// <summary>Products that the answer deletes are listed; when false and all are deletes, the view is skipped.</summary>
        public bool ShowProductsToDelete { get; set; } = true;
        /// <summary>Title of the view.</summary>
        public string Title { get; set; } = "Insert products";
    }
}
