/*
 * Exports a VFK document to an XML file synchronously on the calling thread and shows per-table
 * progress on one bar. Execute attaches progress and error handlers, clears both protocols and
 * calls Export. The finally block detaches the handlers and writes captions with the start and end
 * times and the counts from both protocols, even when Export throws.
 */
using System;
using System.Windows.Forms;
using RALRARIX.ISKNLib;
using RALRARIX.ISKNLib.Vfk;

        
namespace RALRARIX.ISKNStudio
{
    public class XmlExportProgressAction : DocumentProgressAction
    {
        protected String _xmlFilename;
        protected ResultProtocol _exportProtocol;
     
		public XmlExportProgressAction(String sCaption, VfkDocument ADocument, String xmlFilename, 
                        ErrorProtocol AErrorProtocol, ResultProtocol AResultProtocol)									  
			: base(sCaption, ADocument, AErrorProtocol, 1)
        {
            _xmlFilename = xmlFilename;
            _exportProtocol = AResultProtocol;
        }

		public XmlExportProgressAction(String sCaption, VfkDocument ADocument, String xmlFilename)									  
			: base(sCaption, ADocument, GlobalConstants.DocumentExportCaption, 1)
        {
            _xmlFilename = xmlFilename;
            // With this overload the result protocol is created here; read it back through
            // ExportProtocol after the run.
            _exportProtocol = new ResultProtocol(GlobalConstants.DocumentExportCaption);
        }
      
        protected override void _Document_OnProgress(object sender, VfkDocumentEventArgs args)
        {
            // Runs inside Export on the same thread, so the form is updated directly and DoEvents
            // keeps it responsive. The percentage is truncated, so 33.9 shows as 33.
            _form.SetProgressValue(_originLevel, (int)args.Percentage);
            String text;
            // The label shows the saved text, a new line, then the table caption in quotes, or
            // just "..." when no element is given. It is repainted only when the text changes.
            text = _oldText + ((_oldText.Length > 0) ? "\n" : "");
            text = text + "Exportuji do XML"  + ((args.Element == null) ? "..." : " - tabulka \"" + args.Element.Caption + "\"...");
            if (_form.InfoLabel.Text != text)
            {
                _form.InfoLabel.Text = text;
                _form.InfoLabel.Refresh();
            }
            Application.DoEvents();
        }

        protected internal override void Execute()
        {
            EventHandler eventError = new EventHandler(Document_OnError);
            VfkDocument.VfkDocumentEventHandler _OnProgressHandler = new VfkDocument.VfkDocumentEventHandler(_Document_OnProgress);

			DateTime time = DateTime.Now;
			try
			{
				_oldText = _form.InfoLabel.Text;
				_form.GetProgressBar(_originLevel).Minimum = 0;
				_form.GetProgressBar(_originLevel).Maximum = 100;
				_form.ErrorsCountLabel.Text = "Počet chyb : 0";
				_document.OnProgress += _OnProgressHandler;
                _document.OnError += eventError;
				_document.CallbackPercents = 0.5;
				_errorProtocol.Clear();
                _exportProtocol.Clear();
                
                _document.Export(_xmlFilename, _errorProtocol, _exportProtocol);
            }
            finally
            {
                _document.OnProgress -= _OnProgressHandler;
                _document.OnError -= eventError; 
                _errorProtocol.Caption = GlobalConstants.DocumentExportCaption + " (začátek : " + time.ToString() + ", konec : " + DateTime.Now.ToString() + ") : " + _errorProtocol.ErrorsCount.ToString() + " chyb, " +
                                         _errorProtocol.WarningsCount.ToString() + " varování";
                _errorProtocol.Lines.WriteLines = true;
                _errorProtocol.Lines.SetWriteLinesToChildren(true);
                // Example result caption: "... : 10 řádků úspěšně zpracováno (6 vkladů, 3 změn, 1
                // výmazů), 2 řádků odmítnuto".
                _exportProtocol.Caption = GlobalConstants.DocumentExportCaption + " (začátek : " + time.ToString() + ", konec : " + DateTime.Now.ToString() + ") : " + _exportProtocol.SuccessCount.ToString() + " řádků úspěšně zpracováno (" +
                                          _exportProtocol.InsertCount.ToString() + " vkladů, " + _exportProtocol.UpdateCount.ToString() + " změn, " + _exportProtocol.DeleteCount.ToString() + " výmazů), " + _exportProtocol.FailCount.ToString() + " řádků odmítnuto";
                _exportProtocol.Lines.WriteLines = true;
                _exportProtocol.Lines.SetWriteLinesToChildren(true);
            }
        }

		public ResultProtocol ExportProtocol
		{
			get { return _exportProtocol;}
		}
    }
}
