/*
 * Modal Windows Forms dialog that collects two inputs before an import: a zip file picked through
 * a file dialog and a level chosen from a list. The caller passes level ids with display names,
 * shows the dialog, and after an OK result reads m_zipFilePath and m_selectedLevelId. OK stays
 * disabled until a file has been picked, so an OK result always comes with a path.
 */
namespace Welvidor.Braritec
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Windows;
	using System.Windows.Forms;

	using Autodesk.Revit.DB;
	using Autodesk.Revit.ApplicationServices;

	using Welvidor.RevitCommonUtils;

	#region Class CBraritecDlg

	public class CBraritecDlg : System.Windows.Forms.Form
	{
		#region Public variables
		/// <summary>
		/// Set only when the file dialog returns OK; null until then.
		/// </summary>
		public string m_zipFilePath;
		/// <summary>
		/// Key of the selected level's dictionary entry, written when OK is clicked.
		/// </summary>
		public int m_selectedLevelId;
		#endregion

		#region Private variables

		private System.Windows.Forms.Button m_buttonOK;
		private System.Windows.Forms.Button m_buttonCancel;
		private System.Windows.Forms.ListBox listBoxLevels;
		private System.Windows.Forms.Label labelLevel;
		private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.Button m_buttonSelectFile;
		private System.Windows.Forms.TextBox textBoxFilePath;
		private System.Windows.Forms.Label labelSeparator;
		private System.ComponentModel.Container components;
		#endregion

		#region Constructor
		public CBraritecDlg(Dictionary<int, string> levels)
		{
			// If any setup step throws, for example an empty level dictionary in addLevels, the
			// partly built form is disposed before the exception is rethrown to the caller.
			try
			{
				InitializeComponent();
				Text = "Braritec BelviLix Cloud Plugin for Revit" + " " + "2026.6.1";
				initialize();
				addLevels(levels);
			}
			catch
			{
				Dispose(true);
				throw;
			}
		}
		#endregion

		#region Protected methods

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Private methods

		private void m_buttonOK_Click(object sender, System.EventArgs e)
		{
			// SelectedValue is the key of the bound KeyValuePair because ValueMember is "key";
			// with the entry {311, "Level 1"} selected this stores 311.
			m_selectedLevelId = Convert.ToInt32(listBoxLevels.SelectedValue);
			DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		private void m_buttonSelectFile_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog fileDlg = new OpenFileDialog();
			String fileInitialPath = "c:\\";
			// The C drive root stays the starting folder unless the per-user registry value names
			// a folder that still exists.
			StaticUtils.readStringFromRegistry("HKEY_CURRENT_USER\\Software\\Braritec\\Braritec Revit plugin\\General\\Settings", "ProjectFilePath", ref fileInitialPath);
			if (!Directory.Exists(fileInitialPath))
				fileInitialPath = "c:\\";

			fileDlg.InitialDirectory = fileInitialPath;
			fileDlg.Filter = "zip-file (*.zip)|*.zip";
			fileDlg.RestoreDirectory = true;
			if (fileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string fileName = fileDlg.FileName;
				m_zipFilePath = fileName;
				textBoxFilePath.Text = fileName;
				textBoxFilePath.Visible = true;
				// Focusing the read-only box and sending End scrolls it to the end of a long path
				// so the file name stays visible; focus then returns to the level list.
				textBoxFilePath.Focus();
				SendKeys.SendWait("{END}");
				listBoxLevels.Focus();
				m_buttonOK.Enabled = true;
			}
		}
		#endregion

		#region Private methods

		private void addLevels(Dictionary<int, string> levels)
		{
			// Wrapping the dictionary in a BindingSource lets the list show each value and return
			// its key; SelectedIndex 0 preselects the first level.
			listBoxLevels.DataSource = new BindingSource(levels, null);
			listBoxLevels.DisplayMember = "value";
			listBoxLevels.ValueMember = "key";
			listBoxLevels.SelectedIndex = 0;
		}

		private void initialize()
		{
			textBoxFilePath.Visible = false;
			m_buttonOK.Enabled = false;
			// Items is cleared here, before addLevels sets DataSource, because the items
			// collection cannot be changed once the list is data-bound.
			listBoxLevels.Items.Clear();
		}

		private void InitializeComponent()
		{
			this.m_buttonOK = new System.Windows.Forms.Button();
			this.m_buttonCancel = new System.Windows.Forms.Button();
			this.listBoxLevels = new System.Windows.Forms.ListBox();
			this.labelLevel = new System.Windows.Forms.Label();
			this.labelInfo = new System.Windows.Forms.Label();
			this.m_buttonSelectFile = new System.Windows.Forms.Button();
			this.labelSeparator = new System.Windows.Forms.Label();
			this.textBoxFilePath = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// m_buttonOK
			// 
			this.m_buttonOK.Location = new System.Drawing.Point(233, 237);
			this.m_buttonOK.Name = "m_buttonOK";
			this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
			this.m_buttonOK.TabIndex = 2;
			this.m_buttonOK.Text = "OK";
			this.m_buttonOK.UseVisualStyleBackColor = true;
			this.m_buttonOK.Click += new System.EventHandler(this.m_buttonOK_Click);
			// 
			// m_buttonCancel
			// 
			this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_buttonCancel.Location = new System.Drawing.Point(311, 237);
			this.m_buttonCancel.Name = "m_buttonCancel";
			this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.m_buttonCancel.TabIndex = 3;
			this.m_buttonCancel.Text = "Cancel";
			this.m_buttonCancel.UseVisualStyleBackColor = true;
			// 
			// listBoxLevels
			// 
			this.listBoxLevels.FormattingEnabled = true;
			this.listBoxLevels.Location = new System.Drawing.Point(12, 102);
			this.listBoxLevels.Name = "listBoxLevels";
			this.listBoxLevels.Size = new System.Drawing.Size(374, 121);
			this.listBoxLevels.TabIndex = 1;
			// 
			// labelLevel
			// 
			this.labelLevel.AutoSize = true;
			this.labelLevel.Location = new System.Drawing.Point(12, 84);
			this.labelLevel.Name = "labelLevel";
			this.labelLevel.Size = new System.Drawing.Size(62, 13);
			this.labelLevel.TabIndex = 8;
			this.labelLevel.Text = "Select level";
			// 
			// labelInfo
			// 
			this.labelInfo.AutoSize = true;
			this.labelInfo.Location = new System.Drawing.Point(12, 17);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(142, 13);
			this.labelInfo.TabIndex = 10;
			this.labelInfo.Text = "Select Braritec project file (zip)";
			// 
			// m_buttonSelectFile
			// 
			this.m_buttonSelectFile.Location = new System.Drawing.Point(311, 12);
			this.m_buttonSelectFile.Name = "m_buttonSelectFile";
			this.m_buttonSelectFile.Size = new System.Drawing.Size(75, 23);
			this.m_buttonSelectFile.TabIndex = 0;
			this.m_buttonSelectFile.Text = "Select";
			this.m_buttonSelectFile.UseVisualStyleBackColor = true;
			this.m_buttonSelectFile.Click += new System.EventHandler(this.m_buttonSelectFile_Click);
			// 
			// labelSeparator
			// 
			this.labelSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labelSeparator.Location = new System.Drawing.Point(12, 69);
			this.labelSeparator.Name = "labelSeparator";
			this.labelSeparator.Size = new System.Drawing.Size(374, 2);
			this.labelSeparator.TabIndex = 14;
			this.labelSeparator.Text = "label1";
			// 
			// textBoxFilePath
			// 
			this.textBoxFilePath.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxFilePath.Location = new System.Drawing.Point(15, 41);
			this.textBoxFilePath.Name = "textBoxFilePath";
			this.textBoxFilePath.ReadOnly = true;
			this.textBoxFilePath.Size = new System.Drawing.Size(374, 13);
			this.textBoxFilePath.TabIndex = 15;
			this.textBoxFilePath.TabStop = false;
			this.textBoxFilePath.Text = "#file path";
			// 
			// CBraritecDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_buttonCancel;
			this.ClientSize = new System.Drawing.Size(398, 273);
			this.Controls.Add(this.textBoxFilePath);
			this.Controls.Add(this.labelSeparator);
			this.Controls.Add(this.labelInfo);
			this.Controls.Add(this.m_buttonSelectFile);
			this.Controls.Add(this.labelLevel);
			this.Controls.Add(this.listBoxLevels);
			this.Controls.Add(this.m_buttonCancel);
			this.Controls.Add(this.m_buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CBraritecDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "CBraritecDlg";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
	#endregion
}
