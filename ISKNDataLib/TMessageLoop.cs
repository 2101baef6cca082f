using System;
using System.Windows.Forms;

namespace RALRARIX.ISKNDataLib
{
	/// <summary>
	/// Zpracování čekajících zpráv okna
	/// </summary>
	public static class TMessageLoop
	{
		/// <summary>Pumps the pending messages of the window (at most count rounds).</summary>
		public static void Execute(int hWnd, int count)
		{
			for (int i = 0; i < count; i++) Application.DoEvents();
		}
	}
}
