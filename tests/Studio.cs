using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ESRI.ArcGIS.esriSystem;
using RALRARIX.ISKNLib;

namespace RALRARIX.ISKNStudio.Tests
{
	/// <summary>
	/// Shows ISKN Studio's main window behind the licence check (its Load handler detached, its licence field set),
	/// with its settings in a folder of the test's own, and closes the message boxes and choice dialogs it meets.
	/// </summary>
	public class Studio
	{
		public MainForm Form;
		/// <summary>The texts of the message boxes met, in order.</summary>
		public readonly List<string> Messages = new List<string>();
		/// <summary>The answer to a Yes/No question.</summary>
		public DialogResult Answer = DialogResult.Yes;
		public readonly VfkFiles Files;
		/// <summary>Called once for every other dialog shown (Options, About, ...), to use it and close it.</summary>
		public Action<Form> OnDialog;
		private readonly List<Form> _handled = new List<Form>();

		private Studio(VfkFiles files)
		{
			Files = files;
		}

		public static void Run(VfkFiles files, Action<Studio> body)
		{
			string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(files.Dir, "config"));
			try
			{
				Ui.Run(() => new Studio(files).Show(body));
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
			}
		}

		/// <summary>A new main window, shown as the program shows it, with the licence field set as a granted licence would.</summary>
		public MainForm Start()
		{
			MainForm form = new MainForm(ISKNAppConfiguration.ISKN_VIEW);
			typeof(Form).GetEvent("Load").RemoveEventHandler(form, Delegate.CreateDelegate(typeof(EventHandler), form, "MainForm_Load"));
			Ui.SetField(form, "_licenseCode", esriLicenseProductCode.esriLicenseProductCodeAdvanced);
			form.Show();
			Application.DoEvents();
			if (form._globalSettings == null) Ui.Call(form, "MainForm_Activated", form, EventArgs.Empty);
			return form;
		}

		private void Show(Action<Studio> body)
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += CloseDialogs;
			timer.Start();
			try
			{
				Form = Start();
				body(this);
			}
			finally
			{
				timer.Stop();
				if (!Form.IsDisposed) Form.Close();
				Form.Dispose();
			}
		}

		private void CloseDialogs(object sender, EventArgs e)
		{
			foreach (Form form in ToList(Application.OpenForms))
			{
				if (!form.Visible) continue;
				if (form.GetType().Name == "MessageBoxForm")
				{
					Messages.Add(Ui.Field<string>(form, "msgbox_text"));
					MessageBoxButtons buttons = Ui.Field<MessageBoxButtons>(form, "msgbox_buttons");
					form.DialogResult = buttons == MessageBoxButtons.YesNo ? Answer : DialogResult.OK;
				}
				else if (form is SelectExportTablesForm || form is SelectFactoriesForm)
					form.DialogResult = DialogResult.OK;
				else if (form.Modal && !(form is ProgressForm) && OnDialog != null && !_handled.Contains(form))
				{
					_handled.Add(form);
					OnDialog(form);
				}
			}
		}

		private static List<Form> ToList(FormCollection forms)
		{
			List<Form> list = new List<Form>();
			foreach (Form form in forms) list.Add(form);
			return list;
		}

		/// <summary>Opens a document window as File > Open does for the chosen file.</summary>
		public DocChildForm Open(string name, string text)
		{
			DocChildForm child = new DocChildForm(Form.OpenDocument(Files.Document(name, text).Filename), Form);
			child.Show();
			Application.DoEvents();
			return child;
		}

		/// <summary>Opens a geodatabase window as Geodatabase > Open does for the chosen file.</summary>
		public GDBChildForm OpenGDB(string path)
		{
			Form.OpenGDB(path);
			Application.DoEvents();
			foreach (Form child in Form.MdiChildren)
				if (child is GDBChildForm && ((GDBChildForm)child).Workspace.PathName == Path.GetFullPath(path)) return (GDBChildForm)child;
			return null;
		}

		public string LastMessage
		{
			get { return Messages.Count == 0 ? null : Messages[Messages.Count - 1]; }
		}
	}
}
