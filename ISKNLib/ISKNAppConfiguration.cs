using System;

namespace RALRARIX.ISKNLib
{
	/// <summary>
	/// Konfigurace aplikace ISKN Studio
	/// </summary>
	public enum ISKNAppConfiguration
	{
		v10_Free,
		v10_Full,
		v10_Plans,
		ISKN_VIEW,
		Browser
	}
}
