/*
 * Validates a VFK document synchronously and reports the findings into an error protocol, checking
 * against either a template document or an ArcGIS workspace. Execute attaches progress and error
 * handlers, clears the protocol and calls the matching Validate overload. The finally block
 * detaches the handlers and writes a caption with start time, end time and counts, even when
 * validation throws.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;

using RALRARIX.ISKNLib;
using RALRARIX.ISKNLib.Vfk;

namespace RALRARIX.ISKNStudio
{
    public class DocumentCheckProgressAction : DocumentProgressAction
    {
		protected VfkDocument _template;
		protected IWorkspace _workspace;
		/// <summary>
		/// Passed to Validate on each run. Being a public field, it can be changed between
		/// construction and Execute.
		/// </summary>
		public Boolean OnlyErrors;

		public DocumentCheckProgressAction(String sCaption, VfkDocument ADocument, VfkDocument ATemplate,
			                               ErrorProtocol AProtocol, Boolean bOnlyErrors)
			: base(sCaption, ADocument, AProtocol, 1)
		{
			_template = ATemplate;
			// The template is loaded when the action is built, so Execute validates against a
			// document that is already loaded.
			_template.Load();
			_workspace = null;
			OnlyErrors = bOnlyErrors;
		}

		public DocumentCheckProgressAction(String sCaption, VfkDocument ADocument, VfkDocument ATemplate,
			Boolean bOnlyErrors)
			: base(sCaption, ADocument, GlobalConstants.DocumentCheckCaption, 1)
		{
			_template = ATemplate;
			_template.Load();
			_workspace = null;
			OnlyErrors = bOnlyErrors;
		}

		public DocumentCheckProgressAction(String sCaption, VfkDocument ADocument, IWorkspace AWorkspace,
			ErrorProtocol AProtocol, Boolean bOnlyErrors)
			: base(sCaption, ADocument, AProtocol, 1)
		{
			// Workspace constructors leave the template null. Execute picks the Validate overload
			// by testing _workspace alone.
			_template = null;
			_workspace = AWorkspace;
			OnlyErrors = bOnlyErrors;
		}

		public DocumentCheckProgressAction(String sCaption, VfkDocument ADocument, IWorkspace AWorkspace,
			Boolean bOnlyErrors)
			: base(sCaption, ADocument, GlobalConstants.DocumentCheckCaption, 1)
		{
			_template = null;
			_workspace = AWorkspace;
			OnlyErrors = bOnlyErrors;
		}

        protected internal override void Execute()
        {
            // The handlers are locals, so finally removes the same instances it added.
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
				
                if (_workspace == null)
					_document.Validate(_template, _errorProtocol, OnlyErrors);
				else
					_document.Validate(_workspace, _errorProtocol, OnlyErrors);
			}
			finally
			{
				_document.OnProgress -= _OnProgressHandler;
				_document.OnError -= eventError;
                _errorProtocol.Caption = GlobalConstants.DocumentCheckCaption + " (začátek : " + time.ToString() + ", konec : " + DateTime.Now.ToString() + ") : " + _errorProtocol.ErrorsCount.ToString() + " chyb, " +
										 _errorProtocol.WarningsCount.ToString() + " varování";
				_errorProtocol.Lines.WriteLines = true;
				_errorProtocol.Lines.SetWriteLinesToChildren(true);
			}
        }

		public override void SetForm()
		{
            _form.InfoLabel.Hide();
			base.SetForm();
		}
    }
}
