/*
 * Runs deanonymization of a VFK document on a BackgroundWorker so the dialog stays responsive.
 * Execute subscribes the document's progress event and the worker's three events, then starts the
 * worker, whose DoWork calls the document's Deanonymize with the output path, template and both
 * protocols. Each document progress event is forwarded with ReportProgress and shown by the
 * ProgressChanged handler on the thread that started the worker. The completed handler removes
 * every subscription, writes summary captions, maps the outcome to a DialogResult and tells the
 * form the work has finished.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RALRARIX.ISKNLib;
using RALRARIX.ISKNLib.Vfk;


namespace RALRARIX.ISKNStudio
{
    public class DeanonymizeProgressAction : DocumentProgressAction
    {
        protected string _outPath;
        protected string _vfkTemplate;
        /// <summary>
        /// The action has one worker. Its handlers are added in Execute and removed in the
        /// completed handler, so each run starts with a single subscription of each.
        /// </summary>
        private BackgroundWorker bgwrk1 = new BackgroundWorker();
        protected ResultProtocol _exportProtocol;
        private DateTime _startTime;
        /// <summary>
        /// Kept in a field so the completed handler can remove the same delegate instance that
        /// Execute added to the document.
        /// </summary>
        private VfkDocument.VfkDocumentEventHandler _OnProgressHandler;

        public DeanonymizeProgressAction(String sCaption, VfkDocument ADocument, String outPath, String vfkTemplate, 
                        ErrorProtocol AErrorProtocol, ResultProtocol AResultProtocol)									  
            : base(sCaption, ADocument, AErrorProtocol, 1)
        {
            _exportProtocol = AResultProtocol;
            Init(outPath, vfkTemplate);
        }

        public DeanonymizeProgressAction(String sCaption, VfkDocument ADocument, String outPath, String vfkTemplate)									  
            : base(sCaption, ADocument, GlobalConstants.DocumentExportCaption, 1)
        {
            // This overload builds its own result protocol with the import caption; read it back
            // through ExportProtocol after the run.
            _exportProtocol = new ResultProtocol(GlobalConstants.DocumentExportCaption);
            Init(outPath, vfkTemplate);
        }

        protected void Init(String outPath, String vfkTemplate) {
            _outPath = outPath;
            _vfkTemplate = vfkTemplate;
            _OnProgressHandler = new VfkDocument.VfkDocumentEventHandler(_Document_OnProgress);
            bgwrk1.WorkerReportsProgress = true;
            bgwrk1.WorkerSupportsCancellation = true;
        }

        protected void _BackgroundWorker_OnProgress(object sender, ProgressChangedEventArgs progresArgs)
        {
            // The document's args travel as UserState. The bar uses their Percentage truncated by
            // the cast, so 42.7 shows as 42 although Convert.ToInt32 gave ReportProgress 43.
            VfkDocumentEventArgs args = (VfkDocumentEventArgs)progresArgs.UserState;
            _form.SetProgressValue(_originLevel, (int)args.Percentage);
            String text;
            // Progress text goes on a new line below the label text saved in Execute, or is
            // "Deanonymizuji..." alone when no element is given. The label is repainted only when
            // this text changes.
            text = _oldText + ((_oldText.Length > 0) ? "\n" : "");
            text = text + "Deanonymizuji" + ((args.Element == null) ? "..." : " - tabulka \"" + args.Element.Caption + "\"...");
            if (_form.InfoLabel.Text != text)
            {
                _form.InfoLabel.Text = text;
                _form.InfoLabel.Refresh();
            }
            Document_OnError(sender, progresArgs);
            Application.DoEvents();
        }

        protected override void _Document_OnProgress(object sender, VfkDocumentEventArgs args)
        {
            // Runs on the worker thread because the document raises it during Deanonymize, so it
            // hands the args to ReportProgress instead of touching the form here.
            bgwrk1.ReportProgress(Convert.ToInt32(args.Percentage), args);
        }

        protected void _Backgroundworker_OnDoWork(object sender, DoWorkEventArgs args)
        {
            // The completed handler reads a Boolean result; an exception thrown here reaches that
            // handler as args.Error.
            args.Result = _document.Deanonymize(_outPath, _vfkTemplate, _errorProtocol, _exportProtocol);
        }
        
        protected void _Backgroundworker_OnCompleted(Object sender, RunWorkerCompletedEventArgs args)
        {
			bgwrk1.ProgressChanged -= _BackgroundWorker_OnProgress;;
			bgwrk1.DoWork -= _Backgroundworker_OnDoWork;
			bgwrk1.RunWorkerCompleted -= _Backgroundworker_OnCompleted;
            _document.OnProgress -= _OnProgressHandler;
            
            // Captions are built only after the run, so they carry the start and end times and the
            // final counts, for example "... : 2 chyb, 0 varování".
            _errorProtocol.Caption = GlobalConstants.DocumentDeanonymCaption + " (začátek : " + _startTime.ToString() + ", konec : " + DateTime.Now.ToString() + ") : " + _errorProtocol.ErrorsCount.ToString() + " chyb, " +
                                     _errorProtocol.WarningsCount.ToString() + " varování";
            _errorProtocol.Lines.WriteLines = true;
            _errorProtocol.Lines.SetWriteLinesToChildren(true);
            _exportProtocol.Caption = GlobalConstants.DocumentDeanonymCaption + " (začátek : " + _startTime.ToString() + ", konec : " + DateTime.Now.ToString() + ") : " + _exportProtocol.SuccessCount.ToString() + " řádků deanonymizováno, " +
                                      _exportProtocol.FailCount.ToString() + " řádků odmítnuto - zapsáno do chybového výstupu, " + _exportProtocol.MissingCount.ToString() + " řádků vynecháno";
            _exportProtocol.Lines.WriteLines = true;
            _exportProtocol.Lines.SetWriteLinesToChildren(true);

            // osetreni uzivatelskeho preruseni
            if (args.Cancelled || ((args.Error != null) && (args.Error is EAbortException)))
            {
                // Cancellation and an EAbortException both count as a user abort and are not shown
                // as errors. Any other exception is displayed and gives No, and only a true
                // Boolean result gives OK.
                _result = DialogResult.Abort;
            } 
            // osetreni chyby
            else if (args.Error != null) {
                ShowError(args.Error);
                _result = DialogResult.No;
            }
            // osetreni vysledku
            else if (args.Result is Boolean)
			{
                if ((Boolean)args.Result)
					_result = DialogResult.OK;
				else
                    _result = DialogResult.No;
			}
            else
                _result = DialogResult.No;
                       
            // Called last, after the result and captions are set, so the form sees the final state
            // when it finishes.
            _form.Finished();
        }

        
        protected internal override void Execute()
        {
            // Kept in a field because the captions are written later in the completed handler, not
            // in this method.
            _startTime = DateTime.Now;
            _oldText = _form.InfoLabel.Text;
			_form.GetProgressBar(_originLevel).Minimum = 0;
			_form.GetProgressBar(_originLevel).Maximum = 100;
			_form.ErrorsCountLabel.Text = "Počet chyb : 0";
            _document.OnProgress += _OnProgressHandler;
			_document.CallbackPercents = 0.5;
			_errorProtocol.Clear();
            _exportProtocol.Clear();
             
            bgwrk1.ProgressChanged += _BackgroundWorker_OnProgress;
            bgwrk1.RunWorkerCompleted += _Backgroundworker_OnCompleted;
            bgwrk1.DoWork += _Backgroundworker_OnDoWork;
            // Returns at once; the outcome arrives in _Backgroundworker_OnCompleted.
            bgwrk1.RunWorkerAsync();
        }

        public override void Start()
        {
            // Preset before starting; the completed handler overwrites it with the real outcome.
            _result = DialogResult.OK;
            Execute();
        }

        public ResultProtocol ExportProtocol
		{
			get { return _exportProtocol;}
		}
    }
}
