using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Piping;
using BelviLix.Plugins.Models.Spaces;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// What the insert dialog (InsertProductsViewNew) lists for the user to confirm before the products are
    /// inserted: one row per product (a valve with its actuator, or a product instance of a space), and for spaces
    /// the ventilation system new products serve.
    /// </summary>
    public class InsertProductsViewModelNew
    {
        /// <summary>A row of the dialog.</summary>
        public class Item
        {
            public bool Insert { get; set; } = true;
            /// <summary>Where the product goes (the space's name); empty for none.</summary>
            public string Place { get; set; } = string.Empty;
            public string ProductCode { get; set; }
            public string Description { get; set; }
            /// <summary>The product inserted with it (a valve's actuator); empty for none.</summary>
            public string Accessory { get; set; } = string.Empty;
        }

        private readonly InsertProductsViewModel spaces;

        /// <summary>The valves, each with its actuator, to insert.</summary>
        public InsertProductsViewModelNew(List<Valve> valves, InsertProductsViewConfig config)
        {
            Config = config ?? new InsertProductsViewConfig();
            foreach (Valve valve in valves)
            {
                ValveVariant variant = valve.GetSelectedVariant();
                Items.Add(new Item
                {
                    ProductCode = variant?.ProductCodeAll ?? valve.ProductCodeAll,
                    Description = variant != null && variant.Descriptions.Count > 0 ? variant.GetDescriptionAll() : valve.GetDescriptionAll(),
                    Accessory = valve.ContainsActuator() ? valve.Actuator.GetSelectedVariant().ProductCodeAll : string.Empty,
                });
            }
        }

        /// <summary>The product instances of the spaces (the rows of InsertProductsViewModel).</summary>
        public InsertProductsViewModelNew(SpaceProject project, List<BelviLixProjectSystem> ventilationSystems, List<BelviLixProjectSystem> pipingSystems,
                                          InsertProductsViewConfig config, List<BelviLixProjectSystem> selectedSystems)
        {
            spaces = new InsertProductsViewModel(project, ventilationSystems, pipingSystems, config, selectedSystems, null, false);
            Config = spaces.Config;
            foreach (InsertProductsViewModel.Row row in spaces.Rows)
                Items.Add(new Item { Place = row.SpaceName, ProductCode = row.ProductCode, Description = row.Operation });
        }

        public InsertProductsViewConfig Config { get; }

        public List<Item> Items { get; } = new List<Item>();

        public List<BelviLixProjectSystem> VentilationSystems => spaces?.VentilationSystems ?? new List<BelviLixProjectSystem>();

        public BelviLixProjectSystem SelectedVentilationSystem
        {
            get { return spaces?.SelectedVentilationSystem; }
            set { if (spaces != null) spaces.SelectedVentilationSystem = value; }
        }

        /// <summary>True when a product is to be inserted (the dialog's Insert).</summary>
        public bool CanInsert => Items.Any(item => item.Insert);

        /// <summary>The rows the user confirmed may run (for spaces: their instances, with the chosen system).</summary>
        public void Confirm()
        {
            if (spaces == null)
                return;
            for (int i = 0; i < Items.Count; i++)
                spaces.Rows[i].Execute = Items[i].Insert;
            spaces.Confirm();
        }
    }
}
