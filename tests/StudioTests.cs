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

		private const string WithErrors = VfkFiles.Header + VfkFiles.Sobr +
			"&DSOBR;1;0;600001;1;1;700000.00;1100000.00;3\r\n" +
			"&DSOBR;x;0;600001;1;2;700010.50;1100000.00;3\r\n&K\r\n";

		private static MenuItem Menu(Studio studio, string name)
		{
			return Ui.Field<MenuItem>(studio.Form, name);
		}

		private static void Click(Studio studio, string handler, object sender)
		{
			Ui.Call(studio.Form, handler, sender, EventArgs.Empty);
			Application.DoEvents();
		}

		private static void Select(ListView view, params int[] indexes)
		{
			foreach (ListViewItem item in view.Items) item.Selected = false;
			foreach (int i in indexes) view.Items[i].Selected = true;
			view.FocusedItem = view.Items[indexes[0]];
		}

		[Fact]
		public void CheckByTemplateOneAllSelectedAndJumpToErrorLine()
		{
			Studio.Run(_files, studio =>
			{
				DocChildForm bad = studio.Open("bad.vfk", WithErrors);
				Click(studio, "FileCheckTemplateMenuItem_Click", null);
				Assert.Equal("Kontrola dokončena. Nalezeny chyby!", studio.LastMessage);
				Assert.Equal(1, bad.ErrorProtocol.ErrorsCount);
				TreeView errors = Ui.Field<TreeView>(bad, "ErrorsTree");
				errors.SelectedNode = errors.Nodes[0].Nodes[0];
				Ui.Call(bad, "ErrShowMenuItem_Click", null, EventArgs.Empty);
				Assert.Equal(bad.FileTextBox.Text.IndexOf("&DSOBR;x"), bad.FileTextBox.SelectionStart);

				DocChildForm good = studio.Open("good.vfk", Sample);
				Click(studio, "FileCheckAllTemplateMenuItem_Click", null);
				Assert.Equal("Kontrola dokončena. Nalezeny chyby!", studio.LastMessage);
				Assert.Equal(0, good.ErrorProtocol.ErrorsCount);

				Select(Ui.Field<ListView>(studio.Form, "FilesView"), 1);
				Click(studio, "DocCheckExportContextMenuItem_Click", Menu(studio, "contextmenuitemDocCheckTemp"));
				Assert.Equal("Kontrola dokončena. Bez chyb.", studio.LastMessage);
			});
		}

		[Fact]
		public void CheckAndImportByGeodatabaseAndByDragging()
		{
			Studio.Run(_files, studio =>
			{
				GDBChildForm gdb = studio.OpenGDB(_files.Geodatabase("a.mdb", true).PathName);
				DocChildForm doc = studio.Open("a.vfk", Sample);
				doc.CheckDocumentGDB(gdb.Workspace);
				Assert.Equal("Kontrola dokončena. Bez chyb.", studio.LastMessage);

				doc.Export(gdb.Workspace, null);
				Assert.Equal("Import do geodatabáze úspěšně dokončen.", studio.LastMessage);
				Assert.Equal(2, doc.ExportProtocol.InsertCount);
				Assert.Equal(2, VfkFiles.Rows(gdb.Workspace, "SOBR", null));

				Select(Ui.Field<ListView>(studio.Form, "FilesView"), 0);
				Select(Ui.Field<ListView>(studio.Form, "GDBsView"), 0);
				Ui.Call(studio.Form, "GDBsView_DragDrop", null, new DragEventArgs(null, 8, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
				Assert.Equal("Kontrola dokončena. Bez chyb.", studio.LastMessage);
				studio.Form._globalSettings.Environment.SelectExportTables = true;
				Ui.Call(studio.Form, "GDBsView_DragDrop", null, new DragEventArgs(null, 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
				Assert.StartsWith("Přejete si importovat", studio.Messages[studio.Messages.Count - 2]);
				Assert.Equal(4, VfkFiles.Rows(gdb.Workspace, "SOBR", null));
				studio.Answer = DialogResult.No;
				Ui.Call(studio.Form, "FilesView_DragDrop", null, new DragEventArgs(null, 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
				Assert.StartsWith("Přejete si zkontrolovat dokument", studio.LastMessage);
			});
		}

		[Fact]
		public void XmlExportProtocolsAndTemplate()
		{
			Studio.Run(_files, studio =>
			{
				DocChildForm doc = studio.Open("a.vfk", WithErrors);
				string xml = Path.Combine(_files.Dir, "a.xml");
				doc.ExportXml(xml);
				Assert.Equal("Během exportu došlo k chybám!", studio.LastMessage);
				Assert.Equal(1, new System.Xml.XmlDocument { InnerXml = File.ReadAllText(xml) }.SelectNodes("//SOBR").Count);

				string protocol = Path.Combine(_files.Dir, "chyby.txt");
				doc.SaveProtocol(protocol, doc.ErrorProtocol);
				string[] lines = File.ReadAllLines(protocol);
				Assert.StartsWith("Import dat z dokumentu ISKN (začátek", lines[0]);
				Assert.Contains("5", lines[1]);

				string template = Path.Combine(_files.Dir, "template.vfk");
				studio.Form.CreateTemplateFile(doc.Document, template);
				Assert.Equal(new[] { VfkFiles.Sobr.TrimEnd() }, File.ReadAllLines(template));
			});
		}

		[Fact]
		public void DeanonymizeWritesFileThroughTheService()
		{
			using (CtiOsService service = new CtiOsService(_files))
				Studio.Run(_files, studio =>
				{
					studio.Form._globalSettings.Deanonym.CtiOsUrl = service.Url;
					studio.Form._globalSettings.Deanonym.UserName = "uzivatel";
					studio.Form._globalSettings.Deanonym.Password = "heslo";
					DocChildForm doc = studio.Open("pseudo.vfk", DeanonymizeTests.Pseudonymised("&DOPSUB;1;0;\"OFO\";501;\r\n"));
					string output = Directory.CreateDirectory(Path.Combine(_files.Dir, "out")).FullName;
					Ui.Call(doc, "Deanonymize", output);
					Assert.Equal("Deanonymizace úspěšně dokončena.", studio.LastMessage);
					Assert.Contains("\"Dvořák\"", File.ReadAllText(Path.Combine(output, "pseudo.vfk"), System.Text.Encoding.GetEncoding(1250)));
					Assert.Equal(1, doc.ExportProtocol.SuccessCount);
				});
		}
	}
}
