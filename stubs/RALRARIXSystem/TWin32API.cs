// Stand-in for the Win32 API wrapper (user32 SendMessage), written for ISKN Studio from its callers: there is
// no user32 here, so the edit-control messages that the Studio sends are answered from the text box itself,
// counting lines in its text as an edit control does.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RALRARIX.RALRARIXSystem
{
	public static class TWin32API
	{
		private const int EM_LINEINDEX = 0xbb;
		private const int EM_LINEFROMCHAR = 0xc9;
		private const int EM_GETFIRSTVISIBLELINE = 0xce;

		public static int SendMessage(int hWnd, int msg, int wParam, int lParam)
		{
			TextBoxBase box = Control.FromHandle(new IntPtr(hWnd)) as TextBoxBase;
			if (box == null) return 0;
			switch (msg)
			{
				case EM_LINEINDEX:
					return LineIndex(box.Text, wParam < 0 ? LineFromChar(box.Text, box.SelectionStart) : wParam);
				case EM_LINEFROMCHAR:
					return LineFromChar(box.Text, wParam < 0 ? box.SelectionStart : wParam);
				case EM_GETFIRSTVISIBLELINE:
					return box.GetLineFromCharIndex(box.GetCharIndexFromPosition(new Point(1, 1)));
				default:
					return 0;
			}
		}

		private static int LineFromChar(string text, int index)
		{
			int line = 0;
			for (int i = 0; i < index && i < text.Length; i++) if (text[i] == '\n') line++;
			return line;
		}

		private static int LineIndex(string text, int line)
		{
			int index = 0;
			for (int i = 0; i < line; i++)
			{
				index = text.IndexOf('\n', index) + 1;
				if (index == 0) return -1;
			}
			return index;
		}
	}
}
