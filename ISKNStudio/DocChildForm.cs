/*
 * Shows one document file as read-only text in an MDI child window, with tabbed trees for the
 * error and import protocols below it, and runs check, import, XML export and deanonymization jobs
 * on that document. When the form loads, ReadDocument scans the file once and writes a temporary
 * index holding the byte offset of every line start. ShowDocument then loads at most
 * _ViewBufferSize bytes from a chosen line into the text box, and MoveCaretToLine and
 * GetCurrentCursorPos convert between whole-file line numbers and text-box positions through that
 * index and _FirstViewLine. Each job is wrapped in a progress action that gets fresh protocol
 * objects and runs in a modal ProgressForm; afterwards its protocols are copied into the form's
 * own and redrawn in the trees. On activation the file's last write time is compared with the
 * stored one, and the index and view are rebuilt if it differs; on close the index file is
 * deleted.
 */
namespace RALRARIX.ISKNStudio
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using RALRARIX.RALRARIXSystem;
    using RALRARIX.ISKNLib;
    using RALRARIX.ISKNLib.Vfk;
    using ESRI.ArcGIS.ADF;
    using ESRI.ArcGIS.Geodatabase;

    public partial class DocChildForm : ChildForm
    {

        #region Private members
        private VfkDocument _Document;        //original document
        /// <summary>
        /// The index file is a flat array of 8-byte longs. Entry k is the byte offset where line k
        /// starts, so entry 0 is always 0.
        /// </summary>
        private string _LinesFilename;		  // Filename of indexed lines file
        /// <summary>
        /// Number of bytes loaded into FileTextBox at once. It is set by ReadDocument to the
        /// smaller of the file length and GlobalConstants.ViewBufferSize, so ReadDocument must run
        /// before ShowDocument.
        /// </summary>
        private int _ViewBufferSize;		  // Size of text in view
        /// <summary>
        /// Whole-file line number of the first line held in FileTextBox. It is added to text-box
        /// line numbers to report positions in the whole file.
        /// </summary>
        private uint _FirstViewLine;		  // First line in FileTextBox
        private IWorkspace _Workspace;        //open geodatabase workspace
        private ErrorProtocol _ErrorProtocol; // dynamic protocol
        private ResultProtocol _ExportProtocol; //export protocol
        /// <summary>
        /// Last write time seen when the file was last indexed. It stays at the default DateTime
        /// until the first successful load, so any real file time counts as a change before then.
        /// </summary>
        private DateTime _LastWriteTime;
        #endregion

        #region Protected members
        #endregion

        #region Other
        public event EventHandler DocumentChanged;
        public event EventHandler WorkspaceChanged;
        #endregion

        public const string EXC_READING_ERROR = "Nelze přečíst soubor : \n";
        public const string EXC_TEMP_WRITE_ERROR = "Nelze otevřít pomocný soubor pro zápis (neplatná cesta?) : \n";
        /// <summary>
        /// Windows edit-control message ids, sent through TWin32API.SendMessage to FileTextBox's
        /// handle to convert between character indexes and line numbers.
        /// </summary>
        public const int EM_LINEINDEX = 0xbb;	//return index of first character number in aLine
        public const int EM_LINEFROMCHAR = 0xc9;//return index of line by character index
        public const int EM_GETFIRSTVISIBLELINE = 0xce;  // return first visible line

        #region Form members
        private TabControl TabControl;
        private TabPage ErrosTabPage;
        private TreeView ErrorsTree;
        private TabPage ExportTabPage;
        private TreeView ExportTree;
        public TextBox FileTextBox;
        private ContextMenu ErrorsContextMenu;
        private MenuItem ErrExpandAllMenuItem;
        private MenuItem ErrCollapseAllMenuItem;
        private MenuItem menuItem1;
        private MenuItem ErrSaveMenuItem;
        private ContextMenu ExportContextMenu;
        private MenuItem ExpExpandAllMenuItem;
        private MenuItem ExpCollpaseAllMenuItem;
        private MenuItem menuItem4;
        private MenuItem ExpSavelMenuItem;
        private Splitter ProtocolsSplitter;
        private MenuItem ErrShowMenuItem;
        private MenuItem menuItem2;
        // Required designer variable.
        private System.ComponentModel.IContainer components;

        #endregion

        /// <summary>
        /// The settings objects come from the main form's global settings and are shared with the
        /// document rather than copied here. The image indexes refer to positions in the Images
        /// list loaded in InitializeComponent; position 0 is the default node image and position 1
        /// is given to the root node of each tree.
        /// </summary>
        public DocChildForm(VfkDocument ADocument, Form AParent)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            base.MdiParent = AParent;
            _Workspace=null;
            _Document = ADocument;
            _Document.ExportSettings = base.MainForm._globalSettings.Export;
            _Document.DeanonymSetting = base.MainForm._globalSettings.Deanonym;
            _ErrorProtocol = new ErrorProtocol("");
            _ExportProtocol = new ResultProtocol("");
            _ErrorProtocol.MaxItemsCount = base.MainForm._globalSettings.Protocols.MaxErrors;
            _ErrorProtocol.ErrorImageIndex = 2;
            _ErrorProtocol.WarningImageIndex = 3;
            _ExportProtocol.SuccessImageIndex = 4;
            _ExportProtocol.FailImageIndex = 5;
            _ExportProtocol.WithErrorsImageIndex = 3;
            _ExportProtocol.NoDataImageIndex = 6;
        }

        #region Dispose
        /// <summary>
        /// Releases the designer component container only on an explicit dispose, then lets the
        /// base form release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the layout. FileTextBox fills the space left above a bottom-docked splitter and
        /// tab control, and the tab control holds the error and import trees. The same expand,
        /// collapse and save handlers are wired into both context menus and later tell the menus
        /// apart by their owner.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocChildForm));
            this.TabControl = new System.Windows.Forms.TabControl();
            this.ErrosTabPage = new System.Windows.Forms.TabPage();
            this.ErrorsTree = new System.Windows.Forms.TreeView();
            this.ErrorsContextMenu = new System.Windows.Forms.ContextMenu();
            this.ErrShowMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.ErrExpandAllMenuItem = new System.Windows.Forms.MenuItem();
            this.ErrCollapseAllMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.ErrSaveMenuItem = new System.Windows.Forms.MenuItem();
            this.ExportTabPage = new System.Windows.Forms.TabPage();
            this.ExportTree = new System.Windows.Forms.TreeView();
            this.ExportContextMenu = new System.Windows.Forms.ContextMenu();
            this.ExpExpandAllMenuItem = new System.Windows.Forms.MenuItem();
            this.ExpCollpaseAllMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.ExpSavelMenuItem = new System.Windows.Forms.MenuItem();
            this.FileTextBox = new System.Windows.Forms.TextBox();
            this.ProtocolsSplitter = new System.Windows.Forms.Splitter();
            this.TabControl.SuspendLayout();
            this.ErrosTabPage.SuspendLayout();
            this.ExportTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // Images
            // 
            this.Images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("Images.ImageStream")));
            this.Images.Images.SetKeyName(0, "");
            this.Images.Images.SetKeyName(1, "");
            this.Images.Images.SetKeyName(2, "");
            this.Images.Images.SetKeyName(3, "");
            this.Images.Images.SetKeyName(4, "");
            this.Images.Images.SetKeyName(5, "");
            this.Images.Images.SetKeyName(6, "");
            // 
            // TabControl
            // 
            this.TabControl.Controls.Add(this.ErrosTabPage);
            this.TabControl.Controls.Add(this.ExportTabPage);
            this.TabControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.TabControl.ItemSize = new System.Drawing.Size(50, 21);
            this.TabControl.Location = new System.Drawing.Point(0, 307);
            this.TabControl.Name = "TabControl";
            this.TabControl.SelectedIndex = 0;
            this.TabControl.Size = new System.Drawing.Size(736, 165);
            this.TabControl.TabIndex = 5;
            // 
            // ErrosTabPage
            // 
            this.ErrosTabPage.Controls.Add(this.ErrorsTree);
            this.ErrosTabPage.Location = new System.Drawing.Point(4, 25);
            this.ErrosTabPage.Name = "ErrosTabPage";
            this.ErrosTabPage.Size = new System.Drawing.Size(728, 136);
            this.ErrosTabPage.TabIndex = 0;
            this.ErrosTabPage.Text = "Chyby";
            // 
            // ErrorsTree
            // 
            this.ErrorsTree.ContextMenu = this.ErrorsContextMenu;
            this.ErrorsTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ErrorsTree.ImageIndex = 0;
            this.ErrorsTree.ImageList = this.Images;
            this.ErrorsTree.Location = new System.Drawing.Point(0, 0);
            this.ErrorsTree.Name = "ErrorsTree";
            this.ErrorsTree.SelectedImageIndex = 0;
            this.ErrorsTree.Size = new System.Drawing.Size(728, 136);
            this.ErrorsTree.TabIndex = 5;
            // 
            // ErrorsContextMenu
            // 
            this.ErrorsContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.ErrShowMenuItem,
            this.menuItem2,
            this.ErrExpandAllMenuItem,
            this.ErrCollapseAllMenuItem,
            this.menuItem1,
            this.ErrSaveMenuItem});
            // 
            // ErrShowMenuItem
            // 
            this.ErrShowMenuItem.Index = 0;
            this.ErrShowMenuItem.Text = "Zobrazit";
            this.ErrShowMenuItem.Click += new System.EventHandler(this.ErrShowMenuItem_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.Text = "-";
            // 
            // ErrExpandAllMenuItem
            // 
            this.ErrExpandAllMenuItem.Index = 2;
            this.ErrExpandAllMenuItem.Text = "Rozbalit vše";
            this.ErrExpandAllMenuItem.Click += new System.EventHandler(this.ExpandAllMenuItem_Click);
            // 
            // ErrCollapseAllMenuItem
            // 
            this.ErrCollapseAllMenuItem.Index = 3;
            this.ErrCollapseAllMenuItem.Text = "Schovat vše";
            this.ErrCollapseAllMenuItem.Click += new System.EventHandler(this.CollapseAllMenuItem_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 4;
            this.menuItem1.Text = "-";
            // 
            // ErrSaveMenuItem
            // 
            this.ErrSaveMenuItem.Index = 5;
            this.ErrSaveMenuItem.Text = "Uložit...";
            this.ErrSaveMenuItem.Click += new System.EventHandler(this.SaveMenuItem_Click);
            // 
            // ExportTabPage
            // 
            this.ExportTabPage.Controls.Add(this.ExportTree);
            this.ExportTabPage.Location = new System.Drawing.Point(4, 25);
            this.ExportTabPage.Name = "ExportTabPage";
            this.ExportTabPage.Size = new System.Drawing.Size(605, 136);
            this.ExportTabPage.TabIndex = 1;
            this.ExportTabPage.Text = "Import";
            this.ExportTabPage.Visible = false;
            // 
            // ExportTree
            // 
            this.ExportTree.ContextMenu = this.ExportContextMenu;
            this.ExportTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ExportTree.ImageIndex = 0;
            this.ExportTree.ImageList = this.Images;
            this.ExportTree.Location = new System.Drawing.Point(0, 0);
            this.ExportTree.Name = "ExportTree";
            this.ExportTree.SelectedImageIndex = 0;
            this.ExportTree.Size = new System.Drawing.Size(605, 136);
            this.ExportTree.TabIndex = 6;
            // 
            // ExportContextMenu
            // 
            this.ExportContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.ExpExpandAllMenuItem,
            this.ExpCollpaseAllMenuItem,
            this.menuItem4,
            this.ExpSavelMenuItem});
            // 
            // ExpExpandAllMenuItem
            // 
            this.ExpExpandAllMenuItem.Index = 0;
            this.ExpExpandAllMenuItem.Text = "Rozbalit vše";
            this.ExpExpandAllMenuItem.Click += new System.EventHandler(this.ExpandAllMenuItem_Click);
            // 
            // ExpCollpaseAllMenuItem
            // 
            this.ExpCollpaseAllMenuItem.Index = 1;
            this.ExpCollpaseAllMenuItem.Text = "Schovat vše";
            this.ExpCollpaseAllMenuItem.Click += new System.EventHandler(this.CollapseAllMenuItem_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 2;
            this.menuItem4.Text = "-";
            // 
            // ExpSavelMenuItem
            // 
            this.ExpSavelMenuItem.Index = 3;
            this.ExpSavelMenuItem.Text = "Uložit...";
            this.ExpSavelMenuItem.Click += new System.EventHandler(this.SaveMenuItem_Click);
            // 
            // FileTextBox
            // 
            this.FileTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.FileTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FileTextBox.Font = new System.Drawing.Font("Courier New", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.FileTextBox.Location = new System.Drawing.Point(0, 0);
            this.FileTextBox.Multiline = true;
            this.FileTextBox.Name = "FileTextBox";
            this.FileTextBox.ReadOnly = true;
            this.FileTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.FileTextBox.Size = new System.Drawing.Size(736, 303);
            this.FileTextBox.TabIndex = 3;
            this.FileTextBox.WordWrap = false;
            this.FileTextBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FileTextBox_MouseMove);
            this.FileTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FileTextBox_KeyDown);
            this.FileTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FileTextBox_KeyUp);
            this.FileTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FileTextBox_MouseDown);
            // 
            // ProtocolsSplitter
            // 
            this.ProtocolsSplitter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ProtocolsSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ProtocolsSplitter.Location = new System.Drawing.Point(0, 303);
            this.ProtocolsSplitter.Name = "ProtocolsSplitter";
            this.ProtocolsSplitter.Size = new System.Drawing.Size(736, 4);
            this.ProtocolsSplitter.TabIndex = 6;
            this.ProtocolsSplitter.TabStop = false;
            // 
            // DocChildForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(736, 472);
            this.Controls.Add(this.FileTextBox);
            this.Controls.Add(this.ProtocolsSplitter);
            this.Controls.Add(this.TabControl);
            this.Name = "DocChildForm";
            this.Text = "";
            this.Deactivate += new System.EventHandler(this.DocChildForm_Deactivate);
            this.Load += new System.EventHandler(this.DocChildForm_Load);
            this.Closed += new System.EventHandler(this.ChildForm_Closed);
            this.Activated += new System.EventHandler(this.ChildForm_Activated);
            this.TabControl.ResumeLayout(false);
            this.ErrosTabPage.ResumeLayout(false);
            this.ExportTabPage.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Protected
        /// <summary>
        /// Builds the line index for the current file. While it runs, the main form shows a wait
        /// cursor and status text, and both are restored in the finally block whether or not the
        /// scan succeeds.
        /// </summary>
        protected void ReadDocument()
        {
            Cursor oldCursor = base.MainForm.Cursor;
            string oldStatus = base.MainForm.StatusText;
            FileStream fstream = null;
            BinaryWriter writer = null;
            bool bIsFileReadError = true;
            // The temporary directory lives under the user's local application data folder.
            // DirectoryInfo.Create does nothing if the directory already exists.
            string linesPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) +
                "\\" + base.MainForm._globalSettings.Environment.TemporaryDirectoryName;
            DirectoryInfo dir = new DirectoryInfo(linesPath);
            dir.Create();
            // The index path is built from the document's file name and this window's handle, plus
            // ".lns", so that each open document has an index of its own.
            _LinesFilename = linesPath + "\\" + new FileInfo(_Document.Filename).Name + "." + Handle + "." + GlobalConstants.LinesFileExt;
            // The inner try turns any failure into an exception with a Czech message naming the
            // file involved, and the outer finally closes both streams.
            try
            {
                base.MainForm.Cursor = Cursors.WaitCursor;
                base.MainForm.StatusText = "Načítám soubor \"" + _Document.Filename + "\"...";
                try
                {
                    fstream = new FileStream(_Document.Filename, FileMode.Open, FileAccess.Read);
                    // From here on the source is open, so any later exception, including one
                    // raised while reading blocks, is reported with the temporary-file message
                    // instead of the reading message.
                    bIsFileReadError = false;
                    writer = new BinaryWriter(new FileStream(_LinesFilename, FileMode.Create, FileAccess.Write));
                    // The file is read in blocks of up to 4095 bytes, and of 1 byte for an empty file.
                    long blockSize = Math.Max(1, Math.Min(fstream.Length, 4095));
                    // The loop runs blockCount + 1 times so the remainder is read too. For a
                    // 10000-byte file, blockSize is 4095 and blockCount is 2, so the reads return
                    // 4095, 4095 and 1810 bytes. For an empty file the single read returns 0 and
                    // the index holds only the leading 0.
                    long blockCount = fstream.Length / blockSize;
                    Byte[] buffer = new Byte[blockSize];
                    _ViewBufferSize = (int)Math.Min(fstream.Length, GlobalConstants.ViewBufferSize);
                    writer.Write((long)0);
                    long i = 0;
                    long charsCount = 0;
                    while (i <= blockCount)
                    {
                        int readCount = fstream.Read(buffer, 0, (int)blockSize);
                        for (int j = 0; j < readCount; j++)
                        {
                            if (buffer[j] == 10)
                            {
                                // Records the offset of the byte following the line feed, which is
                                // where the next line begins. For the text "ab\ncd", the line feed
                                // is at offset 2, so 3 is written.
                                writer.Write(charsCount + 1);
                            }
                            ++charsCount;
                        }
                        ++i;
                    }
                }
                catch (Exception)
                {
                    if (bIsFileReadError)
                        throw new Exception(EXC_READING_ERROR + "\"" + _Document.Filename + "\".");
                    else
                        throw new Exception(EXC_TEMP_WRITE_ERROR + "\"" + _LinesFilename + "\".");
                }
            }
            finally
            {
                if (fstream != null)
                {
                    fstream.Close();
                }
                if (writer != null)
                {
                    writer.Close();
                }
                base.MainForm.StatusText = oldStatus;
                base.MainForm.Cursor = oldCursor;
            }
        }
        /// <summary>
        /// Loads the view window into FileTextBox. When the whole file fits in _ViewBufferSize, it
        /// always reads from offset 0 and ignores LineIndex for seeking, yet still stores LineIndex
        /// as _FirstViewLine.
        /// </summary>
        protected void ShowDocument(uint LineIndex)
        {
            Cursor oldCursor = base.MainForm.Cursor;
            FileStream fstream = null;
            try
            {
                base.MainForm.Cursor = Cursors.WaitCursor;
                fstream = new FileStream(_Document.Filename, FileMode.Open, FileAccess.Read);
                Byte[] buffer = new Byte[_ViewBufferSize];
                // Only a file longer than the window needs the index to jump to the requested
                // line's byte offset.
                if (_ViewBufferSize < fstream.Length)
                {
                    long offset = GetLinePos(LineIndex);
                    fstream.Seek(offset, SeekOrigin.Begin);
                }
                int readCount = fstream.Read(buffer, 0, _ViewBufferSize);
                // The bytes are decoded with the document's own encoding. Only the bytes read are
                // decoded, not the whole buffer.
                FileTextBox.Text = _Document.DocumentEncoding.GetString(buffer, 0, readCount);
                FileTextBox.SelectionLength = 0;
                _FirstViewLine = LineIndex;
            }
            finally
            {
                if (fstream != null)
                {
                    fstream.Close();
                }
                base.MainForm.Cursor = oldCursor;
            }
        }
        /// <summary>
        /// Returns the byte offset where a line starts by reading entry LineIndex at position
        /// LineIndex * 8 of the index file. The file is opened for each call, and closing the
        /// reader also closes the stream. An index at or past GetLinesCount runs past the end of
        /// the file, and ReadInt64 throws EndOfStreamException.
        /// </summary>
        protected long GetLinePos(uint LineIndex)
        {
            BinaryReader reader = null;
            try
            {
                FileStream fstream = new FileStream(_LinesFilename, FileMode.Open, FileAccess.Read);
                reader = new BinaryReader(fstream);
                fstream.Seek(LineIndex * 8, SeekOrigin.Begin);
                return reader.ReadInt64();
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
        /// <summary>
        /// The entry count equals the line count. A file with three line feeds gives a 32-byte
        /// index and 4 lines. The cast applies to Length before the division.
        /// </summary>
        protected int GetLinesCount()
        {
            return (int)new FileInfo(_LinesFilename).Length / 8;
        }

        /// <summary>
        /// Places the caret at the start of a whole-file line. For a large file it reloads the
        /// window so that it starts up to 4194 lines before the target; for a small file the text
        /// box already holds everything.
        /// </summary>
        protected void MoveCaretToLine(uint LineIndex)
        {
            if (_ViewBufferSize < new FileInfo(_Document.Filename).Length)
            {
                // The subtraction is done as signed values before clamping at zero. LineIndex 5000
                // gives firstLine 806, while LineIndex 100 gives -4094, which is clamped to 0.
                uint firstLine = (uint)Math.Max(0L, (int)LineIndex - 4194L);
                ShowDocument(firstLine);
                // The caret position inside the window is the target's byte offset minus the
                // window's starting byte offset. Both come from the index.
                long pos = GetLinePos(LineIndex) - GetLinePos(firstLine);
                FileTextBox.SelectionStart = (int)pos;
            }
            else
            {
                FileTextBox.SelectionStart = (int)GetLinePos(LineIndex);
            }
            FileTextBox.Focus();
            FileTextBox.ScrollToCaret();
            // Focus and ScrollToCaret come first so that the status bar reports the position the
            // caret has just moved to.
            base.MainForm.ShowCursorPos(GetCurrentCursorPos());
        }

        protected override void SetCaption()
        {
            this.Text = new FileInfo(_Document.Filename).Name;
        }
        /// <summary>
        /// The list item is tagged with this form so that RemoveFromFilesView can find it again by
        /// reference.
        /// </summary>
        protected override void AddToFilesView()
        {
            _ViewItem = new ListViewItem(base.MainForm._globalSettings.Environment.ShowFullNamesInFilesViews ? _Document.Filename : this.Text);
            _ViewItem.Tag = this;
            base.MainForm.FilesView.Items.Add(_ViewItem);
        }
        /// <summary>
        /// Removes each FilesView item whose Tag is this form, comparing by reference.
        /// </summary>
        protected override void RemoveFromFilesView()
        {
            for (int i = 0; i < base.MainForm.FilesView.Items.Count; i++)
            {
                if (base.MainForm.FilesView.Items[i].Tag == this)
                {
                    base.MainForm.FilesView.Items.RemoveAt(i);
                }
            }
        }
        private Point GetCurrentCursorPos()
        {
            // The end of the selection is used, so during a drag selection the reported position
            // follows the moving end.
            int currentIndex = FileTextBox.SelectionStart + FileTextBox.SelectionLength; 
            Point cursorPos = new Point();	
            cursorPos.X = TWin32API.SendMessage(FileTextBox.Handle.ToInt32(), EM_LINEFROMCHAR, currentIndex, 0);	//ZÌsk·nÌ ind. ¯·dku aktu·lnÌho kurzoru
            cursorPos.Y = currentIndex - TWin32API.SendMessage(FileTextBox.Handle.ToInt32(), EM_LINEINDEX, cursorPos.X, 0);	//ZÌsk·nÌ pozice aktu·lnÌho kurzoru vèetnÏ œ·dku 
            // EM_LINEFROMCHAR counts lines from the top of the loaded window, so adding
            // _FirstViewLine turns the result into a whole-file line.
            cursorPos.X += (int)_FirstViewLine;
            return cursorPos;
        }
        /// <summary>
        /// EM_GETFIRSTVISIBLELINE returns the zero-based index of the topmost visible line of a
        /// multiline edit control. That index is relative to the loaded window.
        /// </summary>
        private int GetFirstVisibleLine()
        {
            return TWin32API.SendMessage(FileTextBox.Handle.ToInt32(), EM_GETFIRSTVISIBLELINE, 0, 0);	
        }


        /*Event handling*/
        protected virtual void OnDocumentChanged(EventArgs e)
        {
            // The caption is refreshed before subscribers are told, so handlers already see the
            // new file name.
            SetCaption();
            if (DocumentChanged != null) DocumentChanged(this, e);
        }

        protected virtual void OnWorkspaceChanged(EventArgs e)
        {
            if (WorkspaceChanged != null)
                WorkspaceChanged(this, e);
        }
        #endregion
        /*reset view caption based on ShowFullNamesInFilesViews*/
        public override void ShowFilenameInFilesView()
        {
            _ViewItem.Text = base.MainForm._globalSettings.Environment.ShowFullNamesInFilesViews ? _Document.Filename : this.Text;
        }
        #region Create progress actions
        /// <summary>
        /// Each action gets a new ErrorProtocol with the form's caption and the MaxErrors limit
        /// instead of the form's own protocol. Results reach the form only through
        /// ShowErrorProtocol afterwards.
        /// </summary>
        public DocumentCheckProgressAction CreateCheckProgressAction(VfkDocument Template)
        {
            ErrorProtocol protocol = new ErrorProtocol(_ErrorProtocol.Caption);
            protocol.MaxItemsCount = base.MainForm._globalSettings.Protocols.MaxErrors;
            return new DocumentCheckProgressAction("Kontrola dokumentu ISKN - " + new FileInfo(_Document.Filename).Name,
                                                    _Document,
                                                    Template,
                                                    protocol,
                                                    base.MainForm._globalSettings.Protocols.ErrorsOnly); 
        }
        /// <summary>
        /// Same as the template overload, except that the check is made against an open geodatabase
        /// workspace.
        /// </summary>
        public DocumentCheckProgressAction CreateCheckProgressAction(IWorkspace pWorkspace)
        {
            ErrorProtocol protocol = new ErrorProtocol(_ErrorProtocol.Caption);
            protocol.MaxItemsCount = base.MainForm._globalSettings.Protocols.MaxErrors;
            return new DocumentCheckProgressAction("Kontrola dokumentu ISKN - " + new FileInfo(_Document.Filename).Name,
                                                    _Document,
                                                    pWorkspace,
                                                    protocol,
                                                    base.MainForm._globalSettings.Protocols.ErrorsOnly); 
        }

        /// <summary>
        /// Passes null for the table list. Only the error protocol gets the MaxErrors limit; the
        /// result protocol is created without one.
        /// </summary>
        public ExportProgressAction CreateExportProgressAction(IWorkspace Output)
        {
            ErrorProtocol protocol = new ErrorProtocol(_ErrorProtocol.Caption);
            ResultProtocol exportProtocol = new ResultProtocol(_ExportProtocol.Caption);
            protocol.MaxItemsCount = base.MainForm._globalSettings.Protocols.MaxErrors;
            return new ExportProgressAction("Import dat z dokumentu ISKN - " + new FileInfo(_Document.Filename).Name,
                                            _Document, Output, null, protocol, exportProtocol);
        }

        /// <summary>
        /// Passes the caller's table list through to the import action unchanged.
        /// </summary>
        public ExportProgressAction CreateExportProgressAction(IWorkspace Output, ArrayList tableNames)
        {
            ErrorProtocol protocol = new ErrorProtocol(_ErrorProtocol.Caption);
            ResultProtocol exportProtocol = new ResultProtocol(_ExportProtocol.Caption);
            protocol.MaxItemsCount = base.MainForm._globalSettings.Protocols.MaxErrors;
            return new ExportProgressAction("Import dat z dokumentu ISKN - " + new FileInfo(_Document.Filename).Name,
                                            _Document, Output, tableNames, protocol, exportProtocol);
        }

        /// <summary>
        /// Besides the output folder, the action gets the personal template file name taken from
        /// the environment settings.
        /// </summary>
        public DeanonymizeProgressAction CreateDeanonymizeProgressAction(string outPath)
        {
            ErrorProtocol protocol = new ErrorProtocol(_ErrorProtocol.Caption);
            ResultProtocol exportProtocol = new ResultProtocol(_ExportProtocol.Caption);
            protocol.MaxItemsCount = base.MainForm._globalSettings.Protocols.MaxErrors;
            return new DeanonymizeProgressAction("Deanonymizace dat dokumentu ISKN - " + new FileInfo(_Document.Filename).Name,
                                            _Document, outPath, base.MainForm._globalSettings.Environment.PersonalTemplateVfkFilename(), protocol, exportProtocol);
        }

        /// <summary>
        /// Uses the same "Import dat" title prefix as the geodatabase import. The result protocol
        /// is created but only the error protocol is shown afterwards.
        /// </summary>
        public XmlExportProgressAction CreateXmlExportProgressAction(string xmlFilename)
        {
            ErrorProtocol protocol = new ErrorProtocol(_ErrorProtocol.Caption);
            ResultProtocol exportProtocol = new ResultProtocol(_ExportProtocol.Caption);
            protocol.MaxItemsCount = base.MainForm._globalSettings.Protocols.MaxErrors;
            return new XmlExportProgressAction("Import dat z dokumentu ISKN - " + new FileInfo(_Document.Filename).Name,
                _Document, xmlFilename, protocol, exportProtocol);
        }
        #endregion
        #region Update protocol treeviews
        /// <summary>
        /// With a null argument nothing is copied, and the tree is just redrawn from the current
        /// contents. The root node gets image 1, while item images follow ErrorImageIndex and
        /// WarningImageIndex set in the constructor.
        /// </summary>
        public void ShowErrorProtocol(ErrorProtocol Protocol)
        {
            if (Protocol != null)
            {
                _ErrorProtocol.AssignItems(Protocol);
            }
            ErrorsTree.Nodes.Clear();
            _ErrorProtocol.Lines.AddNode(ErrorsTree.Nodes);
            ErrorsTree.Nodes[0].ImageIndex = ErrorsTree.Nodes[0].SelectedImageIndex = 1;
        }

        /// <summary>
        /// Works like ShowErrorProtocol for the import tree. Its item images come from the success,
        /// fail, with-errors and no-data indexes set in the constructor.
        /// </summary>
        public void ShowResultProtocol(ResultProtocol Protocol)
        {
            if (Protocol != null)
            {
                _ExportProtocol.AssignItems(Protocol);
            }
            ExportTree.Nodes.Clear();
            _ExportProtocol.Lines.AddNode(ExportTree.Nodes);
            ExportTree.Nodes[0].ImageIndex = ExportTree.Nodes[0].SelectedImageIndex = 1;
        }
        #endregion
        #region Public methods
        /* -------------------------- kontrola souboru ----------------------- */
        public void CheckDocument()
        {
            // Opens the template document named in the environment settings through the main form
            // and checks this document against it.
            CheckDocument(base.MainForm.OpenDocument(base.MainForm._globalSettings.Environment.TemplateVFKFilename()));
        }

        /// <summary>
        /// The protocol is refreshed unless the dialog was aborted, or even after an abort if the
        /// settings allow it. The import tree is emptied so it no longer shows an earlier run's
        /// results. The summary message appears only for DialogResult.OK; in that case the protocol
        /// has just been refreshed, so its counts belong to this run.
        /// </summary>
        public void CheckDocument(VfkDocument Template)
        {
            DocumentCheckProgressAction act = CreateCheckProgressAction(Template);
            ProgressForm progressForm = new ProgressForm(act);
            DialogResult dlgRes = progressForm.ShowDialog(this);
            // jestliže to nebylo stornováno, zaktualizujeme protokoly
            if (dlgRes != DialogResult.Abort || base.MainForm._globalSettings.Protocols.UpdateProtocolAfterCancel)
            {
                ShowErrorProtocol(act.ErrorProtocol);
                ExportTree.Nodes.Clear();
            }
            // jen když to skončilo bez chyby (tj. uživatel nebo program to nepřerušil), zobrazíme kolik bylo chyb
            if (dlgRes == DialogResult.OK)
            {
                string txt = "Kontrola dokončena. ";
                MessageBoxIcon icon;
                // Errors take precedence over warnings. A run with two errors and five warnings
                // reports only that errors were found.
                if (_ErrorProtocol.ErrorsCount > 0)
                {
                    txt += "Nalezeny chyby!";
                    icon = MessageBoxIcon.Error;
                }
                else if (_ErrorProtocol.WarningsCount > 0)
                {
                    txt += "Nalezena varování!";
                    icon = MessageBoxIcon.Warning;
                }
                else
                {
                    txt += "Bez chyb.";
                    icon = MessageBoxIcon.Information;
                }
                MessageBox.Show(txt,
                                progressForm.Text, MessageBoxButtons.OK, icon);
            }
        }

        /// <summary>
        /// If OpenWorkspace returns true, the check runs on _Workspace. The finally block runs even
        /// when opening fails or the check throws, and it releases the COM workspace unless the
        /// main form still holds it open as a geodatabase. It then clears the field.
        /// </summary>
        public void CheckDocumentGDB()
        {
            try
            {
                if (OpenWorkspace())
                    CheckDocumentGDB(_Workspace);
            }
            finally
            {
                if (!base.MainForm.IsGDBOpen(_Workspace))
                    ComReleaser.ReleaseCOMObject(_Workspace);
                _Workspace = null;
            }
        }

        /// <summary>
        /// Same flow as CheckDocument(Template), but checked against a geodatabase. It also uses
        /// the same severity order for the summary message.
        /// </summary>
        public void CheckDocumentGDB(IWorkspace pWorkspace)
        {
            DocumentCheckProgressAction act = CreateCheckProgressAction(pWorkspace);
            ProgressForm progressForm = new ProgressForm(act);
            DialogResult dlgRes = progressForm.ShowDialog(this);
            // jestliže to nebylo stornováno, zaktualizujeme protokoly
            if (dlgRes != DialogResult.Abort || base.MainForm._globalSettings.Protocols.UpdateProtocolAfterCancel)
            {
                ShowErrorProtocol(act.ErrorProtocol);
                ExportTree.Nodes.Clear();
            }
            // jen když to skončilo bez chyby (tj. uživatel nebo program to nepřerušil), zobrazíme kolik bylo chyb
            if (dlgRes == DialogResult.OK)
            {
                string txt = "Kontrola dokončena. ";
                MessageBoxIcon icon;
                if (_ErrorProtocol.ErrorsCount > 0)
                {
                    txt += "Nalezeny chyby!";
                    icon = MessageBoxIcon.Error;
                }
                else if (_ErrorProtocol.WarningsCount > 0)
                {
                    txt += "Nalezena varování!";
                    icon = MessageBoxIcon.Warning;
                }
                else
                {
                    txt += "Bez chyb.";
                    icon = MessageBoxIcon.Information;
                }
                MessageBox.Show(txt,
                                progressForm.Text, MessageBoxButtons.OK, icon);
            }
        }

        /* -------------------------- export souboru -------------------------*/

        public void Export(ArrayList tableNames)
        {
            // Follows the same open, run and release pattern as CheckDocumentGDB, passing the
            // table list through.
            try
            {
               if (OpenWorkspace())
                    Export( _Workspace, tableNames);
            }
            finally
            {
                if (!base.MainForm.IsGDBOpen(_Workspace))
                    ComReleaser.ReleaseCOMObject(_Workspace);
                _Workspace = null;
            }
        }

        /// <summary>
        /// Both trees are refreshed here, since an import fills the result protocol as well. The
        /// summary looks only at errors, so warnings still give the success message.
        /// </summary>
        public void Export(IWorkspace Output, ArrayList tableNames)
        {
            ExportProgressAction act = CreateExportProgressAction(Output, tableNames);
            ProgressForm progressForm = new ProgressForm(act);
            DialogResult dlgRes = progressForm.ShowDialog(this);
            // jestliže to nebylo stornováno, zaktualizujeme protokoly
            if (dlgRes != DialogResult.Abort || base.MainForm._globalSettings.Protocols.UpdateProtocolAfterCancel)
            {
                ShowErrorProtocol(act.ErrorProtocol);
                ShowResultProtocol(act.ExportProtocol);
            }
            // jen když to skončilo bez chyby (tj. uživatel nebo program to nepřerušil), zobrazíme kolik bylo chyb
            if (dlgRes == DialogResult.OK)
            {
                string txt;
                MessageBoxIcon icon;
                if (_ErrorProtocol.ErrorsCount > 0)
                {
                    txt = "Během importu do geodatabáze došlo k chybám!";
                    icon = MessageBoxIcon.Error;
                }
                else
                {
                    txt = "Import do geodatabáze úspěšně dokončen.";
                    icon = MessageBoxIcon.Information;
                }
                MessageBox.Show(txt,
                                progressForm.Text, MessageBoxButtons.OK, icon);
            }
        }

        public void ExportXml()
        {
            try
            {
                // The main form's SaveFileDialog is shared, so its file name, filter and title are
                // reset on every call.
                base.MainForm.SaveFileDialog.FileName = "";
                base.MainForm.SaveFileDialog.Filter = "Soubory xml (*.xml)|*.xml";
                base.MainForm.SaveFileDialog.Title = "Exportovat do XML";
                if (base.MainForm.SaveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    ExportXml(base.MainForm.SaveFileDialog.FileName);
                }
            }
            catch (Exception exc)
            {
                base.MainForm.ShowError(exc);
            }
        }

        /// <summary>
        /// Only the error tree is refilled and the import tree is emptied; the action's result
        /// protocol is not displayed.
        /// </summary>
        public void ExportXml(string xmlFilename)
        {
            XmlExportProgressAction act = CreateXmlExportProgressAction(xmlFilename);
            ProgressForm progressForm = new ProgressForm(act);
            DialogResult dlgRes = progressForm.ShowDialog(this);
            // jestliže to nebylo stornováno, zaktualizujeme protokoly
            if (dlgRes != DialogResult.Abort || base.MainForm._globalSettings.Protocols.UpdateProtocolAfterCancel)
            {
                ShowErrorProtocol(act.ErrorProtocol);
                ExportTree.Nodes.Clear();
            }
            // jen když to skončilo bez chyby (tj. uživatel nebo program to nepřerušil), zobrazíme kolik bylo chyb
            if (dlgRes == DialogResult.OK)
            {
                string txt;
                MessageBoxIcon icon;
                if (_ErrorProtocol.ErrorsCount > 0)
                {
                    txt = "Během exportu došlo k chybám!";
                    icon = MessageBoxIcon.Error;
                }
                else
                {
                    txt = "Export úspěšně dokončen.";
                    icon = MessageBoxIcon.Information;
                }
                MessageBox.Show(txt,
                         progressForm.Text, MessageBoxButtons.OK, icon);
            }
        }

        public void Deanonymize()
        {
            try
            {
                // The main form's shared file dialog is switched to folder picking, and the chosen
                // folder becomes the output path.
                base.MainForm.CommonOpenFiledialog.IsFolderPicker = true;
                if (base.MainForm.CommonOpenFiledialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                {
                    Deanonymize(base.MainForm.CommonOpenFiledialog.FileName);
                }
            }
            catch (Exception exc)
            {
                base.MainForm.ShowError(exc);
            }
        }

        /// <summary>
        /// Protected, so other callers go through Deanonymize(), which asks for the folder. The
        /// import tree is cleared and then filled again from the action's result protocol.
        /// </summary>
        protected void Deanonymize(string outputPath)
        {
            DeanonymizeProgressAction act = CreateDeanonymizeProgressAction(outputPath);
            ProgressForm progressForm = new ProgressForm(act);
            DialogResult dlgRes = progressForm.ShowDialog(this);
            // jestliže to nebylo stornováno, zaktualizujeme protokoly
            if (dlgRes != DialogResult.Abort || base.MainForm._globalSettings.Protocols.UpdateProtocolAfterCancel)
            {
                ShowErrorProtocol(act.ErrorProtocol);
                ExportTree.Nodes.Clear();
                ShowResultProtocol(act.ExportProtocol);
            }
            // jen když to skončilo bez chyby (tj. uživatel nebo program to nepřerušil), zobrazíme kolik bylo chyb
            if (dlgRes == DialogResult.OK)
            {
                string txt;
                MessageBoxIcon icon;
                if (_ErrorProtocol.ErrorsCount > 0)
                {
                    txt = "Během deanonymizace došlo k chybám!";
                    icon = MessageBoxIcon.Error;
                }
                else
                {
                    txt = "Deanonymizace úspěšně dokončena.";
                    icon = MessageBoxIcon.Information;
                }
                MessageBox.Show(txt,
                                progressForm.Text, MessageBoxButtons.OK, icon);
            }
        }

        #endregion
        #region Updates
        /// <summary>
        /// Any difference counts as a change, including a write time that has gone back.
        /// </summary>
        public bool IsFileWriteFileChanged()
        {
            return DateTime.Compare(new FileInfo(_Document.Filename).LastWriteTime, _LastWriteTime) != 0;
        }
        /// <summary>
        /// The time stamp is stored only after the read and display succeed. If ReadDocument
        /// throws, the old stamp stays, and the next activation tries again.
        /// </summary>
        public void FileChanged()
        {
            ReadDocument();
            ShowDocument(0);
            _LastWriteTime = new FileInfo(_Document.Filename).LastWriteTime;
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Setting the document raises DocumentChanged and updates the caption. It does not rebuild
        /// the line index or the view.
        /// </summary>
        public VfkDocument Document
        {
            get
            {
                return _Document;
            }
            set
            {
                _Document = value;
                OnDocumentChanged(new EventArgs());
            }
        }

        /// <summary>
        /// Setting the workspace raises WorkspaceChanged; clearing it inside the GDB methods
        /// assigns the field directly and raises nothing.
        /// </summary>
        public IWorkspace Workspace
        {
            get
            {
                return _Workspace;
            }
            set
            {
                _Workspace = value;
                OnWorkspaceChanged(new EventArgs());
            }
        }

        public ErrorProtocol ErrorProtocol
        {
            get
            {
                return _ErrorProtocol;
            }
        }
        public ResultProtocol ExportProtocol
        {
            get
            {
                return _ExportProtocol;
            }
        }
        #endregion
        #region Form event handling

        /// <summary>
        /// The key, mouse-down and activation handlers all update the main form's status-bar
        /// position from GetCurrentCursorPos.
        /// </summary>
        private void FileTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            base.MainForm.ShowCursorPos(GetCurrentCursorPos());
        }
        private void FileTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            base.MainForm.ShowCursorPos(GetCurrentCursorPos());
        }

        private void FileTextBox_MouseDown(object sender, MouseEventArgs e)
        {
            base.MainForm.ShowCursorPos(GetCurrentCursorPos());
        }

        private void FileTextBox_MouseMove(object sender, MouseEventArgs e)
        {
            // MouseButtons.None is 0, so the position is updated only while a button is held, that
            // is, during a drag selection.
            if (e.Button > 0)
            {
                base.MainForm.ShowCursorPos(GetCurrentCursorPos());
            }
        }

        /// <summary>
        /// Errors from the position update or the reload are shown through the main form and not
        /// rethrown, so activation itself never fails.
        /// </summary>
        public void ChildForm_Activated(object sender, EventArgs e)
        {
            try
            {
                base.MainForm.ShowCursorPos(GetCurrentCursorPos());
                //if file was edited outside ISKNStudio after open
                if (IsFileWriteFileChanged())
                    FileChanged();
            }
            catch (Exception exc)
            {
                base.MainForm.ShowError(exc);
            }
        }

        private void DocChildForm_Deactivate(object sender, EventArgs e)
        {
            base.MainForm.HideCursorPos();
        }

        /// <summary>
        /// Builds the index, shows the start of the file and stores the time stamp. On any failure
        /// the error is shown and the window closes instead of staying open without a view.
        /// </summary>
        private void DocChildForm_Load(object sender, EventArgs e)
        {
            try
            {
                ReadDocument();
                ShowDocument(0);
                _LastWriteTime = new FileInfo(_Document.Filename).LastWriteTime;
            }
            catch (Exception exc)
            {
                base.MainForm.ShowError(exc);
                Close();
            }
        }
        /// <summary>
        /// Deletes this window's index file. FileInfo.Delete does nothing for a missing file, and
        /// any other failure is swallowed, so closing always completes.
        /// </summary>
        private void ChildForm_Closed(object sender, EventArgs e)
        {
            _Workspace = null;
            try
            {
                FileInfo f = new FileInfo(_LinesFilename);
                f.Delete();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// One handler serves both context menus. It expands the error tree when the clicked item
        /// belongs to ErrorsContextMenu, and the import tree otherwise.
        /// </summary>
        private void ExpandAllMenuItem_Click(object sender, EventArgs e)
        {
            if (((MenuItem)sender).GetContextMenu() == ErrorsContextMenu)
            {
                ErrorsTree.ExpandAll();
            }
            else
            {
                ExportTree.ExpandAll();
            }
        }

        private void CollapseAllMenuItem_Click(object sender, EventArgs e)
        {
            if (((MenuItem)sender).GetContextMenu() == ErrorsContextMenu)
            {
                ErrorsTree.CollapseAll();
            }
            else
            {
                ExportTree.CollapseAll();
            }
        }

        /// <summary>
        /// Picks the protocol by the owning menu in the same way and passes it to SaveProtocol;
        /// errors are reported through the main form.
        /// </summary>
        private void SaveMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (((MenuItem)sender).GetContextMenu() == ErrorsContextMenu)
                {
                    SaveProtocol(ErrorProtocol);
                }
                else
                {
                    SaveProtocol(ExportProtocol);
                }
            }
            catch (Exception exc)
            {
                base.MainForm.ShowError(exc);
            }
        }

        /// <summary>
        /// With no node selected, reading node.Parent throws, and the exception is shown through
        /// the main form.
        /// </summary>
        private void ErrShowMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                TreeNode node = ErrorsTree.SelectedNode;
                if (node.Parent == null)
                {
                    MoveCaretToLine(0);
                }
                else
                {
                    while (node.Parent.Parent != null) node = node.Parent;
                    MoveCaretToLine(((ErrorProtocolItem)_ErrorProtocol.Lines.Child(node.Index)).LineNum - 1);
                }
            }
            catch (Exception exc)
            {
                base.MainForm.ShowError(exc);
            }
        }
        #endregion

    }
}
