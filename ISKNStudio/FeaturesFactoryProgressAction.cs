/*
 * Drives a features factory that builds geodatabase features and shows its progress on two bars of
 * the progress form. Execute sets both bars to 0–100, hooks the factory's outer and inner
 * callbacks and its error, query and create events, clears both protocols and runs the factory
 * synchronously. The finally block unhooks everything, writes summary captions and restores the
 * info label. The outer callback calls DoEvents, so the form can handle input such as an abort
 * request while the factory runs, and Abort passes that request on.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;

using RALRARIX.ISKNLib;
using RALRARIX.ISKNLib.Settings;
using RALRARIX.ISKNDataLib;

namespace RALRARIX.ISKNStudio
{
    public class FeaturesFactoryProgressAction : ProgressAction
    {
        protected ISKNDataLib.TFeaturesFactory _factory;
        protected IWorkspace _workspace;
        protected IWorkspace _tempWorkspace;

        protected ErrorProtocol _errorProtocol;
        protected ResultProtocol _factoryProtocol;
         
        /// <summary>
        /// Holds the last text built by the outer callback. The query and create handlers add a
        /// further line below it. Before the first outer callback it is null, so they show only the
        /// new line.
        /// </summary>
        protected String _newText;
       

        public FeaturesFactoryProgressAction(String sCaption, ISKNDataLib.TFeaturesFactory AFactory,
                             IWorkspace AWorkspace, ErrorProtocol AErrorProtocol, ResultProtocol AFactoryProtocol)
            : base(sCaption, 2)
        {
            _factory = AFactory;
            _workspace = AWorkspace;
            _errorProtocol = AErrorProtocol;
            _factoryProtocol = AFactoryProtocol;
        }

        public FeaturesFactoryProgressAction(String sCaption, ISKNDataLib.TFeaturesFactory AFactory,
                                             IWorkspace AWorkspace)
            : base(sCaption, 2)
        {
            _factory = AFactory;
            _workspace = AWorkspace;
            _errorProtocol = new ErrorProtocol(GlobalConstants.FeatureFactoryCaption);
            _factoryProtocol = new ResultProtocol(GlobalConstants.FeatureFactoryCaption);
        }

		protected void FactoryOuterCallback(Object Sender, double Status, String Text)
        {
            // Status is truncated, so 57.9 shows as 57. The text is the saved label text plus Text
            // on a new line, and the label is repainted only when it changes.
            _form.SetProgressValue(_originLevel, (int) Status);
            _newText = _oldText + ((_oldText.Length > 0) ? "\n" : "") + Text;
            if (_form.InfoLabel.Text != _newText)
            {
                _form.InfoLabel.Text = _newText;
                _form.InfoLabel.Refresh();
            }
            System.Windows.Forms.Application.DoEvents();
        }

        protected void FactoryInnerCallback(Object Sender, double Status)
        {
            // Unlike the outer bar, the inner bar receives Status without an int cast.
            _form.SetProgressValue(_originLevel + 1, Status);
            TMessageLoop.Execute(_form.Handle.ToInt32(), 1);
        }

        protected void Factory_OnError(System.Object sender, EventArgs e)
        {
            // The count is read from the error protocol, not from the event args.
            _form.ErrorsCountLabel.Text = "Počet chyb : " + _errorProtocol.ErrorsCount.ToString();
        }

        protected void Factory_OnQuery(System.Object sender, String Text)
        {
            _form.InfoLabel.Text = _newText + "\n" + Text;
            _form.InfoLabel.Refresh();
        }

        protected void Factory_OnFeaturesCreate(System.Object sender, EventArgs e)
        {
            _form.InfoLabel.Text = _newText + "\n" + "Zapisuji do geodatabáze...";
            _form.InfoLabel.Refresh();
        }

        protected internal override void Execute()
        {
            EventHandler eventError = new EventHandler(Factory_OnError);
            TFeatureFactory.TOnQueryHandler eventQuery = new TFeatureFactory.TOnQueryHandler(Factory_OnQuery);
            EventHandler eventCreate= new EventHandler(Factory_OnFeaturesCreate);

            DateTime time = DateTime.Now;
            try
            {
                _oldText = _form.InfoLabel.Text;
                _form.ErrorsCountLabel.Text = "Počet chyb : 0";
                // _levelsCount comes from the base constructor, which is 2 here, so both bars are
                // reset.
                for (int i = 0; i < _levelsCount; i++)
                {
                    _form.GetProgressBar(_originLevel + i).Minimum = 0;
                    _form.GetProgressBar(_originLevel + i).Maximum = 100;
                }

                _factory.OuterCallback = new TFeaturesFactory.TCallback(this.FactoryOuterCallback);
                _factory.InnerCallback = new TFeatureFactory.TCallback(this.FactoryInnerCallback);
                _factory.OnError += eventError;
                _factory.OnQuery += eventQuery;
                _factory.OnFeaturesCreate += eventCreate;

                _errorProtocol.Clear();
                _factoryProtocol.Clear();

                _factory.Execute(_workspace, _errorProtocol, _factoryProtocol);
            }
            finally
            {
                // Callbacks are cleared and events removed even on failure, so a reused factory no
                // longer calls into this finished action.
                _factory.OuterCallback = null;
                _factory.InnerCallback = null;
                _factory.OnError -= eventError;
                _factory.OnQuery -= eventQuery;
                _factory.OnFeaturesCreate -= eventCreate;

                // The error caption uses the literal "Vektorizace", the same text as
                // FeatureFactoryCaption, for example "... : 0 chyb, 2 varování".
                _errorProtocol.Caption = "Vektorizace" + " (začátek : " + time.ToString() + ", konec : " + DateTime.Now.ToString() + ") : " + _errorProtocol.ErrorsCount.ToString() + " chyb, " +
                                     _errorProtocol.WarningsCount.ToString() + " varování";
                _errorProtocol.Lines.WriteLines = true;
                _errorProtocol.Lines.SetWriteLinesToChildren(true);
                _factoryProtocol.Caption = GlobalConstants.FeatureFactoryCaption + " (začátek : " + time.ToString() + ", konec : " + DateTime.Now.ToString() + ") : " + _factoryProtocol.SuccessCount.ToString() +
                                      " prvků úspěšně vytvořeno, " + _factoryProtocol.FailCount.ToString() + " prvků odmítnuto, " + _factoryProtocol.MissingCount.ToString() + " prvků chybí (nejsou data).";
                _factoryProtocol.Lines.WriteLines = true;
                _factoryProtocol.Lines.SetWriteLinesToChildren(true);

                // Restores the text the label had before the run, dropping the factory's lines.
                _form.InfoLabel.Text = _oldText;
            }
        }

        public override void Abort()
        {
            // Only forwards the request; when and how the run stops is decided inside
            // TFeaturesFactory.
            _factory.Abort();
        }

        public ISKNDataLib.TFeaturesFactory Factory
        {
            get { return _factory; }
        }

        public ErrorProtocol ErrorProtocol
        {
            get { return _errorProtocol; }
        }

		public ResultProtocol FactoryProtocol
		{
			get { return _factoryProtocol;}
		}
    }
}
