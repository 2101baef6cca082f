/*
 * Tests build a pseudonymised VFK text whose OPSUB block carries OS_ID instead of personal data.
 * They run VfkDocument.Deanonymize against a CtiOsService started for each test, then compare the
 * file written to the out folder, read in code page 1250, with the result and error protocols.
 * Each test gets its own VfkFiles folder and service, since xUnit makes a new instance for every
 * test. Dispose stops the service before the folder is removed.
 */
using System;
using System.IO;
using System.Text;
using RALRARIX.ISKNLib;
using RALRARIX.ISKNLib.Settings;
using RALRARIX.ISKNLib.Vfk;
using Xunit;

namespace RALRARIX.ISKNStudio.Tests
{
	/// <summary>De-anonymisation of a pseudonymised VFK file against the ctiOS stand-in, started on a free loopback port.</summary>
	public class DeanonymizeTests : IDisposable
	{
		private readonly VfkFiles _files = new VfkFiles();
		private readonly CtiOsService _service;

		private const string Par = "&BPAR;ID N30;STAV_DAT N2;KATUZE_KOD N6;KMENOVE_CISLO_PAR N5;PODDELENI_CISLA_PAR N3;VYMERA_PARCELY N9\r\n";
		private const string PseudoOpsub = "&BOPSUB;ID N30;STAV_DAT N2;OPSUB_TYPE T10;OS_ID N30;DATUM_VZNIKU D\r\n";

		public DeanonymizeTests()
		{
			_service = new CtiOsService(_files);
		}

		public void Dispose()
		{
			_service.Dispose();
			_files.Dispose();
		}

		internal static string Pseudonymised(string rows)
		{
			// The OPSUB rows are followed by one fixed PAR block and the end mark &K. The expected
			// output checks that this PAR block passes through unchanged.
			return VfkFiles.Header + PseudoOpsub + rows + Par + "&DPAR;100;1;1;1;;100\r\n&K\r\n";
		}

		private VfkDocument Document(string rows, string password)
		{
			VfkDocument document = _files.Document("pseudo.vfk", Pseudonymised(rows));
			document.DeanonymSetting.CtiOsUrl = _service.Url;
			document.DeanonymSetting.UserName = "uzivatel";
			document.DeanonymSetting.Password = password;
			return document;
		}

		private string Out
		{
			// CreateDirectory returns the existing directory when it is already there, so each
			// read gives the same path and makes sure the folder exists.
			get { return Directory.CreateDirectory(Path.Combine(_files.Dir, "out")).FullName; }
		}

		/// <summary>
		/// Row 1 names person 501 with a date and row 2 person 502 without one. Row 3 names person
		/// 501 again but with STAV_DAT 1. Row 4 holds identifier 999, which the service's data file
		/// does not contain.
		/// </summary>
		internal const string Rows = "&DOPSUB;1;0;\"OFO\";501;\"01.02.2003 00:00:00\"\r\n&DOPSUB;2;0;\"OFO\";502;\r\n" +
			"&DOPSUB;3;1;\"OFO\";501;\r\n&DOPSUB;4;0;\"OFO\";999;\r\n";

		[Fact]
		public void DeanonymizeWritesPersonalBlockFromService()
		{
			VfkDocument document = Document(Rows, "heslo");
			ErrorProtocol errors = new ErrorProtocol("");
			ResultProtocol results = new ResultProtocol("");
			int progress = 0;
			document.OnProgress += (s, e) => progress++;
			Assert.False(document.Deanonymize(Out, new GlobalSettings().Environment.PersonalTemplateVfkFilename(), errors, results));

			string[] lines = File.ReadAllLines(Path.Combine(Out, "pseudo.vfk"), Encoding.GetEncoding(1250));
			// Only rows 1 and 2 come out, with JMENO, PRIJMENI and RODNE_CISLO from the service in
			// place of OS_ID. Person 502 has an empty birth number and no date, so two empty
			// fields close its line.
			Assert.Equal(new[] {
				"&HVERZE;\"5.1\"", "&HCODEPAGE;\"EE8MSWIN1250\"", VfkFiles.Opsub.TrimEnd(),
				"&DOPSUB;1;0;\"OFO\";\"Jiří\";\"Dvořák\";\"8001011234\";\"01.02.2003 00:00:00\"",
				"&DOPSUB;2;0;\"OFO\";\"Eva\";\"Nováková\";;",
				Par.TrimEnd(), "&DPAR;100;1;1;1;;100", "&K" }, lines);
			// Of the four rows, two succeed, one fails and one is missing.
			// IgnoredBlockKeepsNonCurrentRows shows that the missing one is row 3, so the failure
			// is row 4 with identifier 999.
			Assert.Equal(new[] { 2, 1, 1 }, new[] { results.SuccessCount, results.FailCount, results.MissingCount });
			Assert.Equal(1, errors.ErrorsCount);
			Assert.Equal(7u, ((ErrorProtocolItem)errors.Lines.Child(0)).LineNum);
			Assert.True(progress > 0);
		}

		[Fact]
		public void IgnoredBlockKeepsNonCurrentRows()
		{
			VfkDocument document = Document(Rows, "heslo");
			document.ExportSettings.SetIgnoreAnonymStatesTblNames("PAR;OPSUB");
			ResultProtocol results = new ResultProtocol("");
			document.Deanonymize(Out, new GlobalSettings().Environment.PersonalTemplateVfkFilename(), new ErrorProtocol(""), results);
			// With OPSUB listed, row 3 is kept and resolved, so the one missing row moves into the
			// successes: 3, 1, 0.
			Assert.Equal(new[] { 3, 1, 0 }, new[] { results.SuccessCount, results.FailCount, results.MissingCount });
			Assert.Contains("&DOPSUB;3;1;\"OFO\";\"Jiří\";\"Dvořák\";\"8001011234\";", File.ReadAllLines(Path.Combine(Out, "pseudo.vfk"), Encoding.GetEncoding(1250)));
		}

		[Fact]
		public void MoreThanHundredIdentifiersAreAllAnswered()
		{
			StringBuilder rows = new StringBuilder();
			for (int i = 1000; i < 1150; i++) rows.Append("&DOPSUB;" + i + ";0;\"OFO\";" + i + ";\r\n");
			ResultProtocol results = new ResultProtocol("");
			// All 150 rows resolve, and Deanonymize is expected to give true here, whereas the
			// first test, with an unresolved row, expects false.
			Assert.True(Document(rows.ToString(), "heslo").Deanonymize(Out, new GlobalSettings().Environment.PersonalTemplateVfkFilename(),
				new ErrorProtocol(""), results));
			Assert.Equal(150, results.SuccessCount);
			Assert.Contains("&DOPSUB;1149;0;\"OFO\";\"Jan\";\"Novák1149\";;", File.ReadAllLines(Path.Combine(Out, "pseudo.vfk"), Encoding.GetEncoding(1250)));
		}

		[Fact]
		public void WrongPasswordOrNoServiceStopsTheRun()
		{
			string template = new GlobalSettings().Environment.PersonalTemplateVfkFilename();
			EISKNError error = Assert.Throws<EISKNError>(() => Document(Rows, "spatne").Deanonymize(Out, template, new ErrorProtocol(""), new ResultProtocol("")));
			Assert.Contains("přihlášení", error.Message);
			VfkDocument document = Document(Rows, "heslo");
			// Nothing listens on a port just found free, so the service cannot be reached at this
			// address.
			document.DeanonymSetting.CtiOsUrl = "http://127.0.0.1:" + CtiOsService.FreePort() + "/ctios";
			error = Assert.Throws<EISKNError>(() => document.Deanonymize(Out, template, new ErrorProtocol(""), new ResultProtocol("")));
			Assert.Contains("není dostupná", error.Message);
		}
	}
}
