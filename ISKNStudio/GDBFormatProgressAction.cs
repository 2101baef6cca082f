/*
 * Formats an ArcGIS feature workspace from the settings' template VFK document. Execute warns when
 * the workspace already holds datasets and stops with Abort unless the user agrees. When the
 * overwrite setting is on, it first deletes feature classes and then tables. It then calls
 * FormatGdb with the workspace, licence code and settings while document progress is shown on the
 * form.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;

using RALRARIX.ISKNLib;
using RALRARIX.ISKNLib.Settings;
using RALRARIX.ISKNLib.Vfk;

namespace RALRARIX.ISKNStudio
{
    public partial class GDBFormatProgressAction : DocumentProgressAction
    {
        protected IFeatureWorkspace _workspace;
        protected GlobalSettings _settings;

        /// <summary>
        /// Handed to FormatGdb unchanged.
        /// </summary>
        protected esriLicenseProductCode _license;

        public const String EXC_REQUIRED_LICENSE = "Aplikace nemá licenci požadovanou pro tuto operaci.";

        public GDBFormatProgressAction(String sCaption, IFeatureWorkspace workspace, esriLicenseProductCode lLicense, GlobalSettings settings) 
            : base(sCaption, settings.GetTemplateDocument(), (ErrorProtocol)null, 1)
        {
            _workspace = workspace;
            _settings = settings;
            _license = lLicense;
            _document.Load();
        }

        protected internal override void Execute()
        {
            VfkDocument.VfkDocumentEventHandler _OnProgressHandler = new VfkDocument.VfkDocumentEventHandler(_Document_OnProgress);
                        
			try
			{
				IEnumDataset enumDataset = ((IWorkspace)_workspace).get_Datasets(esriDatasetType.esriDTAny);
                enumDataset.Reset();

                String message = '\'' + ((IWorkspace)_workspace).PathName + "'\nZadaná geodatabáze není prázdná.";
                if (_settings.Environment.OverwriteFeatureClassesWhileFormating)
                    message += "\nDojde k přepsání všech tabulek a tříd prvků!";
                message += "\nChcete přesto pokračovat?";
                // The prompt appears only when the first Next() returns a dataset; an empty
                // workspace skips it through the short-circuit. The message holds the quoted path,
                // the not-empty line, the overwrite line when that setting is on, and the
                // question.
                if ((enumDataset.Next() == null) || (MessageBox.Show(message, "Upozornění - " + GlobalConstants.FormatCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == 
                                                               DialogResult.Yes))
                {
                    _oldText = _form.InfoLabel.Text;
                    _document.OnProgress += _OnProgressHandler;
                    if (_settings.Environment.OverwriteFeatureClassesWhileFormating)
                    {
                        _form.InfoLabel.Text = "Odstraňuji třídy prvků...";
                        _form.InfoLabel.Refresh();
                        DeleteFeatureClasses();
                        _form.InfoLabel.Text = "Odstraňuji tabulky...";
                        _form.InfoLabel.Refresh();
                        DeleteTables();
                    }
                    //Format
                    _document.FormatGdb(_workspace, _license, true, _settings);
                }
                else
                    _result = DialogResult.Abort;
			}
		    finally
			{
				// Runs on every path, including when the user declined and no handler was added.
				_document.OnProgress -= _OnProgressHandler;
			}
        }

		public override void SetForm()
		{
            // This action shows no error count. Its step text shows only when it deletes the old
            // tables and feature classes first, so the info label is hidden otherwise.
            if (!_settings.Environment.OverwriteFeatureClassesWhileFormating)
                _form.InfoLabel.Hide();
            _form.ErrorsCountLabel.Hide();
			base.SetForm();
		}
    }
}
