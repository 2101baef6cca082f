using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using RALRARIX.ISKNLib;
using Xunit;

namespace RALRARIX.ISKNStudio.Tests
{
	/// <summary>ISKN Studio's commands through its forms, as the main window joins them.</summary>
	public class StudioTests : IDisposable
	{
		private readonly VfkFiles _files = new VfkFiles();

		public void Dispose()
		{
			_files.Dispose();
		}

		private const string Sample = VfkFiles.Header + VfkFiles.Sobr +
			"&DSOBR;1;0;600001;1;1;700000.00;1100000.00;3\r\n" +
			"&DSOBR;2;0;600001;1;2;700010.50;1100000.00;3\r\n&K\r\n";

		[Fact]
		public void OpenDocumentShowsTextAndCursorAndReloadsChangedFile()
		{
			Studio.Run(_files, studio =>
			{
				DocChildForm child = studio.Open("a.vfk", Sample);
				Assert.Contains("&DSOBR;2;0;600001", child.FileTextBox.Text);
				Assert.Single(Ui.Field<ListView>(studio.Form, "FilesView").Items);
				child.FileTextBox.SelectionStart = child.FileTextBox.Text.IndexOf("&DSOBR;2");
				Ui.Call(child, "FileTextBox_KeyUp", child.FileTextBox, new KeyEventArgs(Keys.Down));
				Assert.Equal("5 : 1", studio.Form.StatusBar.Panels[1].Text);

				File.WriteAllText(child.Document.Filename, Sample.Replace("700010.50", "700099.00"));
				File.SetLastWriteTime(child.Document.Filename, DateTime.Now.AddMinutes(1));
				Assert.True(child.IsFileWriteFileChanged());
				child.FileChanged();
				Assert.Contains("700099.00", child.FileTextBox.Text);
			});
		}
	}
}
