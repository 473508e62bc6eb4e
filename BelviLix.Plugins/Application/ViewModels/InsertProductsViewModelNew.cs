using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Piping;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// The products the insert dialog (InsertProductsViewNew) lists before they are inserted: one row per product
    /// with its code and description, and the systems they can be connected to.
    /// </summary>
    public class InsertProductsViewModelNew
    {
        /// <summary>The valves (each with its actuator) to insert.</summary>
        public InsertProductsViewModelNew(List<Valve> valves, InsertProductsViewConfig config)
        {
            Config = config;
            foreach (Valve valve in valves)
            {
                var variant = valve.GetSelectedVariant();
                Items.Add(new InsertProductItem
                {
                    ProductCode = variant?.ProductCodeAll ?? valve.ProductCodeAll,
                    Description = string.IsNullOrEmpty(variant?.Descriptions) ? valve.Descriptions : variant.Descriptions,
                    Accessory = valve.ContainsActuator() ? valve.Actuator.GetSelectedVariant().ProductCodeAll : string.Empty,
                });
            }
        }

        public InsertProductsViewConfig Config { get; }

        public ObservableCollection<InsertProductItem> Items { get; } = new ObservableCollection<InsertProductItem>();

        /// <summary>The systems the products can be connected to, and the ones chosen.</summary>
        public List<BelviLixProjectSystem> Systems { get; } = new List<BelviLixProjectSystem>();

        public List<BelviLixProjectSystem> SelectedSystems { get; } = new List<BelviLixProjectSystem>();

        /// <summary>True when a product is to be inserted (the dialog's OK).</summary>
        public bool CanInsert => Items.Any(item => item.Insert);
    }

    /// <summary>A row of the insert dialog.</summary>
    public class InsertProductItem
    {
        public bool Insert { get; set; } = true;
        public string ProductCode { get; set; }
        public string Description { get; set; }
        /// <summary>The product inserted with it (a valve's actuator); empty for none.</summary>
        public string Accessory { get; set; }
    }
}
