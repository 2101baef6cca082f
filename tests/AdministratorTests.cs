/*
 * Tests drive the Administrator's licence form through the Ui helpers and check the licence level
 * that RuntimeHelper stores. xUnit builds a new instance of the class for each test, so the field
 * initializer reads the stored level before every test and Dispose writes it back afterwards; a
 * test never leaves a changed level behind.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.esriSystem;
using RALRARIX.ISKNLib;
using Xunit;
using AdminForm = RALRARIX.ISKNStudio.Administrator.MainForm;

namespace RALRARIX.ISKNStudio.Tests
{
	/// <summary>The Administrator's jobs through its own form, and the licence check behind the Studio.</summary>
	public class AdministratorTests : IDisposable
	{
		private readonly string _saved = RuntimeHelper.ReadLicenseLevel();

		public void Dispose()
		{
			// A null saved level is written back as the empty string.
			RuntimeHelper.WriteLicenseLevel(_saved ?? "");
		}

		/// <summary>
		/// Runs the act inside Ui.Run on a shown form and reads LicenseString before the using
		/// block disposes the form. The value leaves the lambda through the captured local.
		/// </summary>
		private static string ShownLevel(Action<AdminForm> act)
		{
			string level = null;
			Ui.Run(() =>
			{
				using (AdminForm form = new AdminForm())
				{
					form.Show();
					act(form);
					level = form.LicenseString;
				}
			});
			return level;
		}

		[Fact]
		public void OpensShowingStoredLevelOrBasic()
		{
			RuntimeHelper.WriteLicenseLevel("Advanced");
			Assert.Equal("Advanced", ShownLevel(f => { }));
			RuntimeHelper.WriteLicenseLevel("nonsense");
			// An unrecognised stored level is expected to show as Basic.
			Assert.Equal("Basic", ShownLevel(f => { }));
		}

		[Fact]
		public void OkStoresChosenLevelAndCloses()
		{
			RuntimeHelper.WriteLicenseLevel("Basic");
			bool closed = false;
			ShownLevel(f =>
			{
				f.FormClosed += (s, e) => closed = true;
				Ui.Field<RadioButton>(f, "rbtnLicenseStandard").Checked = true;
				Ui.Field<Button>(f, "OKButton").PerformClick();
			});
			Assert.True(closed);
			Assert.Equal("Standard", RuntimeHelper.ReadLicenseLevel());
			Assert.Equal("Standard", ShownLevel(f => { }));
		}

		[Fact]
		public void StornoAndEscapeCloseWithoutStoring()
		{
			RuntimeHelper.WriteLicenseLevel("Basic");
			int closed = 0;
			ShownLevel(f =>
			{
				f.FormClosed += (s, e) => closed++;
				Ui.Field<RadioButton>(f, "rbtnLicenseAdvanced").Checked = true;
				Ui.Field<Button>(f, "StornoButton").PerformClick();
			});
			ShownLevel(f =>
			{
				f.FormClosed += (s, e) => closed++;
				Ui.Field<RadioButton>(f, "rbtnLicenseAdvanced").Checked = true;
				// Escape reaches the form as a dialog key through ProcessDialogKey, not as a
				// button click.
				Ui.Call(f, "ProcessDialogKey", Keys.Escape);
			});
			Assert.Equal(2, closed);
			Assert.Equal("Basic", RuntimeHelper.ReadLicenseLevel());
		}

		[Theory]
		[InlineData(null)]
		[InlineData("Basic")]
		[InlineData("Standard")]
		[InlineData("Advanced")]
		public void CheckOutLicenseRefusesEveryLevel(string level)
		{
			RuntimeHelper.WriteLicenseLevel(level ?? "");
			// AoInitializeClass reports every product as not licensed, so each level is refused.
			// The message must name the level, and an empty stored level is expected to be
			// reported as Basic.
			EISKNError error = Assert.Throws<EISKNError>(() => RuntimeHelper.CheckOutLicense());
			Assert.Contains(level ?? "Basic", error.Message);
		}
	}
}
