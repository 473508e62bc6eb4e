/*
 * A modal form that lets the user pick a mechanical system by name for each of four connector
 * roles, and optionally a duct type, then writes the picks back into a shared CAhuSystems object.
 * The caller builds the form, assigns ductSeries if a duct choice is wanted, calls init, then
 * shows it. On OK the handler passes each enabled combo's text to the CAhuSystems setters and
 * stores the duct name, which selectedDuctSerie later matches back to an MEPCurveType.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public class CAhuSystemDialog
        : Form
    {
        CAhuSystems m_systems;
        private System.ComponentModel.Container components;
        private System.Windows.Forms.GroupBox m_groupSystems;
        private System.Windows.Forms.ComboBox m_comboSupply;
        private System.Windows.Forms.ComboBox m_comboOutdoor;
        private System.Windows.Forms.ComboBox m_comboExtract;
        private System.Windows.Forms.ComboBox m_comboExhaust;
        private System.Windows.Forms.Button m_buttonCancel;
        private System.Windows.Forms.Button m_buttonOK;
        private System.Windows.Forms.ComboBox m_comboDuct;
        private System.Windows.Forms.GroupBox m_groupDuct;

        List<MEPCurveType> m_ductSeries;
        string m_selectedDuctSerie;

        /// <summary>
        /// If InitializeComponent or the title or icon assignment throws, success stays false, and
        /// the finally block disposes the half-built form before the exception propagates. A null
        /// icon hides the caption icon instead of showing the default one.
        /// </summary>
        public CAhuSystemDialog( String title, Icon icon )
        {
            bool success = false;

            try
            {
                InitializeComponent();

                if ( title != null )
                {
                    Text = title;
                }

                if ( icon != null )
                {
                    Icon = icon;
                }
                else
                {
                    ShowIcon = false;
                }

                m_systems = null;
                m_ductSeries = null;
                m_selectedDuctSerie = "";

                success = true;
            }
            finally
            {
                if ( !success )
                {
                    Dispose( true );
                }
            }
        }

        /// <summary>
        /// Call this after ductSeries has been set, because the null check on the series list
        /// decides whether the duct group is filled or hidden. A role with no connectors gets a
        /// disabled, empty combo, so OK reports no selection for it.
        /// </summary>
        public void init( CAhuSystems systems )
        {
            m_systems = systems;

            if ( m_systems.supplyConnectors.Count != 0 )
            {
                fillSystemCombo( m_comboSupply, m_systems.supplySystems );
            }
            else
            {
                m_comboSupply.Enabled = false;
            }

            if ( m_systems.outdoorConnectors.Count != 0 )
            {
                fillSystemCombo( m_comboOutdoor, m_systems.outdoorSystems );
            }
            else
            {
                m_comboOutdoor.Enabled = false;
            }

            if ( m_systems.extractConnectors.Count != 0 )
            {
                fillSystemCombo( m_comboExtract, m_systems.extractSystems );
            }
            else
            {
                m_comboExtract.Enabled = false;
            }

            if ( m_systems.exhaustConnectors.Count != 0 )
            {
                fillSystemCombo( m_comboExhaust, m_systems.exhaustSystems );
            }
            else
            {
                m_comboExhaust.Enabled = false;
            }

            if ( m_ductSeries == null )
            {
                m_groupDuct.Visible = false;
                // Shrinking the height from 316 to 259 removes 57 pixels, which is the duct
                // group's 49 plus its spacing. OK and Cancel are anchored to the bottom, so they
                // move up by the same amount.
                ClientSize = new System.Drawing.Size( 416, 259 );
            }
            else
            {
                fillDuctCombo();
            }
        }

        public CAhuSystems systems
        {
            get { return m_systems; }
        }

        public List<MEPCurveType> ductSeries
        {
            set { m_ductSeries = value; }
        }

        /// <summary>
        /// Matches the name captured on OK against the assigned list and returns the first type
        /// with that Name, or null if none matches.
        /// </summary>
        public MEPCurveType selectedDuctSerie
        {
            get
            {
                foreach ( MEPCurveType serie in m_ductSeries )
                {
                    if ( serie.Name.Equals( m_selectedDuctSerie ) )
                    {
                        return serie;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The combos are Sorted, so "Undefined" is placed alphabetically among the system names.
        /// Index 0 is the alphabetically first item: with systems "Alpha" and "Beta", the initial
        /// pick is "Alpha".
        /// </summary>
        void fillSystemCombo( ComboBox combo, List<MechanicalSystem> systems )
        {
            // The placeholder goes into a disabled combo, and buttonOK_Click skips disabled
            // combos, so this text never reaches CAhuSystems.
            if ( systems.Count == 0 )
            {
                combo.Items.Add( "No valid systems found" );
                combo.SelectedIndex = 0;
                combo.Enabled = false;
                return;
            }

            // Begin update
            combo.BeginUpdate();

            // Add "Undefined"
            combo.Items.Add( "Undefined" );

            // Add selections
            foreach ( MechanicalSystem system in systems )
            {
                combo.Items.Add( system.Name );
            }

            // Select first
            combo.SelectedIndex = 0;

            // Refresh
            combo.EndUpdate();

            return;
        }

        void fillDuctCombo()
        {
            if ( m_ductSeries.Count == 0 )
            {
                m_comboDuct.Items.Add( "No duct series found" );
                m_comboDuct.SelectedIndex = 0;
                m_comboDuct.Enabled = false;
                return;
            }

            // Begin update
            m_comboDuct.BeginUpdate();

            // Add selections
            foreach ( MEPCurveType serie in m_ductSeries )
            {
                m_comboDuct.Items.Add( serie.Name );
            }

            // Select first
            m_comboDuct.SelectedIndex = 0;

            // Refresh
            m_comboDuct.EndUpdate();
        }

        /// <summary>
        /// Keeps the dialog open only when the supply text equals the outdoor text and isn't
        /// "Undefined". Cancel closes through its own DialogResult and never calls the setters.
        /// </summary>
        private void buttonOK_Click( object sender, EventArgs e )
        {
            if ( m_comboSupply.Enabled == true )
            {
                if ( !m_comboSupply.Text.Equals( "Undefined" ) && m_comboSupply.Text.Equals( m_comboOutdoor.Text ) )
                {
                    MessageBox.Show( "Same system selected for two connections", Text );
                    return;
                }
            }
            if ( m_comboSupply.Enabled )
            {
                m_systems.setSelectedSupplySystem( m_comboSupply.Text );
            }

            if ( m_comboOutdoor.Enabled )
            {
                m_systems.setSelectedOutdoorSystem( m_comboOutdoor.Text );
            }

            if ( m_comboExtract.Enabled )
            {
                m_systems.setSelectedExtractSystem( m_comboExtract.Text );
            }

            if ( m_comboExhaust.Enabled )
            {
                m_systems.setSelectedExhaustSystem( m_comboExhaust.Text );
            }

            // The null check is needed because m_comboDuct stays enabled even while its group is
            // hidden.
            if ( m_ductSeries != null && m_comboDuct.Enabled )
            {
                m_selectedDuctSerie = m_comboDuct.Text;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.m_groupSystems = new System.Windows.Forms.GroupBox();
            this.m_comboExhaust = new System.Windows.Forms.ComboBox();
            this.m_comboExtract = new System.Windows.Forms.ComboBox();
            this.m_comboOutdoor = new System.Windows.Forms.ComboBox();
            this.m_comboSupply = new System.Windows.Forms.ComboBox();
            this.m_buttonCancel = new System.Windows.Forms.Button();
            this.m_buttonOK = new System.Windows.Forms.Button();
            this.m_comboDuct = new System.Windows.Forms.ComboBox();
            this.m_groupDuct = new System.Windows.Forms.GroupBox();
            System.Windows.Forms.Label label4 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            this.m_groupSystems.SuspendLayout();
            this.m_groupDuct.SuspendLayout();
            this.SuspendLayout();
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point( 7, 155 );
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size( 165, 17 );
            label4.TabIndex = 3;
            label4.Text = "Outdoor exhaust system:";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point( 7, 110 );
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size( 103, 17 );
            label3.TabIndex = 2;
            label3.Text = "Extract system:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point( 6, 65 );
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size( 157, 17 );
            label2.TabIndex = 1;
            label2.Text = "Outdoor supply system:";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point( 6, 20 );
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size( 103, 17 );
            label1.TabIndex = 0;
            label1.Text = "Supply system:";
            // 
            // m_groupSystems
            // 
            this.m_groupSystems.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_groupSystems.Controls.Add( this.m_comboExhaust );
            this.m_groupSystems.Controls.Add( label4 );
            this.m_groupSystems.Controls.Add( this.m_comboExtract );
            this.m_groupSystems.Controls.Add( label3 );
            this.m_groupSystems.Controls.Add( this.m_comboOutdoor );
            this.m_groupSystems.Controls.Add( label2 );
            this.m_groupSystems.Controls.Add( this.m_comboSupply );
            this.m_groupSystems.Controls.Add( label1 );
            this.m_groupSystems.Location = new System.Drawing.Point( 12, 12 );
            this.m_groupSystems.Name = "m_groupSystems";
            this.m_groupSystems.Size = new System.Drawing.Size( 392, 201 );
            this.m_groupSystems.TabIndex = 0;
            this.m_groupSystems.TabStop = false;
            this.m_groupSystems.Text = "Systems";
            // 
            // m_comboExhaust
            // 
            this.m_comboExhaust.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_comboExhaust.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboExhaust.FormattingEnabled = true;
            this.m_comboExhaust.Location = new System.Drawing.Point( 7, 171 );
            this.m_comboExhaust.Name = "m_comboExhaust";
            this.m_comboExhaust.Size = new System.Drawing.Size( 379, 24 );
            this.m_comboExhaust.Sorted = true;
            this.m_comboExhaust.TabIndex = 0;
            // 
            // m_comboExtract
            // 
            this.m_comboExtract.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_comboExtract.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboExtract.FormattingEnabled = true;
            this.m_comboExtract.Location = new System.Drawing.Point( 7, 126 );
            this.m_comboExtract.Name = "m_comboExtract";
            this.m_comboExtract.Size = new System.Drawing.Size( 379, 24 );
            this.m_comboExtract.Sorted = true;
            this.m_comboExtract.TabIndex = 0;
            // 
            // m_comboOutdoor
            // 
            this.m_comboOutdoor.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_comboOutdoor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboOutdoor.FormattingEnabled = true;
            this.m_comboOutdoor.Location = new System.Drawing.Point( 7, 81 );
            this.m_comboOutdoor.Name = "m_comboOutdoor";
            this.m_comboOutdoor.Size = new System.Drawing.Size( 379, 24 );
            this.m_comboOutdoor.Sorted = true;
            this.m_comboOutdoor.TabIndex = 0;
            // 
            // m_comboSupply
            // 
            this.m_comboSupply.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_comboSupply.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboSupply.FormattingEnabled = true;
            this.m_comboSupply.Location = new System.Drawing.Point( 7, 36 );
            this.m_comboSupply.Name = "m_comboSupply";
            this.m_comboSupply.Size = new System.Drawing.Size( 379, 24 );
            this.m_comboSupply.Sorted = true;
            this.m_comboSupply.TabIndex = 0;
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point( 329, 281 );
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size( 75, 23 );
            this.m_buttonCancel.TabIndex = 2;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_buttonOK.Location = new System.Drawing.Point( 248, 280 );
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size( 75, 23 );
            this.m_buttonOK.TabIndex = 3;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            this.m_buttonOK.Click += new System.EventHandler( this.buttonOK_Click );
            // 
            // m_comboDuct
            // 
            this.m_comboDuct.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_comboDuct.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboDuct.FormattingEnabled = true;
            this.m_comboDuct.Location = new System.Drawing.Point( 7, 20 );
            this.m_comboDuct.Name = "m_comboDuct";
            this.m_comboDuct.Size = new System.Drawing.Size( 379, 24 );
            this.m_comboDuct.Sorted = true;
            this.m_comboDuct.TabIndex = 0;
            // 
            // m_groupDuct
            // 
            this.m_groupDuct.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.m_groupDuct.Controls.Add( this.m_comboDuct );
            this.m_groupDuct.Location = new System.Drawing.Point( 12, 219 );
            this.m_groupDuct.Name = "m_groupDuct";
            this.m_groupDuct.Size = new System.Drawing.Size( 392, 49 );
            this.m_groupDuct.TabIndex = 2;
            this.m_groupDuct.TabStop = false;
            this.m_groupDuct.Text = "Duct series";
            // 
            // CAhuSystemDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size( 416, 316 );
            this.Controls.Add( this.m_groupDuct );
            this.Controls.Add( this.m_buttonOK );
            this.Controls.Add( this.m_buttonCancel );
            this.Controls.Add( this.m_groupSystems );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "CAhuSystemDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select systems";
            this.m_groupSystems.ResumeLayout( false );
            this.m_groupSystems.PerformLayout();
            this.m_groupDuct.ResumeLayout( false );
            this.ResumeLayout( false );

        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
    }
}
