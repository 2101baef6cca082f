/*
 * Tests save and load GlobalSettings with XDG_CONFIG_HOME pointed at a random folder under the
 * temp path. Each test runs in its own instance, as xUnit makes them, so it reads and writes only
 * its own settings. Dispose restores the variable and deletes the folder if it exists. The checks
 * cover defaults when no file exists, a round trip of every value, section change events and
 * template file names.
 */
using System;
using System.IO;
using RALRARIX.ISKNLib.Settings;
using Xunit;

namespace RALRARIX.ISKNStudio.Tests
{
	/// <summary>Saving, loading, defaults and change events of the settings, in a settings folder of the test's own.</summary>
	public class SettingsTests : IDisposable
	{
		private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
		/// <summary>
		/// No folder is created here, which is why Dispose checks that it exists before deleting
		/// it.
		/// </summary>
		private readonly string _config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public SettingsTests()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
			if (Directory.Exists(_config)) Directory.Delete(_config, true);
		}

		[Fact]
		public void MissingFileGivesDefaults()
		{
			GlobalSettings settings = new GlobalSettings();
			// Load finds no file in the fresh folder, and the settings keep their defaults.
			settings.Load();
			Assert.True(settings.Export.InsertAll);
			Assert.True(settings.Environment.FormatAfterNewGDB);
			Assert.Equal(1000, settings.Protocols.MaxErrors);
			Assert.Equal("5.1", settings.Environment.TemplateVFKVersion);
			Assert.Equal("ISKNStudio", settings.Environment.TemporaryDirectoryName);
			Assert.Equal("", settings.Deanonym.CtiOsUrl);
			Assert.False(settings.Export.AutoClosePolygons);
		}

		[Fact]
		public void SaveThenLoadGivesEveryValueBack()
		{
			// Every value is set away from its default, so each loaded value can only come from
			// the saved file.
			GlobalSettings settings = new GlobalSettings();
			settings.Environment.ShowFullNamesInFilesViews = true;
			settings.Environment.ConfigurationKeyword = "KW";
			settings.Environment.DefaultFolder = "/data/vfk";
			settings.Environment.FormatAfterNewGDB = false;
			settings.Environment.OverwriteFeatureClassesWhileFormating = true;
			settings.Environment.TemplateVFKVersion = "6.0";
			settings.Environment.UsePseudoTemplate = true;
			settings.Environment.SelectExportTables = true;
			settings.Environment.SelectFeatureFactories = true;
			settings.Export.RequireRecordUniqueness = true;
			settings.Export.FormatZeroStringtoNull = true;
			settings.Export.IgnoreHistoricalSentences = true;
			settings.Export.IgnoreDeleteSentences = true;
			settings.Export.UnknownSentencesAsInsert = true;
			settings.Export.InsertAll = false;
			settings.Export.CorrectMistypedDates = true;
			settings.Export.AutoClosePolygons = true;
			// The list is given with a space and empty entries and is expected back as OPSUB;VLA.
			settings.Export.SetIgnoreAnonymStatesTblNames("OPSUB; VLA;;");
			settings.Protocols.MaxErrors = 12;
			settings.Protocols.ErrorsOnly = true;
			settings.Protocols.UpdateProtocolAfterCancel = true;
			settings.Deanonym.UserName = "uživatel";
			settings.Deanonym.Password = "heslo";
			settings.Deanonym.CtiOsUrl = "http://127.0.0.1:8080/ctios";
			settings.Save();

			GlobalSettings loaded = new GlobalSettings();
			loaded.Load();
			Assert.True(loaded.Environment.ShowFullNamesInFilesViews && loaded.Environment.OverwriteFeatureClassesWhileFormating &&
				loaded.Environment.UsePseudoTemplate && loaded.Environment.SelectExportTables && loaded.Environment.SelectFeatureFactories);
			Assert.False(loaded.Environment.FormatAfterNewGDB);
			Assert.Equal("KW", loaded.Environment.ConfigurationKeyword);
			Assert.Equal("/data/vfk", loaded.Environment.DefaultFolder);
			Assert.Equal("6.0", loaded.Environment.TemplateVFKVersion);
			Assert.True(loaded.Export.RequireRecordUniqueness && loaded.Export.FormatZeroStringtoNull && loaded.Export.IgnoreHistoricalSentences &&
				loaded.Export.IgnoreDeleteSentences && loaded.Export.UnknownSentencesAsInsert && loaded.Export.CorrectMistypedDates &&
				loaded.Export.AutoClosePolygons);
			Assert.False(loaded.Export.InsertAll);
			Assert.Equal("OPSUB;VLA", loaded.Export.GetIgnoreAnonymStatesTblNames());
			Assert.Equal(12, loaded.Protocols.MaxErrors);
			Assert.True(loaded.Protocols.ErrorsOnly && loaded.Protocols.UpdateProtocolAfterCancel);
			Assert.Equal("uživatel", loaded.Deanonym.UserName);
			Assert.Equal("heslo", loaded.Deanonym.Password);
			Assert.Equal("http://127.0.0.1:8080/ctios", loaded.Deanonym.CtiOsUrl);
		}

		[Fact]
		public void ChangesRaiseTheirSectionEventOnlyWhenTheValueChanges()
		{
			GlobalSettings settings = new GlobalSettings();
			int environment = 0, export = 0, deanonym = 0;
			settings.EnvironmentChanged += (s, e) => environment++;
			settings.ExportChanged += (s, e) => export++;
			settings.DeanonymChanged += (s, e) => deanonym++;

			// Assigning the same DefaultFolder twice raises EnvironmentChanged once. InsertAll is
			// already true by default, so only AutoClosePolygons and the table list count for
			// ExportChanged, which makes 2.
			settings.Environment.DefaultFolder = "/x";
			settings.Environment.DefaultFolder = "/x";
			settings.Export.InsertAll = true;
			settings.Export.AutoClosePolygons = true;
			settings.Export.SetIgnoreAnonymStatesTblNames("OPSUB");
			settings.Deanonym.Password = "p";
			// MaxErrors belongs to the protocols section, which no handler here listens to, so it
			// changes none of the three counts.
			settings.Protocols.MaxErrors = 5;
			Assert.Equal(new[] { 1, 2, 1 }, new[] { environment, export, deanonym });
		}

		[Fact]
		public void TemplateFilenamesFollowVersionAndPseudoTemplate()
		{
			EnvironmentSettings environment = new GlobalSettings().Environment;
			// Template files sit in Templates under the application base folder and carry the
			// version in their name, 5.1 by default.
			string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates");
			Assert.Equal(Path.Combine(dir, "template_5.1.vfk"), environment.TemplateVFKFilename());
			environment.UsePseudoTemplate = true;
			// UsePseudoTemplate switches TemplateVFKFilename to the pseudotemplate file, while the
			// personal template name stays on template_5.1.vfk.
			Assert.Equal(Path.Combine(dir, "pseudotemplate_5.1.vfk"), environment.TemplateVFKFilename());
			Assert.Equal(Path.Combine(dir, "template_5.1.vfk"), environment.PersonalTemplateVfkFilename());
		}
	}
}
