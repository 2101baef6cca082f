/*
 * Test fixture that gives each instance its own temporary folder, writes VFK text there as
 * windows-1250 files and opens them as documents, creates personal geodatabases in the same folder
 * (optionally formatted from the template document), and counts table rows matching a where
 * clause; Dispose removes the folder.
 */
using System;
using System.IO;
using System.Text;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using RALRARIX.ISKNLib.Settings;
using RALRARIX.ISKNLib.Vfk;

namespace RALRARIX.ISKNStudio.Tests
{
	/// <summary>Small VFK files (windows-1250) and geodatabases formatted from the shipped template, in a folder of the test's own.</summary>
	public class VfkFiles : IDisposable
	{
		/// <summary>
		/// GetRandomFileName makes the folder name unique per fixture instance.
		/// </summary>
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "vfk" + Path.GetRandomFileName());

		/// <summary>
		/// Each constant ends with CRLF, so tests can concatenate them into file text.
		/// </summary>
		public const string Header = "&HVERZE;\"5.1\"\r\n&HCODEPAGE;\"EE8MSWIN1250\"\r\n";
		public const string Sobr = "&BSOBR;ID N30;STAV_DAT N2;KATUZE_KOD N6;CISLO_ZPMZ N5;CISLO_BODU N12;Y N10.2;X N10.2;KODCHB_KOD N2\r\n";
		public const string Opsub = "&BOPSUB;ID N30;STAV_DAT N2;OPSUB_TYPE T10;JMENO T100;PRIJMENI T100;RODNE_CISLO T10;DATUM_VZNIKU D\r\n";

		public VfkFiles()
		{
			Directory.CreateDirectory(Dir);
		}

		public void Dispose()
		{
			// The delete is recursive, so written files and created geodatabases go with the
			// folder.
			Directory.Delete(Dir, true);
		}

		public VfkDocument Document(string name, string text)
		{
			string path = Path.Combine(Dir, name);
			File.WriteAllText(path, text, Encoding.GetEncoding(1250));
			VfkDocument document = new VfkDocument(path);
			// Encoding is detected before returning the document to the caller.
			document.DetectEncoding();
			return document;
		}

		/// <summary>A new personal geodatabase, formatted from the template when asked.</summary>
		public IWorkspace Geodatabase(string name, bool format)
		{
			// Create makes the database file, then a second factory opens it by its full path.
			new AccessWorkspaceFactoryClass().Create(Dir, name, null, 0);
			IWorkspace workspace = new AccessWorkspaceFactoryClass().OpenFromFile(Path.Combine(Dir, name), 0);
			if (format)
			{
				GlobalSettings settings = new GlobalSettings();
				VfkDocument template = settings.GetTemplateDocument();
				// The template must be loaded before FormatGdb uses it.
				template.Load();
				template.FormatGdb((IFeatureWorkspace)workspace, esriLicenseProductCode.esriLicenseProductCodeAdvanced, true, settings);
			}
			return workspace;
		}

		public static int Rows(IWorkspace workspace, string table, string where)
		{
			IQueryFilter filter = new QueryFilterClass();
			filter.WhereClause = where;
			return ((IFeatureWorkspace)workspace).OpenTable(table).RowCount(filter);
		}
	}
}
