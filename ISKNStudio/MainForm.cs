/*
 * Runs the main window of an MDI desktop app that opens VFK exchange-format documents and ArcGIS
 * geodatabases as child windows, lists them in two list views, and runs checks, imports,
 * formatting and vectorization on them. The constructor sets up the form; Load checks out an
 * ArcGIS license; the first Activated loads the global settings, adjusts menus to the license and
 * opens the default folder. Batch commands gather DocChildForm or GDBChildForm instances, from
 * MdiChildren or from list item Tags. They build one progress action per child and run them
 * together in a single ProgressForm. Each child then gets its protocols back, and a summary
 * message is shown. On close, the settings are saved and the license and ArcGIS runtime are shut
 * down.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using ESRI.ArcGIS.esriSystem;

namespace RALRARIX.ISKNStudio
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		// --- OBJEKTY KOMPONENT WINDOWS FOMS ---
		private System.Windows.Forms.MainMenu MainMenu;
		private System.Windows.Forms.MenuItem menuitemFile;
		private System.Windows.Forms.MenuItem menuitemFileOpen;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuitemFileExit;
		/// <summary>
		/// Public so other forms in the app can reuse the same open dialog; FileOpenMenuItem_Click
		/// resets its FileName, Filter and Multiselect before each use.
		/// </summary>
		public System.Windows.Forms.OpenFileDialog OpenFileDialog;
		public System.Windows.Forms.StatusBar StatusBar;
		private System.Windows.Forms.MenuItem menuitemFileCheck;
		private System.Windows.Forms.StatusBarPanel StatusPanel;
		private System.Windows.Forms.StatusBarPanel PositionPanel;
		private System.Windows.Forms.StatusBarPanel TemplateNamePanel;
		private System.Windows.Forms.MenuItem menuitemFileSaveProtocol;
		/// <summary>
		/// Shared save dialog; CreateTemplateFile sets FileName, Filter and Title each time because
		/// other callers may have changed them.
		/// </summary>
		public System.Windows.Forms.SaveFileDialog SaveFileDialog;
		public Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog CommonOpenFiledialog;
		private System.Windows.Forms.MenuItem menuitemFileClose;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuitemGDBCreateVectors;
		private System.Windows.Forms.MenuItem menuitemGDBOpen;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuitemFileCheckAll;
		private System.Windows.Forms.MenuItem menuitemFileExportAll;
		private System.Windows.Forms.MenuItem menuitemGDBAllCreateVectors;
		private System.Windows.Forms.MenuItem menuitemGDBSaveProtocol;
		private System.Windows.Forms.MenuItem menuitemGDBSaveErrorProtocol;
		private System.Windows.Forms.MenuItem menuitemGDBClose;
		private System.Windows.Forms.MenuItem menuitemHelp;
		private System.Windows.Forms.MenuItem menuitemHelpAbout;
		private System.Windows.Forms.MenuItem menuitemGDBSaveVectorProtocol;
		// --- -------------------------------- ------------
		// --- KOMPONENTA PRO SPRÁVU OBJEKTŮ FORMULÁŘE  ---
		private System.ComponentModel.IContainer components;
		// --- ------------------------------------ ------------
		private System.Windows.Forms.MenuItem menuitemFileExport;
		private System.Windows.Forms.MenuItem menuitemFileSaveErrorProtocol;
		private System.Windows.Forms.MenuItem menuitemFileSaveResultProtocol;
		private System.Windows.Forms.MenuItem menuitemGDB;
		private System.Windows.Forms.MenuItem menuitemFilePrepTemplate;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuitemGDBFormat;
		private System.Windows.Forms.Splitter FilesSplitter;
		/// <summary>
		/// Each item's Tag holds a GDBChildForm, which the context menu, drag-and-drop and settings
		/// handlers cast back to the form.
		/// </summary>
		internal System.Windows.Forms.ListView GDBsView;
		/// <summary>
		/// Each item's Tag holds a DocChildForm, read back by the context menu, drag-and-drop and
		/// settings handlers; docked at the top and kept at half the panel height by
		/// FilesViewPanel_Resize.
		/// </summary>
		internal System.Windows.Forms.ListView FilesView;
		private System.Windows.Forms.ColumnHeader GDBColumn;
		private System.Windows.Forms.ColumnHeader DocColumn;
		private System.Windows.Forms.Panel FilesViewPanel;
		private System.Windows.Forms.MenuItem menuitemFileCheckTemplate;
		private System.Windows.Forms.MenuItem menuitemFileCheckGDB;
		private System.Windows.Forms.MenuItem menuitemFileCheckAllTemplate;
		private System.Windows.Forms.MenuItem menuitemFileCheckAllGDB;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.ContextMenu DocumentsMenu;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.ContextMenu GDBsMenu;
		private System.Windows.Forms.MenuItem contextmenuitemGDBClose;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem contextmenuitemGDBVectors;
		private System.Windows.Forms.MenuItem contextmenuitemGDBProtocol;
		private System.Windows.Forms.MenuItem contextmenuitemGDBErrProtocol;
		private System.Windows.Forms.MenuItem contextmenuitemGDBVecProtocol;
		private System.Windows.Forms.MenuItem contextmenuitemDocActivate;
		private System.Windows.Forms.MenuItem contextmenuitemDocClose;
		private System.Windows.Forms.MenuItem contextmenuitemDocCheck;
		private System.Windows.Forms.MenuItem contextmenuitemDocCheckTemp;
		private System.Windows.Forms.MenuItem contextmenuitemDocCheckGDB;
		private System.Windows.Forms.MenuItem contextmenuitemDocExport;
		private System.Windows.Forms.MenuItem contextmenuitemDocProtocol;
		private System.Windows.Forms.MenuItem contextmenuitemDocErrProtocol;
		private System.Windows.Forms.MenuItem contextmenuitemDocExpProtocol;
		private System.Windows.Forms.MenuItem contextmenuitemDocPrepTemplate;
		private System.Windows.Forms.MenuItem contextmenuitemGDBActivate;
		private System.Windows.Forms.MenuItem menuitemTools;
		private MenuItem menuitemToolsOptions;
		private MenuItem menuitemGDBNew;
		private MenuItem menuitemHelpDoc;
		private MenuItem menuItem9;
		private MenuItem contextmenuitemGDBFormat;
		private MenuItem menuItem13;
		private MenuItem menuitemFileXMLExport;
		private MenuItem menuitemFileDeanonymize;
		private MenuItem contextmenuitemDocXmlExport;
		private MenuItem contextmenuitemDocDeanonymize;
		private MenuItem menuItem7;
		private MenuItem menuItem8;
		private MenuItem menuitemGDBExportRowCounts;
		private MenuItem contextmenuitemGDBExportRowCounts;

		// --- GLOBÁLNÍ NASTAVENÍ PRO FORMULÁŘ ---
		public ISKNLib.Settings.GlobalSettings _globalSettings = null;
		/// <summary>
		/// Set to true in the constructor so MainForm_Activated runs the one-time settings load and
		/// default-folder open on the first activation only.
		/// </summary>
		private bool _creating = false;
		// --- ------------------------------ ------------
		ESRI.ArcGIS.esriSystem.IAoInitialize _pAOInitialize = null;
		/// <summary>
		/// Drag threshold box around the last left-button press, shared by both list views;
		/// FilesView_MouseMove starts a drag only once the pointer leaves it.
		/// </summary>
		System.Drawing.Rectangle _dragRect;
		/// <summary>
		/// Product code of the checked-out license; Basic turns off formatting in SetWindow and
		/// limits it to local databases in the popup handlers.
		/// </summary>
		ESRI.ArcGIS.esriSystem.esriLicenseProductCode _licenseCode;
		// --- ------------- ------------

		// --- TEXTY CHYBOVÝCH HLÁŠENÍ ---

		public const string EXC_DOC_OPEN_ERROR = "Nelze otevřít soubor : \n";
		/// <summary>
		/// Prefix for the message thrown by OpenWorkspace; the quoted file path is appended after
		/// it.
		/// </summary>
		public const string EXC_GDB_OPEN_ERROR = "Nelze otevřít geodatabázi : \n";
		public const string EXC_NOT_DOC_FORM = "Zadaný objekt není okno pro zobrazení dokumentu ISKN : ";
		public const string EXC_NOT_GDB_FORM = "Zadaný objekt není okno pro zobrazení geodatabáze : ";

		// --- ------------------------ ------------

		protected ISKNLib.ISKNAppConfiguration _config;

		/// <summary>
		/// The configuration is stored for the About dialog and the Configuration property;
		/// settings and license are not touched here but later, in Load and the first Activated.
		/// </summary>
		public MainForm(ISKNLib.ISKNAppConfiguration config)
		{
			_config = config;
			// Must run before the next lines, since menuitemGDBExportRowCounts only exists once
			// InitializeComponent has created it.
			InitializeComponent();

			// In the view configuration the row-count export is hidden in the Geodatabase main
			// menu; the GDB context menu item is left as is.
			if (config == ISKNLib.ISKNAppConfiguration.ISKN_VIEW)
			{
				menuitemGDBExportRowCounts.Visible = false;
			}

		    IsMdiContainer = true;
			// Marks the form as freshly built so MainForm_Activated performs its deferred
			// initialization exactly once.
			_creating = true;
		}

		#region Dispose

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components owns the MainMenu, which was created with this container, so
				// disposing it also frees the menu.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary> 
		/// This method inicializes window form controls.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.MainMenu = new System.Windows.Forms.MainMenu(this.components);
			this.menuitemFile = new System.Windows.Forms.MenuItem();
			this.menuitemFileOpen = new System.Windows.Forms.MenuItem();
			this.menuitemFileClose = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuitemFileCheck = new System.Windows.Forms.MenuItem();
			this.menuitemFileCheckTemplate = new System.Windows.Forms.MenuItem();
			this.menuitemFileCheckGDB = new System.Windows.Forms.MenuItem();
			this.menuitemFileExport = new System.Windows.Forms.MenuItem();
			this.menuitemFileXMLExport = new System.Windows.Forms.MenuItem();
			this.menuitemFileDeanonymize = new System.Windows.Forms.MenuItem();
			this.menuitemFileCheckAll = new System.Windows.Forms.MenuItem();
			this.menuitemFileCheckAllTemplate = new System.Windows.Forms.MenuItem();
			this.menuitemFileCheckAllGDB = new System.Windows.Forms.MenuItem();
			this.menuitemFileExportAll = new System.Windows.Forms.MenuItem();
			this.menuitemFileSaveProtocol = new System.Windows.Forms.MenuItem();
			this.menuitemFileSaveErrorProtocol = new System.Windows.Forms.MenuItem();
			this.menuitemFileSaveResultProtocol = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuitemFilePrepTemplate = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuitemFileExit = new System.Windows.Forms.MenuItem();
			this.menuitemGDB = new System.Windows.Forms.MenuItem();
			this.menuitemGDBNew = new System.Windows.Forms.MenuItem();
			this.menuitemGDBOpen = new System.Windows.Forms.MenuItem();
			this.menuitemGDBClose = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuitemGDBFormat = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuitemGDBCreateVectors = new System.Windows.Forms.MenuItem();
			this.menuitemGDBAllCreateVectors = new System.Windows.Forms.MenuItem();
			this.menuitemGDBSaveProtocol = new System.Windows.Forms.MenuItem();
			this.menuitemGDBSaveErrorProtocol = new System.Windows.Forms.MenuItem();
			this.menuitemGDBSaveVectorProtocol = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuitemGDBExportRowCounts = new System.Windows.Forms.MenuItem();
			this.menuitemTools = new System.Windows.Forms.MenuItem();
			this.menuitemToolsOptions = new System.Windows.Forms.MenuItem();
			this.menuitemHelp = new System.Windows.Forms.MenuItem();
			this.menuitemHelpDoc = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuitemHelpAbout = new System.Windows.Forms.MenuItem();
			this.OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.StatusBar = new System.Windows.Forms.StatusBar();
			this.StatusPanel = new System.Windows.Forms.StatusBarPanel();
			this.PositionPanel = new System.Windows.Forms.StatusBarPanel();
			this.TemplateNamePanel = new System.Windows.Forms.StatusBarPanel();
			this.SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.CommonOpenFiledialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
			this.FilesSplitter = new System.Windows.Forms.Splitter();
			this.FilesViewPanel = new System.Windows.Forms.Panel();
			this.GDBsView = new System.Windows.Forms.ListView();
			this.GDBColumn = new System.Windows.Forms.ColumnHeader();
			this.GDBsMenu = new System.Windows.Forms.ContextMenu();
			this.contextmenuitemGDBActivate = new System.Windows.Forms.MenuItem();
			this.contextmenuitemGDBClose = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.contextmenuitemGDBFormat = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.contextmenuitemGDBVectors = new System.Windows.Forms.MenuItem();
			this.contextmenuitemGDBProtocol = new System.Windows.Forms.MenuItem();
			this.contextmenuitemGDBErrProtocol = new System.Windows.Forms.MenuItem();
			this.contextmenuitemGDBVecProtocol = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.contextmenuitemGDBExportRowCounts = new System.Windows.Forms.MenuItem();
			this.FilesView = new System.Windows.Forms.ListView();
			this.DocColumn = new System.Windows.Forms.ColumnHeader();
			this.DocumentsMenu = new System.Windows.Forms.ContextMenu();
			this.contextmenuitemDocActivate = new System.Windows.Forms.MenuItem();
			this.contextmenuitemDocClose = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.contextmenuitemDocCheck = new System.Windows.Forms.MenuItem();
			this.contextmenuitemDocCheckTemp = new System.Windows.Forms.MenuItem();
			this.contextmenuitemDocCheckGDB = new System.Windows.Forms.MenuItem();
			this.contextmenuitemDocExport = new System.Windows.Forms.MenuItem();
			this.contextmenuitemDocXmlExport = new System.Windows.Forms.MenuItem();
			this.contextmenuitemDocDeanonymize = new System.Windows.Forms.MenuItem();
			this.contextmenuitemDocProtocol = new System.Windows.Forms.MenuItem();
			this.contextmenuitemDocErrProtocol = new System.Windows.Forms.MenuItem();
			this.contextmenuitemDocExpProtocol = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.contextmenuitemDocPrepTemplate = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.StatusPanel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.PositionPanel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TemplateNamePanel)).BeginInit();
			this.FilesViewPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// MainMenu
			// 
			this.MainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuitemFile,
            this.menuitemGDB,
            this.menuitemTools,
            this.menuitemHelp});
			// 
			// menuitemFile
			// 
			this.menuitemFile.Index = 0;
			this.menuitemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuitemFileOpen,
            this.menuitemFileClose,
            this.menuItem2,
            this.menuitemFileCheck,
            this.menuitemFileExport,
            this.menuitemFileXMLExport,
            this.menuitemFileDeanonymize,
            this.menuitemFileCheckAll,
            this.menuitemFileExportAll,
            this.menuitemFileSaveProtocol,
            this.menuItem3,
            this.menuitemFilePrepTemplate,
            this.menuItem5,
            this.menuitemFileExit});
			this.menuitemFile.Text = "&Dokument";
			this.menuitemFile.Popup += new System.EventHandler(this.FileMenuItem_Popup);
			// 
			// menuitemFileOpen
			// 
			this.menuitemFileOpen.Index = 0;
			this.menuitemFileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuitemFileOpen.Text = "&Otevřít...";
			this.menuitemFileOpen.Click += new System.EventHandler(this.FileOpenMenuItem_Click);
			// 
			// menuitemFileClose
			// 
			this.menuitemFileClose.Index = 1;
			this.menuitemFileClose.Text = "&Zavřít";
			this.menuitemFileClose.Click += new System.EventHandler(this.FileCloseMenuItem_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 2;
			this.menuItem2.Text = "-";
			// 
			// menuitemFileCheck
			// 
			this.menuitemFileCheck.Index = 3;
			this.menuitemFileCheck.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuitemFileCheckTemplate,
            this.menuitemFileCheckGDB});
			this.menuitemFileCheck.Text = "Z&kontrolovat";
			// 
			// menuitemFileCheckTemplate
			// 
			this.menuitemFileCheckTemplate.Index = 0;
			this.menuitemFileCheckTemplate.Shortcut = System.Windows.Forms.Shortcut.CtrlK;
			this.menuitemFileCheckTemplate.Text = "Podle šablony";
			this.menuitemFileCheckTemplate.Click += new System.EventHandler(this.FileCheckTemplateMenuItem_Click);
			// 
			// menuitemFileCheckGDB
			// 
			this.menuitemFileCheckGDB.Index = 1;
			this.menuitemFileCheckGDB.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftK;
			this.menuitemFileCheckGDB.Text = "Podle geodatabáze...";
			this.menuitemFileCheckGDB.Click += new System.EventHandler(this.FileCheckGDBMenuItem_Click);
			// 
			// menuitemFileExport
			// 
			this.menuitemFileExport.Index = 4;
			this.menuitemFileExport.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
			this.menuitemFileExport.Text = "&Importovat do geodatabáze...";
			this.menuitemFileExport.Click += new System.EventHandler(this.FileExportMenuItem_Click);
			// 
			// menuitemFileXMLExport
			// 
			this.menuitemFileXMLExport.Index = 5;
			this.menuitemFileXMLExport.Text = "Exportovat do &XML...";
			this.menuitemFileXMLExport.Click += new System.EventHandler(this.FileXMLExportMenuItem_Click);
			// 
			// menuitemFileDeanonymize
			// 
			this.menuitemFileDeanonymize.Index = 6;
			this.menuitemFileDeanonymize.Text = "De&anonymizovat...";
			this.menuitemFileDeanonymize.Click += new System.EventHandler(this.DeanonymizeMenuItem_Click);
			// 
			// menuitemFileCheckAll
			// 
			this.menuitemFileCheckAll.Index = 7;
			this.menuitemFileCheckAll.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuitemFileCheckAllTemplate,
            this.menuitemFileCheckAllGDB});
			this.menuitemFileCheckAll.Text = "Zkontrolovat vše";
			// 
			// menuitemFileCheckAllTemplate
			// 
			this.menuitemFileCheckAllTemplate.Index = 0;
			this.menuitemFileCheckAllTemplate.Text = "Podle šablony";
			this.menuitemFileCheckAllTemplate.Click += new System.EventHandler(this.FileCheckAllTemplateMenuItem_Click);
			// 
			// menuitemFileCheckAllGDB
			// 
			this.menuitemFileCheckAllGDB.Index = 1;
			this.menuitemFileCheckAllGDB.Text = "Podle geodatabáze...";
			this.menuitemFileCheckAllGDB.Click += new System.EventHandler(this.FileCheckAllGDBMenuItem_Click);
			// 
			// menuitemFileExportAll
			// 
			this.menuitemFileExportAll.Index = 8;
			this.menuitemFileExportAll.Text = "Importovat vše do geodatabáze...";
			this.menuitemFileExportAll.Click += new System.EventHandler(this.FileExportAllMenuItem_Click);
			// 
			// menuitemFileSaveProtocol
			// 
			this.menuitemFileSaveProtocol.Index = 9;
			this.menuitemFileSaveProtocol.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuitemFileSaveErrorProtocol,
            this.menuitemFileSaveResultProtocol});
			this.menuitemFileSaveProtocol.Text = "Uložit &protokol";
			// 
			// menuitemFileSaveErrorProtocol
			// 
			this.menuitemFileSaveErrorProtocol.Index = 0;
			this.menuitemFileSaveErrorProtocol.Text = "&Chyby...";
			this.menuitemFileSaveErrorProtocol.Click += new System.EventHandler(this.FileSaveErrorProtocolMenuItem_Click);
			// 
			// menuitemFileSaveResultProtocol
			// 
			this.menuitemFileSaveResultProtocol.Index = 1;
			this.menuitemFileSaveResultProtocol.Text = "&Export...";
			this.menuitemFileSaveResultProtocol.Click += new System.EventHandler(this.FileSaveResultProtocolMenuItem_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 10;
			this.menuItem3.Text = "-";
			// 
			// menuitemFilePrepTemplate
			// 
			this.menuitemFilePrepTemplate.Index = 11;
			this.menuitemFilePrepTemplate.Text = "Připravit ša&blonu...";
			this.menuitemFilePrepTemplate.Visible = false;
			this.menuitemFilePrepTemplate.Click += new System.EventHandler(this.FilePrepTemplateMenuItem_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 12;
			this.menuItem5.Text = "-";
			this.menuItem5.Visible = false;
			// 
			// menuitemFileExit
			// 
			this.menuitemFileExit.Index = 13;
			this.menuitemFileExit.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.menuitemFileExit.Text = "&Ukončit";
			this.menuitemFileExit.Click += new System.EventHandler(this.FileExitMenuItem_Click);
			// 
			// menuitemGDB
			// 
			this.menuitemGDB.Index = 1;
			this.menuitemGDB.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuitemGDBNew,
            this.menuitemGDBOpen,
            this.menuitemGDBClose,
            this.menuItem6,
            this.menuitemGDBFormat,
            this.menuItem4,
            this.menuitemGDBCreateVectors,
            this.menuitemGDBAllCreateVectors,
            this.menuitemGDBSaveProtocol,
            this.menuItem7,
            this.menuitemGDBExportRowCounts});
			this.menuitemGDB.Text = "&Geodatabáze";
			this.menuitemGDB.Popup += new System.EventHandler(this.GDBMenuItem_Popup);
			// 
			// menuitemGDBNew
			// 
			this.menuitemGDBNew.Index = 0;
			this.menuitemGDBNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.menuitemGDBNew.Text = "&Nová...";
			this.menuitemGDBNew.Click += new System.EventHandler(this.GDBNewMenuItem_Click);
			// 
			// menuitemGDBOpen
			// 
			this.menuitemGDBOpen.Index = 1;
			this.menuitemGDBOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlG;
			this.menuitemGDBOpen.Text = "&Otevřít...";
			this.menuitemGDBOpen.Click += new System.EventHandler(this.GDBOpenMenuItem_Click);
			// 
			// menuitemGDBClose
			// 
			this.menuitemGDBClose.Index = 2;
			this.menuitemGDBClose.Text = "&Zavřít";
			this.menuitemGDBClose.Click += new System.EventHandler(this.GDBCloseMenuItem_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 3;
			this.menuItem6.Text = "-";
			// 
			// menuitemGDBFormat
			// 
			this.menuitemGDBFormat.Index = 4;
			this.menuitemGDBFormat.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
			this.menuitemGDBFormat.Text = "Na&formátovat";
			this.menuitemGDBFormat.Click += new System.EventHandler(this.GDBFormatMenuItem_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 5;
			this.menuItem4.Text = "-";
			// 
			// menuitemGDBCreateVectors
			// 
			this.menuitemGDBCreateVectors.Index = 6;
			this.menuitemGDBCreateVectors.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.menuitemGDBCreateVectors.Text = "&Vektorizovat";
			this.menuitemGDBCreateVectors.Click += new System.EventHandler(this.GDBCreateVectorsMenuItem_Click);
			// 
			// menuitemGDBAllCreateVectors
			// 
			this.menuitemGDBAllCreateVectors.Index = 7;
			this.menuitemGDBAllCreateVectors.Text = "Vektorizovat vše";
			this.menuitemGDBAllCreateVectors.Click += new System.EventHandler(this.GDBAllCreateVectorsMenuItem_Click);
			// 
			// menuitemGDBSaveProtocol
			// 
			this.menuitemGDBSaveProtocol.Index = 8;
			this.menuitemGDBSaveProtocol.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuitemGDBSaveErrorProtocol,
            this.menuitemGDBSaveVectorProtocol});
			this.menuitemGDBSaveProtocol.Text = "Uložit &protokol";
			// 
			// menuitemGDBSaveErrorProtocol
			// 
			this.menuitemGDBSaveErrorProtocol.Index = 0;
			this.menuitemGDBSaveErrorProtocol.Text = "&Chyby...";
			this.menuitemGDBSaveErrorProtocol.Click += new System.EventHandler(this.GDBSaveErrorProtocolMenuItem_Click);
			// 
			// menuitemGDBSaveVectorProtocol
			// 
			this.menuitemGDBSaveVectorProtocol.Index = 1;
			this.menuitemGDBSaveVectorProtocol.Text = "Vektorizace...";
			this.menuitemGDBSaveVectorProtocol.Click += new System.EventHandler(this.GDBSaveVectorProtocolMenuItem_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 9;
			this.menuItem7.Text = "-";
			// 
			// menuitemGDBExportRowCounts
			// 
			this.menuitemGDBExportRowCounts.Index = 10;
			this.menuitemGDBExportRowCounts.Text = "Exportovat počty prvků";
			this.menuitemGDBExportRowCounts.Click += new System.EventHandler(this.GDBExportRowCountsMenuItem_Click);
			// 
			// menuitemTools
			// 
			this.menuitemTools.Index = 2;
			this.menuitemTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuitemToolsOptions});
			this.menuitemTools.Text = "Nás&troje";
			// 
			// menuitemToolsOptions
			// 
			this.menuitemToolsOptions.Index = 0;
			this.menuitemToolsOptions.Text = "&Možnosti...";
			this.menuitemToolsOptions.Click += new System.EventHandler(this.ToolsOptionsMenuItem_Click);
			// 
			// menuitemHelp
			// 
			this.menuitemHelp.Index = 3;
			this.menuitemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuitemHelpDoc,
            this.menuItem9,
            this.menuitemHelpAbout});
			this.menuitemHelp.Text = "&Nápověda";
			// 
			// menuitemHelpDoc
			// 
			this.menuitemHelpDoc.Index = 0;
			this.menuitemHelpDoc.Text = "&Uživatelská příručka";
			this.menuitemHelpDoc.Click += new System.EventHandler(this.HelpDocMenuItem_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 1;
			this.menuItem9.Text = "-";
			// 
			// menuitemHelpAbout
			// 
			this.menuitemHelpAbout.Index = 2;
			this.menuitemHelpAbout.Text = "&O aplikaci...";
			this.menuitemHelpAbout.Click += new System.EventHandler(this.HelpAboutMenuItem_Click);
			// 
			// OpenFileDialog
			// 
			this.OpenFileDialog.DefaultExt = "VFK";
			this.OpenFileDialog.Title = "Otevřít soubor výměnného formátu";
			// 
			// StatusBar
			// 
			this.StatusBar.Location = new System.Drawing.Point(0, 525);
			this.StatusBar.Name = "StatusBar";
			this.StatusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.StatusPanel,
            this.PositionPanel,
            this.TemplateNamePanel});
			this.StatusBar.ShowPanels = true;
			this.StatusBar.Size = new System.Drawing.Size(744, 22);
			this.StatusBar.TabIndex = 0;
			// 
			// StatusPanel
			// 
			this.StatusPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.StatusPanel.Name = "StatusPanel";
			this.StatusPanel.Width = 627;
			// 
			// TemplateNamePanel
			// 
			this.TemplateNamePanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.TemplateNamePanel.MinWidth = 50;
			this.TemplateNamePanel.Name = "TemplateNamePanel";
			this.TemplateNamePanel.Text = "";
			this.TemplateNamePanel.ToolTipText = "Vybraná šablona VFK v natavení ISKN Studia.";
			this.TemplateNamePanel.Alignment = System.Windows.Forms.HorizontalAlignment.Left;
			// 
			// PositionPanel
			// 
			this.PositionPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.PositionPanel.MinWidth = 100;
			this.PositionPanel.Name = "PositionPanel";
			// 
			// FilesSplitter
			// 
			this.FilesSplitter.BackColor = System.Drawing.SystemColors.Control;
			this.FilesSplitter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.FilesSplitter.Location = new System.Drawing.Point(147, 0);
			this.FilesSplitter.Name = "FilesSplitter";
			this.FilesSplitter.Size = new System.Drawing.Size(4, 525);
			this.FilesSplitter.TabIndex = 2;
			this.FilesSplitter.TabStop = false;
			// 
			// FilesViewPanel
			// 
			this.FilesViewPanel.Controls.Add(this.GDBsView);
			this.FilesViewPanel.Controls.Add(this.FilesView);
			this.FilesViewPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.FilesViewPanel.Location = new System.Drawing.Point(0, 0);
			this.FilesViewPanel.Name = "FilesViewPanel";
			this.FilesViewPanel.Size = new System.Drawing.Size(147, 525);
			this.FilesViewPanel.TabIndex = 3;
			this.FilesViewPanel.Resize += new System.EventHandler(this.FilesViewPanel_Resize);
			// 
			// GDBsView
			// 
			this.GDBsView.AllowDrop = true;
			this.GDBsView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.GDBColumn});
			this.GDBsView.ContextMenu = this.GDBsMenu;
			this.GDBsView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GDBsView.HideSelection = false;
			this.GDBsView.Location = new System.Drawing.Point(0, 180);
			this.GDBsView.Name = "GDBsView";
			this.GDBsView.Size = new System.Drawing.Size(147, 345);
			this.GDBsView.TabIndex = 1;
			this.GDBsView.UseCompatibleStateImageBehavior = false;
			this.GDBsView.View = System.Windows.Forms.View.Details;
			this.GDBsView.DragDrop += new System.Windows.Forms.DragEventHandler(this.GDBsView_DragDrop);
			this.GDBsView.DragOver += new System.Windows.Forms.DragEventHandler(this.GDBsView_DragOver);
			this.GDBsView.DoubleClick += new System.EventHandler(this.FilesView_DoubleClick);
			this.GDBsView.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FilesView_KeyPress);
			this.GDBsView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FilesView_MouseDown);
			this.GDBsView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FilesView_MouseMove);
			// 
			// GDBColumn
			// 
			this.GDBColumn.Text = "Geodatabáze";
			this.GDBColumn.Width = 170;
			// 
			// GDBsMenu
			// 
			this.GDBsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.contextmenuitemGDBActivate,
            this.contextmenuitemGDBClose,
            this.menuItem11,
            this.contextmenuitemGDBFormat,
            this.menuItem13,
            this.contextmenuitemGDBVectors,
            this.contextmenuitemGDBProtocol,
            this.menuItem8,
            this.contextmenuitemGDBExportRowCounts});
			this.GDBsMenu.Popup += new System.EventHandler(this.GDBsMenu_Popup);
			// 
			// contextmenuitemGDBActivate
			// 
			this.contextmenuitemGDBActivate.DefaultItem = true;
			this.contextmenuitemGDBActivate.Index = 0;
			this.contextmenuitemGDBActivate.Text = "&Aktivovat";
			this.contextmenuitemGDBActivate.Click += new System.EventHandler(this.ActivateContextMenuItem_Click);
			// 
			// contextmenuitemGDBClose
			// 
			this.contextmenuitemGDBClose.Index = 1;
			this.contextmenuitemGDBClose.Text = "&Zavřít";
			this.contextmenuitemGDBClose.Click += new System.EventHandler(this.CloseContextMenuItem_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 2;
			this.menuItem11.Text = "-";
			// 
			// contextmenuitemGDBFormat
			// 
			this.contextmenuitemGDBFormat.Index = 3;
			this.contextmenuitemGDBFormat.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
			this.contextmenuitemGDBFormat.Text = "Na&formátovat";
			this.contextmenuitemGDBFormat.Click += new System.EventHandler(this.GDBFormatContextMenuItem_Click);
			// 
			// menuItem13
			// 
			this.menuItem13.Index = 4;
			this.menuItem13.Text = "-";
			// 
			// contextmenuitemGDBVectors
			// 
			this.contextmenuitemGDBVectors.Index = 5;
			this.contextmenuitemGDBVectors.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.contextmenuitemGDBVectors.Text = "&Vektorizovat";
			this.contextmenuitemGDBVectors.Click += new System.EventHandler(this.GDBVectorsContextMenuItem_Click);
			// 
			// contextmenuitemGDBProtocol
			// 
			this.contextmenuitemGDBProtocol.Index = 6;
			this.contextmenuitemGDBProtocol.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.contextmenuitemGDBErrProtocol,
            this.contextmenuitemGDBVecProtocol});
			this.contextmenuitemGDBProtocol.Text = "Uložit &protokol";
			// 
			// contextmenuitemGDBErrProtocol
			// 
			this.contextmenuitemGDBErrProtocol.Index = 0;
			this.contextmenuitemGDBErrProtocol.Text = "&Chyby...";
			this.contextmenuitemGDBErrProtocol.Click += new System.EventHandler(this.GDBProtocolContextMenuItem_Click);
			// 
			// contextmenuitemGDBVecProtocol
			// 
			this.contextmenuitemGDBVecProtocol.Index = 1;
			this.contextmenuitemGDBVecProtocol.Text = "&Vektorizace...";
			this.contextmenuitemGDBVecProtocol.Click += new System.EventHandler(this.GDBProtocolContextMenuItem_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 7;
			this.menuItem8.Text = "-";
			// 
			// contextmenuitemGDBExportRowCounts
			// 
			this.contextmenuitemGDBExportRowCounts.Index = 8;
			this.contextmenuitemGDBExportRowCounts.Text = "Exportovat počty prvků";
			this.contextmenuitemGDBExportRowCounts.Click += new System.EventHandler(this.GDBExportRowCountsContextMenuItem_Click);
			// 
			// FilesView
			// 
			this.FilesView.AllowDrop = true;
			this.FilesView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.DocColumn});
			this.FilesView.ContextMenu = this.DocumentsMenu;
			this.FilesView.Dock = System.Windows.Forms.DockStyle.Top;
			this.FilesView.HideSelection = false;
			this.FilesView.Location = new System.Drawing.Point(0, 0);
			this.FilesView.Name = "FilesView";
			this.FilesView.Size = new System.Drawing.Size(147, 180);
			this.FilesView.TabIndex = 0;
			this.FilesView.UseCompatibleStateImageBehavior = false;
			this.FilesView.View = System.Windows.Forms.View.Details;
			this.FilesView.DragDrop += new System.Windows.Forms.DragEventHandler(this.FilesView_DragDrop);
			this.FilesView.DragOver += new System.Windows.Forms.DragEventHandler(this.FilesView_DragOver);
			this.FilesView.DoubleClick += new System.EventHandler(this.FilesView_DoubleClick);
			this.FilesView.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FilesView_KeyPress);
			this.FilesView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FilesView_MouseDown);
			this.FilesView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FilesView_MouseMove);
			// 
			// DocColumn
			// 
			this.DocColumn.Text = "Dokumenty";
			this.DocColumn.Width = 170;
			// 
			// DocumentsMenu
			// 
			this.DocumentsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.contextmenuitemDocActivate,
            this.contextmenuitemDocClose,
            this.menuItem10,
            this.contextmenuitemDocCheck,
            this.contextmenuitemDocExport,
            this.contextmenuitemDocXmlExport,
            this.contextmenuitemDocDeanonymize,
            this.contextmenuitemDocProtocol,
            this.menuItem12,
            this.contextmenuitemDocPrepTemplate});
			this.DocumentsMenu.Popup += new System.EventHandler(this.DocumentsMenu_Popup);
			// 
			// contextmenuitemDocActivate
			// 
			this.contextmenuitemDocActivate.DefaultItem = true;
			this.contextmenuitemDocActivate.Index = 0;
			this.contextmenuitemDocActivate.Text = "&Aktivovat";
			this.contextmenuitemDocActivate.Click += new System.EventHandler(this.ActivateContextMenuItem_Click);
			// 
			// contextmenuitemDocClose
			// 
			this.contextmenuitemDocClose.Index = 1;
			this.contextmenuitemDocClose.Shortcut = System.Windows.Forms.Shortcut.CtrlF4;
			this.contextmenuitemDocClose.Text = "&Zavřít";
			this.contextmenuitemDocClose.Click += new System.EventHandler(this.CloseContextMenuItem_Click);
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 2;
			this.menuItem10.Text = "-";
			// 
			// contextmenuitemDocCheck
			// 
			this.contextmenuitemDocCheck.Index = 3;
			this.contextmenuitemDocCheck.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.contextmenuitemDocCheckTemp,
            this.contextmenuitemDocCheckGDB});
			this.contextmenuitemDocCheck.Text = "Z&kontrolovat";
			// 
			// contextmenuitemDocCheckTemp
			// 
			this.contextmenuitemDocCheckTemp.Index = 0;
			this.contextmenuitemDocCheckTemp.Shortcut = System.Windows.Forms.Shortcut.CtrlK;
			this.contextmenuitemDocCheckTemp.Text = "Podle šablony";
			this.contextmenuitemDocCheckTemp.Click += new System.EventHandler(this.DocCheckExportContextMenuItem_Click);
			// 
			// contextmenuitemDocCheckGDB
			// 
			this.contextmenuitemDocCheckGDB.Index = 1;
			this.contextmenuitemDocCheckGDB.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftK;
			this.contextmenuitemDocCheckGDB.Text = "Podle geodatabáze...";
			this.contextmenuitemDocCheckGDB.Click += new System.EventHandler(this.DocCheckExportContextMenuItem_Click);
			// 
			// contextmenuitemDocExport
			// 
			this.contextmenuitemDocExport.Index = 4;
			this.contextmenuitemDocExport.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
			this.contextmenuitemDocExport.Text = "&Exportovat...";
			this.contextmenuitemDocExport.Click += new System.EventHandler(this.DocCheckExportContextMenuItem_Click);
			// 
			// contextmenuitemDocXmlExport
			// 
			this.contextmenuitemDocXmlExport.Index = 5;
			this.contextmenuitemDocXmlExport.Text = "Exportovat do &XML...";
			this.contextmenuitemDocXmlExport.Click += new System.EventHandler(this.DocXmlExportContextMenuItem_Click);
			// 
			// contextmenuitemDocDeanonymize
			// 
			this.contextmenuitemDocDeanonymize.Index = 6;
			this.contextmenuitemDocDeanonymize.Text = "De&anonymizovat ...";
			this.contextmenuitemDocDeanonymize.Click += new System.EventHandler(this.DeanonymizeContextMenuItem_Click);
			// 
			// contextmenuitemDocProtocol
			// 
			this.contextmenuitemDocProtocol.Index = 7;
			this.contextmenuitemDocProtocol.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.contextmenuitemDocErrProtocol,
            this.contextmenuitemDocExpProtocol});
			this.contextmenuitemDocProtocol.Text = "Uložit &protokol";
			// 
			// contextmenuitemDocErrProtocol
			// 
			this.contextmenuitemDocErrProtocol.Index = 0;
			this.contextmenuitemDocErrProtocol.Text = "&Chyby...";
			this.contextmenuitemDocErrProtocol.Click += new System.EventHandler(this.DocProtocolContextMenuItem_Click);
			// 
			// contextmenuitemDocExpProtocol
			// 
			this.contextmenuitemDocExpProtocol.Index = 1;
			this.contextmenuitemDocExpProtocol.Text = "&Export...";
			this.contextmenuitemDocExpProtocol.Click += new System.EventHandler(this.DocProtocolContextMenuItem_Click);
			// 
			// menuItem12
			// 
			this.menuItem12.Index = 8;
			this.menuItem12.Text = "-";
			// 
			// contextmenuitemDocPrepTemplate
			// 
			this.contextmenuitemDocPrepTemplate.Index = 9;
			this.contextmenuitemDocPrepTemplate.Text = "Připravit ša&blonu...";
			this.contextmenuitemDocPrepTemplate.Click += new System.EventHandler(this.DocPrepTemplateContextMenuItem_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.ClientSize = new System.Drawing.Size(744, 547);
			this.Controls.Add(this.FilesSplitter);
			this.Controls.Add(this.FilesViewPanel);
			this.Controls.Add(this.StatusBar);
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.MainMenu;
			this.Name = "MainForm";
			this.Text = "ISKN Studio";
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			this.Closed += new System.EventHandler(this.MainForm_Closed);
			this.Load += new System.EventHandler(this.MainForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.StatusPanel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.PositionPanel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TemplateNamePanel)).EndInit();
			this.FilesViewPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		// --- HLAVNÍ PROCEDURA ---
		[STAThread]
		static void Main() 
		{
			// The ArcGIS runtime has to be bound before any ArcGIS object is created, including
			// the license checkout done in MainForm_Load.
			try{
				ISKNLib.RuntimeHelper.BindRuntime();
			}
			catch(Exception e){
				// On a binding failure the message is shown with the exception source as its
				// caption, and Main returns without creating the form.
				MessageBox.Show(e.Message,e.Source,MessageBoxButtons.OK,MessageBoxIcon.Hand);
				return;
			}
			
			// This entry point always starts the form in the view configuration.
			Application.Run(new MainForm(ISKNLib.ISKNAppConfiguration.ISKN_VIEW));
		}
		// --- public PROCEDURES ---
		protected void TryLicence()
		{
			// Exceptions from the checkout are not caught here; MainForm_Load shows them and
			// closes the form.
			_pAOInitialize = ISKNLib.RuntimeHelper.CheckOutLicense();
			_licenseCode = _pAOInitialize.InitializedProduct();
			// The caption becomes e.g. "ISKN Studio - Standard" via LicenseCodeString; ShowError
			// later uses this caption as the message box title.
			this.Text = "ISKN Studio - " + this.LicenseCodeString;
		}

		/// <summary>
		/// Shared DragOver logic: sender is the list being hovered, and the drag is accepted only
		/// when the data is the other list (SourceView). The item under the cursor becomes the only
		/// selected item, so the DragDrop handlers can read the drop target from SelectedItems[0].
		/// </summary>
		protected void FilesViewDragOver(object sender,DragEventArgs e,ListView SourceView)
		{
			ListView lv = (ListView)sender;

			// FilesView_MouseMove passes the source ListView itself as drag data, so GetData by
			// the ListView type returns that instance and can be compared by reference.
			if(e.Data.GetData(lv.GetType()) != SourceView)
			{
				e.Effect = DragDropEffects.None;
			}
			else
			{
				
				// --- NÁSĎENÁ POZICE ZE SOUŘADNIC EKRANU
				Point cp=lv.PointToClient(new Point(e.X, e.Y));
				// Clearing first makes the hovered item the single selection, e.g. hovering the
				// second GDB leaves only that GDB selected for GDBsView_DragDrop.
				lv.SelectedItems.Clear();
				ListViewItem lvi=lv.GetItemAt(cp.X,cp.Y);
				if(lvi != null)
				{
					lvi.Selected=true;
					e.Effect = DragDropEffects.Move;
				}
				else
				{
					// Hovering over empty space refuses the drop, and the selection stays cleared,
					// so the DragDrop handlers return early.
					e.Effect = DragDropEffects.None;
				}

			}

		}
				
		/// <summary>
		/// Shows the factory selection dialog modally over this form; CreateGDBVectors treats only
		/// DialogResult.Cancel as aborting.
		/// </summary>
		internal DialogResult SelectWorkingFactories(ISKNDataLib.TFeaturesFactory Fac)
		{
			SelectFactoriesForm sff = new SelectFactoriesForm(Fac);
			return sff.ShowDialog(this);
		}

		protected void SetWindow()
		{
			// Formatting is allowed in both menus for any license other than Basic; for Basic, the
			// popup handlers decide per workspace each time a menu opens.
			this.menuitemGDBFormat.Enabled = this.contextmenuitemGDBFormat.Enabled = (_licenseCode != ESRI.ArcGIS.esriSystem.esriLicenseProductCode.esriLicenseProductCodeBasic);
			// Needs _globalSettings to be loaded, which is why SetWindow runs after
			// GlobalSettings.Load in MainForm_Activated.
			this.ShowCurrentTemplate();
		}

		protected ArrayList ChooseExportTables()
		{
			// Opens the configured template VFK afresh on each call to offer its data block names;
			// returns null when the dialog is not confirmed, and callers treat null as cancel.
			SelectExportTablesForm setf = new SelectExportTablesForm(OpenDocument(_globalSettings.Environment.TemplateVFKFilename()).GetDataBlocksNames());
			if(setf.ShowDialog(this) == DialogResult.OK)
			{
				return setf.Tables;
			}
			return null;
		}

		// --- LOAD DEFAULT FOLDER

		protected void LoadDefaultFolder()
		{
			// An empty DefaultFolder means nothing is loaded; a set but nonexistent folder raises
			// the exception below, which MainForm_Activated shows.
			if(_globalSettings.Environment.DefaultFolder != "" )
			{
				if(System.IO.Directory.Exists(_globalSettings.Environment.DefaultFolder)) // try to load default folder
				{
					System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(_globalSettings.Environment.DefaultFolder);

					// Every *.vfk file gets its own document window; an error opening one file
					// stops the loop, and windows already shown remain open.
					System.IO.FileInfo[] fi = di.GetFiles("*.vfk");
					foreach(System.IO.FileInfo fileInfo in fi)
					{
						DocChildForm newMDIChild = new DocChildForm(OpenDocument(fileInfo.FullName),this);
						newMDIChild.Show();
					}
					// Only the first *.sde connection file in the folder is opened; any further
					// ones are ignored.
					fi = di.GetFiles("*.sde");
					if(fi.Length > 0)
					{
						if(fi[0] != null)
						{
							ESRI.ArcGIS.DataSourcesGDB.SdeWorkspaceFactoryClass sqlWorkspaceFactory = new ESRI.ArcGIS.DataSourcesGDB.SdeWorkspaceFactoryClass();
							// Opens the connection file through the SDE workspace factory, passing
							// this form's window handle as the parent window.
							ESRI.ArcGIS.Geodatabase.IWorkspace sqlWorkspace = sqlWorkspaceFactory.OpenFromFile(fi[0].FullName,this.Handle.ToInt32());
							GDBChildForm newMDIChild = new GDBChildForm(sqlWorkspace,this);
							newMDIChild.Show();
						}
					}
				}
				else
				{
					throw new Exception("Zadaný výchozí adresář neexistuje, nelze načíst data. Zkontrolujte prosím Nástroje > Možnosti.");
				}
			}
		}


		// --- ShowCurrentTemplate ---
		protected void ShowCurrentTemplate()
		{
			// Guarded because _globalSettings is null until the first activation, while SetWindow
			// and the environment-changed event both call this.
			if((TemplateNamePanel != null) && (_globalSettings != null))
			{
				// Shows only the file name, e.g. a template path ending in "\template.vfk" gives
				// "Šablona: template.vfk".
				TemplateNamePanel.Text = "Šablona: " + System.IO.Path.GetFileName(_globalSettings.Environment.TemplateVFKFilename());
			}
		}

		#region Error messages

		/// <summary>
		/// Used by every handler in this form as the common error display; errors of type
		/// EISKNError get their MoreDescription on a second line.
		/// </summary>
		public void ShowError(Exception e)    // zobrazi hlaseni o chybe
		{
			string strMessage = e.Message;
			ISKNLib.EISKNError eISKN = e as ISKNLib.EISKNError;
			if(eISKN != null)
			{
				strMessage += "\n" + eISKN.MoreDescription;
			}

			MessageBox.Show(strMessage,this.Text,MessageBoxButtons.OK,MessageBoxIcon.Hand);
		}
		#endregion

		/// <summary>
		/// Panel 1 is PositionPanel; the point is zero-based, so Point(0,4) is shown as "1 : 5".
		/// </summary>
		public void ShowCursorPos(Point p) // zobrazi aktualni pozici kurzoru na stavovem radku
		{
			this.StatusBar.Panels[1].Text = (p.X+1).ToString() + " : " + (p.Y+1).ToString();
		}

		public void HideCursorPos() 
		{
			this.StatusBar.Panels[1].Text = "";
		}

		// --- OPEN DOCUMENT METHODS ---

		public ISKNLib.Vfk.VfkDocument OpenDocument(string Filename)
		{
			// Cursor and status text are saved first and restored in finally, so the UI returns to
			// its prior state even when opening fails.
			System.Windows.Forms.Cursor oldCursor = this.Cursor;
			string strStatus = this.StatusText;
			try
			{
				this.Cursor = Cursors.WaitCursor;
				this.StatusText = "Otevírám soubor \"" + Filename + "\"...";
				ISKNLib.Vfk.VfkDocument vfkDoc=new ISKNLib.Vfk.VfkDocument(Filename); 
				// Copies the zero-string option from the current export settings before the
				// document is used; GlobalSettings_ExportChanged later replaces the whole
				// ExportSettings on open documents.
				vfkDoc.ExportSettings.FormatZeroStringtoNull = _globalSettings.Export.FormatZeroStringtoNull;
				vfkDoc.DetectEncoding();
				return vfkDoc;
			}
			catch(Exception e)
			{
				// Rethrows with the quoted file name in the message and the original exception as
				// InnerException.
				throw new Exception(MainForm.EXC_DOC_OPEN_ERROR + "\"" + Filename + "\".",e);
			}
			finally
			{
				this.StatusText = strStatus;
				this.Cursor = oldCursor;
			}
		}
	
		/// <summary>
		/// Opens a file-based workspace through the Access workspace factory with no parent window
		/// handle, using the same cursor and status save/restore pattern as OpenDocument.
		/// </summary>
		public ESRI.ArcGIS.Geodatabase.IWorkspace OpenWorkspace(string Filename)
		{
			System.Windows.Forms.Cursor oldCursor = this.Cursor;
			string strStatus = this.StatusText;
			try
			{
				this.Cursor = Cursors.WaitCursor;
				this.StatusText = "Otevírám geodatabázi \"" + Filename + "\"...";				
				return new ESRI.ArcGIS.DataSourcesGDB.AccessWorkspaceFactoryClass().OpenFromFile(Filename,0);
			}
			catch(Exception)
			{
				throw new Exception(MainForm.EXC_GDB_OPEN_ERROR + "\"" + Filename + "\".");
			}
			finally
			{
				this.StatusText = strStatus;
				this.Cursor = oldCursor;
			}
		}
		// --- vrati True jestlize je geodataabaze otevrena ---
		public bool IsGDBOpen(ESRI.ArcGIS.Geodatabase.IWorkspace pWorkspace)
		{
			// A null workspace counts as not open. Otherwise the result is true when any
			// GDBChildForm's workspace has the same PathName, and the loop stops at the first
			// match.
			if(pWorkspace == null)
				return false;
			bool itis=false;
			for(int i=0;i < this.MdiChildren.Length & !itis;i++)
			{
				GDBChildForm gf = this.MdiChildren[i] as GDBChildForm;
				if(gf != null)
				{
					if(gf.Workspace.PathName==pWorkspace.PathName)
						itis=true;
				}
			}
			return itis;
		}

		/// <summary>
		/// Matches children by exact simple type name, e.g. "DocChildForm", so derived types with
		/// other names are not included; the order follows MdiChildren.
		/// </summary>
		public ArrayList GetAllOpenWindows(string TypeName)
		{
			ArrayList FileChildren = new ArrayList();
			for (int i = 0; i < this.MdiChildren.Length; i++) 
			{
				if(this.MdiChildren[i].GetType().Name == TypeName)
				{
					FileChildren.Add(this.MdiChildren[i]);
				}
			}
			return FileChildren;
		}

		public void CheckFiles(ArrayList Children)
		{
			// Opens the configured template document on each call and checks all given children
			// against it.
			CheckFiles(Children,OpenDocument(_globalSettings.Environment.TemplateVFKFilename()));
		}

		/// <summary>
		/// Requires every item to be a DocChildForm; all are validated, and the actions created,
		/// before the progress dialog opens, so a wrong type throws before any check runs.
		/// </summary>
		public void CheckFiles(ArrayList Children,ISKNLib.Vfk.VfkDocument Template)
		{
			ArrayList actions=new ArrayList();
			int iErrors=0;
			int iWarns=0;
			for(int i=0;i<Children.Count;i++)
			{
				DocChildForm inChild=Children[i] as DocChildForm;
				if(inChild == null)
				{
					throw new System.ApplicationException(MainForm.EXC_NOT_DOC_FORM + "\"" + Children[i].GetType().Name + "\".");
				}
				// actions[i] belongs to Children[i]; the protocol loop below relies on this index
				// pairing.
				actions.Add(inChild.CreateCheckProgressAction(Template)); // --- create progress action from child and add it to specific collection
			}
			

			ProgressForm pf = new ProgressForm(new MultiProgressAction("Kontrola dokumentů ISKN",actions));// --- create progress dialog
			
			DialogResult dlgresult = pf.ShowDialog(this); // --- show PROGRESS DIALOG ---

			// Protocols are pushed to the windows unless the run was aborted, or even after an
			// abort when the protocol settings ask for it.
			if(dlgresult != DialogResult.Abort || _globalSettings.Protocols.UpdateProtocolAfterCancel)
			{
				for(int i=0;i<Children.Count;i++)
				{
					DocChildForm anyChild=Children[i] as DocChildForm;
					DocumentCheckProgressAction checkAction = (DocumentCheckProgressAction)actions[i];
					anyChild.ShowErrorProtocol(checkAction.ErrorProtocol);
					iErrors += checkAction.ErrorProtocol.ErrorsCount; // --- update global errors count
					iWarns += checkAction.ErrorProtocol.WarningsCount; // --- update global warnings count
				}
			}
			// The summary appears only on a full OK run. Errors outrank warnings: 0 errors and 3
			// warnings gives "Nalezena varování!" with the exclamation icon.
			if(dlgresult == DialogResult.OK)
			{
				string strMessage = "Kontrola dokončena. ";
				MessageBoxIcon iconMsg;
				if(iErrors > 0)
				{
					strMessage += "Nalezeny chyby!";
					iconMsg = MessageBoxIcon.Hand;
				}
				else if(iWarns > 0)
				{
					strMessage += "Nalezena varování!";
					iconMsg = MessageBoxIcon.Exclamation;
				}
				else
				{
					strMessage += "Bez chyb.";
					iconMsg = MessageBoxIcon.Asterisk;
				}
				MessageBox.Show(strMessage,pf.Text,MessageBoxButtons.OK,iconMsg);
			}
		}

		public void CheckFilesGDB(ArrayList Children)
		{
			// With no children nothing happens. Otherwise the first child opens the workspace, and
			// that one workspace is used for the whole batch.
			if(Children.Count == 0)
				return;

			DocChildForm dcf = Children[0] as DocChildForm;
			if(dcf == null)
				throw new System.ApplicationException(MainForm.EXC_NOT_DOC_FORM + "\"" + Children[0].GetType().Name + "\".");

			try // wokspace must be released!
			{
				// When OpenWorkspace returns false nothing is checked, but the finally block still
				// runs.
				if(dcf.OpenWorkspace()) // --- try to open the GDB
					CheckFilesGDB(Children,dcf.Workspace); // open and close GDB Check 
			}
			finally // --- not necessary to check opened GDBs ... if another child shows GDB, child refreshes it ...
			{
				if(!IsGDBOpen(dcf.Workspace))
					ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(dcf.Workspace);
				// Every child's Workspace is cleared, not only the first one's, so no document
				// window keeps the batch workspace.
				for(int i=0;i<Children.Count;i++)
				{
					dcf=Children[i] as DocChildForm;
					if(dcf != null)
					{
						dcf.Workspace=null;
					}
				}
			}
		}

		/// <summary>
		/// Checks all documents against an existing workspace without opening or releasing it;
		/// GDBsView_DragDrop passes the workspace of a GDB window here.
		/// </summary>
		public void CheckFilesGDB(ArrayList Children,ESRI.ArcGIS.Geodatabase.IWorkspace pWorkspace)
		{
			ArrayList actions=new ArrayList();
			int iErrors=0;
			int iWarns=0;
			for(int i=0;i<Children.Count;i++)
			{
				DocChildForm inChild=Children[i] as DocChildForm;
				if(inChild == null)
				{
					throw new System.ApplicationException(MainForm.EXC_NOT_DOC_FORM + "\"" + Children[i].GetType().Name + "\".");
				}
				// Each action is tied to the shared workspace; the index pairing between actions
				// and Children is relied on after the dialog.
				actions.Add(inChild.CreateCheckProgressAction(pWorkspace)); // --- create progress action from child and add it to specific collection
			}
			
			ProgressForm pf = new ProgressForm(new MultiProgressAction("Kontrola dokumentů ISKN",actions));// --- create progress dialog
			
			DialogResult dlgresult = pf.ShowDialog(this); // --- show PROGRESS DIALOG ---

			// Same protocol rule as CheckFiles: the protocols are skipped only on an abort, and
			// only when updating after cancel is not enabled.
			if(dlgresult != DialogResult.Abort || _globalSettings.Protocols.UpdateProtocolAfterCancel)
			{
				for(int i=0;i<Children.Count;i++)
				{
					DocChildForm anyChild=Children[i] as DocChildForm;
					DocumentCheckProgressAction checkAction = (DocumentCheckProgressAction)actions[i];
					anyChild.ShowErrorProtocol(checkAction.ErrorProtocol);
					iErrors += checkAction.ErrorProtocol.ErrorsCount; // --- update global errors count
					iWarns += checkAction.ErrorProtocol.WarningsCount; // --- update global warnings count
				}
			}
			// Same summary rule as CheckFiles: an error count above zero wins over warnings, and
			// no message appears unless the dialog returned OK.
			if(dlgresult == DialogResult.OK)
			{
				string strMessage = "Kontrola dokončena. ";
				MessageBoxIcon iconMsg;
				if(iErrors > 0)
				{
					strMessage += "Nalezeny chyby!";
					iconMsg = MessageBoxIcon.Hand;
				}
				else if(iWarns > 0)
				{
					strMessage += "Nalezena varování!";
					iconMsg = MessageBoxIcon.Exclamation;
				}
				else
				{
					strMessage += "Bez chyb.";
					iconMsg = MessageBoxIcon.Asterisk;
				}
				MessageBox.Show(strMessage,pf.Text,MessageBoxButtons.OK,iconMsg);
			}
		}

		/// <summary>
		/// Same workspace handling as CheckFilesGDB: the first document opens the target workspace,
		/// the whole batch is imported into it, and the finally block releases it and clears every
		/// child's reference.
		/// </summary>
		public void ExportFiles(ArrayList Children)
		{
			if(Children.Count == 0)
				return;

			DocChildForm dcf = Children[0] as DocChildForm;
			if(dcf == null)
				throw new System.ApplicationException(MainForm.EXC_NOT_DOC_FORM + "\"" + Children[0].GetType().Name + "\".");

			try // wokspace must be released!
			{
				if(dcf.OpenWorkspace()) // --- try to open the GDB
					ExportFiles(Children,dcf.Workspace); // open and close GDB Import 
			}
			finally // --- not necessary to check opened GDBs ... if another child shows GDB, child refreshes it ...
			{
				if(!IsGDBOpen(dcf.Workspace))
					ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(dcf.Workspace);
				for(int i=0;i<Children.Count;i++)
				{
					dcf=Children[i] as DocChildForm;
					if(dcf != null)
					{
						dcf.Workspace=null;
					}
				}
			}
		}

		public void ExportFiles(ArrayList Children,ESRI.ArcGIS.Geodatabase.IWorkspace Output)
		{
			ArrayList actions=new ArrayList();
			ArrayList exportTables = null;
			int iErrors=0;
			// When the setting asks for table selection, the user chooses once for the whole
			// batch; cancelling returns before any action is created. Otherwise exportTables stays
			// null.
			if(_globalSettings.Environment.SelectExportTables)
			{
				exportTables = ChooseExportTables();
				if(exportTables == null)
					return;
			}
			
			for(int i=0;i<Children.Count;i++)
			{
				DocChildForm inChild=Children[i] as DocChildForm;
				if(inChild == null)
				{
					throw new System.ApplicationException(MainForm.EXC_NOT_DOC_FORM + "\"" + Children[i].GetType().Name + "\".");
				}
				// A null table list is passed through unchanged, the same value
				// FileExportMenuItem_Click uses for exporting all tables.
				actions.Add(inChild.CreateExportProgressAction(Output,exportTables)); // --- create progress action from child and add it to specific collection
			}
			ProgressForm pf = new ProgressForm(new MultiProgressAction("Import dat z dokumentů ISKN",actions)); // --- create progress dialog
			DialogResult dlgresult = pf.ShowDialog(this); // --- show PROGRESS DIALOG ---
			if(dlgresult != DialogResult.Abort || _globalSettings.Protocols.UpdateProtocolAfterCancel)
			{
				for(int i=0;i<Children.Count;i++)
				{
					DocChildForm anyChild=Children[i] as DocChildForm;
					ExportProgressAction exportAction = (ExportProgressAction)actions[i];
					// Each document gets both its error protocol and its export protocol; only
					// errors are counted, so warnings do not change the summary.
					anyChild.ShowErrorProtocol(exportAction.ErrorProtocol);
					anyChild.ShowResultProtocol(exportAction.ExportProtocol);
					iErrors += exportAction.ErrorProtocol.ErrorsCount; // --- update global errors count
				}
			}

			if(dlgresult == DialogResult.OK)
			{
				string strMessage;
				MessageBoxIcon iconMsg;
				if(iErrors > 0)
				{
					strMessage = "Během importu do geodatabáze došlo k chybám!";
					iconMsg = MessageBoxIcon.Hand;
				}
				else
				{
					strMessage = "Import do geodatabáze úspěšně dokončen.";
					iconMsg = MessageBoxIcon.Asterisk;
				}

				MessageBox.Show(strMessage,pf.Text,MessageBoxButtons.OK,iconMsg);
			}
		}

		// --- Sample VFK doc methods ---

		public void CreateTemplateFile(ISKNLib.Vfk.VfkDocument Source)
		{
			// Default file name and filter are set on every call because the SaveFileDialog is
			// shared and public.
			SaveFileDialog.FileName = "template.vfk";
			SaveFileDialog.Filter = "Soubory výměnného formátu (*.vfk)|*.vfk|Textové soubory (*.txt)|*.txt";
			SaveFileDialog.Title = "Uložit šablonu jako";
			if(SaveFileDialog.ShowDialog() == DialogResult.OK)
			{
				CreateTemplateFile(Source,SaveFileDialog.FileName);
			}
		}

		public void CreateTemplateFile(ISKNLib.Vfk.VfkDocument Source,string OutputFilename)
		{
			// Reads the document's file from disk through Source.Filename, not its in-memory
			// contents; StreamWriter creates or overwrites the output file.
			System.IO.StreamReader inStream=null;
			System.IO.StreamWriter outStream=null;
			string strStatus = this.StatusText;
			System.Windows.Forms.Cursor oldCursor = this.Cursor;
			try
			{
				this.Cursor=Cursors.WaitCursor;
				this.StatusText = "Vytvářím dokument šablony \"" + OutputFilename + "\"...";
				inStream=new System.IO.StreamReader(Source.Filename);
				outStream=new System.IO.StreamWriter(OutputFilename);
				CreateTemplateFile(inStream,outStream);
			}
			finally
			{
				// Both streams are closed and the status and cursor restored even when reading or
				// writing fails; the exception itself still propagates to the caller.
				if(inStream != null) inStream.Close();
				if(outStream != null) outStream.Close();
				this.StatusText = strStatus;
				this.Cursor = oldCursor;
			}
		}

		public void CreateTemplateFile(System.IO.StreamReader InputFile,System.IO.StreamWriter OutputFile)
		{
			// Copies line by line until ReadLine returns null at end of input.
			string strLine;
			while((strLine=InputFile.ReadLine())!=null)
			{
				// Lines shorter than two characters are skipped. A line starting "&B", such as
				// "&BABC;...", is copied unchanged, and every other line is dropped.
				if(strLine.Length >= 2) // write only blocks ... skpi list items
				{
					if(strLine.Substring(0,2) == "&B")
						OutputFile.WriteLine(strLine);
				}
			}
		}

		public void FormatGDB(ArrayList Children)
		{
			// Validates that every child is a GDBChildForm while building the actions, so a wrong
			// type throws before anything is formatted.
			ArrayList actions=new ArrayList();
			for(int i=0;i<Children.Count;i++)
			{
				GDBChildForm inChild=Children[i] as GDBChildForm;
				if(inChild == null)
				{
					throw new System.ApplicationException(MainForm.EXC_NOT_GDB_FORM + "\"" + Children[i].GetType().Name + "\".");
				}
				// The action title uses just the workspace's file name, e.g. a path ending in
				// "\k.mdb" gives "Formátování geodatabáze - k.mdb".
				System.IO.FileInfo wsInfo=new System.IO.FileInfo(inChild.Workspace.PathName); // --- file name of workspace path
				actions.Add(new GDBFormatProgressAction("Formátování geodatabáze - " + wsInfo.Name,(ESRI.ArcGIS.Geodatabase.IFeatureWorkspace)inChild.Workspace,_licenseCode,_globalSettings));
			}

			ProgressForm pf = new ProgressForm(new MultiProgressAction("Formátování geodatabází",actions)); // --- create progress dialog
			// The success message appears only on OK; the refresh loop below runs whatever the
			// dialog returned, including after an abort.
			if(pf.ShowDialog(this) == DialogResult.OK)
			{
				MessageBox.Show("Formátování úspěšně dokončeno.",pf.Text,MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
			}
			// --- refresh GDB form
			for(int i=0;i<Children.Count;i++)
			{
				GDBChildForm currentChild=Children[i] as GDBChildForm;
				if(currentChild != null)
				{
					currentChild.RefreshContent();
				}
			}

		}

		/// <summary>
		/// Formats a single workspace. Afterwards it opens a window for it only if no GDBChildForm
		/// already shows the same path, judged by IsGDBOpen.
		/// </summary>
		public void FormatGDB(ESRI.ArcGIS.Geodatabase.IFeatureWorkspace Workspace)
		{
			string wsPath=((ESRI.ArcGIS.Geodatabase.IWorkspace)Workspace).PathName; // --- Workspace path
			System.IO.FileInfo wsInfo=new System.IO.FileInfo(wsPath); // --- file name of workspace path
			ProgressForm pf = new ProgressForm(new GDBFormatProgressAction("Formátování geodatabáze - " + wsInfo.Name,(ESRI.ArcGIS.Geodatabase.IFeatureWorkspace)Workspace,_licenseCode,_globalSettings)); // --- create progress dialog
			if(pf.ShowDialog(this) == DialogResult.OK)
			{
				MessageBox.Show("Formátování úspěšně dokončeno.",pf.Text,MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
			}
			if(!IsGDBOpen((ESRI.ArcGIS.Geodatabase.IWorkspace)Workspace))
			{
				GDBChildForm newMDIChild=new GDBChildForm(((ESRI.ArcGIS.Geodatabase.IWorkspace)Workspace),this);
				newMDIChild.Show();
			}
		}

		public void CreateGDBVectors(ArrayList Children)
		{
			// One factory object, configured from the export settings and optionally by the
			// selection dialog, is shared by every vectorization action in the batch.
			ISKNDataLib.TFeaturesFactory fac = new ISKNDataLib.TFeaturesFactory();
			fac.AutoClosePolygons = _globalSettings.Export.AutoClosePolygons;
			if(_globalSettings.Environment.SelectFeatureFactories) // --- SELECT WORKING FACTORY
			{
				// Only an explicit Cancel stops here; any other dialog result goes on with the
				// chosen factories.
				if(this.SelectWorkingFactories(fac)==DialogResult.Cancel)
				{
					return; // --- force the cancel
				}
			}

			ArrayList actions=new ArrayList();
			int iErrors=0;
			for(int i=0;i<Children.Count;i++)
			{
				GDBChildForm inChild=Children[i] as GDBChildForm;
				if(inChild == null)
				{
					throw new System.ApplicationException(MainForm.EXC_NOT_GDB_FORM + "\"" + Children[i].GetType().Name + "\".");
				}
				// Each child builds its own action from the shared factory; the actions list keeps
				// the same order as Children.
				actions.Add(inChild.CreateFactoryProgressAction(fac)); // --- create progress action from child and add it to specific collection
			}
			ProgressForm pf = new ProgressForm(new MultiProgressAction("Vektorizace",actions)); // --- create progress dialog
			DialogResult dlgresult = pf.ShowDialog(this); // --- show PROGRESS DIALOG ---
			if(dlgresult != DialogResult.Abort || _globalSettings.Protocols.UpdateProtocolAfterCancel)
			{
				for(int i=0;i<Children.Count;i++)
				{
					GDBChildForm anyChild=Children[i] as GDBChildForm;
					FeaturesFactoryProgressAction factoryAction = (FeaturesFactoryProgressAction)actions[i];
					// Each window receives its error protocol and its factory protocol; only
					// errors count toward the summary message.
					anyChild.ShowErrorProtocol(factoryAction.ErrorProtocol);
					anyChild.ShowFactoryProtocol(factoryAction.FactoryProtocol);
					iErrors += factoryAction.ErrorProtocol.ErrorsCount; // --- update global errors count
				}
			}

			if(dlgresult == DialogResult.OK)
			{
				string strMessage;
				MessageBoxIcon iconMsg;
				if(iErrors > 0)
				{
					strMessage = "Během vektorizace došlo k chybám!";
					iconMsg = MessageBoxIcon.Hand;
				}
				else
				{
					strMessage = "Vektorizace úspěšně dokončena.";
					iconMsg = MessageBoxIcon.Asterisk;
				}

				MessageBox.Show(strMessage,pf.Text,MessageBoxButtons.OK,iconMsg);
			}
			pf.Dispose();
		}

	
		#region Event Handlers

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			try
			{
				// A failed license checkout is shown, and the form closes before any settings are
				// loaded.
				TryLicence();
			}
			catch(Exception error)
			{
				ShowError(error);
				Close();
			}
		}

		private void MainForm_Activated(object sender, System.EventArgs e)
		{
			// One-time setup on the first activation: settings are created and loaded before
			// SetWindow and LoadDefaultFolder, because both read them.
			if(_creating)
			{
				_creating=false;
				// Repaints the form before the loading below runs.
				Refresh();
				_globalSettings = new ISKNLib.Settings.GlobalSettings();
				// The change handlers are attached before Load is called, so they are in place for
				// any later settings change.
				this._globalSettings.EnvironmentChanged += new EventHandler(this.GlobalSettings_EnvironmentChanged);
				this._globalSettings.ExportChanged += new EventHandler(this.GlobalSettings_ExportChanged);
				this._globalSettings.DeanonymChanged += new EventHandler(this.GlobalSettings_DeanonymChanged);

				_globalSettings.Load();
				SetWindow();  // nastavi okno v zavislosti na licenci
				try
				{
					LoadDefaultFolder();
				}
				catch(Exception error)
				{
					// A default-folder error is reported but does not stop the application;
					// windows opened before the error stay open.
					ShowError(error);
				}
				
			}
			// Runs on every activation: if the active document's file was changed externally, the
			// child is told so it can react.
			if(ActiveMdiChild is DocChildForm)
			{
				DocChildForm child = (DocChildForm)ActiveMdiChild;
				if(child.IsFileWriteFileChanged())
				{
					child.FileChanged();  // je soubor v aktivnim dokumentu upraven externim procesem ?
				}
			}
		}

		private void MainForm_Closed(object sender, System.EventArgs e)
		{
			// Saves settings, shuts down the license, then unloads ArcGIS, in that order; an
			// exception is shown and skips the remaining steps.
			try{
				if(_globalSettings != null)
				{
					_globalSettings.Save();		     // uložím nastavení aplikace
				}
				if(_pAOInitialize != null)
				{
					_pAOInitialize.Shutdown();		 // ukončím práci s licencí
				}
				ESRI.ArcGIS.ADF.COMSupport.AOUninitialize.Shutdown();                    // odpojesm ArcGIS jádro
			}
			catch(Exception exception)
			{
				ShowError(exception);
			}
		}

		private void FileMenuItem_Popup(object sender, System.EventArgs e)
		{
			// Runs each time the Dokument menu opens: single-document commands are enabled only
			// while the active child is a document window.
			this.menuitemFileClose.Enabled = (this.ActiveMdiChild is DocChildForm);
			this.menuitemFileCheck.Enabled = (this.ActiveMdiChild is DocChildForm);
			this.menuitemFileExport.Enabled = (this.ActiveMdiChild is DocChildForm);
			this.menuitemFileSaveProtocol.Enabled = (this.ActiveMdiChild is DocChildForm);
			this.menuitemFilePrepTemplate.Enabled = (this.ActiveMdiChild is DocChildForm);
			this.menuitemFileXMLExport.Enabled = (this.ActiveMdiChild is DocChildForm);
			this.menuitemFileDeanonymize.Enabled = (this.ActiveMdiChild is DocChildForm);
		}

		private void GDBMenuItem_Popup(object sender, System.EventArgs e)
		{
			// The same enablement for the Geodatabase menu, based on whether the active child is a
			// geodatabase window.
			GDBChildForm gdbChild = this.ActiveMdiChild as GDBChildForm;
			this.menuitemGDBCreateVectors.Enabled = (this.ActiveMdiChild is GDBChildForm);
			this.menuitemGDBSaveProtocol.Enabled = (this.ActiveMdiChild is GDBChildForm);
			this.menuitemGDBClose.Enabled = (this.ActiveMdiChild is GDBChildForm);
			this.menuitemGDBExportRowCounts.Enabled = (this.ActiveMdiChild is GDBChildForm);
			// Under Basic, Format stays enabled unless the active child is a GDB window whose
			// workspace is not a local database; other licenses keep the state set by SetWindow.
			if(_licenseCode==ESRI.ArcGIS.esriSystem.esriLicenseProductCode.esriLicenseProductCodeBasic)
			{
				this.menuitemGDBFormat.Enabled = 
					(gdbChild==null) || // --- disable only when the child is GDB_Child and workspace is not a local GDB
					(gdbChild.Workspace.Type == ESRI.ArcGIS.Geodatabase.esriWorkspaceType.esriLocalDatabaseWorkspace);
			}
		}

		private void FileOpenMenuItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				// FileName is reset and multi-select enabled because the dialog is shared; each
				// chosen file is opened in its own document window.
				OpenFileDialog.FileName = "";
				OpenFileDialog.Multiselect = true;
				OpenFileDialog.Filter = "Soubory výměnného formátu (*.vfk)|*.vfk|Textové soubory (*.txt)|*.txt";
				if(OpenFileDialog.ShowDialog() == DialogResult.OK)
				{
					for (int i=0;i<OpenFileDialog.FileNames.Length;i++)
					{
						// An open error on one file skips the files after it; the windows already
						// created stay open.
						DocChildForm newMDIChild = new DocChildForm(OpenDocument(OpenFileDialog.FileNames[i]),this);
						newMDIChild.Show();
					}
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void FileCloseMenuItem_Click(object sender, System.EventArgs e)
		{
			if(ActiveMdiChild is DocChildForm)
			{
				ActiveMdiChild.Close();
			}
		}

		private void FileCheckTemplateMenuItem_Click(object sender, System.EventArgs e)
		{
			if(!(ActiveMdiChild is DocChildForm))
				return;

			try
			{
				((DocChildForm)ActiveMdiChild).CheckDocument();
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void FileCheckGDBMenuItem_Click(object sender, System.EventArgs e)
		{
			if(!(ActiveMdiChild is DocChildForm))
				return;

			try
			{
				((DocChildForm)ActiveMdiChild).CheckDocumentGDB();
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void FileExportMenuItem_Click(object sender, System.EventArgs e)
		{
			if(!(ActiveMdiChild is DocChildForm))
				return;

			try
			{
				// With table selection on, cancelling the chooser (null) exports nothing; with it
				// off, null is passed to export every table.
				if(_globalSettings.Environment.SelectExportTables) // --- select some tables to export
				{
					ArrayList tables = this.ChooseExportTables(); 
					if(tables != null)
						((DocChildForm)ActiveMdiChild).Export(tables);
				}
				else
					((DocChildForm)ActiveMdiChild).Export(null); // export all tables
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void FileCheckAllTemplateMenuItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Checks every open document window against the template; the windows are found by
				// type name in MdiChildren order.
				CheckFiles(GetAllOpenWindows("DocChildForm"));
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void FileCheckAllGDBMenuItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Checks all open documents against one geodatabase that the first document opens;
				// see CheckFilesGDB.
				CheckFilesGDB(GetAllOpenWindows("DocChildForm"));
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void FileExportAllMenuItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Imports all open documents into one geodatabase, chosen through the first
				// document's OpenWorkspace.
				ExportFiles(GetAllOpenWindows("DocChildForm"));
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}
		private void FileSaveErrorProtocolMenuItem_Click(object sender, System.EventArgs e)
		{
			if(!(ActiveMdiChild is DocChildForm))
				return;

			try
			{
				DocChildForm child = (DocChildForm)ActiveMdiChild;
				// Saves the active document's error protocol; the Export item in the same submenu
				// saves its ExportProtocol instead.
				child.SaveProtocol(child.ErrorProtocol);
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void FileSaveResultProtocolMenuItem_Click(object sender, System.EventArgs e)
		{
			if(!(ActiveMdiChild is DocChildForm))
				return;

			try
			{
				DocChildForm child = (DocChildForm)ActiveMdiChild;
				child.SaveProtocol(child.ExportProtocol);
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void FileXMLExportMenuItem_Click(object sender, EventArgs e)
		{
			if(!(ActiveMdiChild is DocChildForm))
				return;

			try
			{
				((DocChildForm)ActiveMdiChild).ExportXml();
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void DeanonymizeMenuItem_Click(object sender, EventArgs e)
		{
			if(!(ActiveMdiChild is DocChildForm))
				return;

			try
			{
				((DocChildForm)ActiveMdiChild).Deanonymize();
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void FilePrepTemplateMenuItem_Click(object sender, System.EventArgs e)
		{
			if(!(ActiveMdiChild is DocChildForm))
				return;

			try
			{
				DocChildForm child=(DocChildForm)ActiveMdiChild;
				// Builds the template from the active document's file on disk, after the user
				// picks a target in the save dialog.
				CreateTemplateFile(child.Document);
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void FileExitMenuItem_Click(object sender, System.EventArgs e)
		{
			// Closing raises MainForm_Closed, which saves settings and shuts down the license.
			this.Close();
		}

		private void GDBCloseMenuItem_Click(object sender, EventArgs e)
		{
			if(this.ActiveMdiChild is GDBChildForm)
			{
				this.ActiveMdiChild.Close();
			}
		}

		private void GDBFormatMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				FormatGDB();
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void GDBCreateVectorsMenuItem_Click(object sender, EventArgs e)
		{
			if(!(ActiveMdiChild is GDBChildForm))
				return;

			try
			{
				((GDBChildForm)ActiveMdiChild).CreateGDBVectors();
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void GDBAllCreateVectorsMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Vectorizes every open GDB window as one batch sharing a single feature factory.
				CreateGDBVectors(GetAllOpenWindows("GDBChildForm"));
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void GDBSaveErrorProtocolMenuItem_Click(object sender, EventArgs e)
		{
			if(!(ActiveMdiChild is GDBChildForm))
				return;

			try
			{
				GDBChildForm gdb_child = (GDBChildForm)ActiveMdiChild;
				// Saves the active GDB window's error protocol; the Vektorizace item saves its
				// FactoryProtocol instead.
				gdb_child.SaveProtocol(gdb_child.ErrorProtocol);
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void GDBSaveVectorProtocolMenuItem_Click(object sender, EventArgs e)
		{
			if(!(ActiveMdiChild is GDBChildForm))
				return;
			try
			{
				GDBChildForm gdb_child = (GDBChildForm)ActiveMdiChild;
				gdb_child.SaveProtocol(gdb_child.FactoryProtocol);
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void GDBExportRowCountsMenuItem_Click(object sender, System.EventArgs e)
		{
			if (!(ActiveMdiChild is GDBChildForm))
				return;
			try
			{
				GDBChildForm gdbChild = ActiveMdiChild as GDBChildForm;
				// Writes the active GDB window's row counts to CSV.
				gdbChild?.SaveRowCountsToCSV();
			}
			catch (Exception error)
			{
				ShowError(error);
			}
		}

		private void ToolsOptionsMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Shown modally with this form as its argument.
				OptionsForm optForm = new OptionsForm(this);
				optForm.ShowDialog();
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		void HelpDocMenuItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Opens the PDF from the Doc folder next to the executable with the shell's
				// default handler; a missing file or handler is reported through ShowError.
				System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Doc\\ISKNStudio_dokumentace.pdf"); // --- zobrazim soubor s napovedou - pokud je nainstalovany Azobe acrivobat Reader, pak se spusti v jeho prostredi
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}
        
		private void HelpAboutMenuItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Gets the configuration passed to the constructor.
				AboutForm af = new AboutForm(_config);
				af.ShowDialog();
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}
        
		private void DocumentsMenu_Popup(object sender, EventArgs e)
		{
			// Commands that can take several documents need at least one selected item; activate,
			// XML export, deanonymize, protocol and template need exactly one.
			this.contextmenuitemDocClose.Enabled = FilesView.SelectedItems.Count > 0;
			this.contextmenuitemDocActivate.Enabled = FilesView.SelectedItems.Count == 1;
			this.contextmenuitemDocCheck.Enabled = FilesView.SelectedItems.Count > 0;
			this.contextmenuitemDocExport.Enabled = FilesView.SelectedItems.Count > 0;
			this.contextmenuitemDocXmlExport.Enabled = FilesView.SelectedItems.Count == 1;
			this.contextmenuitemDocDeanonymize.Enabled = FilesView.SelectedItems.Count == 1;
			this.contextmenuitemDocProtocol.Enabled = FilesView.SelectedItems.Count == 1;
			this.contextmenuitemDocPrepTemplate.Enabled = FilesView.SelectedItems.Count == 1;

		}

		private void GDBsMenu_Popup(object sender, EventArgs e)
		{
			// Close, format and vectorize accept several GDBs; activate, protocol and row-count
			// export need exactly one selection.
			this.contextmenuitemGDBClose.Enabled = GDBsView.SelectedItems.Count > 0;
			this.contextmenuitemGDBActivate.Enabled = GDBsView.SelectedItems.Count == 1;
			this.contextmenuitemGDBFormat.Enabled = GDBsView.SelectedItems.Count > 0;
			this.contextmenuitemGDBVectors.Enabled = GDBsView.SelectedItems.Count > 0;
			this.contextmenuitemGDBProtocol.Enabled = GDBsView.SelectedItems.Count == 1;
			this.contextmenuitemGDBExportRowCounts.Enabled = GDBsView.SelectedItems.Count == 1;
			// Under Basic, Format is allowed only if every selected GDB is a local database; the
			// loop stops at the first one that is not. With nothing selected it stays enabled, and
			// the click handler then returns at once.
			if(_licenseCode==ESRI.ArcGIS.esriSystem.esriLicenseProductCode.esriLicenseProductCodeBasic)
			{
				bool isAllOK=true;
				for(int i=0;i<GDBsView.SelectedItems.Count && isAllOK;i++)
				{
					isAllOK = ((GDBChildForm)GDBsView.SelectedItems[i].Tag).Workspace.Type == ESRI.ArcGIS.Geodatabase.esriWorkspaceType.esriLocalDatabaseWorkspace;
				}
				this.contextmenuitemGDBFormat.Enabled = isAllOK;
			}


		}

		private void ActivateContextMenuItem_Click(object sender, EventArgs e)
		{
			// Shared by both context menus; the parent menu decides which list is used, and the
			// focused item, not the selection, is activated.
			ListView lv = (((MenuItem)sender).Parent==this.DocumentsMenu) ? FilesView : GDBsView;
			if(lv.FocusedItem != null)
			{
				((Form)lv.FocusedItem.Tag).Activate();
			}
		}

		private void CloseContextMenuItem_Click(object sender, EventArgs e)
		{
			ListView lv = (((MenuItem)sender).Parent==this.DocumentsMenu) ? FilesView : GDBsView;
			// Walks from the end, so if closing a form removes its item from SelectedItems, the
			// lower indexes still to be visited stay valid.
			for(int i=lv.SelectedItems.Count-1;i>=0;i--)
			{
				((Form)lv.SelectedItems[i].Tag).Close();
			}
		}

		/// <summary>
		/// Shared by the two check items and the export item: the sender picks the operation, and
		/// any other sender means export.
		/// </summary>
		private void DocCheckExportContextMenuItem_Click(object sender, EventArgs e)
		{
			if(FilesView.SelectedItems.Count == 0)
				return;
			MenuItem mi = (MenuItem)sender;
			try
			{
				// Collects the Tag of each selected item; the batch methods throw if a Tag is not
				// a DocChildForm.
				ArrayList children = new ArrayList();
				for(int i=0;i<FilesView.SelectedItems.Count;i++)
				{
					children.Add(FilesView.SelectedItems[i].Tag);
				}
				if(mi == this.contextmenuitemDocCheckTemp)
				{
					CheckFiles(children);
				}
				else if(mi == this.contextmenuitemDocCheckGDB)
				{
					CheckFilesGDB(children);
				}
				else
				{
					ExportFiles(children);
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}
		private void DocXmlExportContextMenuItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				MenuItem mi = (MenuItem)sender;
				// Works on the focused item, which the popup handler allows only when exactly one
				// document is selected.
				if(FilesView.FocusedItem != null)
				{
					((DocChildForm)FilesView.FocusedItem.Tag).ExportXml();
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void DeanonymizeContextMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				MenuItem mi = (MenuItem)sender;   // --- preparation for another items
				// Like XML export, this acts only on the focused document item.
				if(FilesView.FocusedItem != null)
				{
					((DocChildForm)FilesView.FocusedItem.Tag).Deanonymize();
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void DocProtocolContextMenuItem_Click(object sender, EventArgs e)
		{
			if(FilesView.SelectedItems.Count != 1)
				return;
			MenuItem mi =(MenuItem)sender;
			DocChildForm child = (DocChildForm)FilesView.SelectedItems[0].Tag;
			try
			{
				// The error item saves ErrorProtocol; the other item in the submenu, Export, saves
				// ExportProtocol.
				if(mi == this.contextmenuitemDocErrProtocol)
				{
					child.SaveProtocol(child.ErrorProtocol);
				}
				else
				{
					child.SaveProtocol(child.ExportProtocol);
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void DocPrepTemplateContextMenuItem_Click(object sender, EventArgs e)
		{
			if(FilesView.SelectedItems.Count != 1)
				return;
			// The popup handler enables this for a single selection, and the guard above checks
			// the same count again before the cast.
			DocChildForm child= (DocChildForm)FilesView.SelectedItems[0].Tag;
			try
			{
				CreateTemplateFile(child.Document);
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void GDBFormatContextMenuItem_Click(object sender, EventArgs e)
		{
			if(this.GDBsView.SelectedItems.Count==0)
				return;

			try
			{
				// All selected GDB windows are formatted in one progress run, and each is
				// refreshed afterwards by FormatGDB.
				ArrayList children = new ArrayList();
				for(int i=0;i<GDBsView.SelectedItems.Count;i++)
				{
					children.Add(GDBsView.SelectedItems[i].Tag);
				}
				FormatGDB(children);
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void GDBVectorsContextMenuItem_Click(object sender, EventArgs e)
		{
			if(this.GDBsView.SelectedItems.Count==0)
				return;

			try
			{
				// Selected GDB windows are vectorized as one batch with a shared factory.
				ArrayList children = new ArrayList();
				for(int i=0;i<GDBsView.SelectedItems.Count;i++)
				{
					children.Add(GDBsView.SelectedItems[i].Tag);
				}
				CreateGDBVectors(children);
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void GDBProtocolContextMenuItem_Click(object sender, EventArgs e)
		{
			if(GDBsView.SelectedItems.Count != 1)
				return;
			MenuItem mi =(MenuItem)sender;
			GDBChildForm child = (GDBChildForm)GDBsView.SelectedItems[0].Tag;
			try
			{
				// The error item saves ErrorProtocol; the Vektorizace item saves FactoryProtocol.
				if(mi == this.contextmenuitemGDBErrProtocol)
				{
					child.SaveProtocol(child.ErrorProtocol);
				}
				else
				{
					child.SaveProtocol(child.FactoryProtocol);
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void GDBExportRowCountsContextMenuItem_Click(object sender, System.EventArgs e)
		{
			if(GDBsView.SelectedItems.Count != 1)
				return;
			try
			{
				// Exports row counts for the single selected GDB window.
				GDBChildForm child = (GDBChildForm)GDBsView.SelectedItems[0].Tag;
				child.SaveRowCountsToCSV();
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void FilesViewPanel_Resize(object sender, EventArgs e)
		{
			// Keeps the document list at half the panel height, e.g. 525 gives 262 by integer
			// division; the GDB list, docked Fill, takes the rest.
			FilesView.Height = FilesViewPanel.Height/2;
		}

		private void FilesView_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				// Shared by both lists: double-clicking activates the child window stored in the
				// focused item's Tag.
				ListView lv = (ListView)sender;
				if(lv.FocusedItem != null)
				{
					((Form)lv.FocusedItem.Tag).Activate();
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void FilesView_KeyPress(object sender, KeyPressEventArgs e)
		{
			try
			{
				// Enter activates the focused item's window; Handled is set so the key goes no
				// further.
				if(e.KeyChar == '\r')
				{
					ListView lv = (ListView)sender;
					if(lv.FocusedItem != null)
					{
						((Form)lv.FocusedItem.Tag).Activate();
					}
					e.Handled = true;
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		/// <summary>
		/// Records a press box for either list; a drag starts only in FilesView_MouseMove, once the
		/// pointer leaves the box.
		/// </summary>
		private void FilesView_MouseDown(object sender, MouseEventArgs e)
		{
			// Press Left mouse button and drag the item between the upper and bottom ListViews.
			if(e.Button == MouseButtons.Left)
			{
				// Find the size of a rectangle around the current mouse position to allow for a small 
				//  amount of movement by the mouse before beginning a drag operation.
				Size dragSize = SystemInformation.DragSize;
				
				// Create the rectangle around the current position.
				_dragRect = new Rectangle(new Point(e.X - (dragSize.Width / 2), 
					e.Y - (dragSize.Height / 2)), dragSize);
			}
		}

		private void FilesView_MouseMove(object sender, MouseEventArgs e)
		{

			try
			{
				ListView lv = (ListView)sender;
				// With the left button held outside the press box, a move drag starts and carries
				// the list view itself, which FilesViewDragOver compares by reference.
				if((e.Button == MouseButtons.Left) && (!_dragRect.Contains(e.X,e.Y)))
				{
					lv.DoDragDrop(lv,DragDropEffects.Move);
					_dragRect = Rectangle.Empty;
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}


		private void FilesView_DragOver(object sender, DragEventArgs e)
		{
			try
			{
				// The document list accepts only drags from the GDB list, and only with exactly
				// one GDB selected, since FilesView_DragDrop takes the workspace from
				// SelectedItems[0].
				FilesViewDragOver(sender,e,GDBsView);
				if((e.Effect != DragDropEffects.None) && (GDBsView.SelectedItems.Count != 1))
				{
					e.Effect = DragDropEffects.None;
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}

		}

		private void GDBsView_DragOver(object sender, DragEventArgs e)
		{
			try
			{
				// The GDB list accepts drags from the document list; the hovered GDB becomes the
				// single selection and thus the drop target.
				this.FilesViewDragOver(sender,e,FilesView);
			}
			catch(Exception error)
			{
				ShowError(error);
			}

		}

		private void FilesView_DragDrop(object sender, DragEventArgs e)
		{
			// Both lists need a selection. The document under the cursor, selected during
			// DragOver, is checked against the dragged GDB's workspace after the user confirms.
			if((FilesView.SelectedItems.Count == 0) || (GDBsView.SelectedItems.Count == 0))
				return;
			try
			{
				DocChildForm dcf = (DocChildForm)FilesView.SelectedItems[0].Tag;
				GDBChildForm gdbf = (GDBChildForm)GDBsView.SelectedItems[0].Tag;
				if(MessageBox.Show("Přejete si zkontrolovat dokument\n \"" + dcf.Document.Filename + "\"\n podle vybrané geodatabáze?",this.Text,MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1)==DialogResult.Yes)
				{
					dcf.CheckDocumentGDB(gdbf.Workspace);
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
			
		}

		private void GDBsView_DragDrop(object sender, DragEventArgs e)
		{
			if((FilesView.SelectedItems.Count == 0) || (GDBsView.SelectedItems.Count == 0))
				return;
			try
			{
				// The target GDB is the item selected during DragOver. Holding Ctrl at drop means
				// check; otherwise the selected documents are imported.
				GDBChildForm gdbf = (GDBChildForm)GDBsView.SelectedItems[0].Tag;
				string strMessage;
				if((e.KeyState & 8) == 8) // check bit ctrl => 8
					strMessage="Přejete si zkontrolovat vybrané dokumenty podle geodatabáze \n\"" + gdbf.Workspace.PathName + "\"?";
				else
					strMessage="Přejete si importovat vybrané dokumenty do geodatabáze \n\"" + gdbf.Workspace.PathName + "\"?";
				if(MessageBox.Show(strMessage,this.Text,MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1)==DialogResult.Yes)
				{
					ArrayList children = new ArrayList();
					for(int i=0;i<FilesView.SelectedItems.Count;i++)
					{
						children.Add(FilesView.SelectedItems[i].Tag);
					}
					// The Ctrl bit is read again here so that the action matches the question
					// shown. Both paths pass the window's own workspace, so nothing is opened or
					// released.
					if((e.KeyState & 8) == 8) // check bit ctrl => 8
						CheckFilesGDB(children,gdbf.Workspace);
					else
					{
						ExportFiles(children,gdbf.Workspace);
						// After an import, the target GDB window reloads its content so the new
						// data shows.
						gdbf.RefreshContent();
					}
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void GlobalSettings_EnvironmentChanged(object sender, EventArgs e)
		{
			try
			{
				// After an environment change, the template name panel is updated and every item
				// in both lists relabels itself; all Tags are cast to ChildForm.
				this.ShowCurrentTemplate();
				for(int i=0;i<FilesView.Items.Count;i++)
				{
					((ChildForm)FilesView.Items[i].Tag).ShowFilenameInFilesView();
				}
				for(int i=0;i<GDBsView.Items.Count;i++)
				{
					((ChildForm)GDBsView.Items[i].Tag).ShowFilenameInFilesView();
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void GlobalSettings_ExportChanged(object sender, EventArgs e)
		{
			try
			{
				// Assigns the current export settings to every open document; documents opened
				// later receive only FormatZeroStringtoNull in OpenDocument.
				ArrayList docs = GetAllOpenWindows("DocChildForm");
				for(int i=0;i<docs.Count;i++)
				{
					((DocChildForm)docs[i]).Document.ExportSettings = _globalSettings.Export;
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}

		private void GlobalSettings_DeanonymChanged(object sender, EventArgs e)
		{
			try
			{
				// Assigns the current deanonymization settings to every open document window.
				ArrayList docs = GetAllOpenWindows("DocChildForm");
				for(int i=0;i<docs.Count;i++)
				{
					((DocChildForm)docs[i]).Document.DeanonymSetting=_globalSettings.Deanonym;
				}
			}
			catch(Exception error)
			{
				ShowError(error);
			}
		}
		#endregion
	

		#region Properties

		/// <summary>
		/// Panel 0 is StatusPanel; OpenDocument, OpenWorkspace and CreateTemplateFile save this
		/// text and restore it afterwards.
		/// </summary>
		public string StatusText
		{
			get{ return StatusBar.Panels[0].Text;}
			set{ this.StatusBar.Panels[0].Text=value;}
		}

		public ESRI.ArcGIS.esriSystem.esriLicenseProductCode LicenseCode
		{
			get{return _licenseCode;}
		}

		/// <summary>
		/// Maps the three known product codes to a display name, with "Unknown" for any other code;
		/// TryLicence puts it in the caption.
		/// </summary>
		public string LicenseCodeString
		{
			get 
			{
				if(_licenseCode==esriLicenseProductCode.esriLicenseProductCodeBasic)
				{
					return "Basic";
				}
				else if (_licenseCode==esriLicenseProductCode.esriLicenseProductCodeStandard)
				{
					return "Standard";
				}
				else if (_licenseCode==esriLicenseProductCode.esriLicenseProductCodeAdvanced)
				{
					return "Advanced";
				}
				else
				{
					return "Unknown";
				}
			}
		}

		/// <summary>
		/// The configuration given to the constructor, which also decides whether the row-count
		/// menu item is shown.
		/// </summary>
		public ISKNLib.ISKNAppConfiguration Configuration
		{
			get{return _config;}
		}
		#endregion
		
	}
}
