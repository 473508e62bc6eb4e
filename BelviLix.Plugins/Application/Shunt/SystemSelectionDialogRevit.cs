/*
 * A Windows Forms dialog built entirely in code: two fixed drop-down lists hold the supply and
 * return systems, and after this type's ShowDialog returns true the caller reads the chosen ids
 * from SupplySystemId and ReturnSystemId.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Application.Shunt
{
    /// <summary>
    /// Asks for the primary circuit of a shunt: one supply and one return system of the project. OK is taken
    /// only with both chosen; the first system of each list is offered.
    /// </summary>
    public class SystemSelectionDialogRevit : Form
    {
        /// <summary>
        /// DropDownList style stops typed entries, so SelectedItem is either a listed system or
        /// null.
        /// </summary>
        private readonly ComboBox comboSupply = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 15), Width = 240 };
        private readonly ComboBox comboReturn = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 50), Width = 240 };

        public SystemSelectionDialogRevit(string caption, List<BelviLixProjectSystem> supplySystems, List<BelviLixProjectSystem> returnSystems)
        {
            Text = string.IsNullOrEmpty(caption) ? "Primary systems" : caption + " - Primary systems";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = ShowIcon = false;
            ClientSize = new Size(380, 125);

            // A button's DialogResult closes the form with that result when clicked, so no click
            // handlers are needed.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(200, 88) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(285, 88) };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Supply system", Location = new Point(12, 18), AutoSize = true }, comboSupply,
                new Label { Text = "Return system", Location = new Point(12, 53), AutoSize = true }, comboReturn,
                ok, cancel
            });
            // Enter presses OK and Escape presses Cancel.
            AcceptButton = ok;
            CancelButton = cancel;

            // A null list counts as empty, which leaves that box with no selection, so its id
            // stays null.
            comboSupply.Items.AddRange((supplySystems ?? new List<BelviLixProjectSystem>()).Cast<object>().ToArray());
            comboReturn.Items.AddRange((returnSystems ?? new List<BelviLixProjectSystem>()).Cast<object>().ToArray());
            if (comboSupply.Items.Count > 0) comboSupply.SelectedIndex = 0;
            if (comboReturn.Items.Count > 0) comboReturn.SelectedIndex = 0;
        }

        /// <summary>
        /// Null when nothing is selected; each item shows whatever the system's ToString gives.
        /// </summary>
        public string SupplySystemId => (comboSupply.SelectedItem as BelviLixProjectSystem)?.ID;

        public string ReturnSystemId => (comboReturn.SelectedItem as BelviLixProjectSystem)?.ID;

        /// <summary>True when the user chose OK with a supply and a return system.</summary>
        public new bool? ShowDialog()
        {
            // Hides Form.ShowDialog, so only calls made through this type get the bool; it is
            // never null. For example, OK with an empty return list gives false.
            return base.ShowDialog() == DialogResult.OK && SupplySystemId != null && ReturnSystemId != null;
        }
    }
}
