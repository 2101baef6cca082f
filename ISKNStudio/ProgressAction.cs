using System;
using System.Windows.Forms;
using RALRARIX.ISKNLib;

namespace RALRARIX.ISKNStudio
{
	/// <summary>
	/// Base class for all progress actions, represents a runnable process. .
	/// </summary>
	public abstract class ProgressAction
	{
		/// <summary>
		/// The 'ProgressForm' to display a process.
		/// </summary>
		protected ProgressForm _form;
		/// <summary>
		/// None until Start runs, then OK, Abort, or No after an error.
		/// </summary>
		protected DialogResult _result;
		/// <summary>
		/// Index of the progress bar this action drives. It is zero for a top-level action and is
		/// raised by MultiProgressAction for nested ones.
		/// </summary>
		internal int _originLevel;
		/// <summary>
		/// Holds a number of supported level progress bars
		/// </summary>
		protected int _levelsCount;
		/// <summary>
		/// Action caption
		/// </summary>
		public string Caption;

		protected string _oldText;

		/// <summary>
		/// Runs the work of this action.
		/// </summary>
		protected internal abstract void Execute();
		/// <summary>
		/// Raises the abort on this process
		/// </summary>
		public abstract void Abort();

		public ProgressAction(string sCaption, int iLevelsCount)
		{
			Caption = sCaption;
			_levelsCount = iLevelsCount;
			_result = DialogResult.None;
			_originLevel = 0;
		}

		/// <summary>
		/// Sets a dialog for a progressForm
		/// </summary>
		public virtual void SetForm()
		{
			// Form must be assigned first, because the dialog is sized to this action's level
			// count.
			_form.SetDialog(_levelsCount);
		}

		/// <summary>
		/// Raises the execution of this progress process.
		/// </summary>
		public virtual void Start()
		{
			try
			{
				// Set before Execute so that a normal return leaves OK, and the catch blocks
				// overwrite it on abort or error.
				_result = DialogResult.OK;
				Execute();
			}
			catch (EAbortException)
			{
				// A cancel is reported as Abort and shows no error box.
				_result = DialogResult.Abort;
			}
			catch (Exception E)
			{
				ShowError(E);
				_result = DialogResult.No;
			}
			finally
			{
				// Runs on every outcome so the form always learns the process has ended.
				_form.Finished();
			}
		}

		/// <summary>
		/// Displays information about an Exception in a MessageBox dialog.
		/// </summary>
		/// <param name="e"></param>
		public virtual void ShowError(Exception e)
		{
			string s = e.Message;
			EISKNError error = e as EISKNError;
			// Adds the extra description carried by EISKNError to the message.
			if (error != null) s += "\n" + error.MoreDescription;
			MessageBox.Show(s, _form.Text, 
				MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public ProgressForm Form
		{
			get
			{
				return _form;
			}
			set
			{
				_form = value;
			}
		}


		public DialogResult Result
		{
			get
			{
				return _result;
			}
		}

		public int OriginLevel
		{
			get
			{
				return _originLevel;
			}
	
		}

		public int LevelsCount
		{
			get
			{
				return _levelsCount;
			}
		}
	}
}
