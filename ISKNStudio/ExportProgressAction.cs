using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using RALRARIX.ISKNLib.Vfk;
using RALRARIX.ISKNLib;

namespace RALRARIX.ISKNStudio
{
	/// <summary>
	/// DocumentProgressAction implementation for the document export to a geodatabase
	/// </summary>
	public class ExportProgressAction: DocumentProgressAction
	{
		protected IWorkspace _workspace;
		/// <summary>
		/// Holds a results protocol during the export to a database
		/// </summary>
		protected ResultProtocol _exportProtocol;
		protected System.Collections.ArrayList _tablesToExport;

		/// <summary>
		/// Constructor, this class
		/// </summary>
		/// <param name="sCaption"></param>
		/// <param name="ADocument"></param>
		/// <param name="AWorkspace"></param>
		/// <param name="AErrorProtocol"></param>
		/// <param name="AResultProtocol"></param>
		public ExportProgressAction(string sCaption, VfkDocument ADocument, IWorkspace AWorkspace, System.Collections.ArrayList tablesToExport, ErrorProtocol AErrorProtocol, ResultProtocol AResultProtocol)
			:base(sCaption, ADocument, AErrorProtocol, 1)
		{
			this._workspace = AWorkspace;
			this._exportProtocol = AResultProtocol;
			this._tablesToExport = tablesToExport;
		}

		public ExportProgressAction(string sCaption, VfkDocument ADocument, IWorkspace AWorkspace, System.Collections.ArrayList tablesToExport)
			:base(sCaption, ADocument, "Import dat z dokumentu ISKN", 1)
		{
			this._workspace = AWorkspace;
			this._exportProtocol = new ResultProtocol("Import dat z dokumentu ISKN");
			this._tablesToExport = tablesToExport;
		}

		/// <summary>
		/// Displays the export progress on the ProgressForm
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected override void _Document_OnProgress(object sender, VfkDocumentEventArgs args)
		{
			_form.SetProgressValue(this._originLevel, (int)(args.Percentage));
			string S = _oldText +  (_oldText.Length > 0 ? "\n" : "");
			// With no current element, S is set to the label's own text, so the existing text is
			// kept and no repaint happens.
			if (args.Element == null)
				S = _form.InfoLabel.Text;
			else if (_tablesToExport == null || _tablesToExport.Contains(args.Element.Caption))
				S += "Zapisuji do geodatabáze - tabulka \"" + args.Element.Caption + "\"...";
			else
				S += "Načítám data - tabulka \"" + args.Element.Caption + "\"...";
			if (_form.InfoLabel.Text != S)
			{
				_form.InfoLabel.Text = S;
				_form.InfoLabel.Refresh();
			}
			System.Windows.Forms.Application.DoEvents();
		}

		/// <summary>
		/// Processes pending application events
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected void _Document_OnEndBlock(object sender, VfkDocumentEventArgs args)
		{
			System.Windows.Forms.Application.DoEvents();
		}

		/// <summary>
		/// Executes a process of exporting data from a document file to a geodatabase and
		/// displays progress information on the ProgressForm.
		/// </summary>
		protected internal override void Execute()
		{
			// Handlers are kept in locals so the same delegate instances can be unsubscribed in
			// the finally block.
			VfkDocument.VfkDocumentEventHandler progressHandler, endBlockHandler;
			EventHandler errorHandler;
			DateTime startTime;
			// Starting time
			startTime = DateTime.Now;
			progressHandler = new VfkDocument.VfkDocumentEventHandler(this._Document_OnProgress); // Document progress handler
			endBlockHandler = new VfkDocument.VfkDocumentEventHandler(this._Document_OnEndBlock); // Document end block handler
			errorHandler = new EventHandler(this.Document_OnError); // Error event handler
			try
			{
				// The label text is saved so progress lines are appended below it instead of
				// replacing it.
				this._oldText = _form.InfoLabel.Text; // Original text in the information label
				_form.GetProgressBar(this._originLevel).Minimum = 0;
				_form.GetProgressBar(this._originLevel).Maximum = 100; // Max value of the progress bar for this action
				_form.ErrorsCountLabel.Text = "Počet chyb : 0"; // Errors count clear
				// Events declaring
				_document.OnProgress += progressHandler;
				_document.OnError += errorHandler;
				_document.OnEndBlock += endBlockHandler;

				// Onprogres perioda
				_document.CallbackPercents = 0.5;

				// Protocols reset
				_errorProtocol.Clear();
				_exportProtocol.Clear();

				// Document export
				if (_tablesToExport == null)
					_document.Export(_workspace, _errorProtocol, _exportProtocol);
				else
					_document.Export(_workspace, _tablesToExport, _errorProtocol, _exportProtocol);
			}
			finally
			{
				// Event reset
				_document.OnProgress -= progressHandler;
				_document.OnError -= errorHandler;
				_document.OnEndBlock -= endBlockHandler;
				// Protocol captions reset
				this._errorProtocol.Caption = "Import dat z dokumentu ISKN (začátek : " + startTime.ToString() + ", konec : " + DateTime.Now.ToString() + ") : "
					+ ErrorProtocol.ErrorsCount.ToString() + " chyb, "
					+ ErrorProtocol.WarningsCount + " varování";
				this._errorProtocol.Lines.WriteLines = true;
				this._errorProtocol.Lines.SetWriteLinesToChildren(true);

				this._exportProtocol.Caption = "Import dat z dokumentu ISKN (začátek : " + startTime.ToString() + ", konec : " + DateTime.Now.ToString() + ") : "
					+ _exportProtocol.SuccessCount.ToString() + " řádků úspěšně zpracováno ("
					+ _exportProtocol.InsertCount.ToString() + " vkladů, "
					+ _exportProtocol.UpdateCount.ToString() + " změn, "
					+ _exportProtocol.DeleteCount.ToString() + " výmazů), "
					+ _exportProtocol.FailCount.ToString() + " řádků odmítnuto.";
				this._exportProtocol.Lines.WriteLines = true;
				this._exportProtocol.Lines.SetWriteLinesToChildren(true);
			}
		}

		public ResultProtocol ExportProtocol
		{
			get
			{
				return _exportProtocol;
			}
		}
	}
}
