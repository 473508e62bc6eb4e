/*
 * Turns a space project's product instances into rows the user confirms, then writes the choices
 * back onto those same instances. The constructor builds one row per instance, space by space,
 * finds a product code for each, and picks the starting ventilation system. Confirm copies each
 * row's Execute flag into its instance and fills in a missing system id, so it changes the
 * project's own instances.
 */
using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// The configurator's answer as rows (space, product, variant, operation) that the user confirms one by
    /// one, with the ventilation system the new products serve.
    /// </summary>
    public class InsertProductsViewModel
    {
        /// <summary>
        /// One product instance of its space; Execute starts true, so every row runs unless the
        /// user clears it.
        /// </summary>
        public class Row
        {
            public Space Space { get; set; }
            public ProductInstance Instance { get; set; }
            public string SpaceName => Space.Name;
            public string ProductCode { get; set; }
            public string Operation => Instance.Operation.ToString();
            public bool Execute { get; set; } = true;
        }

        public InsertProductsViewModel(SpaceProject project, List<BelviLixProjectSystem> ventilationSystems, List<BelviLixProjectSystem> pipingSystems,
            InsertProductsViewConfig config, List<BelviLixProjectSystem> selectedSystems, PlatformSettings settings, bool viewOnly)
        {
            this.project = project;
            Config = config ?? new InsertProductsViewConfig();
            ViewOnly = viewOnly;
            VentilationSystems = ventilationSystems ?? new List<BelviLixProjectSystem>();
            PipingSystems = pipingSystems ?? new List<BelviLixProjectSystem>();
            // Starts on the first ventilation system whose ID matches any selected system; null
            // when none matches or selectedSystems is null.
            SelectedVentilationSystem = VentilationSystems.FirstOrDefault(s => selectedSystems?.Any(selected => selected.ID == s.ID) == true);

            // Delete instances get no row when ShowProductsToDelete is false; Confirm still lets
            // them run.
            foreach (Space space in project.SpaceList)
                foreach (ProductInstance instance in space.ProductInstances.Where(i => Config.ShowProductsToDelete || i.Operation != ProductInstance.OperationType.Delete))
                {
                    // The code comes from the first variant of any air device with the instance's
                    // VariantId; without one, the VariantId itself is shown.
                    var variant = project.AirDevices.SelectMany(d => d.Variants).FirstOrDefault(v => v?.ID == instance.VariantId);
                    Rows.Add(new Row { Space = space, Instance = instance, ProductCode = variant?.ProductCodeAll ?? instance.VariantId });
                }
        }

        private readonly SpaceProject project;

        public InsertProductsViewConfig Config { get; }
        public bool ViewOnly { get; }
        public List<Row> Rows { get; } = new List<Row>();
        public List<BelviLixProjectSystem> VentilationSystems { get; }
        public List<BelviLixProjectSystem> PipingSystems { get; }
        public BelviLixProjectSystem SelectedVentilationSystem { get; set; }

        /// <summary>
        /// The confirmed rows may run; new products without a system get the chosen ventilation system.
        /// Hidden deletes run as the configurator asked.
        /// </summary>
        public void Confirm()
        {
            // Instances without a row, the hidden deletes, are matched by reference and always
            // allowed to run.
            foreach (ProductInstance hidden in project.SpaceList.SelectMany(s => s.ProductInstances).Where(i => Rows.All(r => r.Instance != i)))
                hidden.CanExecuteOperation = true;
            foreach (Row row in Rows)
            {
                row.Instance.CanExecuteOperation = row.Execute;
                // Example: a checked insert row with an empty SystemId gets the chosen system's
                // ID; a row that already has a SystemId, a delete row or an unchecked row keeps
                // its SystemId.
                if (row.Execute && SelectedVentilationSystem != null && string.IsNullOrEmpty(row.Instance.SystemId) && row.Instance.Operation != ProductInstance.OperationType.Delete)
                    row.Instance.SystemId = SelectedVentilationSystem.ID;
            }
        }
    }
}
