/*
 * Modal dialog that edits the main form's global settings object. On Load it centres itself over
 * the main window and copies each setting into its control through SetDialog. When it closes with
 * an OK result, SetData copies the controls back into the same object; any other close leaves the
 * settings untouched. Validating handlers keep the error-limit box holding an integer and the
 * table-name box limited to a small character set. The default button refills the controls from a
 * new GlobalSettings instance, so nothing stored changes until OK is pressed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace RALRARIX.ISKNStudio
{
	/// <summary>
	/// Dialog for editing the application options.
	/// </summary>
	public class OptionsForm : Form
	{
		private System.Windows.Forms.TabControl tcSettings;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button StornoButton;
		private System.Windows.Forms.TabPage tpProtocols;
		private System.Windows.Forms.TabPage tpEnvironment;
		private System.Windows.Forms.CheckBox chbFullNames;
		private System.Windows.Forms.CheckBox chbErrorsOnly;
		private System.Windows.Forms.TextBox tbMaxErrors;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label MaxErrorsLabel;
		private System.Windows.Forms.OpenFileDialog	OpenDialog;
		private System.Windows.Forms.Button DefaultButton;
		private System.Windows.Forms.TabPage tpTemplates;
		private System.Windows.Forms.CheckBox chbUsePseudoTemplate;
		private System.Windows.Forms.Label TemplateVFKVersionLabel;
		private System.Windows.Forms.TextBox tbTemplateVFKVersion;
		private System.Windows.Forms.CheckBox chbUpdateProtocolAfterCancel;
		private System.Windows.Forms.TabPage tpExport;
		private System.Windows.Forms.GroupBox ExportGroupBox;
		private System.Windows.Forms.CheckBox chbIgnoreDelete;
		private System.Windows.Forms.CheckBox chbIgnoreUpdate;
		private System.Windows.Forms.CheckBox chbFormatZeroStringToNull;
		private System.Windows.Forms.GroupBox VectorsBox;
		private System.Windows.Forms.CheckBox chbAutoClosePolygons;
		private System.Windows.Forms.CheckBox chbUnknownAsInsert;
		private System.Windows.Forms.Label IgnoreAnonymHistTblsNamesLabel;
		private System.Windows.Forms.TextBox tbIgnoreAnonymHistTblsNames;
		private System.Windows.Forms.CheckBox chbInsertAll;
		private System.Windows.Forms.Label ConfigKeywordLabel;
		private System.Windows.Forms.TextBox tbDefaultFolder;
		private System.Windows.Forms.GroupBox gbDefaultFolder;
		private System.Windows.Forms.GroupBox gbConfigKeyword;
		private System.Windows.Forms.TextBox tbConfigKeyword;
		private System.Windows.Forms.Button SetDefaultFolderButton;
		private System.Windows.Forms.CheckBox chbOverwriteFClasses;
		private System.Windows.Forms.CheckBox chbFormatGDB;
		private System.Windows.Forms.CheckBox chbSelectFactories;
		private System.Windows.Forms.CheckBox chbSelectExportTables;
		private System.Windows.Forms.CheckBox chbRequireRecordUniqueness;
		private System.Windows.Forms.CheckBox chbCorrectMistypedDates;
		private System.Windows.Forms.TabPage tpWsdp;
		private System.Windows.Forms.Label WsdpNameLabel;
		private System.Windows.Forms.TextBox tbWsdpName;
		private System.Windows.Forms.Label WsdpPasswordLabel;
		private System.Windows.Forms.TextBox tbWsdpPassword;
		private System.Windows.Forms.Label CtiOsUrlLabel;
		private System.Windows.Forms.TextBox tbCtiOsUrl;
		/// <summary>
		/// Main window that owns the dialog. It supplies the configuration checked in the
		/// constructor, the bounds used for centring, the caption for message boxes, and the
		/// _globalSettings object that is read on load and written on close.
		/// </summary>
		private MainForm _MainForm;

		/// <summary>
		/// InitializeComponent has to run before the Browser check, because the group boxes hidden
		/// there are created inside it.
		/// </summary>
		public OptionsForm(MainForm pMainForm)
		{			
			InitializeComponent();			
			_MainForm = pMainForm;

			// In this configuration, hide the parameters that would cause serious problems.
			if ( _MainForm.Configuration == RALRARIX.ISKNLib.ISKNAppConfiguration.Browser )
			{
				// Hiding the groups does not skip their text boxes: SetDialog still fills them and
				// SetData still reads them back.
				gbConfigKeyword.Visible = false;
				gbDefaultFolder.Visible = false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Contained components are released only on an explicit dispose, not when called from
			// a finalizer.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tcSettings = new System.Windows.Forms.TabControl();
			this.tpEnvironment = new System.Windows.Forms.TabPage();
			this.gbDefaultFolder = new System.Windows.Forms.GroupBox();
			this.SetDefaultFolderButton = new System.Windows.Forms.Button();
			this.tbDefaultFolder = new System.Windows.Forms.TextBox();
			this.gbConfigKeyword = new System.Windows.Forms.GroupBox();
			this.tbConfigKeyword = new System.Windows.Forms.TextBox();
			this.ConfigKeywordLabel = new System.Windows.Forms.Label();
			this.chbFullNames = new System.Windows.Forms.CheckBox();
			this.tpTemplates = new System.Windows.Forms.TabPage();
			this.chbRequireRecordUniqueness = new System.Windows.Forms.CheckBox();
			this.chbUsePseudoTemplate = new System.Windows.Forms.CheckBox();
			this.chbOverwriteFClasses = new System.Windows.Forms.CheckBox();
			this.chbFormatGDB = new System.Windows.Forms.CheckBox();
			this.TemplateVFKVersionLabel = new System.Windows.Forms.Label();
			this.tbTemplateVFKVersion = new System.Windows.Forms.TextBox();
			this.tpProtocols = new System.Windows.Forms.TabPage();
			this.chbUpdateProtocolAfterCancel = new System.Windows.Forms.CheckBox();
			this.MaxErrorsLabel = new System.Windows.Forms.Label();
			this.tbMaxErrors = new System.Windows.Forms.TextBox();
			this.chbErrorsOnly = new System.Windows.Forms.CheckBox();
			this.tpExport = new System.Windows.Forms.TabPage();
			this.tpWsdp = new System.Windows.Forms.TabPage();
			this.VectorsBox = new System.Windows.Forms.GroupBox();
			this.chbAutoClosePolygons = new System.Windows.Forms.CheckBox();
			this.chbSelectFactories = new System.Windows.Forms.CheckBox();
			this.ExportGroupBox = new System.Windows.Forms.GroupBox();
			this.chbCorrectMistypedDates = new System.Windows.Forms.CheckBox();
			this.chbSelectExportTables = new System.Windows.Forms.CheckBox();
			this.chbInsertAll = new System.Windows.Forms.CheckBox();
			this.chbUnknownAsInsert = new System.Windows.Forms.CheckBox();
			this.chbIgnoreDelete = new System.Windows.Forms.CheckBox();
			this.chbIgnoreUpdate = new System.Windows.Forms.CheckBox();
			this.chbFormatZeroStringToNull = new System.Windows.Forms.CheckBox();
			this.IgnoreAnonymHistTblsNamesLabel = new System.Windows.Forms.Label();
			this.tbIgnoreAnonymHistTblsNames = new System.Windows.Forms.TextBox();
			this.WsdpNameLabel = new System.Windows.Forms.Label();
			this.tbWsdpName = new System.Windows.Forms.TextBox();
			this.WsdpPasswordLabel = new System.Windows.Forms.Label();
			this.tbWsdpPassword = new System.Windows.Forms.TextBox();
			this.CtiOsUrlLabel = new System.Windows.Forms.Label();
			this.tbCtiOsUrl = new System.Windows.Forms.TextBox();
			this.OKButton = new System.Windows.Forms.Button();
			this.StornoButton = new System.Windows.Forms.Button();
			this.OpenDialog = new System.Windows.Forms.OpenFileDialog();
			this.DefaultButton = new System.Windows.Forms.Button();
			this.tcSettings.SuspendLayout();
			this.tpEnvironment.SuspendLayout();
			this.gbDefaultFolder.SuspendLayout();
			this.gbConfigKeyword.SuspendLayout();
			this.tpTemplates.SuspendLayout();
			this.tpProtocols.SuspendLayout();
			this.tpExport.SuspendLayout();
			this.tpWsdp.SuspendLayout();
			this.VectorsBox.SuspendLayout();
			this.ExportGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// tcSettings
			// 
			this.tcSettings.Controls.Add(this.tpEnvironment);
			this.tcSettings.Controls.Add(this.tpTemplates);
			this.tcSettings.Controls.Add(this.tpProtocols);
			this.tcSettings.Controls.Add(this.tpExport);
			this.tcSettings.Controls.Add(this.tpWsdp);
			this.tcSettings.Location = new System.Drawing.Point(10, 7);
			this.tcSettings.Name = "tcSettings";
			this.tcSettings.SelectedIndex = 0;
			this.tcSettings.Size = new System.Drawing.Size(381, 327);
			this.tcSettings.TabIndex = 0;
			// 
			// tpEnvironment
			// 
			this.tpEnvironment.Controls.Add(this.gbDefaultFolder);
			this.tpEnvironment.Controls.Add(this.gbConfigKeyword);
			this.tpEnvironment.Controls.Add(this.ConfigKeywordLabel);
			this.tpEnvironment.Controls.Add(this.chbFullNames);
			this.tpEnvironment.Location = new System.Drawing.Point(4, 22);
			this.tpEnvironment.Name = "tpEnvironment";
			this.tpEnvironment.Size = new System.Drawing.Size(373, 375);
			this.tpEnvironment.TabIndex = 2;
			this.tpEnvironment.Text = "Prostředí";
			// 
			// gbDefaultFolder
			// 
			this.gbDefaultFolder.Controls.Add(this.SetDefaultFolderButton);
			this.gbDefaultFolder.Controls.Add(this.tbDefaultFolder);
			this.gbDefaultFolder.Location = new System.Drawing.Point(7, 127);
			this.gbDefaultFolder.Name = "gbDefaultFolder";
			this.gbDefaultFolder.Size = new System.Drawing.Size(363, 45);
			this.gbDefaultFolder.TabIndex = 16;
			this.gbDefaultFolder.TabStop = false;
			this.gbDefaultFolder.Text = "Výchozí adresář s daty (nepovinný)";
			// 
			// SetDefaultFolderButton
			// 
			this.SetDefaultFolderButton.Location = new System.Drawing.Point(326, 16);
			this.SetDefaultFolderButton.Name = "SetDefaultFolderButton";
			this.SetDefaultFolderButton.Size = new System.Drawing.Size(31, 23);
			this.SetDefaultFolderButton.TabIndex = 14;
			this.SetDefaultFolderButton.Text = "...";
			this.SetDefaultFolderButton.UseVisualStyleBackColor = true;
			this.SetDefaultFolderButton.Click += new System.EventHandler(this.SetDefaultFolderButton_Click);
			// 
			// tbDefaultFolder
			// 
			this.tbDefaultFolder.Location = new System.Drawing.Point(6, 18);
			this.tbDefaultFolder.Name = "tbDefaultFolder";
			this.tbDefaultFolder.Size = new System.Drawing.Size(314, 20);
			this.tbDefaultFolder.TabIndex = 13;
			// 
			// gbConfigKeyword
			// 
			this.gbConfigKeyword.Controls.Add(this.tbConfigKeyword);
			this.gbConfigKeyword.Location = new System.Drawing.Point(6, 63);
			this.gbConfigKeyword.Name = "gbConfigKeyword";
			this.gbConfigKeyword.Size = new System.Drawing.Size(364, 45);
			this.gbConfigKeyword.TabIndex = 15;
			this.gbConfigKeyword.TabStop = false;
			this.gbConfigKeyword.Text = "Databázové konfigurační slovo (nepovinné)";
			// 
			// tbConfigKeyword
			// 
			this.tbConfigKeyword.Location = new System.Drawing.Point(6, 19);
			this.tbConfigKeyword.Name = "tbConfigKeyword";
			this.tbConfigKeyword.Size = new System.Drawing.Size(212, 20);
			this.tbConfigKeyword.TabIndex = 12;
			// 
			// ConfigKeywordLabel
			// 
			this.ConfigKeywordLabel.AutoSize = true;
			this.ConfigKeywordLabel.Location = new System.Drawing.Point(3, 159);
			this.ConfigKeywordLabel.Name = "ConfigKeywordLabel";
			this.ConfigKeywordLabel.Size = new System.Drawing.Size(0, 13);
			this.ConfigKeywordLabel.TabIndex = 11;
			// 
			// chbFullNames
			// 
			this.chbFullNames.Location = new System.Drawing.Point(7, 15);
			this.chbFullNames.Name = "chbFullNames";
			this.chbFullNames.Size = new System.Drawing.Size(286, 21);
			this.chbFullNames.TabIndex = 6;
			this.chbFullNames.Text = "Zobrazovat plné názvy souborů v panelu oken";
			// 
			// tpTemplates
			// 
			this.tpTemplates.Controls.Add(this.chbRequireRecordUniqueness);
			this.tpTemplates.Controls.Add(this.chbUsePseudoTemplate);
			this.tpTemplates.Controls.Add(this.chbOverwriteFClasses);
			this.tpTemplates.Controls.Add(this.chbFormatGDB);
			this.tpTemplates.Controls.Add(this.TemplateVFKVersionLabel);
			this.tpTemplates.Controls.Add(this.tbTemplateVFKVersion);
			this.tpTemplates.Location = new System.Drawing.Point(4, 22);
			this.tpTemplates.Name = "tpTemplates";
			this.tpTemplates.Size = new System.Drawing.Size(373, 375);
			this.tpTemplates.TabIndex = 3;
			this.tpTemplates.Text = "Formátování";
			// 
			// chbRequireRecordUniqueness
			// 
			this.chbRequireRecordUniqueness.AutoSize = true;
			this.chbRequireRecordUniqueness.Location = new System.Drawing.Point(7, 59);
			this.chbRequireRecordUniqueness.Name = "chbRequireRecordUniqueness";
			this.chbRequireRecordUniqueness.Size = new System.Drawing.Size(178, 17);
			this.chbRequireRecordUniqueness.TabIndex = 21;
			this.chbRequireRecordUniqueness.Text = "Vyžadovat jedinečnost záznamů";
			this.chbRequireRecordUniqueness.UseVisualStyleBackColor = true;
			// 
			// chbOverwriteFClasses
			// 
			this.chbOverwriteFClasses.Location = new System.Drawing.Point(7, 36);
			this.chbOverwriteFClasses.Name = "chbOverwriteFClasses";
			this.chbOverwriteFClasses.Size = new System.Drawing.Size(321, 21);
			this.chbOverwriteFClasses.TabIndex = 20;
			this.chbOverwriteFClasses.Text = "Přepsat tabulky a třídy prvků při formátování geodatabáze";
			// 
			// chbFormatGDB
			// 
			this.chbFormatGDB.Location = new System.Drawing.Point(7, 15);
			this.chbFormatGDB.Name = "chbFormatGDB";
			this.chbFormatGDB.Size = new System.Drawing.Size(286, 21);
			this.chbFormatGDB.TabIndex = 19;
			this.chbFormatGDB.Text = "Formátovat geodatabázi hned po jejím vytvoření";
			// 
			// chbUsePseudoTemplate
			// 
			this.chbUsePseudoTemplate.AutoSize = true;
			this.chbUsePseudoTemplate.Location = new System.Drawing.Point(7, 92);
			this.chbUsePseudoTemplate.Name = "chbUsePseudoTemplate";
			this.chbUsePseudoTemplate.Size = new System.Drawing.Size(178, 17);
			this.chbUsePseudoTemplate.TabIndex = 22;
			this.chbUsePseudoTemplate.Text = "Použít pseudonymizovanou šablonu VFK";
			this.chbUsePseudoTemplate.UseVisualStyleBackColor = true;
			// 
			// TemplateVFKVersionLabel
			// 
			this.TemplateVFKVersionLabel.Location = new System.Drawing.Point(4, 112);
			this.TemplateVFKVersionLabel.Name = "TemplateVFKVersionLabel";
			this.TemplateVFKVersionLabel.Size = new System.Drawing.Size(247, 14);
			this.TemplateVFKVersionLabel.TabIndex = 23;
			this.TemplateVFKVersionLabel.Text = "Verze šablony výměnného formátu:";
			// 
			// tbTemplateVFKVersion
			// 
			this.tbTemplateVFKVersion.Location = new System.Drawing.Point(6, 133);
			this.tbTemplateVFKVersion.Name = "tbTemplateVFKVersion";
			this.tbTemplateVFKVersion.Size = new System.Drawing.Size(150, 20);
			this.tbTemplateVFKVersion.TabIndex = 24;
			// 
			// tpProtocols
			// 
			this.tpProtocols.Controls.Add(this.chbUpdateProtocolAfterCancel);
			this.tpProtocols.Controls.Add(this.MaxErrorsLabel);
			this.tpProtocols.Controls.Add(this.tbMaxErrors);
			this.tpProtocols.Controls.Add(this.chbErrorsOnly);
			this.tpProtocols.Location = new System.Drawing.Point(4, 22);
			this.tpProtocols.Name = "tpProtocols";
			this.tpProtocols.Size = new System.Drawing.Size(373, 375);
			this.tpProtocols.TabIndex = 0;
			this.tpProtocols.Text = "Protokoly";
			// 
			// chbUpdateProtocolAfterCancel
			// 
			this.chbUpdateProtocolAfterCancel.Checked = true;
			this.chbUpdateProtocolAfterCancel.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chbUpdateProtocolAfterCancel.Location = new System.Drawing.Point(17, 107);
			this.chbUpdateProtocolAfterCancel.Name = "chbUpdateProtocolAfterCancel";
			this.chbUpdateProtocolAfterCancel.Size = new System.Drawing.Size(260, 21);
			this.chbUpdateProtocolAfterCancel.TabIndex = 3;
			this.chbUpdateProtocolAfterCancel.Text = "Zobrazit protokol po stornování akce";
			// 
			// MaxErrorsLabel
			// 
			this.MaxErrorsLabel.Location = new System.Drawing.Point(14, 22);
			this.MaxErrorsLabel.Name = "MaxErrorsLabel";
			this.MaxErrorsLabel.Size = new System.Drawing.Size(203, 20);
			this.MaxErrorsLabel.TabIndex = 2;
			this.MaxErrorsLabel.Text = "Maximální počet vypisovaných chyb :";
			this.MaxErrorsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// tbMaxErrors
			// 
			this.tbMaxErrors.Location = new System.Drawing.Point(227, 23);
			this.tbMaxErrors.Name = "tbMaxErrors";
			this.tbMaxErrors.Size = new System.Drawing.Size(50, 20);
			this.tbMaxErrors.TabIndex = 1;
			this.tbMaxErrors.Validating += new System.ComponentModel.CancelEventHandler(this.MaxErrorsText_Validating);
			// 
			// chbErrorsOnly
			// 
			this.chbErrorsOnly.Checked = true;
			this.chbErrorsOnly.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chbErrorsOnly.Location = new System.Drawing.Point(17, 80);
			this.chbErrorsOnly.Name = "chbErrorsOnly";
			this.chbErrorsOnly.Size = new System.Drawing.Size(260, 21);
			this.chbErrorsOnly.TabIndex = 0;
			this.chbErrorsOnly.Text = "Zjišťovat pouze chyby";
			// 
			// tpExport
			// 
			this.tpExport.Controls.Add(this.VectorsBox);
			this.tpExport.Controls.Add(this.ExportGroupBox);
			this.tpExport.Location = new System.Drawing.Point(4, 22);
			this.tpExport.Name = "tpExport";
			this.tpExport.Size = new System.Drawing.Size(373, 301);
			this.tpExport.TabIndex = 1;
			this.tpExport.Text = "Import & Vektorizace";
			// 
			// tpWsdp
			// 
			this.tpWsdp.Controls.Add(this.WsdpNameLabel);
			this.tpWsdp.Controls.Add(this.tbWsdpName);
			this.tpWsdp.Controls.Add(this.WsdpPasswordLabel);
			this.tpWsdp.Controls.Add(this.tbWsdpPassword);
			this.tpWsdp.Controls.Add(this.CtiOsUrlLabel);
			this.tpWsdp.Controls.Add(this.tbCtiOsUrl);
			this.tpWsdp.Location = new System.Drawing.Point(4, 22);
			this.tpWsdp.Name = "tpWsdp";
			this.tpWsdp.Size = new System.Drawing.Size(373, 301);
			this.tpWsdp.TabIndex = 4;
			this.tpWsdp.Text = "Služby WSDP";
			// 
			// VectorsBox
			// 
			this.VectorsBox.Controls.Add(this.chbAutoClosePolygons);
			this.VectorsBox.Controls.Add(this.chbSelectFactories);
			this.VectorsBox.Location = new System.Drawing.Point(7, 227);
			this.VectorsBox.Name = "VectorsBox";
			this.VectorsBox.Size = new System.Drawing.Size(363, 67);
			this.VectorsBox.TabIndex = 4;
			this.VectorsBox.TabStop = false;
			this.VectorsBox.Text = "Vektorizace";
			// 
			// chbAutoClosePolygons
			// 
			this.chbAutoClosePolygons.Location = new System.Drawing.Point(13, 40);
			this.chbAutoClosePolygons.Name = "chbAutoClosePolygons";
			this.chbAutoClosePolygons.Size = new System.Drawing.Size(263, 21);
			this.chbAutoClosePolygons.TabIndex = 6;
			this.chbAutoClosePolygons.Text = "Automaticky uzavřít neuzavřené polygony";
			// 
			// chbSelectFactories
			// 
			this.chbSelectFactories.Location = new System.Drawing.Point(13, 19);
			this.chbSelectFactories.Name = "chbSelectFactories";
			this.chbSelectFactories.Size = new System.Drawing.Size(286, 20);
			this.chbSelectFactories.TabIndex = 11;
			this.chbSelectFactories.Text = "Umožnit výběr tříd prvků pro vektorizaci";
			// 
			// ExportGroupBox
			// 
			this.ExportGroupBox.Controls.Add(this.chbCorrectMistypedDates);
			this.ExportGroupBox.Controls.Add(this.chbSelectExportTables);
			this.ExportGroupBox.Controls.Add(this.chbInsertAll);
			this.ExportGroupBox.Controls.Add(this.chbUnknownAsInsert);
			this.ExportGroupBox.Controls.Add(this.chbIgnoreDelete);
			this.ExportGroupBox.Controls.Add(this.chbIgnoreUpdate);
			this.ExportGroupBox.Controls.Add(this.chbFormatZeroStringToNull);
			this.ExportGroupBox.Controls.Add(this.IgnoreAnonymHistTblsNamesLabel);
			this.ExportGroupBox.Controls.Add(this.tbIgnoreAnonymHistTblsNames);
			this.ExportGroupBox.Location = new System.Drawing.Point(7, 3);
			this.ExportGroupBox.Name = "ExportGroupBox";
			this.ExportGroupBox.Size = new System.Drawing.Size(363, 218);
			this.ExportGroupBox.TabIndex = 3;
			this.ExportGroupBox.TabStop = false;
			this.ExportGroupBox.Text = "Import";
			// 
			// chbCorrectMistypedDates
			// 
			this.chbCorrectMistypedDates.AutoSize = true;
			this.chbCorrectMistypedDates.Location = new System.Drawing.Point(13, 62);
			this.chbCorrectMistypedDates.Name = "chbCorrectMistypedDates";
			this.chbCorrectMistypedDates.Size = new System.Drawing.Size(258, 17);
			this.chbCorrectMistypedDates.TabIndex = 13;
			this.chbCorrectMistypedDates.Text = "Opravovat překlepy v datech (rok 0001 na 2001)";
			this.chbCorrectMistypedDates.UseVisualStyleBackColor = true;
			// 
			// chbSelectExportTables
			// 
			this.chbSelectExportTables.Location = new System.Drawing.Point(13, 19);
			this.chbSelectExportTables.Name = "chbSelectExportTables";
			this.chbSelectExportTables.Size = new System.Drawing.Size(286, 21);
			this.chbSelectExportTables.TabIndex = 12;
			this.chbSelectExportTables.Text = "Umožnit výběr tabulek pro import";
			// 
			// chbInsertAll
			// 
			this.chbInsertAll.AutoSize = true;
			this.chbInsertAll.Checked = true;
			this.chbInsertAll.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chbInsertAll.Location = new System.Drawing.Point(13, 83);
			this.chbInsertAll.Name = "chbInsertAll";
			this.chbInsertAll.Size = new System.Drawing.Size(275, 17);
			this.chbInsertAll.TabIndex = 7;
			this.chbInsertAll.Text = "Vkládat vše bez ohledu na STAV_DAT (stav. export)";
			this.chbInsertAll.UseVisualStyleBackColor = true;
			this.chbInsertAll.CheckedChanged += new System.EventHandler(this.InsertAllCheck_CheckedChanged);
			// 
			// chbUnknownAsInsert
			// 
			this.chbUnknownAsInsert.Enabled = false;
			this.chbUnknownAsInsert.Location = new System.Drawing.Point(13, 145);
			this.chbUnknownAsInsert.Name = "chbUnknownAsInsert";
			this.chbUnknownAsInsert.Size = new System.Drawing.Size(263, 21);
			this.chbUnknownAsInsert.TabIndex = 6;
			this.chbUnknownAsInsert.Text = "Neznámý STAV_DAT považovat za vklad";
			// 
			// chbIgnoreDelete
			// 
			this.chbIgnoreDelete.Enabled = false;
			this.chbIgnoreDelete.Location = new System.Drawing.Point(13, 123);
			this.chbIgnoreDelete.Name = "chbIgnoreDelete";
			this.chbIgnoreDelete.Size = new System.Drawing.Size(263, 21);
			this.chbIgnoreDelete.TabIndex = 5;
			this.chbIgnoreDelete.Text = "Ignorovat věty pro výmaz (STAV_DAT = 3)";
			// 
			// chbIgnoreUpdate
			// 
			this.chbIgnoreUpdate.Enabled = false;
			this.chbIgnoreUpdate.Location = new System.Drawing.Point(13, 102);
			this.chbIgnoreUpdate.Name = "chbIgnoreUpdate";
			this.chbIgnoreUpdate.Size = new System.Drawing.Size(292, 21);
			this.chbIgnoreUpdate.TabIndex = 4;
			this.chbIgnoreUpdate.Text = "Ignorovat neaktuální změnové věty (STAV_DAT = -1)";
			// 
			// chbFormatZeroStringToNull
			// 
			this.chbFormatZeroStringToNull.Checked = true;
			this.chbFormatZeroStringToNull.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chbFormatZeroStringToNull.Location = new System.Drawing.Point(13, 40);
			this.chbFormatZeroStringToNull.Name = "chbFormatZeroStringToNull";
			this.chbFormatZeroStringToNull.Size = new System.Drawing.Size(263, 21);
			this.chbFormatZeroStringToNull.TabIndex = 3;
			this.chbFormatZeroStringToNull.Text = "Formátovat prázdný řetězec na hodnotu \'null\'";
			// 
			// IgnoreAnonymHistTblsNamesLabel
			// 
			this.IgnoreAnonymHistTblsNamesLabel.Location = new System.Drawing.Point(11, 167);
			this.IgnoreAnonymHistTblsNamesLabel.Name = "IgnoreAnonymHistTblsNamesLabel";
			this.IgnoreAnonymHistTblsNamesLabel.Size = new System.Drawing.Size(346, 21);
			this.IgnoreAnonymHistTblsNamesLabel.Text = "Vynechat kontrolu stavu dat anonymizovaných souborů pro tabulky:";
			this.IgnoreAnonymHistTblsNamesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbIgnoreAnonymHistTblsNames
			// 
			this.tbIgnoreAnonymHistTblsNames.Location = new System.Drawing.Point(13, 189);
			this.tbIgnoreAnonymHistTblsNames.Name = "tbIgnoreAnonymHistTblsNames";
			this.tbIgnoreAnonymHistTblsNames.Size = new System.Drawing.Size(334, 20);
			this.tbIgnoreAnonymHistTblsNames.TabIndex = 14;
			this.tbIgnoreAnonymHistTblsNames.Validating += new System.ComponentModel.CancelEventHandler(this.tbIgnoreAnonymHistTblsNames_Validating);
			// 
			// WsdpNameLabel
			// 
			this.WsdpNameLabel.Location = new System.Drawing.Point(11, 11);
			this.WsdpNameLabel.Name = "WsdpNameLabel";
			this.WsdpNameLabel.Size = new System.Drawing.Size(346, 21);
			this.WsdpNameLabel.Text = "Jméno uživatele služeb WSDP KN:";
			this.WsdpNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbWsdpName
			// 
			this.tbWsdpName.Location = new System.Drawing.Point(13, 33);
			this.tbWsdpName.Name = "tbWsdpName";
			this.tbWsdpName.Size = new System.Drawing.Size(334, 20);
			this.tbWsdpName.TabIndex = 0;
			// 
			// WsdpPasswordLabel
			// 
			this.WsdpPasswordLabel.Location = new System.Drawing.Point(11, 55);
			this.WsdpPasswordLabel.Name = "WsdpPasswordLabel";
			this.WsdpPasswordLabel.Size = new System.Drawing.Size(346, 21);
			this.WsdpPasswordLabel.Text = "Heslo ke službám WSDP KN:";
			this.WsdpPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbWsdpPassword
			// 
			this.tbWsdpPassword.Location = new System.Drawing.Point(13, 77);
			this.tbWsdpPassword.Name = "tbWsdpPassword";
			this.tbWsdpPassword.Size = new System.Drawing.Size(334, 20);
			this.tbWsdpPassword.TabIndex = 1;
			this.tbWsdpPassword.UseSystemPasswordChar = true;
			this.tbWsdpPassword.PasswordChar = '●';
			this.tbWsdpPassword.TextAlign = HorizontalAlignment.Left;
			// 
			// CtiOsUrlLabel
			// 
			this.CtiOsUrlLabel.Location = new System.Drawing.Point(11, 99);
			this.CtiOsUrlLabel.Name = "CtiOsUrlLabel";
			this.CtiOsUrlLabel.Size = new System.Drawing.Size(346, 21);
			this.CtiOsUrlLabel.Text = "URL služby ctiOS:";
			this.CtiOsUrlLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbCtiOsUrl
			// 
			this.tbCtiOsUrl.Location = new System.Drawing.Point(13, 121);
			this.tbCtiOsUrl.Name = "tbCtiOsUrl";
			this.tbCtiOsUrl.Size = new System.Drawing.Size(334, 20);
			this.tbCtiOsUrl.TabIndex = 2;
			this.tbCtiOsUrl.TextAlign = HorizontalAlignment.Left;
			// 
			// OKButton
			// 
			this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKButton.Location = new System.Drawing.Point(397, 12);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(80, 28);
			this.OKButton.TabIndex = 1;
			this.OKButton.Text = "&OK";
			// 
			// StornoButton
			// 
			this.StornoButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.StornoButton.Location = new System.Drawing.Point(397, 44);
			this.StornoButton.Name = "StornoButton";
			this.StornoButton.Size = new System.Drawing.Size(80, 27);
			this.StornoButton.TabIndex = 2;
			this.StornoButton.Text = "&Storno";
			// 
			// DefaultButton
			// 
			this.DefaultButton.Location = new System.Drawing.Point(397, 92);
			this.DefaultButton.Name = "DefaultButton";
			this.DefaultButton.Size = new System.Drawing.Size(80, 28);
			this.DefaultButton.TabIndex = 3;
			this.DefaultButton.Text = "Výchozí";
			this.DefaultButton.Click += new System.EventHandler(this.DefaultButton_Click);
			// 
			// OptionsForm
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.StornoButton;
			this.ClientSize = new System.Drawing.Size(480, 337);
			this.Controls.Add(this.DefaultButton);
			this.Controls.Add(this.StornoButton);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.tcSettings);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Možnosti";
			this.Closed += new System.EventHandler(this.OptionsDialog_Closed);
			this.Load += new System.EventHandler(this.OptionsDialog_Load);
			this.tcSettings.ResumeLayout(false);
			this.tpEnvironment.ResumeLayout(false);
			this.tpEnvironment.PerformLayout();
			this.gbDefaultFolder.ResumeLayout(false);
			this.gbDefaultFolder.PerformLayout();
			this.gbConfigKeyword.ResumeLayout(false);
			this.gbConfigKeyword.PerformLayout();
			this.tpTemplates.ResumeLayout(false);
			this.tpTemplates.PerformLayout();
			this.tpProtocols.ResumeLayout(false);
			this.tpProtocols.PerformLayout();
			this.tpExport.ResumeLayout(false);
			this.tpWsdp.ResumeLayout(false);
			this.VectorsBox.ResumeLayout(false);
			this.ExportGroupBox.ResumeLayout(false);
			this.ExportGroupBox.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion		

		// Sets default values for the components of the options dialog from the supplied settings.
		protected void SetDialog(RALRARIX.ISKNLib.Settings.GlobalSettings Settings)
		{
			// Set default values for the dialog components.

			// Environment
			this.chbFullNames.Checked						= Settings.Environment.ShowFullNamesInFilesViews;
			// These two text values are stored exactly as typed, with no trimming or checks; the
			// folder box can also be filled by the browse button.
			this.tbConfigKeyword.Text						= Settings.Environment.ConfigurationKeyword;
			this.tbDefaultFolder.Text						= Settings.Environment.DefaultFolder;
			
			// Templates
			this.chbFormatGDB.Checked						= Settings.Environment.FormatAfterNewGDB;
			this.chbOverwriteFClasses.Checked				= Settings.Environment.OverwriteFeatureClassesWhileFormating;
			this.chbRequireRecordUniqueness.Checked			= Settings.Export.RequireRecordUniqueness;
			// The version text is trimmed when read back in SetData, so leading or trailing spaces
			// shown here are not saved.
			this.tbTemplateVFKVersion.Text					= Settings.Environment.TemplateVFKVersion;
			this.chbUsePseudoTemplate.Checked				= Settings.Environment.UsePseudoTemplate;
			
			// Protocols
			this.tbMaxErrors.Text							= Convert.ToString(Settings.Protocols.MaxErrors);
			this.chbErrorsOnly.Checked						= Settings.Protocols.ErrorsOnly;
			this.chbUpdateProtocolAfterCancel.Checked		= Settings.Protocols.UpdateProtocolAfterCancel;

			// Export
			this.chbSelectExportTables.Checked				= Settings.Environment.SelectExportTables;
			this.chbFormatZeroStringToNull.Checked			= Settings.Export.FormatZeroStringtoNull;
			this.chbIgnoreUpdate.Checked					= Settings.Export.IgnoreHistoricalSentences;
			this.chbIgnoreDelete.Checked					= Settings.Export.IgnoreDeleteSentences;
			this.chbUnknownAsInsert.Checked					= Settings.Export.UnknownSentencesAsInsert;
			// Setting Checked raises CheckedChanged only when the value actually changes. The
			// designer starts this box checked with its three dependent boxes disabled, so loading
			// false enables them, and loading true leaves them disabled.
			this.chbInsertAll.Checked						= Settings.Export.InsertAll;
			this.chbCorrectMistypedDates.Checked			= Settings.Export.CorrectMistypedDates;
			this.chbSelectFactories.Checked					= Settings.Environment.SelectFeatureFactories;
			this.chbAutoClosePolygons.Checked				= Settings.Export.AutoClosePolygons;
			// The table list is read and written through a getter and setter pair rather than a
			// plain property, so the text form is produced and parsed by the settings class.
			this.tbIgnoreAnonymHistTblsNames.Text			= Settings.Export.GetIgnoreAnonymStatesTblNames();

			// Wsdp
			this.tbWsdpName.Text							= Settings.Deanonym.UserName;
			this.tbWsdpPassword.Text						= Settings.Deanonym.Password;
			this.tbCtiOsUrl.Text							= Settings.Deanonym.CtiOsUrl;
		}


		// Sets default values for the settings from the components of the options dialog.
		protected void SetData(RALRARIX.ISKNLib.Settings.GlobalSettings Settings)
		{
			//  Set data into the variables
			
			// Environment
			Settings.Environment.ShowFullNamesInFilesViews			= this.chbFullNames.Checked;
			Settings.Environment.ConfigurationKeyword				= this.tbConfigKeyword.Text;
			Settings.Environment.DefaultFolder						= this.tbDefaultFolder.Text;

			// Templates
			Settings.Environment.FormatAfterNewGDB					= this.chbFormatGDB.Checked;
			Settings.Environment.OverwriteFeatureClassesWhileFormating = this.chbOverwriteFClasses.Checked;
			Settings.Export.RequireRecordUniqueness					= this.chbRequireRecordUniqueness.Checked;
			Settings.Environment.TemplateVFKVersion					= this.tbTemplateVFKVersion.Text.Trim();
			Settings.Environment.UsePseudoTemplate					= this.chbUsePseudoTemplate.Checked;

			// Protocols
			Settings.Protocols.MaxErrors							= Int32.Parse( this.tbMaxErrors.Text );
			// The error limit on the line above is parsed with Int32.Parse from the same text that
			// MaxErrorsText_Validating checks.
			Settings.Protocols.ErrorsOnly							= this.chbErrorsOnly.Checked;
			Settings.Protocols.UpdateProtocolAfterCancel			= this.chbUpdateProtocolAfterCancel.Checked;

			// Export
			Settings.Environment.SelectExportTables					= this.chbSelectExportTables.Checked;
			Settings.Export.FormatZeroStringtoNull					= this.chbFormatZeroStringToNull.Checked;
			Settings.Export.IgnoreHistoricalSentences				= this.chbIgnoreUpdate.Checked;
			Settings.Export.IgnoreDeleteSentences					= this.chbIgnoreDelete.Checked;
			Settings.Export.UnknownSentencesAsInsert				= this.chbUnknownAsInsert.Checked;
			Settings.Export.InsertAll								= this.chbInsertAll.Checked;
			Settings.Export.CorrectMistypedDates					= this.chbCorrectMistypedDates.Checked;
			Settings.Environment.SelectFeatureFactories				= this.chbSelectFactories.Checked;
			Settings.Export.AutoClosePolygons						= this.chbAutoClosePolygons.Checked;
			Settings.Export.SetIgnoreAnonymStatesTblNames( this.tbIgnoreAnonymHistTblsNames.Text );

			// Wsdp
			Settings.Deanonym.UserName = this.tbWsdpName.Text;
			Settings.Deanonym.Password = this.tbWsdpPassword.Text;
			Settings.Deanonym.CtiOsUrl = this.tbCtiOsUrl.Text;
		}

		/// <summary>
		/// Overrides the CenterParent start position with an explicit centre. For example, a main
		/// window with Top 100 and Bottom 700 has a midpoint of 400, so a dialog 380 high gets Top
		/// 210.
		/// </summary>
		private void OptionsDialog_Load(object sender, System.EventArgs e)
		{
			// Put the dialog in the center of the main window.
			this.Top	= (_MainForm.Top + _MainForm.Bottom) / 2 - this.Height / 2;
			this.Left	= (_MainForm.Left + _MainForm.Right) / 2 - this.Width / 2;

			// Set the options dialog to the current variable values.
			SetDialog( _MainForm._globalSettings );
		}

		private void OptionsDialog_Closed(object sender, System.EventArgs e)
		{
			// OK comes from the OK button's DialogResult property. Storno, Escape, or closing by
			// the title bar give a different result, so SetData is not called.
			if ( this.DialogResult == DialogResult.OK ) 
			{
				// Set global variables
				SetData( _MainForm._globalSettings );
			}
		}

		/// <summary>
		/// The parse result is thrown away; the call only tests the text. Non-numbers such as
		/// "abc", an empty box, or values above 2147483647 throw an exception, which sets Cancel
		/// and keeps focus in the box.
		/// </summary>
		private void MaxErrorsText_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// Cancel is cleared first so that a value corrected after an earlier failure is
				// accepted.
				e.Cancel = false;
				Int32.Parse( this.tbMaxErrors.Text );
			}
			catch ( Exception )
			{
				MessageBox.Show( "Neplatný číselný formát.", _MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop );
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Rejects the text and keeps focus in the box when any character falls outside the allowed
		/// set.
		/// </summary>
		private void tbIgnoreAnonymHistTblsNames_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = false;

			// Check the format of the user input. Allow word characters, digits, spaces and the ";" char as the table name separator only.
			Regex RegEx = new Regex(@"^[\w\d; _]*$");
			if (!RegEx.IsMatch(tbIgnoreAnonymHistTblsNames.Text))
			{
				e.Cancel = true;
				MessageBox.Show( "Neplatné nastavení tabulek: názvy tabulek oddělujte středníkem, jiné znaky nejsou přípustné!", _MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop );
			}
		}

		// Set the options dialog to the default values.
		private void DefaultButton_Click(object sender, System.EventArgs e)
		{
			// A new GlobalSettings carries the library defaults. Only the controls change; the
			// live settings stay as they were unless the dialog is then closed with OK.
			SetDialog( new RALRARIX.ISKNLib.Settings.GlobalSettings() );
		}

		private void InsertAllCheck_CheckedChanged(object sender, System.EventArgs e)
		{
			// The three boxes are enabled only while "insert all" is unchecked, since they refine
			// which records are inserted and are ignored when everything is inserted.
			this.chbIgnoreDelete.Enabled = this.chbIgnoreUpdate.Enabled = this.chbUnknownAsInsert.Enabled = !this.chbInsertAll.Checked;
		}

		private void SetDefaultFolderButton_Click(object sender, System.EventArgs e)
		{
			// Choose the default folder for data.
			FolderBrowserDialog ofd = new FolderBrowserDialog();
			// Passing this makes the folder browser modal to the options dialog. Cancelling leaves
			// the current text unchanged.
			if(ofd.ShowDialog(this) ==  DialogResult.OK)
			{
				this.tbDefaultFolder.Text = ofd.SelectedPath;
			}
			// The browser dialog holds native resources, so it is disposed as soon as the path has
			// been read.
			ofd.Dispose();

		}
	}
}
