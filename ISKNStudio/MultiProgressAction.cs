/*
 * Runs a list of child progress actions one after another on one shared ProgressForm, with its own
 * bar at _originLevel showing the share of actions started and each child drawing one level below.
 * The constructor requires every child to have the same level count and adds one level for itself.
 * Execute needs Form set first, and Abort forwards to whichever child is running.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace RALRARIX.ISKNStudio
{
	/// <summary>
	/// Runs a sequence of progress actions one after another.
	/// </summary>
	public class MultiProgressAction: ProgressAction
	{
		private ArrayList _actions;
		private int _currAction;

		public MultiProgressAction(string sCaption, System.Collections.ArrayList pActions)
			:base(sCaption, 0)
		{
			CheckActions(pActions);
			this._actions = new ArrayList(pActions);
		}
		
		protected void CheckActions(ArrayList pActions)
		{
			if (pActions.Count == 0) return; 
			// With an empty list _levelsCount stays at the 0 given to the base constructor.
			_levelsCount = ((ProgressAction)pActions[0]).LevelsCount;
			for (int i = 1; i < pActions.Count; i++)
			{
				if (((ProgressAction)pActions[i]).LevelsCount != _levelsCount) 
					throw new ApplicationException("Nelze kombinovat v jednom procesu akce s různým počtem úrovní.");
			}
			_levelsCount++;
		}

		protected internal override void Execute()
		{
			int CurrValue, ActionsCount = _actions.Count;
			
			_oldText = _form.InfoLabel.Text;
			for (_currAction = 0; _currAction < ActionsCount; _currAction++)
			{
				ProgressAction A = (ProgressAction)_actions[_currAction];
				// With 3 actions the bar shows 0, 33 and 66, because the cast truncates.
				CurrValue = (int)((double)_currAction / ActionsCount * 100);
				_form.SetProgressValue(_originLevel, CurrValue);
				_form.InfoLabel.Text = _oldText + (_oldText.Length > 0 ? "\n" : "") + A.Caption + "  (" +  
					(_currAction +1).ToString() + " z " + ActionsCount.ToString() + ")";
				A.Form = _form;
				A._originLevel = _originLevel + 1;
				// Calling Execute instead of Start lets a child's exceptions reach this action's
				// own Start.
				A.Execute();
				// A stopped run returns before the label's original text is put back.
				if (A.Result == DialogResult.Abort) 
				{
					_result = DialogResult.Abort;
					return;
				}
			}
			_form.InfoLabel.Text = _oldText;
		}	

		public override void Abort()
		{
			// After the last action, or with no actions, there is nothing left to abort.
			if (_currAction < _actions.Count)
				((ProgressAction)_actions[_currAction]).Abort();
		}
	}
}
