/*
 * Holds the application's settings in four sections and stores them in one XML file. Each section
 * keeps its values in private fields whose property setters go through Set, which raises Changed
 * only when a value really changes. Write and Read find the values by reflection over the
 * section's read-write properties, one element per property, named after it and in invariant
 * culture. GlobalSettings owns one instance of each section, relays the Changed events of three
 * sections as its own events, and loads or saves the file with one element per section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace RALRARIX.ISKNLib.Settings
{
	/// <summary>
	/// Oddíl nastavení: změna hodnoty vyvolá Changed
	/// </summary>
	public abstract class SettingsSection
	{
		public event EventHandler Changed;

		/// <summary>
		/// Uses the type's default equality, so strings compare by content, and setting the same
		/// value again neither writes the field nor raises Changed.
		/// </summary>
		protected void Set<T>(ref T field, T value)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return;
			field = value;
			if (Changed != null) Changed(this, EventArgs.Empty);
		}

		private IEnumerable<PropertyInfo> StoredProperties()
		{
			// Non-public properties are included, so a private read-write property is saved and
			// loaded too. A get-only property such as TemporaryDirectoryName is skipped.
			foreach (PropertyInfo p in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (p.CanRead && p.CanWrite) yield return p;
		}

		internal void Write(XmlWriter writer, string name)
		{
			writer.WriteStartElement(name);
			foreach (PropertyInfo p in StoredProperties())
				writer.WriteElementString(p.Name, Convert.ToString(p.GetValue(this, null), System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}

		internal void Read(XmlElement section)
		{
			// A missing section element leaves every value of the section unchanged.
			if (section == null) return;
			foreach (PropertyInfo p in StoredProperties())
			{
				XmlElement value = section[p.Name];
				if (value != null)
					p.SetValue(this, Convert.ChangeType(value.InnerText, p.PropertyType, System.Globalization.CultureInfo.InvariantCulture), null);
			}
		}
	}

	/// <summary>
	/// Nastavení prostředí a šablon
	/// </summary>
	public class EnvironmentSettings : SettingsSection
	{
		private bool _showFullNamesInFilesViews, _overwriteFeatureClassesWhileFormating, _selectExportTables, _selectFeatureFactories, _usePseudoTemplate;
		/// <summary>
		/// Defaults kept when the settings file lacks a value: formatting after a new geodatabase
		/// is on, there is no configuration keyword or folder, and the template version is 5.1.
		/// </summary>
		private bool _formatAfterNewGDB = true;
		private string _configurationKeyword = "", _defaultFolder = "", _templateVFKVersion = "5.1";

		public bool ShowFullNamesInFilesViews { get { return _showFullNamesInFilesViews; } set { Set(ref _showFullNamesInFilesViews, value); } }
		public string ConfigurationKeyword { get { return _configurationKeyword; } set { Set(ref _configurationKeyword, value); } }
		public string DefaultFolder { get { return _defaultFolder; } set { Set(ref _defaultFolder, value); } }
		public bool FormatAfterNewGDB { get { return _formatAfterNewGDB; } set { Set(ref _formatAfterNewGDB, value); } }
		public bool OverwriteFeatureClassesWhileFormating { get { return _overwriteFeatureClassesWhileFormating; } set { Set(ref _overwriteFeatureClassesWhileFormating, value); } }
		public string TemplateVFKVersion { get { return _templateVFKVersion; } set { Set(ref _templateVFKVersion, value); } }
		/// <summary>Use the pseudonymised VFK template.</summary>
		public bool UsePseudoTemplate { get { return _usePseudoTemplate; } set { Set(ref _usePseudoTemplate, value); } }
		public bool SelectExportTables { get { return _selectExportTables; } set { Set(ref _selectExportTables, value); } }
		public bool SelectFeatureFactories { get { return _selectFeatureFactories; } set { Set(ref _selectFeatureFactories, value); } }

		/// <summary>
		/// Returned as a constant; having no setter, it is not written to the settings file.
		/// </summary>
		public string TemporaryDirectoryName
		{
			get { return "ISKNStudio"; }
		}

		/// <summary>The VFK template of the chosen version, in Templates beside the program.</summary>
		public string TemplateVFKFilename()
		{
			// E.g. with version 5.1 and UsePseudoTemplate set, this gives
			// Templates\pseudotemplate_5.1.vfk in the program's base directory.
			return TemplateFilename(_usePseudoTemplate ? "pseudotemplate_" : "template_");
		}

		/// <summary>The VFK template with the personal columns, whatever UsePseudoTemplate says.</summary>
		public string PersonalTemplateVfkFilename()
		{
			return TemplateFilename("template_");
		}

		private string TemplateFilename(string prefix)
		{
			return Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates"),
				prefix + _templateVFKVersion + ".vfk");
		}
	}

	/// <summary>
	/// Nastavení importu do geodatabáze a vektorizace
	/// </summary>
	public class ExportSettings : SettingsSection
	{
		private bool _requireRecordUniqueness, _formatZeroStringtoNull, _ignoreHistoricalSentences, _ignoreDeleteSentences,
			_unknownSentencesAsInsert, _correctMistypedDates, _autoClosePolygons;
		private bool _insertAll = true;
		private string _ignoreAnonymStatesTblNames = "";

		public bool RequireRecordUniqueness { get { return _requireRecordUniqueness; } set { Set(ref _requireRecordUniqueness, value); } }
		public bool FormatZeroStringtoNull { get { return _formatZeroStringtoNull; } set { Set(ref _formatZeroStringtoNull, value); } }
		public bool IgnoreHistoricalSentences { get { return _ignoreHistoricalSentences; } set { Set(ref _ignoreHistoricalSentences, value); } }
		public bool IgnoreDeleteSentences { get { return _ignoreDeleteSentences; } set { Set(ref _ignoreDeleteSentences, value); } }
		public bool UnknownSentencesAsInsert { get { return _unknownSentencesAsInsert; } set { Set(ref _unknownSentencesAsInsert, value); } }
		public bool InsertAll { get { return _insertAll; } set { Set(ref _insertAll, value); } }
		public bool CorrectMistypedDates { get { return _correctMistypedDates; } set { Set(ref _correctMistypedDates, value); } }
		public bool AutoClosePolygons { get { return _autoClosePolygons; } set { Set(ref _autoClosePolygons, value); } }

		/// <summary>
		/// Private, but still stored by Write and Read, since they include non-public properties;
		/// outside code goes through the Get and Set methods.
		/// </summary>
		private string IgnoreAnonymStatesTblNames { get { return _ignoreAnonymStatesTblNames; } set { Set(ref _ignoreAnonymStatesTblNames, value); } }

		/// <summary>The tables whose data state is not checked in de-anonymisation, ';'-separated.</summary>
		public string GetIgnoreAnonymStatesTblNames()
		{
			return _ignoreAnonymStatesTblNames;
		}

		/// <summary>
		/// Trims each name and drops the empty ones before storing, so " A; ;B " is stored as
		/// "A;B".
		/// </summary>
		public void SetIgnoreAnonymStatesTblNames(string names)
		{
			List<string> list = new List<string>();
			foreach (string name in names.Split(';'))
				if (name.Trim().Length > 0) list.Add(name.Trim());
			IgnoreAnonymStatesTblNames = string.Join(";", list.ToArray());
		}
	}

	/// <summary>
	/// Nastavení protokolů
	/// </summary>
	public class ProtocolsSettings : SettingsSection
	{
		private int _maxErrors = 1000;
		private bool _errorsOnly, _updateProtocolAfterCancel;

		public int MaxErrors { get { return _maxErrors; } set { Set(ref _maxErrors, value); } }
		public bool ErrorsOnly { get { return _errorsOnly; } set { Set(ref _errorsOnly, value); } }
		public bool UpdateProtocolAfterCancel { get { return _updateProtocolAfterCancel; } set { Set(ref _updateProtocolAfterCancel, value); } }
	}

	/// <summary>
	/// Nastavení deanonymizace (služba ctiOS)
	/// </summary>
	public class DeanonymSettings : SettingsSection
	{
		private string _userName = "", _password = "", _ctiOsUrl = "";

		public string UserName { get { return _userName; } set { Set(ref _userName, value); } }
		public string Password { get { return _password; } set { Set(ref _password, value); } }
		public string CtiOsUrl { get { return _ctiOsUrl; } set { Set(ref _ctiOsUrl, value); } }
	}

	/// <summary>
	/// Nastavení aplikace, uložené v jednom souboru XML v datech aplikace uživatele
	/// </summary>
	public class GlobalSettings
	{
		public readonly EnvironmentSettings Environment = new EnvironmentSettings();
		public readonly ExportSettings Export = new ExportSettings();
		public readonly ProtocolsSettings Protocols = new ProtocolsSettings();
		public readonly DeanonymSettings Deanonym = new DeanonymSettings();

		public event EventHandler EnvironmentChanged;
		public event EventHandler ExportChanged;
		public event EventHandler DeanonymChanged;

		public GlobalSettings()
		{
			// Each section's Changed is raised again with this object as the sender; Protocols has
			// no such relay.
			Environment.Changed += delegate(object sender, EventArgs e) { if (EnvironmentChanged != null) EnvironmentChanged(this, e); };
			Export.Changed += delegate(object sender, EventArgs e) { if (ExportChanged != null) ExportChanged(this, e); };
			Deanonym.Changed += delegate(object sender, EventArgs e) { if (DeanonymChanged != null) DeanonymChanged(this, e); };
		}

		private static string Filename
		{
			get
			{
				// The file is ISKNStudio.xml in a subfolder of the current user's roaming
				// application data folder.
				return Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
					"RALRARIX"), "ISKNStudio.xml");
			}
		}

		/// <summary>The template document of the chosen version.</summary>
		public Vfk.VfkDocument GetTemplateDocument()
		{
			Vfk.VfkDocument template = new Vfk.VfkDocument(Environment.TemplateVFKFilename());
			template.DetectEncoding();
			return template;
		}

		/// <summary>Reads the settings file; a missing file leaves the values as they are.</summary>
		public void Load()
		{
			// Each section reads its own child element of the root; an absent element is passed as
			// null and leaves that section unchanged.
			if (!File.Exists(Filename)) return;
			XmlDocument doc = new XmlDocument();
			doc.Load(Filename);
			Environment.Read(doc.DocumentElement["Environment"]);
			Export.Read(doc.DocumentElement["Export"]);
			Protocols.Read(doc.DocumentElement["Protocols"]);
			Deanonym.Read(doc.DocumentElement["Deanonym"]);
		}

		public void Save()
		{
			// Creates the settings folder when needed, as XmlWriter.Create does not create missing
			// directories.
			Directory.CreateDirectory(Path.GetDirectoryName(Filename));
			XmlWriterSettings xmlSettings = new XmlWriterSettings();
			xmlSettings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(Filename, xmlSettings))
			{
				// The root and section names here must match those Load looks up, or the saved
				// values are not read back.
				writer.WriteStartElement("GlobalSettings");
				Environment.Write(writer, "Environment");
				Export.Write(writer, "Export");
				Protocols.Write(writer, "Protocols");
				Deanonym.Write(writer, "Deanonym");
				writer.WriteEndElement();
			}
		}
	}
}
