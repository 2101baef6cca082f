// Stand-in for the ArcGIS host (ArcObjects runtime, licensing and COM support), written for ISKN Studio
// from its callers. It never grants a licence: every product code is reported as not licensed.
using System;

namespace ESRI.ArcGIS
{
	public enum ProductCode { Engine, Desktop, Server }

	public static class RuntimeManager
	{
		/// <summary>Binding the runtime is no licence; the stand-in runtime is always there.</summary>
		public static bool Bind(ProductCode productCode)
		{
			return true;
		}
	}
}

namespace ESRI.ArcGIS.esriSystem
{
	public enum esriLicenseProductCode
	{
		esriLicenseProductCodeBasic = 40,
		esriLicenseProductCodeStandard = 50,
		esriLicenseProductCodeAdvanced = 60
	}

	public enum esriLicenseStatus
	{
		esriLicenseAvailable = 10,
		esriLicenseNotLicensed = 20,
		esriLicenseUnavailable = 30,
		esriLicenseFailure = 40,
		esriLicenseAlreadyInitialized = 50,
		esriLicenseNotInitialized = 60,
		esriLicenseCheckedOut = 70,
		esriLicenseCheckedIn = 80
	}

	public interface IAoInitialize
	{
		esriLicenseStatus IsProductCodeAvailable(esriLicenseProductCode productCode);
		esriLicenseStatus Initialize(esriLicenseProductCode productCode);
		esriLicenseProductCode InitializedProduct();
		void Shutdown();
	}

	public interface IPropertySet
	{
	}

	public interface UID
	{
	}

	/// <summary>The licence manager of the stand-in: no product is licensed here, so none is checked out.</summary>
	public class AoInitializeClass : IAoInitialize
	{
		public esriLicenseStatus IsProductCodeAvailable(esriLicenseProductCode productCode)
		{
			return esriLicenseStatus.esriLicenseNotLicensed;
		}

		public esriLicenseStatus Initialize(esriLicenseProductCode productCode)
		{
			return esriLicenseStatus.esriLicenseNotLicensed;
		}

		public esriLicenseProductCode InitializedProduct()
		{
			throw new InvalidOperationException("No product is initialized.");
		}

		public void Shutdown()
		{
		}
	}
}

namespace ESRI.ArcGIS.ADF
{
	public class ComReleaser
	{
		/// <summary>There are no COM objects here, so there is nothing to release.</summary>
		public static void ReleaseCOMObject(object o)
		{
		}
	}
}

namespace ESRI.ArcGIS.ADF.COMSupport
{
	public static class AOUninitialize
	{
		public static void Shutdown()
		{
		}
	}
}
