using System;

namespace RALRARIX.ISKNLib
{
	/// <summary>
	/// Chyba ISKN s podrobnějším popisem
	/// </summary>
	public class EISKNError : Exception
	{
		private string _moreDescription;

		public EISKNError(string message)
			: this(message, "")
		{
		}

		public EISKNError(string message, string moreDescription)
			: base(message)
		{
			_moreDescription = moreDescription;
		}

		public string MoreDescription
		{
			get { return _moreDescription; }
		}
	}

	/// <summary>
	/// Přerušení běžící operace uživatelem
	/// </summary>
	public class EAbortException : Exception
	{
		public EAbortException()
			: base("Operace byla přerušena.")
		{
		}
	}
}
