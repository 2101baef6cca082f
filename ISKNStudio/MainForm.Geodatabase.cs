using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;

namespace RALRARIX.ISKNStudio
{
	public partial class MainForm
	{
		public const string GDBFilter = "Osobní geodatabáze (*.mdb)|*.mdb";

		private void GDBNewMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				SaveFileDialog.FileName = "";
				SaveFileDialog.Filter = GDBFilter;
				SaveFileDialog.Title = "Nová geodatabáze";
				if(SaveFileDialog.ShowDialog() == DialogResult.OK)
				{
					NewGDB(SaveFileDialog.FileName);
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		/// <summary>
		/// Creates a personal geodatabase and opens it, formatted when FormatAfterNewGDB is set.
		/// </summary>
		public void NewGDB(string Filename)
		{
			new AccessWorkspaceFactoryClass().Create(Path.GetDirectoryName(Path.GetFullPath(Filename)), Path.GetFileName(Filename), null, 0);
			IWorkspace workspace = OpenWorkspace(Filename);
			if(_globalSettings.Environment.FormatAfterNewGDB)
			{
				FormatGDB((IFeatureWorkspace)workspace);
			}
			else
			{
				GDBChildForm newMDIChild = new GDBChildForm(workspace, this);
				newMDIChild.Show();
			}
		}

		private void GDBOpenMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				if(ChooseGDB())
				{
					OpenGDB(OpenFileDialog.FileName);
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		/// <summary>
		/// Opens a geodatabase in its window, unless one is open already.
		/// </summary>
		public void OpenGDB(string Filename)
		{
			IWorkspace workspace = OpenWorkspace(Filename);
			if(!IsGDBOpen(workspace))
			{
				GDBChildForm newMDIChild = new GDBChildForm(workspace, this);
				newMDIChild.Show();
			}
		}

		/// <summary>
		/// Asks for a personal geodatabase with OpenFileDialog; true when one was chosen.
		/// </summary>
		public bool ChooseGDB()
		{
			OpenFileDialog.FileName = "";
			OpenFileDialog.Multiselect = false;
			OpenFileDialog.Filter = GDBFilter;
			return OpenFileDialog.ShowDialog() == DialogResult.OK;
		}

		/// <summary>
		/// Formats the geodatabase of the active window, or else one chosen with the open dialog.
		/// </summary>
		public void FormatGDB()
		{
			if(ActiveMdiChild is GDBChildForm)
			{
				FormatGDB(new ArrayList(new object[] { ActiveMdiChild }));
			}
			else if(ChooseGDB())
			{
				FormatGDB((IFeatureWorkspace)OpenWorkspace(OpenFileDialog.FileName));
			}
		}
	}
}
