/*
 * Provides the base for MDI child windows of the studio. On Load it calls SetCaption and then
 * AddToFilesView, and on Closed it calls RemoveFromFilesView; these hooks and
 * ShowFilenameInFilesView are empty virtual methods that subclasses fill in. SaveProtocol asks for
 * a file name through the parent window's shared save dialog and writes the protocol there.
 */
using RALRARIX.ISKNLib;

using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RALRARIX.ISKNStudio
{
	public class ChildForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		protected System.Windows.Forms.ImageList Images;

		protected System.Windows.Forms.ListViewItem _ViewItem;

		public ChildForm()
		{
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ChildForm));
			this.Images = new System.Windows.Forms.ImageList(this.components);
			// 
			// Images
			// 
			this.Images.ImageSize = new System.Drawing.Size(16, 16);
			this.Images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("Images.ImageStream")));
			this.Images.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ChildForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(472, 400);
			this.Name = "ChildForm";
			this.Text = "ChildForm";
			this.Load += new System.EventHandler(this.ChildForm_Load);
			this.Closed += new System.EventHandler(this.ChildForm_Closed);

		}
		#endregion

		protected virtual void SetCaption()
		{
		}

		protected virtual void AddToFilesView()
		{
		}

		protected virtual void RemoveFromFilesView()
		{
		}

		/// <summary>
		/// The shared dialog is reset on every call so that settings left by other callers do not
		/// carry over; only an OK result leads to a write.
		/// </summary>
		public void SaveProtocol(Protocol AProtocol)
		{
			MainForm.SaveFileDialog.DefaultExt = @"txt";
			MainForm.SaveFileDialog.FileName = "";
			MainForm.SaveFileDialog.Filter = @"Soubory protokolu (*.pro)|*.pro|Textové soubory (*.txt)|*.txt|Všechny soubory (*.*)|*.*";
			MainForm.SaveFileDialog.Title = @"Uložit protokol";

			if (MainForm.SaveFileDialog.ShowDialog() == DialogResult.OK) SaveProtocol(MainForm.SaveFileDialog.FileName, AProtocol);
		}

		public void SaveProtocol(string Filename, Protocol AProtocol)
		{
			// StreamWriter(path) overwrites an existing file, and closing in finally releases the
			// handle even when ToStream throws.
			StreamWriter s = new StreamWriter(Filename);
			try
			{
				AProtocol.ToStream(s);
			}
			finally
			{
				s.Close();
			}
		}

		public virtual void ShowFilenameInFilesView()
		{
		}

		private void ChildForm_Load(object sender, System.EventArgs e)
		{
			SetCaption();
			AddToFilesView();
		}

		private void ChildForm_Closed(object sender, System.EventArgs e)
		{
			RemoveFromFilesView();
		}

		/// <summary>
		/// Returns null for a form without an MDI parent; the cast throws if the parent is not a
		/// MainForm.
		/// </summary>
		public MainForm MainForm
		{
			get { return (MainForm)MdiParent; }
		}

		/// <summary>
		/// Nothing in this class assigns _ViewItem, so it stays null unless a subclass sets it.
		/// </summary>
		public ListViewItem ViewItem 
		{
			get { return _ViewItem; } 
		}

	}

}
