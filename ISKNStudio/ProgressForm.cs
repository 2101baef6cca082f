using System;
using System.Drawing;
using System.Windows.Forms;

namespace RALRARIX.ISKNStudio
{
	/// <summary>
	/// Dialog that runs a progress action once it is shown: its caption, an information label, one progress bar
	/// per level, the errors count and a Storno button that aborts the action.
	/// </summary>
	public class ProgressForm : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Label InfoLabel;
		public System.Windows.Forms.Label ErrorsCountLabel;
		private System.Windows.Forms.Button StornoButton;
		private ProgressBar[] _progressBars = new ProgressBar[0];
		private ProgressAction _action;

		public ProgressForm(ProgressAction AAction)
		{
			InitializeComponent();
			_action = AAction;
			_action.Form = this;
			Text = _action.Caption;
			_action.SetForm();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.InfoLabel = new System.Windows.Forms.Label();
			this.ErrorsCountLabel = new System.Windows.Forms.Label();
			this.StornoButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.InfoLabel.Location = new System.Drawing.Point(12, 9);
			this.InfoLabel.Name = "InfoLabel";
			this.InfoLabel.Size = new System.Drawing.Size(396, 60);
			this.InfoLabel.Text = "";
			this.ErrorsCountLabel.Name = "ErrorsCountLabel";
			this.ErrorsCountLabel.Size = new System.Drawing.Size(250, 20);
			this.ErrorsCountLabel.Text = "";
			this.StornoButton.Name = "StornoButton";
			this.StornoButton.Size = new System.Drawing.Size(90, 28);
			this.StornoButton.Text = "Storno";
			this.StornoButton.Click += new System.EventHandler(this.StornoButton_Click);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(420, 150);
			this.Controls.Add(this.InfoLabel);
			this.Controls.Add(this.ErrorsCountLabel);
			this.Controls.Add(this.StornoButton);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Shown += new System.EventHandler(this.ProgressForm_Shown);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Creates one progress bar per level and lays out the dialog.
		/// </summary>
		public void SetDialog(int iLevelsCount)
		{
			foreach (ProgressBar bar in _progressBars) Controls.Remove(bar);
			_progressBars = new ProgressBar[iLevelsCount];
			int top = InfoLabel.Visible ? InfoLabel.Bottom + 6 : 12;
			for (int i = 0; i < iLevelsCount; i++)
			{
				_progressBars[i] = new ProgressBar();
				_progressBars[i].Location = new Point(12, top);
				_progressBars[i].Size = new Size(396, 20);
				Controls.Add(_progressBars[i]);
				top += 26;
			}
			ErrorsCountLabel.Location = new Point(12, top + 4);
			StornoButton.Location = new Point(318, top);
			ClientSize = new Size(420, top + 40);
		}

		public ProgressBar GetProgressBar(int iLevel)
		{
			return _progressBars[iLevel];
		}

		public void SetProgressValue(int iLevel, double Value)
		{
			ProgressBar bar = _progressBars[iLevel];
			bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, (int)Value));
		}

		/// <summary>
		/// Closes the dialog with the action's result.
		/// </summary>
		public void Finished()
		{
			DialogResult = _action.Result;
		}

		private void ProgressForm_Shown(object sender, EventArgs e)
		{
			// Laid out again now that the form is shown: before that, InfoLabel.Visible is false
			// whether or not the action hid it, and the bars and the Storno button lay under it.
			SetDialog(_progressBars.Length);
			_action.Start();
		}

		private void StornoButton_Click(object sender, EventArgs e)
		{
			_action.Abort();
		}
	}
}
