/*
 * Drives ISKN Studio's main window and its child forms through their private menu, drag-and-drop
 * and validation handlers. Each test runs inside Studio.Run, so the forms live on the tests' STA
 * thread and the settings go to a config folder under the test's own VfkFiles directory. Studio's
 * timer closes message boxes and choice dialogs as they appear. So a test reads outcomes from
 * Studio.Messages and LastMessage after each step, and sets Answer or OnDialog before any step
 * that asks a question or opens a dialog. Dispose removes each test's VfkFiles again.
 */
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
		/// <summary>
		/// Holds every file and geodatabase the test makes; xUnit builds a new instance for each
		/// test, so no two tests share one.
		/// </summary>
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

				// Rewrites the file with a new Y value and moves its write time a minute ahead, so
				// that the time surely differs from the one recorded when the window opened the
				// file.
				File.WriteAllText(child.Document.Filename, Sample.Replace("700010.50", "700099.00"));
				File.SetLastWriteTime(child.Document.Filename, DateTime.Now.AddMinutes(1));
				Assert.True(child.IsFileWriteFileChanged());
				child.FileChanged();
				Assert.Contains("700099.00", child.FileTextBox.Text);

				// A document of the same file name from another folder keeps its own line index.
				Directory.CreateDirectory(Path.Combine(_files.Dir, "b"));
				DocChildForm other = studio.Open(Path.Combine("b", "a.vfk"), VfkFiles.Header + "&K\r\n");
				Ui.Call(child, "MoveCaretToLine", 3u);
				Assert.Equal(child.FileTextBox.Text.IndexOf("&DSOBR;1"), child.FileTextBox.SelectionStart);
				other.Close();
				Ui.Call(child, "MoveCaretToLine", 4u);
				Assert.Equal(child.FileTextBox.Text.IndexOf("&DSOBR;2"), child.FileTextBox.SelectionStart);
			});
		}

		private const string WithErrors = VfkFiles.Header + VfkFiles.Sobr +
			"&DSOBR;1;0;600001;1;1;700000.00;1100000.00;3\r\n" +
			"&DSOBR;x;0;600001;1;2;700010.50;1100000.00;3\r\n&K\r\n";

		/// <summary>
		/// Reads a menu item from the main form's private field, to pass as the sender, as a click
		/// on that item would.
		/// </summary>
		private static MenuItem Menu(Studio studio, string name)
		{
			return Ui.Field<MenuItem>(studio.Form, name);
		}

		/// <summary>
		/// Calls a private click handler with empty event args, then pumps pending window messages
		/// before the test asserts.
		/// </summary>
		private static void Click(Studio studio, string handler, object sender)
		{
			Ui.Call(studio.Form, handler, sender, EventArgs.Empty);
			Application.DoEvents();
		}

		/// <summary>
		/// Leaves exactly the given items selected and focuses the first of them, as a user's click
		/// would; indexes must not be empty, or indexes[0] throws.
		/// </summary>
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
				// The second SOBR row's ID "x" is the only fault, so the check leaves one error in
				// the protocol.
				DocChildForm bad = studio.Open("bad.vfk", WithErrors);
				Click(studio, "FileCheckTemplateMenuItem_Click", null);
				Assert.Equal("Kontrola dokončena. Nalezeny chyby!", studio.LastMessage);
				Assert.Equal(1, bad.ErrorProtocol.ErrorsCount);
				TreeView errors = Ui.Field<TreeView>(bad, "ErrorsTree");
				// The first child of the first error group is that single error; showing it moves
				// the caret to the start of the faulty row.
				errors.SelectedNode = errors.Nodes[0].Nodes[0];
				Ui.Call(bad, "ErrShowMenuItem_Click", null, EventArgs.Empty);
				Assert.Equal(bad.FileTextBox.Text.IndexOf("&DSOBR;x"), bad.FileTextBox.SelectionStart);

				DocChildForm good = studio.Open("good.vfk", Sample);
				// This checks every open document: bad.vfk still has its error, so the overall
				// message reports errors, while good.vfk's own protocol stays empty.
				Click(studio, "FileCheckAllTemplateMenuItem_Click", null);
				Assert.Equal("Kontrola dokončena. Nalezeny chyby!", studio.LastMessage);
				Assert.Equal(0, good.ErrorProtocol.ErrorsCount);

				// Selects the second entry of the file list, good.vfk, so the context-menu check
				// covers that document alone and finds no errors.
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
				// VfkFiles creates the geodatabase with the VFK tables already in place; the
				// document window's own methods then check the document against it and import it.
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
				// KeyState 8 means Ctrl is held while the selected file is dropped on the selected
				// geodatabase; this drop only checks, as the later count of 4 shows.
				Ui.Call(studio.Form, "GDBsView_DragDrop", null, new DragEventArgs(null, 8, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
				Assert.Equal("Kontrola dokončena. Bez chyb.", studio.LastMessage);
				// With table choice on, the import opens SelectExportTablesForm, which Studio's
				// timer confirms with OK.
				studio.Form._globalSettings.Environment.SelectExportTables = true;
				Ui.Call(studio.Form, "GDBsView_DragDrop", null, new DragEventArgs(null, 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
				// The import question comes before the result message, hence second to last; the
				// Yes answer lets the import add both rows again, 2 + 2 = 4.
				Assert.StartsWith("Přejete si importovat", studio.Messages[studio.Messages.Count - 2]);
				Assert.Equal(4, VfkFiles.Rows(gdb.Workspace, "SOBR", null));
				// Answering No to the check question that this drop asks makes the question the
				// last message, since nothing runs after it.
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
					// Points deanonymisation at the local CtiOsService and gives it login values;
					// the service is disposed only after Studio.Run returns.
					studio.Form._globalSettings.Deanonym.CtiOsUrl = service.Url;
					studio.Form._globalSettings.Deanonym.UserName = "uzivatel";
					studio.Form._globalSettings.Deanonym.Password = "heslo";
					DocChildForm doc = studio.Open("pseudo.vfk", DeanonymizeTests.Pseudonymised("&DOPSUB;1;0;\"OFO\";501;\r\n"));
					string output = Directory.CreateDirectory(Path.Combine(_files.Dir, "out")).FullName;
					// Writes the deanonymised copy, under the same file name, into the output
					// folder; it is read back in code page 1250, and its one row counts as a
					// success.
					Ui.Call(doc, "Deanonymize", output);
					Assert.Equal("Deanonymizace úspěšně dokončena.", studio.LastMessage);
					Assert.Contains("\"Dvořák\"", File.ReadAllText(Path.Combine(output, "pseudo.vfk"), System.Text.Encoding.GetEncoding(1250)));
					Assert.Equal(1, doc.ExportProtocol.SuccessCount);
				});
		}

		[Fact]
		public void NewOpenFormatAndCloseGeodatabases()
		{
			Studio.Run(_files, studio =>
			{
				string path = Path.Combine(_files.Dir, "nova.mdb");
				// Formatting after creation is on by default, so the new geodatabase opens
				// formatted and its window lists five classes.
				studio.Form.NewGDB(path);
				Assert.Equal("Formátování úspěšně dokončeno.", studio.LastMessage);
				GDBChildForm created = (GDBChildForm)studio.Form.ActiveMdiChild;
				Assert.Equal(Path.GetFullPath(path), created.Workspace.PathName);
				Assert.Equal(5, Ui.Field<ListView>(created, "ClassesListView").Items.Count);

				// Without the format step, the next geodatabase opens empty until the Format menu
				// item formats the active window.
				studio.Form._globalSettings.Environment.FormatAfterNewGDB = false;
				studio.Form.NewGDB(Path.Combine(_files.Dir, "prazdna.mdb"));
				GDBChildForm empty = (GDBChildForm)studio.Form.ActiveMdiChild;
				Assert.Empty(Ui.Field<ListView>(empty, "ClassesListView").Items);
				Click(studio, "GDBFormatMenuItem_Click", null);
				Assert.Equal(5, Ui.Field<ListView>(empty, "ClassesListView").Items.Count);

				studio.Form._globalSettings.Environment.OverwriteFeatureClassesWhileFormating = true;
				// With both geodatabases selected and overwriting on, the message three from the
				// end starts with the first one's quoted full path, and the last one reports
				// success.
				Select(Ui.Field<ListView>(studio.Form, "GDBsView"), 0, 1);
				Click(studio, "GDBFormatContextMenuItem_Click", null);
				Assert.StartsWith("'" + Path.GetFullPath(path) + "'", studio.Messages[studio.Messages.Count - 3]);
				Assert.Equal("Formátování úspěšně dokončeno.", studio.LastMessage);

				Assert.Equal(2, studio.Form.MdiChildren.Length);
				// Opening a path that is already open adds no window; the Close menu item then
				// closes the active one, removing both its window and its list entry.
				studio.Form.OpenGDB(path);
				Assert.Equal(2, studio.Form.MdiChildren.Length);
				Click(studio, "GDBCloseMenuItem_Click", null);
				Assert.Single(studio.Form.MdiChildren);
				Assert.Single(Ui.Field<ListView>(studio.Form, "GDBsView").Items);
			});
		}

		/// <summary>
		/// Three points with Y,X of 100,200, 110,200 and 110,210; the SBP rows tie points 1, 2, 3,
		/// 1 in that order to HP 11, closing a ring, and HP 11 names parcel 100 as PAR_ID_1.
		/// </summary>
		private const string Square = VfkFiles.Header + VfkFiles.Sobr +
			"&DSOBR;1;0;1;1;1;100.00;200.00;3\r\n&DSOBR;2;0;1;1;2;110.00;200.00;3\r\n&DSOBR;3;0;1;1;3;110.00;210.00;3\r\n" +
			"&BSBP;ID N30;STAV_DAT N2;BP_ID N30;PORADOVE_CISLO_BODU N38;HP_ID N30\r\n" +
			"&DSBP;1;0;1;1;11\r\n&DSBP;2;0;2;2;11\r\n&DSBP;3;0;3;3;11\r\n&DSBP;4;0;1;4;11\r\n" +
			"&BHP;ID N30;STAV_DAT N2;TYPPPD_KOD N10;PAR_ID_1 N30;PAR_ID_2 N30\r\n&DHP;11;0;1;100;\r\n" +
			"&BPAR;ID N30;STAV_DAT N2;KATUZE_KOD N6;KMENOVE_CISLO_PAR N5;PODDELENI_CISLA_PAR N3;VYMERA_PARCELY N9\r\n" +
			"&DPAR;100;0;1;1;;50\r\n&K\r\n";

		[Fact]
		public void VectorisationOneAllAndChosenWithRowCountsAndCsv()
		{
			Studio.Run(_files, studio =>
			{
				ESRI.ArcGIS.Geodatabase.IWorkspace workspace = _files.Geodatabase("a.mdb", true);
				// Imports straight through the library before the window opens, so the geodatabase
				// window starts with the rows already in place.
				_files.Document("a.vfk", Square).Export(workspace, new ErrorProtocol(""), new ResultProtocol(""));
				GDBChildForm gdb = studio.OpenGDB(workspace.PathName);
				Click(studio, "GDBCreateVectorsMenuItem_Click", null);
				Assert.Equal("Vektorizace úspěšně dokončena.", studio.LastMessage);
				Assert.Equal(5, gdb.FactoryProtocol.SuccessCount);

				ListBox groups = Ui.Field<ListBox>(gdb, "GroupsListBox");
				// The second group lists three classes, and the first of them holds three
				// features; the CSV shows the closed ring as one polygon beside the three SOBR
				// points.
				groups.SelectedIndex = 1;
				ListView classes = Ui.Field<ListView>(gdb, "ClassesListView");
				Assert.Equal(3, classes.Items.Count);
				Assert.Equal("3", classes.Items[0].SubItems[1].Text);
				Assert.Contains(RALRARIX.ISKNLib.Geodatabase.BaseTable.Polygons.Name + ";1", gdb.ExportRowCountsToCSV());
				Assert.StartsWith("Název;Počet prvků", gdb.ExportRowCountsToCSV());
				Assert.Contains("SOBR;3", gdb.ExportRowCountsToCSV());

				// With factory choice on, SelectFactoriesForm appears and Studio's timer confirms
				// it, so the run over all windows gives the same five successes.
				studio.Form._globalSettings.Environment.SelectFeatureFactories = true;
				Click(studio, "GDBAllCreateVectorsMenuItem_Click", null);
				Assert.Equal("Vektorizace úspěšně dokončena.", studio.LastMessage);
				Assert.Equal(5, gdb.FactoryProtocol.SuccessCount);

				string protocol = Path.Combine(_files.Dir, "vektorizace.txt");
				gdb.SaveProtocol(protocol, gdb.FactoryProtocol);
				Assert.StartsWith("Vektorizace (začátek", File.ReadAllLines(protocol)[0]);
			});
		}

		[Fact]
		public void OptionsAreKeptAfterRestartAndBadInputIsRefused()
		{
			Studio.Run(_files, studio =>
			{
				// Studio calls this once per dialog form; it fills the Options dialog and closes
				// it with OK.
				studio.OnDialog = form =>
				{
					Ui.Field<TextBox>(form, "tbMaxErrors").Text = "42";
					Ui.Field<TextBox>(form, "tbCtiOsUrl").Text = "http://127.0.0.1:1/ctios";
					Ui.Field<CheckBox>(form, "chbAutoClosePolygons").Checked = true;
					form.DialogResult = DialogResult.OK;
				};
				Click(studio, "ToolsOptionsMenuItem_Click", null);
				Assert.Equal(42, studio.Form._globalSettings.Protocols.MaxErrors);
				studio.Form.Close();

				// The restarted window reads its settings back from the config folder that
				// Studio.Run set, so the three values must have been stored there.
				MainForm restarted = studio.Start();
				Assert.Equal(42, restarted._globalSettings.Protocols.MaxErrors);
				Assert.Equal("http://127.0.0.1:1/ctios", restarted._globalSettings.Deanonym.CtiOsUrl);
				Assert.True(restarted._globalSettings.Export.AutoClosePolygons);

				// The Validating handlers are called directly with fresh CancelEventArgs; a
				// refused value sets Cancel, and the number check also shows a message.
				OptionsForm options = new OptionsForm(restarted);
				options.Show();
				Ui.Field<TextBox>(options, "tbMaxErrors").Text = "abc";
				System.ComponentModel.CancelEventArgs cancel = new System.ComponentModel.CancelEventArgs();
				Ui.Call(options, "MaxErrorsText_Validating", null, cancel);
				Assert.True(cancel.Cancel);
				Assert.Equal("Neplatný číselný formát.", studio.LastMessage);
				// A list with these two table names is refused as well.
				Ui.Field<TextBox>(options, "tbIgnoreAnonymHistTblsNames").Text = "OPSUB,VLA";
				cancel = new System.ComponentModel.CancelEventArgs();
				Ui.Call(options, "tbIgnoreAnonymHistTblsNames_Validating", null, cancel);
				Assert.True(cancel.Cancel);
				options.Close();
				restarted.Close();
			});
		}

		[Fact]
		public void AboutManualAndDefaultFolderAtStart()
		{
			Studio.Run(_files, studio =>
			{
				string about = null;
				// Records the About dialog by its title and closes it with Cancel.
				studio.OnDialog = form => { about = form.Text; form.DialogResult = DialogResult.Cancel; };
				Click(studio, "HelpAboutMenuItem_Click", null);
				Assert.Equal("O aplikaci", about);
				// The manual is expected in a Doc folder beside the test binaries.
				Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Doc", "ISKNStudio_dokumentace.pdf")));

				string folder = Directory.CreateDirectory(Path.Combine(_files.Dir, "data")).FullName;
				File.WriteAllText(Path.Combine(folder, "a.vfk"), Sample);
				// A folder holding one VFK file and one SDE connection file becomes the default
				// folder; after the restart both open, giving two windows, one of them a remote
				// database workspace.
				new ESRI.ArcGIS.DataSourcesGDB.SdeWorkspaceFactoryClass().Create(folder, "server.sde", null, 0);
				studio.Form._globalSettings.Environment.DefaultFolder = folder;
				studio.Form.Close();
				MainForm restarted = studio.Start();
				Assert.Equal(2, restarted.MdiChildren.Length);
				Assert.Contains(restarted.MdiChildren, f => f is GDBChildForm && ((GDBChildForm)f).Workspace.Type == ESRI.ArcGIS.Geodatabase.esriWorkspaceType.esriRemoteDatabaseWorkspace);
				restarted.Close();
			});
		}
	}
}
