/*
 * Exercises VfkDocument directly: loading with code page detection, validation against the
 * template document or a geodatabase, import into a formatted geodatabase under the export
 * settings, XML export, geodatabase formatting and aborting. Each test builds its documents and
 * geodatabases through its own VfkFiles, which Dispose removes. It reads results from
 * ErrorProtocol and ResultProtocol counts and from the rows, XML or datasets written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using RALRARIX.ISKNLib;
using RALRARIX.ISKNLib.Geodatabase;
using RALRARIX.ISKNLib.Settings;
using RALRARIX.ISKNLib.Vfk;
using Xunit;

namespace RALRARIX.ISKNStudio.Tests
{
	/// <summary>Loading, checking, importing, XML export and formatting of VFK documents, as the Studio's actions call them.</summary>
	public class VfkDocumentTests : IDisposable
	{
		private readonly VfkFiles _files = new VfkFiles();

		public void Dispose()
		{
			_files.Dispose();
		}

		private const string Sample = VfkFiles.Header + VfkFiles.Sobr +
			"&DSOBR;1;0;600001;1;1;700000.00;1100000.00;3\r\n" +
			"&DSOBR;2;0;600001;1;2;700010.50;1100000.00;3\r\n" +
			VfkFiles.Opsub +
			"&DOPSUB;10;0;\"OFO\";\"Jiří\";\"Dvořák\u00a4\r\nová\";;\"01.02.2003 00:00:00\"\r\n&K\r\n";

		[Fact]
		public void LoadDetectsEncodingListsBlocksAndReportsProgress()
		{
			VfkDocument document = _files.Document("a.vfk", Sample);
			// A document without a code page header reads as 1250; the WE8ISO8859P2 header gives
			// 28592, and a version header alone still gives 1250.
			Assert.Equal(1250, document.DocumentEncoding.CodePage);
			Assert.Equal(new ArrayList { "SOBR", "OPSUB" }, document.GetDataBlocksNames());
			Assert.Equal(28592, _files.Document("b.vfk", "&HCODEPAGE;\"WE8ISO8859P2\"\r\n").DocumentEncoding.CodePage);
			Assert.Equal(1250, _files.Document("c.vfk", "&HVERZE;\"5.1\"\r\n").DocumentEncoding.CodePage);

			List<double> progress = new List<double>();
			List<string> ends = new List<string>();
			// Progress is reported in steps of about 50 percent, so two to four events arrive and
			// the last is at 100; OnEndBlock fires once per block, in file order.
			document.CallbackPercents = 50;
			document.OnProgress += (s, e) => progress.Add(e.Percentage);
			document.OnEndBlock += (s, e) => ends.Add(e.Element.Caption);
			string xml = Path.Combine(_files.Dir, "a.xml");
			ResultProtocol results = new ResultProtocol("");
			document.Export(xml, new ErrorProtocol(""), results);
			Assert.InRange(progress.Count, 2, 4);
			Assert.Equal(100, progress[progress.Count - 1]);
			Assert.Equal(new[] { "SOBR", "OPSUB" }, ends);

			XmlDocument doc = new XmlDocument();
			doc.Load(xml);
			Assert.Equal("5.1", doc.SelectSingleNode("//VERZE").InnerText);
			Assert.Equal(2, doc.SelectNodes("//SOBR").Count);
			// Y is written as a plain number, so 700010.50 becomes 700010.5.
			Assert.Equal("700010.5", doc.SelectSingleNode("//SOBR[ID='2']/Y").InnerText);
			Assert.Equal("Dvořáková", doc.SelectSingleNode("//OPSUB/PRIJMENI").InnerText);
			// The empty field gets no element at all, just as it stays null after import.
			Assert.Null(doc.SelectSingleNode("//OPSUB/RODNE_CISLO"));
			// Two SOBR rows and one OPSUB row give three successes, all of them inserts.
			Assert.Equal(3, results.SuccessCount);
			Assert.Equal(3, results.InsertCount);
		}

		[Fact]
		public void ValidateAgainstTemplateReportsErrorsAndWarningsWithLines()
		{
			VfkDocument document = _files.Document("a.vfk", VfkFiles.Header +
				"&BSOBR;ID N30;STAV_DAT N2;NAVIC T5\r\n" +          // 3: columns differ (warning)
				"&DSOBR;1;0;\"abc\"\r\n" +                          // 4: fine
				"&DSOBR;2;0\r\n" +                                  // 5: wrong count
				"&DSOBR;x;0;\"abc\"\r\n" +                          // 6: not a number
				"&DSOBR;3;0;\"abcdef\"\r\n" +                       // 7: text too long
				"&BXYZ;ID N3\r\n" +                                 // 8: block not in the template
				"&DABC;1\r\n" +                                     // 9: row without definition
				VfkFiles.Opsub +
				"&DOPSUB;1;0;\"OFO\";;;;\"31.02.2003\"\r\n" +       // 11: not a date
				"&K\r\n");
			// GlobalSettings supplies the template document; each test loads it before validating
			// against it.
			VfkDocument template = new GlobalSettings().GetTemplateDocument();
			template.Load();
			ErrorProtocol protocol = new ErrorProtocol("");
			int raised = 0;
			document.OnError += (s, e) => raised++;
			document.Validate(template, protocol, false);
			Assert.Equal(6, protocol.ErrorsCount);
			Assert.Equal(1, protocol.WarningsCount);
			Assert.Equal(7, raised);
			List<uint> lines = new List<uint>();
			for (int i = 0; i < protocol.Lines.Count; i++) lines.Add(((ErrorProtocolItem)protocol.Lines.Child(i)).LineNum);
			Assert.Equal(new uint[] { 3, 5, 6, 7, 8, 9, 11 }, lines);
			Assert.False(((ErrorProtocolItem)protocol.Lines.Child(0)).IsError);

			protocol.Clear();
			// With the last argument true, the same document keeps its six errors but records no
			// warning.
			document.Validate(template, protocol, true);
			Assert.Equal(6, protocol.ErrorsCount);
			Assert.Equal(0, protocol.WarningsCount);
		}

		[Fact]
		public void ValidateAgainstGeodatabaseUsesItsTablesAndFields()
		{
			IWorkspace workspace = _files.Geodatabase("a.mdb", true);
			VfkDocument document = _files.Document("a.vfk", VfkFiles.Header +
				"&BSOBR;ID N30;STAV_DAT N2;NAVIC T5\r\n&BXYZ;ID N3\r\n" + VfkFiles.Opsub + "&K\r\n");
			ErrorProtocol protocol = new ErrorProtocol("");
			// The geodatabase's SOBR table has no NAVIC column and there is no XYZ table; the two
			// protocol entries name them in that order.
			document.Validate(workspace, protocol, false);
			Assert.Equal(1, protocol.ErrorsCount);
			Assert.Equal(1, protocol.WarningsCount);
			Assert.Contains("NAVIC", ((ErrorProtocolItem)protocol.Lines.Child(0)).Message);
			Assert.Contains("XYZ", ((ErrorProtocolItem)protocol.Lines.Child(1)).Message);
		}

		[Fact]
		public void ImportWritesRowsOfAllOrListedBlocks()
		{
			IWorkspace workspace = _files.Geodatabase("a.mdb", true);
			VfkDocument document = _files.Document("a.vfk", Sample);
			ErrorProtocol errors = new ErrorProtocol("");
			ResultProtocol results = new ResultProtocol("");
			// The block list limits the import to OPSUB, so SOBR stays empty.
			document.Export(workspace, new ArrayList { "OPSUB" }, errors, results);
			Assert.Equal(0, VfkFiles.Rows(workspace, "SOBR", null));
			Assert.Equal(1, VfkFiles.Rows(workspace, "OPSUB", "ID = 10"));

			// Without a list every block is imported, here both SOBR rows as inserts.
			document.Export(workspace, errors, results);
			Assert.Equal(0, errors.ErrorsCount);
			Assert.Equal(2, results.Item("SOBR").InsertCount);
			IRow row = ((IFeatureWorkspace)workspace).OpenTable("OPSUB").Search(null, false).NextRow();
			Assert.Equal("Dvořáková", row.get_Value(row.Fields.FindField("PRIJMENI")));
			// The date text becomes a DateTime, and the empty field stays null.
			Assert.Equal(new DateTime(2003, 2, 1), row.get_Value(row.Fields.FindField("DATUM_VZNIKU")));
			Assert.Equal(DBNull.Value, row.get_Value(row.Fields.FindField("RODNE_CISLO")));
			Assert.Contains("Dvořáková", File.ReadAllText(workspace.PathName));
		}

		[Fact]
		public void ImportFollowsStavDatAndExportSettings()
		{
			IWorkspace workspace = _files.Geodatabase("a.mdb", true);
			string rows = VfkFiles.Header + VfkFiles.Sobr +
				"&DSOBR;1;0;600001;1;1;1.00;1.00;3\r\n" +
				"&DSOBR;2;1;600001;1;2;2.00;2.00;3\r\n" +
				"&DSOBR;1;-1;600001;1;1;9.00;9.00;3\r\n" +
				"&DSOBR;2;3;;;;;;\r\n" +
				"&DSOBR;3;7;600001;1;3;3.00;3.00;3\r\n" +
				"&DSOBR;1;2;600001;1;1;1.00;1.00;3\r\n&K\r\n";
			VfkDocument document = _files.Document("a.vfk", rows);
			// With InsertAll off, the state column decides each row: states 0 and 1 insert IDs 1
			// and 2, state -1 updates ID 1 to Y 9 and state 3 deletes ID 2, which gives the counts
			// 2, 1, 1, 2.
			document.ExportSettings.InsertAll = false;
			document.ExportSettings.RequireRecordUniqueness = true;
			ErrorProtocol errors = new ErrorProtocol("");
			ResultProtocol results = new ResultProtocol("");
			document.Export(workspace, errors, results);
			// unknown state 7 is refused, and so is ID 1 inserted again
			Assert.Equal(new[] { 2, 1, 1, 2 }, new[] { results.InsertCount, results.UpdateCount, results.DeleteCount, results.FailCount });
			Assert.Equal(2, errors.ErrorsCount);
			Assert.Equal(1, VfkFiles.Rows(workspace, "SOBR", "Y = 9"));
			Assert.Equal(0, VfkFiles.Rows(workspace, "SOBR", "ID = 2"));

			IWorkspace second = _files.Geodatabase("b.mdb", true);
			document = _files.Document("b.vfk", rows);
			// Deletes and historical rows are ignored here and unknown states insert: the rows
			// with states -1 and 3 are skipped, so Y 9 never appears and ID 2 stays, and four rows
			// are inserted.
			document.ExportSettings.InsertAll = false;
			document.ExportSettings.IgnoreDeleteSentences = true;
			document.ExportSettings.IgnoreHistoricalSentences = true;
			document.ExportSettings.UnknownSentencesAsInsert = true;
			results = new ResultProtocol("");
			document.Export(second, new ErrorProtocol(""), results);
			Assert.Equal(4, results.InsertCount);
			Assert.Equal(0, results.UpdateCount + results.DeleteCount + results.FailCount);
			Assert.Equal(1, VfkFiles.Rows(second, "SOBR", "ID = 2"));
			Assert.Equal(0, VfkFiles.Rows(second, "SOBR", "Y = 9"));
		}

		[Fact]
		public void ImportConvertsValuesAndRefusesRowsOfMissingTables()
		{
			IWorkspace workspace = _files.Geodatabase("a.mdb", true);
			VfkDocument document = _files.Document("a.vfk", VfkFiles.Header + VfkFiles.Opsub +
				"&DOPSUB;1;0;\"\";;;;\"01.02.15 10:20:30\"\r\n&BXYZ;ID N3\r\n&DXYZ;1\r\n&K\r\n");
			// The empty quoted OPSUB_TYPE becomes null, and the two-digit year 15 is read as 2015.
			document.ExportSettings.FormatZeroStringtoNull = true;
			document.ExportSettings.CorrectMistypedDates = true;
			ErrorProtocol errors = new ErrorProtocol("");
			ResultProtocol results = new ResultProtocol("");
			document.Export(workspace, errors, results);
			IRow row = ((IFeatureWorkspace)workspace).OpenTable("OPSUB").Search(null, false).NextRow();
			Assert.Equal(DBNull.Value, row.get_Value(row.Fields.FindField("OPSUB_TYPE")));
			Assert.Equal(new DateTime(2015, 2, 1, 10, 20, 30), row.get_Value(row.Fields.FindField("DATUM_VZNIKU")));
			// XYZ has no table in the geodatabase, so its one row fails.
			Assert.Equal(2, errors.ErrorsCount);
			Assert.Equal(1, results.Item("XYZ").FailCount);
		}

		[Fact]
		public void FormatCreatesMissingDatasetsOnlyAndRefusesBasicRemote()
		{
			IWorkspace workspace = _files.Geodatabase("a.mdb", true);
			Dictionary<string, esriDatasetType> datasets = new Dictionary<string, esriDatasetType>();
			IEnumDataset all = workspace.get_Datasets(esriDatasetType.esriDTAny);
			// A geodatabase from VfkFiles comes formatted with eight datasets, among them the PAR
			// table and the polygon feature class.
			for (IDataset d = all.Next(); d != null; d = all.Next()) datasets.Add(d.Name, d.Type);
			Assert.Equal(esriDatasetType.esriDTTable, datasets["PAR"]);
			Assert.Equal(esriDatasetType.esriDTFeatureClass, datasets[BaseTable.Polygons.Name]);
			Assert.Equal(8, datasets.Count);
			IFields fields = ((IFeatureWorkspace)workspace).OpenTable("OPSUB").Fields;
			Assert.Equal(esriFieldType.esriFieldTypeString, fields.get_Field(fields.FindField("JMENO")).Type);
			Assert.Equal(100, fields.get_Field(fields.FindField("JMENO")).Length);

			GlobalSettings settings = new GlobalSettings();
			VfkDocument template = settings.GetTemplateDocument();
			template.Load();
			// Formatting again adds nothing: only missing datasets are created, so the count stays
			// at eight.
			template.FormatGdb((IFeatureWorkspace)workspace, esriLicenseProductCode.esriLicenseProductCodeStandard, true, settings);
			Assert.Equal(8, CountDatasets(workspace));

			new SdeWorkspaceFactoryClass().Create(_files.Dir, "remote.sde", null, 0);
			IWorkspace remote = new SdeWorkspaceFactoryClass().OpenFromFile(Path.Combine(_files.Dir, "remote.sde"), 0);
			// Formatting a remote workspace under the Basic licence throws EISKNError; under
			// Standard, with the third argument false, it creates five datasets.
			Assert.Throws<EISKNError>(() => template.FormatGdb((IFeatureWorkspace)remote, esriLicenseProductCode.esriLicenseProductCodeBasic, true, settings));
			template.FormatGdb((IFeatureWorkspace)remote, esriLicenseProductCode.esriLicenseProductCodeStandard, false, settings);
			Assert.Equal(5, CountDatasets(remote));
		}

		/// <summary>
		/// Counts datasets of any type by walking the enumeration until Next returns null.
		/// </summary>
		private static int CountDatasets(IWorkspace workspace)
		{
			int count = 0;
			IEnumDataset all = workspace.get_Datasets(esriDatasetType.esriDTAny);
			while (all.Next() != null) count++;
			return count;
		}

		[Fact]
		public void AbortStopsCheckAndImport()
		{
			IWorkspace workspace = _files.Geodatabase("a.mdb", true);
			VfkDocument document = _files.Document("a.vfk", Sample);
			// With a callback step of 0, the handler aborts on the first progress report, so the
			// import throws EAbortException before any SOBR row is written; the same handler then
			// stops the later validation too.
			document.CallbackPercents = 0;
			document.OnProgress += (s, e) => document.Abort();
			Assert.Throws<EAbortException>(() => document.Export(workspace, new ErrorProtocol(""), new ResultProtocol("")));
			Assert.Equal(0, VfkFiles.Rows(workspace, "SOBR", null));
			VfkDocument template = new GlobalSettings().GetTemplateDocument();
			template.Load();
			Assert.Throws<EAbortException>(() => document.Validate(template, new ErrorProtocol(""), false));
		}
	}
}
