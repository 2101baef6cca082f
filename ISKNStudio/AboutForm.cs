using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using RALRARIX.ISKNLib;

namespace RALRARIX.ISKNStudio
{
	/// <summary>
	/// Summary description for AboutForm.
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Label lblAppConfigName;

		public AboutForm(ISKNAppConfiguration config)
		{
			InitializeComponent();

			String sName = "";
			// A configuration value that is not listed here leaves sName empty, so the edition
			// label ends up blank.
			switch(config)
			{
				case ISKNAppConfiguration.v10_Free : sName = "Zdarma dostupná verze"; break;
				case ISKNAppConfiguration.v10_Full : sName = "Plná verze"; break;
				case ISKNAppConfiguration.v10_Plans : sName = "Plná verze s podporou geometrických plánů"; break;
			}

			lblAppConfigName.Text = sName;

			lblCopyright.Text = "Copyright © RALRARIX PRAHA " + DateTime.Now.Year.ToString();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.OKButton = new System.Windows.Forms.Button();
            this.lblName = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblCopyright = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblAppConfigName = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // OKButton
            // 
            this.OKButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.OKButton.Location = new System.Drawing.Point(308, 196);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(80, 28);
            this.OKButton.TabIndex = 0;
            this.OKButton.Text = "Zavřít";
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // lblName
            // 
            this.lblName.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblName.Location = new System.Drawing.Point(150, 35);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(215, 20);
            this.lblName.TabIndex = 2;
            String[] verArr = Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.');
            this.lblName.Text = String.Format("ISKN Studio pro ArcGIS {0}.{1}", verArr[0], verArr[1]);
            this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblVersion
            // 
            this.lblVersion.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblVersion.Location = new System.Drawing.Point(150, 87);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(160, 20);
            this.lblVersion.TabIndex = 3;
            this.lblVersion.Text = String.Format("Verze : {0}", System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion.ToString());
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblCopyright
            // 
            this.lblCopyright.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblCopyright.Location = new System.Drawing.Point(150, 114);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new System.Drawing.Size(231, 25);
            this.lblCopyright.TabIndex = 4;
            this.lblCopyright.Text = "Sem se vypíše copyright";
            this.lblCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(119, 212);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // lblAppConfigName
            // 
            this.lblAppConfigName.AutoSize = true;
            this.lblAppConfigName.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblAppConfigName.Location = new System.Drawing.Point(150, 72);
            this.lblAppConfigName.Name = "lblAppConfigName";
            this.lblAppConfigName.Size = new System.Drawing.Size(203, 15);
            this.lblAppConfigName.TabIndex = 6;
            this.lblAppConfigName.Text = "Sem se vypíše konfigurace aplikace";
            // 
            // AboutForm
            // 
            this.AcceptButton = this.OKButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.OKButton;
            this.ClientSize = new System.Drawing.Size(401, 236);
            this.Controls.Add(this.lblAppConfigName);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblCopyright);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.OKButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.Text = "O aplikaci";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			// The same button is also AcceptButton and CancelButton with DialogResult Cancel, so
			// Enter and Esc close the dialog as well.
			Close();
		}

	}
}
