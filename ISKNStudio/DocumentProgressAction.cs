using System;
using RALRARIX.ISKNLib.Vfk;
using RALRARIX.ISKNLib;

namespace RALRARIX.ISKNStudio
{
	/// <summary>
	/// Represents the ProgressAction class, which displays a document import or export information
	/// on the 'ProgressForm'.
	/// </summary>
	public abstract class DocumentProgressAction: ProgressAction
	{
		/// <summary>
		/// Document being imported or exported. Abort forwards to it, so it must be set before the
		/// action can be cancelled.
		/// </summary>
		protected VfkDocument _document;
		/// <summary>
		/// Holds an errors protocol during the export to a database
		/// </summary>
		protected ErrorProtocol _errorProtocol;

		/// <summary>
		/// Constructor, this class
		/// </summary>
		/// <param name="sCaption"></param>
		/// <param name="ADocument"></param>
		/// <param name="AProtocol"></param>
		/// <param name="iLevelsCount"></param>
		public DocumentProgressAction(string sCaption, VfkDocument ADocument, ErrorProtocol AProtocol, int iLevelsCount)
			:base(sCaption, iLevelsCount)
		{

			this._document = ADocument;
			this._errorProtocol = AProtocol;
		}

		/// <summary>
		/// Use this overload when the caller has no protocol to share. It creates a separate error
		/// protocol with the given caption.
		/// </summary>
		public DocumentProgressAction(string sCaption, VfkDocument ADocument, string ErrProCaption, int iLevelsCount)
			:base(sCaption, iLevelsCount)
		{	

			this._document = ADocument;
			this._errorProtocol = new ErrorProtocol(ErrProCaption);
		}

		protected virtual void _Document_OnProgress(object sender, VfkDocumentEventArgs args)
		{
			_form.SetProgressValue(this._originLevel, (int)args.Percentage);
			string S = _oldText + (_oldText.Length > 0 ? "\n" : "") + "Načítám dokument...";
			// Comparing first skips a repaint when the text has not changed between frequent
			// progress callbacks.
			if (_form.InfoLabel.Text != S)
			{
				_form.InfoLabel.Text = S;
				_form.InfoLabel.Refresh();
			}
			// The work runs on the UI thread, so this keeps the form painting and lets a cancel
			// click reach Abort.
			System.Windows.Forms.Application.DoEvents();
		}

		protected void Document_OnError(Object Sender, EventArgs e)
		{
			// Reads the running total from the protocol, so the label always shows the full count
			// and not just the latest error.
			_form.ErrorsCountLabel.Text = "Počet chyb : " + ErrorProtocol.ErrorsCount;
		}

		public override void Abort()
		{
			_document.Abort();
		}

		public VfkDocument Document
		{
			get
			{
				return _document;
			}
			set
			{
				_document = value;
			}
		}

		public ErrorProtocol ErrorProtocol
		{
			get
			{
				return _errorProtocol;
			}
		}
	}
}
