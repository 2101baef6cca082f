// Stand-in for the Windows API Code Pack's CommonOpenFileDialog (the Windows Vista shell dialog), written for
// ISKN Studio from its callers: it asks with the WinForms folder or file dialog.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum CommonFileDialogResult
	{
		None = 0,
		Ok = 1,
		Cancel = 2
	}

	public class CommonOpenFileDialog : IDisposable
	{
		public bool IsFolderPicker { get; set; }
		public string FileName { get; private set; }

		public CommonFileDialogResult ShowDialog()
		{
			if (IsFolderPicker)
				using (FolderBrowserDialog dialog = new FolderBrowserDialog())
				{
					if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
					FileName = dialog.SelectedPath;
					return CommonFileDialogResult.Ok;
				}
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
				FileName = dialog.FileName;
				return CommonFileDialogResult.Ok;
			}
		}

		public void Dispose()
		{
		}
	}
}
