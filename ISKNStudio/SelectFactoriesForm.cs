/*
 * Lets the user pick which sub-factories of a TFeaturesFactory take part in vectorization. On Load
 * the list is filled with one entry per factory, showing the name of its DestTable, and every
 * entry is checked. Closing with OK copies the checked entries into the factory's
 * WorkingFactories, and an empty selection is rejected. List position i always corresponds to
 * Factory(i).
 */
using RALRARIX.ISKNLib.Geodatabase;
using RALRARIX.ISKNDataLib;

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RALRARIX.ISKNStudio
{
	public class SelectFactoriesForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.GroupBox SelectGroupBox;
		private System.Windows.Forms.Button StornoButton;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.CheckedListBox FactoriesListBox;
		private System.Windows.Forms.Button UncheckAllButton;
		private System.Windows.Forms.Button CheckAllButton;

		/// <summary>
		/// The dialog changes this object's WorkingFactories directly rather than returning a
		/// selection.
		/// </summary>
		protected TFeaturesFactory _Factory;

		public SelectFactoriesForm(TFeaturesFactory AFactory)
		{
			_Factory = AFactory;
			// Required for Windows Form Designer support
			InitializeComponent();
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
			this.SelectGroupBox = new System.Windows.Forms.GroupBox();
			this.FactoriesListBox = new System.Windows.Forms.CheckedListBox();
			this.StornoButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.CheckAllButton = new System.Windows.Forms.Button();
			this.UncheckAllButton = new System.Windows.Forms.Button();
			this.SelectGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// SelectGroupBox
			// 
			this.SelectGroupBox.Controls.Add(this.FactoriesListBox);
			this.SelectGroupBox.Location = new System.Drawing.Point(8, 0);
			this.SelectGroupBox.Name = "SelectGroupBox";
			this.SelectGroupBox.Size = new System.Drawing.Size(292, 208);
			this.SelectGroupBox.TabIndex = 0;
			this.SelectGroupBox.TabStop = false;
			this.SelectGroupBox.Text = "Tabulky";
			// 
			// FactoriesListBox
			// 
			this.FactoriesListBox.Location = new System.Drawing.Point(12, 20);
			this.FactoriesListBox.Name = "FactoriesListBox";
			this.FactoriesListBox.Size = new System.Drawing.Size(264, 174);
			this.FactoriesListBox.TabIndex = 0;
			// 
			// StornoButton
			// 
			this.StornoButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.StornoButton.Location = new System.Drawing.Point(156, 260);
			this.StornoButton.Name = "StornoButton";
			this.StornoButton.Size = new System.Drawing.Size(96, 32);
			this.StornoButton.TabIndex = 3;
			this.StornoButton.Text = "Storno";
			// 
			// OKButton
			// 
			this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKButton.Location = new System.Drawing.Point(52, 260);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(96, 32);
			this.OKButton.TabIndex = 4;
			this.OKButton.Text = "OK";
			// 
			// CheckAllButton
			// 
			this.CheckAllButton.Location = new System.Drawing.Point(52, 216);
			this.CheckAllButton.Name = "CheckAllButton";
			this.CheckAllButton.Size = new System.Drawing.Size(96, 32);
			this.CheckAllButton.TabIndex = 5;
			this.CheckAllButton.Text = "Vybrat vše";
			this.CheckAllButton.Click += new System.EventHandler(this.CheckAllButton_Click);
			// 
			// UncheckAllButton
			// 
			this.UncheckAllButton.Location = new System.Drawing.Point(156, 216);
			this.UncheckAllButton.Name = "UncheckAllButton";
			this.UncheckAllButton.Size = new System.Drawing.Size(96, 32);
			this.UncheckAllButton.TabIndex = 6;
			this.UncheckAllButton.Text = "Nevybrat nic";
			this.UncheckAllButton.Click += new System.EventHandler(this.CheckAllButton_Click);
			// 
			// SelectFactoriesForm
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.StornoButton;
			this.ClientSize = new System.Drawing.Size(306, 302);
			this.Controls.Add(this.UncheckAllButton);
			this.Controls.Add(this.CheckAllButton);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.StornoButton);
			this.Controls.Add(this.SelectGroupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectFactoriesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Vyberte třídy prvků pro vektorizaci";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SelectFactoriesForm_Closing);
			this.Load += new System.EventHandler(this.SelectFactoriesForm_Load);
			this.SelectGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The DestTable cast to BaseTable throws for any other type. The list order must match the
		/// factory indices, because FillWorkingFactories maps checked positions back through
		/// Factory(i).
		/// </summary>
		protected void FillFactoriesList()
		{
			FactoriesListBox.Items.Clear();
			for (int i = 0; i < _Factory.Factories.Count; i++)
				FactoriesListBox.Items.Add(((BaseTable)_Factory.Factory(i).DestTable).Name);
		}

		/// <summary>
		/// Clearing first stops a repeated OK attempt from adding factories twice. For example,
		/// with positions 0 and 2 checked, the list becomes Factory(0), Factory(2).
		/// </summary>
		protected void FillWorkingFactories()
		{
			_Factory.WorkingFactories.Clear();
			for (int i = 0; i < FactoriesListBox.Items.Count; i++)
				if (FactoriesListBox.GetItemChecked(i)) _Factory.WorkingFactories.Add(_Factory.Factory(i));
		}

		protected void CheckAllItems(bool Checked)
		{
			for (int i = 0; i < FactoriesListBox.Items.Count; i++) FactoriesListBox.SetItemChecked(i, Checked);
		}

		private void SelectFactoriesForm_Load(object sender, System.EventArgs e)
		{
			FillFactoriesList();
			CheckAllItems(true);
		}

		/// <summary>
		/// WorkingFactories is rebuilt before the emptiness check, so a rejected OK leaves it
		/// empty. A Storno close leaves its earlier contents as they were.
		/// </summary>
		private void SelectFactoriesForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				FillWorkingFactories();

				if (_Factory.WorkingFactories.Count == 0)
				{
					MessageBox.Show(@"Není vybrána žádná třída pro vektorizaci.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Shared by both bulk buttons: true when the sender is CheckAllButton, otherwise false,
		/// which unchecks all entries.
		/// </summary>
		private void CheckAllButton_Click(object sender, System.EventArgs e)
		{
			CheckAllItems(sender == CheckAllButton);
		}
	}
}
