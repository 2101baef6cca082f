/*
 * Presents a small Windows Forms dialog for choosing one of three ArcGIS Desktop license levels
 * and storing the choice through RuntimeHelper. On load, the stored level is read and mapped onto
 * the radio buttons. OK writes the checked button's text back and closes the form, while Storno
 * closes it without writing. Reading and writing share the strings "Basic", "Standard" and
 * "Advanced", so SetLicenseValue and LicenseString must stay in step.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

using RALRARIX.ISKNLib;

namespace RALRARIX.ISKNStudio.Administrator
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components;
		private System.Windows.Forms.GroupBox LicenseGroupBox;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button StornoButton;
		private System.Windows.Forms.RadioButton rbtnLicenseBasic;
		private System.Windows.Forms.RadioButton rbtnLicenseStandard;
		private System.Windows.Forms.RadioButton rbtnLicenseAdvanced;

		#region Form management
		public MainForm()
		{
			InitializeComponent();
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.LicenseGroupBox = new System.Windows.Forms.GroupBox();
			this.rbtnLicenseAdvanced = new System.Windows.Forms.RadioButton();
			this.rbtnLicenseStandard = new System.Windows.Forms.RadioButton();
			this.rbtnLicenseBasic = new System.Windows.Forms.RadioButton();
			this.OKButton = new System.Windows.Forms.Button();
			this.StornoButton = new System.Windows.Forms.Button();
			this.LicenseGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// LicenseGroupBox
			// 
			this.LicenseGroupBox.Controls.Add(this.rbtnLicenseAdvanced);
			this.LicenseGroupBox.Controls.Add(this.rbtnLicenseStandard);
			this.LicenseGroupBox.Controls.Add(this.rbtnLicenseBasic);
			this.LicenseGroupBox.Location = new System.Drawing.Point(12, 12);
			this.LicenseGroupBox.Name = "LicenseGroupBox";
			this.LicenseGroupBox.Size = new System.Drawing.Size(215, 104);
			this.LicenseGroupBox.TabIndex = 0;
			this.LicenseGroupBox.TabStop = false;
			this.LicenseGroupBox.Text = "Zvolte úroveň licence";
			// 
			// rbtnLicenseAdvanced
			// 
			this.rbtnLicenseAdvanced.Location = new System.Drawing.Point(13, 74);
			this.rbtnLicenseAdvanced.Name = "rbtnLicenseAdvanced";
			this.rbtnLicenseAdvanced.Size = new System.Drawing.Size(173, 21);
			this.rbtnLicenseAdvanced.TabIndex = 2;
			this.rbtnLicenseAdvanced.TabStop = true;
			this.rbtnLicenseAdvanced.Text = "ArcGIS Desktop Advanced";
			// 
			// rbtnLicenseStandard
			// 
			this.rbtnLicenseStandard.Location = new System.Drawing.Point(13, 47);
			this.rbtnLicenseStandard.Name = "rbtnLicenseStandard";
			this.rbtnLicenseStandard.Size = new System.Drawing.Size(173, 21);
			this.rbtnLicenseStandard.TabIndex = 1;
			this.rbtnLicenseStandard.TabStop = true;
			this.rbtnLicenseStandard.Text = "ArcGIS Desktop Standard";
			// 
			// rbtnLicenseBasic
			// 
			this.rbtnLicenseBasic.Checked = true;
			this.rbtnLicenseBasic.Location = new System.Drawing.Point(13, 21);
			this.rbtnLicenseBasic.Name = "rbtnLicenseBasic";
			this.rbtnLicenseBasic.Size = new System.Drawing.Size(160, 21);
			this.rbtnLicenseBasic.TabIndex = 0;
			this.rbtnLicenseBasic.TabStop = true;
			this.rbtnLicenseBasic.Text = "ArcGIS Desktop Basic";
			// 
			// OKButton
			// 
			this.OKButton.Location = new System.Drawing.Point(248, 30);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(83, 26);
			this.OKButton.TabIndex = 3;
			this.OKButton.Text = "OK";
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// StornoButton
			// 
			this.StornoButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.StornoButton.Location = new System.Drawing.Point(248, 62);
			this.StornoButton.Name = "StornoButton";
			this.StornoButton.Size = new System.Drawing.Size(83, 26);
			this.StornoButton.TabIndex = 4;
			this.StornoButton.Text = "Storno";
			this.StornoButton.Click += new System.EventHandler(this.StornoButton_Click);
			// 
			// MainForm
			//
			this.AcceptButton = this.OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.StornoButton;
			this.ClientSize = new System.Drawing.Size(346, 129);
			this.Controls.Add(this.StornoButton);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.LicenseGroupBox);
			this.Name = "MainForm";
			this.Text = "ISKN Studio Administrator";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.LicenseGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}
		#endregion
		#region Private members
		/// <summary>
		/// Nastavi prepinac podle textu licence
		/// </summary>
		/// <param name="LicenseValue">Text licence</param>
		protected void SetLicenseValue(string LicenseValue)
		{
			// A null or unrecognized value matches no branch and leaves the current selection
			// unchanged, which is Basic as set in InitializeComponent.
			if (LicenseValue == "Basic") { rbtnLicenseBasic.Checked = true; }
			else if (LicenseValue == "Standard") { rbtnLicenseStandard.Checked = true; }
			else if (LicenseValue == "Advanced") { rbtnLicenseAdvanced.Checked = true; }
		}
		/// <summary>
		/// Vrati text s licenci
		/// </summary>
		/// <returns>string</returns>
		public string LicenseString
		{
			get
			{
				// The final else returns "Advanced" whenever neither of the other two buttons is
				// checked.
				if (rbtnLicenseBasic.Checked) { return "Basic"; }
				else if (rbtnLicenseStandard.Checked) { return "Standard"; }
				else { return "Advanced"; }
			}
		}
		#endregion
		#region Read/Save
		/// <summary>
		/// Ulozi uroven licence
		/// </summary>
		private void Save()
		{
			RuntimeHelper.WriteLicenseLevel(LicenseString);
		}
		/// <summary>
		/// Nacte uroven licence
		/// </summary>
		private void Read()
		{
			SetLicenseValue(RuntimeHelper.ReadLicenseLevel());
		}
		#endregion
		#region Form events
		/// <summary>
		/// Button OK click
		/// </summary>
		/// <param name="sender">Objekt s udalost (button)</param>
		/// <param name="e">Argumnety udalosti</param>
		private void OKButton_Click(object sender, EventArgs e)
		{
			try
			{
				Save();

				// The form closes only after Save returns. If it throws, the form stays open and
				// the error is shown.
				this.Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// Button Storno click
		/// </summary>
		/// <param name="sender">Objekt s udalost (button)</param>
		/// <param name="e">Argumnety udalosti</param>
		private void StornoButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		/// <summary>
		/// Udalost pri nahrani formulare
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			try
			{
				// Any failure while reading is swallowed, so the dialog opens with the default
				// Basic selection.
				Read();
			}
			catch (Exception)
			{
			}
		}
		#endregion
	}
}
