using System;
using System.Windows.Forms;

namespace RALRARIX.ISKNStudio
{
	public partial class DocChildForm
	{
		/// <summary>
		/// Asks for a geodatabase; true and Workspace set when one was opened, false when cancelled.
		/// </summary>
		public bool OpenWorkspace()
		{
			if(!base.MainForm.ChooseGDB())
				return false;
			Workspace = base.MainForm.OpenWorkspace(base.MainForm.OpenFileDialog.FileName);
			return true;
		}
	}
}
