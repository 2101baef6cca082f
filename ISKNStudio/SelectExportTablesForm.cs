/*
 * Shows a modal dialog for choosing which tables to import. The constructor loads the given table
 * objects into a checked list, and Load then checks all of them. The two bulk buttons check or
 * uncheck everything. Closing with OK while nothing is checked shows an error and keeps the dialog
 * open. The caller reads the chosen tables from Tables after the dialog returns.
 */
using RALRARIX.ISKNLib;
using RALRARIX.ISKNDataLib;

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace RALRARIX.ISKNStudio
{
	public class SelectExportTablesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button UncheckAllButton;
		private System.Windows.Forms.Button CheckAllButton;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button StornoButton;
		private System.Windows.Forms.GroupBox SelectGroupBox;
		private System.Windows.Forms.CheckedListBox TablesListBox;
		private System.Windows.Forms.Label InfoLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// SetForm must run after InitializeComponent, because the list box does not exist before
		/// then.
		/// </summary>
		public SelectExportTablesForm(ArrayList bTables)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			SetForm(bTables);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.UncheckAllButton = new System.Windows.Forms.Button();
			this.CheckAllButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.StornoButton = new System.Windows.Forms.Button();
			this.SelectGroupBox = new System.Windows.Forms.GroupBox();
			this.TablesListBox = new System.Windows.Forms.CheckedListBox();
			this.InfoLabel = new System.Windows.Forms.Label();
			this.SelectGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// UncheckAllButton
			// 
			this.UncheckAllButton.Location = new System.Drawing.Point(119, 259);
			this.UncheckAllButton.Name = "UncheckAllButton";
			this.UncheckAllButton.Size = new System.Drawing.Size(80, 28);
			this.UncheckAllButton.TabIndex = 11;
			this.UncheckAllButton.Text = "Nevybrat nic";
			this.UncheckAllButton.Click += new System.EventHandler(this.CheckAllButton_Click);
			// 
			// CheckAllButton
			// 
			this.CheckAllButton.Location = new System.Drawing.Point(32, 259);
			this.CheckAllButton.Name = "CheckAllButton";
			this.CheckAllButton.Size = new System.Drawing.Size(80, 28);
			this.CheckAllButton.TabIndex = 10;
			this.CheckAllButton.Text = "Vybrat vše";
			this.CheckAllButton.Click += new System.EventHandler(this.CheckAllButton_Click);
			// 
			// OKButton
			// 
			this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKButton.Location = new System.Drawing.Point(32, 294);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(80, 28);
			this.OKButton.TabIndex = 9;
			this.OKButton.Text = "OK";
			// 
			// StornoButton
			// 
			this.StornoButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.StornoButton.Location = new System.Drawing.Point(119, 294);
			this.StornoButton.Name = "StornoButton";
			this.StornoButton.Size = new System.Drawing.Size(80, 28);
			this.StornoButton.TabIndex = 8;
			this.StornoButton.Text = "Storno";
			// 
			// SelectGroupBox
			// 
			this.SelectGroupBox.Controls.Add(this.TablesListBox);
			this.SelectGroupBox.Location = new System.Drawing.Point(7, 43);
			this.SelectGroupBox.Name = "SelectGroupBox";
			this.SelectGroupBox.Size = new System.Drawing.Size(232, 210);
			this.SelectGroupBox.TabIndex = 7;
			this.SelectGroupBox.TabStop = false;
			this.SelectGroupBox.Text = "Tabulky";
			// 
			// TablesListBox
			// 
			this.TablesListBox.Location = new System.Drawing.Point(10, 17);
			this.TablesListBox.Name = "TablesListBox";
			this.TablesListBox.Size = new System.Drawing.Size(210, 184);
			this.TablesListBox.TabIndex = 0;
			// 
			// InfoLabel
			// 
			this.InfoLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.InfoLabel.Location = new System.Drawing.Point(4, 9);
			this.InfoLabel.Name = "InfoLabel";
			this.InfoLabel.Size = new System.Drawing.Size(235, 31);
			this.InfoLabel.TabIndex = 12;
			this.InfoLabel.Text = "Upozornění: Soubor .vfk nemusí obsahovat všechny níže uvedené tabulky.";
			// 
			// SelectExportTablesForm
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.StornoButton;
			this.ClientSize = new System.Drawing.Size(243, 330);
			this.Controls.Add(this.InfoLabel);
			this.Controls.Add(this.UncheckAllButton);
			this.Controls.Add(this.CheckAllButton);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.StornoButton);
			this.Controls.Add(this.SelectGroupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectExportTablesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Vyberte tabulky pro import";
			this.Load += new System.EventHandler(this.SelectExportTablesForm_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SelectExportTablesForm_Closing);
			this.SelectGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Items are added as the objects themselves, so the list shows their ToString text;
		/// passing a null list throws.
		/// </summary>
		protected void SetForm(ArrayList aTables)
		{
			TablesListBox.Items.Clear();
			for (int i = 0; i < aTables.Count; i++) TablesListBox.Items.Add(aTables[i]);
		}

		protected void CheckAllItems(bool Checked)
		{
			for (int i = 0; i < TablesListBox.Items.Count; i++) TablesListBox.SetItemChecked(i, Checked);
		}

		private void SelectExportTablesForm_Load(object sender, System.EventArgs e)
		{
			CheckAllItems(true);
		}

		/// <summary>
		/// Setting e.Cancel keeps the dialog open; closing with Storno or Escape skips the check.
		/// </summary>
		private void SelectExportTablesForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if ((DialogResult == DialogResult.OK) && (TablesListBox.CheckedItems.Count == 0))
			{
				MessageBox.Show(@"Není vybrána žádná tabulka pro import.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Both bulk buttons share this handler. Comparing sender with CheckAllButton gives true
		/// for "Vybrat vše" and false for "Nevybrat nic".
		/// </summary>
		private void CheckAllButton_Click(object sender, System.EventArgs e)
		{
			CheckAllItems(sender == CheckAllButton);
		}

		/// <summary>
		/// List vybraných tabulek
		/// </summary>
		public ArrayList Tables
		{
			// Returns null rather than an empty list when nothing is checked, so callers must test
			// for null. For example, checking the 2nd and 4th of 5 tables gives a two-item list in
			// list order.
			get
			{
				if (TablesListBox.CheckedItems.Count == 0) return null;

				ArrayList a = new ArrayList();

				for (int i = 0; i < TablesListBox.CheckedItems.Count; i++) a.Add(TablesListBox.CheckedItems[i]);

				return a;
			}
		}
	}
}
