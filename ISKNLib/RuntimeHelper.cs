using System;
using Microsoft.Win32;
using ESRI.ArcGIS;
using ESRI.ArcGIS.esriSystem;

namespace RALRARIX.ISKNLib
{
	/// <summary>
	/// Připojení k jádru ArcGIS a licence
	/// </summary>
	public static class RuntimeHelper
	{
		private const string LicenseKeyName = @"SOFTWARE\RALRARIX\ISKNStudio";
		private const string LicenseValueName = "LicenseLevel";

		/// <summary>
		/// Připojí jádro ArcGIS Desktop
		/// </summary>
		public static void BindRuntime()
		{
			if (!RuntimeManager.Bind(ProductCode.Desktop))
				throw new EISKNError("Nelze připojit jádro ArcGIS.", "ArcGIS Desktop není nainstalován.");
		}

		/// <summary>
		/// Přečte uloženou úroveň licence, null když žádná není uložena
		/// </summary>
		public static string ReadLicenseLevel()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LicenseKeyName))
			{
				return (key == null) ? null : key.GetValue(LicenseValueName) as string;
			}
		}

		/// <summary>
		/// Uloží úroveň licence
		/// </summary>
		public static void WriteLicenseLevel(string level)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(LicenseKeyName))
			{
				key.SetValue(LicenseValueName, level);
			}
		}

		/// <summary>
		/// Získá licenci uložené úrovně (žádná uložená: Basic)
		/// </summary>
		public static IAoInitialize CheckOutLicense()
		{
			string level = ReadLicenseLevel();
			esriLicenseProductCode code;
			if (level == "Standard") code = esriLicenseProductCode.esriLicenseProductCodeStandard;
			else if (level == "Advanced") code = esriLicenseProductCode.esriLicenseProductCodeAdvanced;
			else
			{
				level = "Basic";
				code = esriLicenseProductCode.esriLicenseProductCodeBasic;
			}
			IAoInitialize aoInitialize = new AoInitializeClass();
			if (aoInitialize.IsProductCodeAvailable(code) == esriLicenseStatus.esriLicenseAvailable &&
				aoInitialize.Initialize(code) == esriLicenseStatus.esriLicenseCheckedOut)
				return aoInitialize;
			throw new EISKNError("Licence ArcGIS Desktop " + level + " není k dispozici.",
				"Úroveň licence lze změnit v programu ISKN Studio Administrator.");
		}
	}
}
