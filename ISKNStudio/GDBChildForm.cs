/*
 * A child window of the main form that shows one geodatabase workspace and runs vectorization over
 * it. The upper tab lists dataset groups, and choosing one passes its index to ShowGroupClasses.
 * The lower tabs hold two trees, one for the error protocol and one for the vectorization result
 * protocol. On load the groups are filled and the first group is shown. CreateGDBVectors runs a
 * features factory in a modal progress form, copies the run's protocols into the form's own
 * protocols and redraws both trees. Assigning Workspace updates the caption, redisplays the
 * content and raises WorkspaceChanged, and closing the form releases the COM workspace.
 */
#region

using System;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.IO;
using RALRARIX.ISKNDataLib;
using RALRARIX.ISKNLib;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Geodatabase;

#endregion

namespace RALRARIX.ISKNStudio
{
    public partial class GDBChildForm : ChildForm
    {
        private IContainer components;
        private TabControl GDBTabControl;
        private TabPage GDBTabPage;
        private ListBox GroupsListBox;
        private Splitter GDBSplitter;
        private ContextMenu ErrorsContextMenu;
        private MenuItem ErrExpandAllMenuItem;
        private MenuItem ErrCollapseAllMenuItem;
        private MenuItem menuItem1;
        private MenuItem ErrSaveMenuItem;
        private MenuItem menuItem4;
        private ContextMenu VectorsContextMenu;
        private MenuItem VecExpandAllMenuItem;
        private MenuItem VecCollpaseAllMenuItem;
        private MenuItem VecSavelMenuItem;
        private TabControl TabControl;
        private TabPage ErrosTabPage;
        private TreeView ErrorsTree;
        private TabPage VectorsPage;
        private TreeView VectorsTree;
        private Splitter ProtocolsSplitter;
        private ColumnHeader NameHeader;
        private ColumnHeader RowsHeader;
        private ListView ClassesListView;

        /// <summary>
        /// Released through ComReleaser and set to null when the form closes.
        /// </summary>
        protected IWorkspace _workspace;
        /// <summary>
        /// These protocols are owned by the form and outlive single runs. Each run fills fresh
        /// protocols, whose items are copied in with AssignItems, so these two back the trees and
        /// the Save menu items.
        /// </summary>
        protected ErrorProtocol _ErrorProtocol;
        protected ResultProtocol _FactoryProtocol;
        /// <summary>
        /// Filled by InitializeData in the same order as the GroupsListBox items, so a list box
        /// index selects the matching group.
        /// </summary>
        protected ArrayList _GroupsTypes;
        protected ArrayList _ClassesNames;

        public event EventHandler WorkspaceChanged;

        #region Create/Dispose

        public GDBChildForm(IWorkspace AWorkspace, Form AParent)
        {
            InitializeComponent();
            MdiParent = AParent;
            _GroupsTypes = new ArrayList();
            _ClassesNames = new ArrayList();

            _ErrorProtocol = new ErrorProtocol("Generování vektorových prvků");
            _FactoryProtocol = new ResultProtocol("Generování vektorových prvků");

            // Image indices point into the Images list. Index 0 is the trees' default image and
            // index 1 is given to each tree's root node, so protocol states use positions 2 to 6.
            _ErrorProtocol.ErrorImageIndex = 2;
            _ErrorProtocol.WarningImageIndex = 3;

            _FactoryProtocol.SuccessImageIndex = 4;
            _FactoryProtocol.SuccessImageIndex = 4;
            _FactoryProtocol.FailImageIndex = 5;
            _FactoryProtocol.WithErrorsImageIndex = 3;
            _FactoryProtocol.NoDataImageIndex = 6;
            // The workspace is only stored here; the group data and display are built later, in
            // the Load handler.
            _workspace = AWorkspace;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Both context menus share the same three click handlers, and each handler tells them
        /// apart by the menu that owns the clicked item.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof (GDBChildForm));
            ErrorsContextMenu = new ContextMenu();
            ErrExpandAllMenuItem = new MenuItem();
            ErrCollapseAllMenuItem = new MenuItem();
            menuItem1 = new MenuItem();
            ErrSaveMenuItem = new MenuItem();
            VectorsContextMenu = new ContextMenu();
            VecExpandAllMenuItem = new MenuItem();
            VecCollpaseAllMenuItem = new MenuItem();
            menuItem4 = new MenuItem();
            VecSavelMenuItem = new MenuItem();
            GDBTabControl = new TabControl();
            GDBTabPage = new TabPage();
            ClassesListView = new ListView();
            NameHeader = new ColumnHeader();
            RowsHeader = new ColumnHeader();
            GDBSplitter = new Splitter();
            GroupsListBox = new ListBox();
            TabControl = new TabControl();
            ErrosTabPage = new TabPage();
            ErrorsTree = new TreeView();
            VectorsPage = new TabPage();
            VectorsTree = new TreeView();
            ProtocolsSplitter = new Splitter();
            GDBTabControl.SuspendLayout();
            GDBTabPage.SuspendLayout();
            TabControl.SuspendLayout();
            ErrosTabPage.SuspendLayout();
            VectorsPage.SuspendLayout();
            SuspendLayout();
            //
            // Images
            //
            Images.ImageStream = ((ImageListStreamer) (resources.GetObject("Images.ImageStream")));
            Images.Images.SetKeyName(0, "");
            Images.Images.SetKeyName(1, "");
            Images.Images.SetKeyName(2, "");
            Images.Images.SetKeyName(3, "");
            Images.Images.SetKeyName(4, "");
            Images.Images.SetKeyName(5, "");
            Images.Images.SetKeyName(6, "");
            //
            // ErrorsContextMenu
            //
            ErrorsContextMenu.MenuItems.AddRange(new MenuItem[]
                {ErrExpandAllMenuItem, ErrCollapseAllMenuItem, menuItem1, ErrSaveMenuItem});
            //
            // ErrExpandAllMenuItem
            //
            ErrExpandAllMenuItem.Index = 0;
            ErrExpandAllMenuItem.Text = "Rozbalit vše";
            ErrExpandAllMenuItem.Click += ExpandAllMenuItem_Click;
            //
            // ErrCollapseAllMenuItem
            //
            ErrCollapseAllMenuItem.Index = 1;
            ErrCollapseAllMenuItem.Text = "Schovat vše";
            ErrCollapseAllMenuItem.Click += CollapseAllMenuItem_Click;
            //
            // menuItem1
            //
            menuItem1.Index = 2;
            menuItem1.Text = "-";
            //
            // ErrSaveMenuItem
            //
            ErrSaveMenuItem.Index = 3;
            ErrSaveMenuItem.Text = "Uložit...";
            ErrSaveMenuItem.Click += SaveMenuItem_Click;
            //
            // VectorsContextMenu
            //
            VectorsContextMenu.MenuItems.AddRange(new MenuItem[]
                {VecExpandAllMenuItem, VecCollpaseAllMenuItem, menuItem4, VecSavelMenuItem});
            //
            // VecExpandAllMenuItem
            //
            VecExpandAllMenuItem.Index = 0;
            VecExpandAllMenuItem.Text = "Rozbalit vše";
            VecExpandAllMenuItem.Click += ExpandAllMenuItem_Click;
            //
            // VecCollpaseAllMenuItem
            //
            VecCollpaseAllMenuItem.Index = 1;
            VecCollpaseAllMenuItem.Text = "Schovat vše";
            VecCollpaseAllMenuItem.Click += CollapseAllMenuItem_Click;
            //
            // menuItem4
            //
            menuItem4.Index = 2;
            menuItem4.Text = "-";
            //
            // VecSavelMenuItem
            //
            VecSavelMenuItem.Index = 3;
            VecSavelMenuItem.Text = "Uložit...";
            VecSavelMenuItem.Click += SaveMenuItem_Click;
            //
            // GDBTabControl
            //
            GDBTabControl.Controls.Add(GDBTabPage);
            GDBTabControl.Dock = DockStyle.Fill;
            GDBTabControl.Location = new System.Drawing.Point(0, 0);
            GDBTabControl.Name = "GDBTabControl";
            GDBTabControl.SelectedIndex = 0;
            GDBTabControl.Size = new System.Drawing.Size(548, 331);
            GDBTabControl.TabIndex = 1;
            //
            // GDBTabPage
            //
            GDBTabPage.Controls.Add(ClassesListView);
            GDBTabPage.Controls.Add(GDBSplitter);
            GDBTabPage.Controls.Add(GroupsListBox);
            GDBTabPage.Location = new System.Drawing.Point(4, 22);
            GDBTabPage.Name = "GDBTabPage";
            GDBTabPage.Size = new System.Drawing.Size(540, 305);
            GDBTabPage.TabIndex = 0;
            GDBTabPage.Text = "Geodatabáze";
            //
            // ClassesListView
            //
            ClassesListView.Columns.AddRange(new ColumnHeader[] {NameHeader, RowsHeader});
            ClassesListView.Dock = DockStyle.Fill;
            ClassesListView.Location = new System.Drawing.Point(131, 0);
            ClassesListView.Name = "ClassesListView";
            ClassesListView.Size = new System.Drawing.Size(409, 305);
            ClassesListView.TabIndex = 2;
            ClassesListView.UseCompatibleStateImageBehavior = false;
            ClassesListView.View = View.Details;
            //
            // NameHeader
            //
            NameHeader.Text = "Název";
            NameHeader.Width = 200;
            //
            // RowsHeader
            //
            RowsHeader.Text = "Počet prvků";
            RowsHeader.Width = 100;
            //
            // GDBSplitter
            //
            GDBSplitter.BorderStyle = BorderStyle.FixedSingle;
            GDBSplitter.Location = new System.Drawing.Point(127, 0);
            GDBSplitter.Name = "GDBSplitter";
            GDBSplitter.Size = new System.Drawing.Size(4, 305);
            GDBSplitter.TabIndex = 1;
            GDBSplitter.TabStop = false;
            //
            // GroupsListBox
            //
            GroupsListBox.Dock = DockStyle.Left;
            GroupsListBox.Items.AddRange(new object[] {"Tabulky", "Vektorové třídy", "Relační třídy"});
            GroupsListBox.Location = new System.Drawing.Point(0, 0);
            GroupsListBox.Name = "GroupsListBox";
            GroupsListBox.Size = new System.Drawing.Size(127, 303);
            GroupsListBox.TabIndex = 0;
            GroupsListBox.SelectedIndexChanged += GroupsListBox_SelectedIndexChanged;
            //
            // TabControl
            //
            TabControl.Controls.Add(ErrosTabPage);
            TabControl.Controls.Add(VectorsPage);
            TabControl.Dock = DockStyle.Bottom;
            TabControl.ItemSize = new System.Drawing.Size(50, 21);
            TabControl.Location = new System.Drawing.Point(0, 336);
            TabControl.Name = "TabControl";
            TabControl.SelectedIndex = 0;
            TabControl.Size = new System.Drawing.Size(548, 164);
            TabControl.TabIndex = 6;
            //
            // ErrosTabPage
            //
            ErrosTabPage.Controls.Add(ErrorsTree);
            ErrosTabPage.Location = new System.Drawing.Point(4, 25);
            ErrosTabPage.Name = "ErrosTabPage";
            ErrosTabPage.Size = new System.Drawing.Size(540, 135);
            ErrosTabPage.TabIndex = 0;
            ErrosTabPage.Text = "Chyby";
            //
            // ErrorsTree
            //
            ErrorsTree.ContextMenu = ErrorsContextMenu;
            ErrorsTree.Dock = DockStyle.Fill;
            ErrorsTree.ImageIndex = 0;
            ErrorsTree.ImageList = Images;
            ErrorsTree.Location = new System.Drawing.Point(0, 0);
            ErrorsTree.Name = "ErrorsTree";
            ErrorsTree.SelectedImageIndex = 0;
            ErrorsTree.Size = new System.Drawing.Size(540, 135);
            ErrorsTree.TabIndex = 5;
            //
            // VectorsPage
            //
            VectorsPage.Controls.Add(VectorsTree);
            VectorsPage.Location = new System.Drawing.Point(4, 25);
            VectorsPage.Name = "VectorsPage";
            VectorsPage.Size = new System.Drawing.Size(540, 135);
            VectorsPage.TabIndex = 1;
            VectorsPage.Text = "Vektorizace";
            VectorsPage.Visible = false;
            //
            // VectorsTree
            //
            VectorsTree.ContextMenu = VectorsContextMenu;
            VectorsTree.Dock = DockStyle.Fill;
            VectorsTree.ImageIndex = 0;
            VectorsTree.ImageList = Images;
            VectorsTree.Location = new System.Drawing.Point(0, 0);
            VectorsTree.Name = "VectorsTree";
            VectorsTree.SelectedImageIndex = 0;
            VectorsTree.Size = new System.Drawing.Size(540, 135);
            VectorsTree.TabIndex = 6;
            //
            // ProtocolsSplitter
            //
            ProtocolsSplitter.BorderStyle = BorderStyle.FixedSingle;
            ProtocolsSplitter.Dock = DockStyle.Bottom;
            ProtocolsSplitter.Location = new System.Drawing.Point(0, 331);
            ProtocolsSplitter.Name = "ProtocolsSplitter";
            ProtocolsSplitter.Size = new System.Drawing.Size(548, 5);
            ProtocolsSplitter.TabIndex = 7;
            ProtocolsSplitter.TabStop = false;
            //
            // GDBChildForm
            //
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(548, 500);
            Controls.Add(GDBTabControl);
            Controls.Add(ProtocolsSplitter);
            Controls.Add(TabControl);
            Name = "GDBChildForm";
            Text = "";
            Load += GDBChildForm_Load;
            Closed += GDBChildForm_Closed;
            GDBTabControl.ResumeLayout(false);
            GDBTabPage.ResumeLayout(false);
            TabControl.ResumeLayout(false);
            ErrosTabPage.ResumeLayout(false);
            VectorsPage.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        #region File interface

        protected override void SetCaption()
        {
            // The caption is the last segment of the workspace path, for example the folder or
            // file name without its parent directories.
            Text = new FileInfo(_workspace.PathName).Name;
        }

        protected override void AddToFilesView()
        {
            // The entry shows the full path or the caption, depending on the setting. Its Tag
            // holds this form so that RemoveFromFilesView can find it by reference.
            _ViewItem = new ListViewItem(MainForm._globalSettings.Environment.ShowFullNamesInFilesViews
                                             ? _workspace.PathName
                                             : Text);
            _ViewItem.Tag = this;
            MainForm.GDBsView.Items.Add(_ViewItem);
        }

        protected override void RemoveFromFilesView()
        {
            // Entries are matched by comparing Tag to this form by reference.
            for (int i = 0; i < MainForm.GDBsView.Items.Count; i++)
            {
                if (MainForm.GDBsView.Items[i].Tag == this)
                {
                    MainForm.GDBsView.Items.RemoveAt(i);
                }
            }
        }

        #endregion

        #region Display geodatabase

        protected void InitializeData()
        {
            // Clearing first lets the method run again without duplicating groups. The list box
            // items set by the designer are replaced with the group texts, keeping indices aligned
            // with _GroupsTypes.
            _GroupsTypes.Clear();
            _GroupsTypes.Add(new GDBClassGroup("Tabulky", esriDatasetType.esriDTTable));
            _GroupsTypes.Add(new GDBClassGroup("Vektorové třídy", esriDatasetType.esriDTFeatureClass));
            _GroupsTypes.Add(new GDBClassGroup("Relační třídy", esriDatasetType.esriDTRelationshipClass));

            GroupsListBox.Items.Clear();
            for (int i = 0; i < _GroupsTypes.Count; i++)
            {
                GroupsListBox.Items.Add(((GDBClassGroup) _GroupsTypes[i]).Text);
            }
        }

        protected void ShowGeodatabase()
        {
            // Always shows group 0, the table group, whatever the list box selection is.
            ShowGroupClasses(0);
        }

        protected virtual void OnWorkspaceChanged(EventArgs e)
        {
            // The caption is set before the redraw and the subscribers are notified last, so
            // handlers see the updated form.
            SetCaption();
            ShowGeodatabase();
            if (WorkspaceChanged != null) WorkspaceChanged(this, e);
        }

        public void RefreshContent()
        {
            ShowGeodatabase();
        }

        #endregion

        #region Features factory protocol

        public override void ShowFilenameInFilesView()
        {
            // Uses the same naming rule as AddToFilesView and relies on _ViewItem having been
            // created there.
            _ViewItem.Text = MainForm._globalSettings.Environment.ShowFullNamesInFilesViews ? _workspace.PathName : Text;
        }

        public FeaturesFactoryProgressAction CreateFactoryProgressAction(TFeaturesFactory Factory)
        {
            FeaturesFactoryProgressAction progressAction;
            // New protocols with the same captions keep a running job from writing into the
            // displayed protocols until the results are copied back.
            var errorProtocol = new ErrorProtocol(_ErrorProtocol.Caption);
            var FactoryProtocol = new ResultProtocol(_FactoryProtocol.Caption);

            // The number of error items collected per run is capped by the MaxErrors setting.
            errorProtocol.MaxItemsCount = MainForm._globalSettings.Protocols.MaxErrors;

            progressAction = new FeaturesFactoryProgressAction("Vektorizace - " + new FileInfo(_workspace.PathName).Name,
                                                               Factory, _workspace, errorProtocol, FactoryProtocol);

            return progressAction;
        }

        public void ShowErrorProtocol(ErrorProtocol Protocol)
        {
            if (Protocol != null)
            {
                _ErrorProtocol.AssignItems(Protocol);
            }

            // The tree is rebuilt from scratch. Nodes[0] requires AddNode to have added at least
            // one root node.
            ErrorsTree.Nodes.Clear();
            _ErrorProtocol.Lines.AddNode(ErrorsTree.Nodes);
            ErrorsTree.Nodes[0].ImageIndex = ErrorsTree.Nodes[0].SelectedImageIndex = 1;
        }

        public void ShowFactoryProtocol(ResultProtocol Protocol)
        {
            if (Protocol != null)
            {
                _FactoryProtocol.AssignItems(Protocol);
            }

            VectorsTree.Nodes.Clear();
            _FactoryProtocol.Lines.AddNode(VectorsTree.Nodes);
            VectorsTree.Nodes[0].ImageIndex = VectorsTree.Nodes[0].SelectedImageIndex = 1;
        }

        public void CreateGDBVectors()
        {
            FeaturesFactoryProgressAction progressAction;
            ProgressForm progressForm;
            DialogResult diRes;
            string message;
            MessageBoxIcon icon;
            var Factory = new TFeaturesFactory();

            Factory.AutoClosePolygons = MainForm._globalSettings.Export.AutoClosePolygons;

            // When factory selection is enabled, cancelling that dialog ends the method before any
            // progress form is created.
            if (MainForm._globalSettings.Environment.SelectFeatureFactories) 
                if (MainForm.SelectWorkingFactories(Factory) == DialogResult.Cancel)
                    return;

            progressAction = CreateFactoryProgressAction(Factory);
            progressForm = new ProgressForm(progressAction);
            diRes = progressForm.ShowDialog(this);
            // The protocols are copied unless the user aborted and the settings don't ask for an
            // update. For example, on Abort with UpdateProtocolAfterCancel false, the trees keep
            // the previous run's content.
            if (diRes != DialogResult.Abort || MainForm._globalSettings.Protocols.UpdateProtocolAfterCancel)
            {
                ShowErrorProtocol(progressAction.ErrorProtocol);
                ShowFactoryProtocol(progressAction.FactoryProtocol);
            }
            if (diRes == DialogResult.OK)
            {
                // This reads the form's own copy, which is always updated on OK because the
                // condition above holds for any result other than Abort.
                if (_ErrorProtocol.ErrorsCount > 0)
                {
                    message = "Během vektorizace došlo k chybám!";
                    icon = MessageBoxIcon.Hand;
                }
                else
                {
                    message = "Vektorizace úspěšně dokončena.";
                    icon = MessageBoxIcon.Asterisk;
                }
                MessageBox.Show(message, progressForm.Text, MessageBoxButtons.OK, icon);
            }
            progressForm.Dispose();
        }

        #endregion

        #region Export

        public void SaveRowCountsToCSV()
        {
            // The CSV text is built before the dialog opens, so it is computed even if the user
            // cancels. The chosen file is overwritten and written as UTF-8.
            var csv = ExportRowCountsToCSV();
            var saveFileDialog = new SaveFileDialog();
            
            saveFileDialog.Filter = "Soubory CSV (*.csv)|*.csv";
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                using (StreamWriter file = new StreamWriter(saveFileDialog.FileName, false, Encoding.UTF8))
                {
                    file.Write(csv);
                }
            }
            saveFileDialog.Dispose();
        }

        #endregion

        #region Events Handler

        private void GroupsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowGroupClasses(GroupsListBox.SelectedIndex);
        }

        private void ExpandAllMenuItem_Click(object sender, EventArgs e)
        {
            // The owning ContextMenu decides which tree is affected: ErrorsContextMenu means the
            // error tree, and any other menu means the vectors tree.
            if (((MenuItem) sender).GetContextMenu() == ErrorsContextMenu)
            {
                ErrorsTree.ExpandAll();
            }
            else
            {
                VectorsTree.ExpandAll();
            }
        }

        private void CollapseAllMenuItem_Click(object sender, EventArgs e)
        {
            if (((MenuItem) sender).GetContextMenu() == ErrorsContextMenu)
            {
                ErrorsTree.CollapseAll();
            }
            else
            {
                VectorsTree.CollapseAll();
            }
        }

        private void SaveMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The save uses the form's protocol properties, so it writes what the trees were
                // built from. Any exception is reported through MainForm.ShowError.
                if (((MenuItem) sender).GetContextMenu() == ErrorsContextMenu)
                {
                    SaveProtocol(ErrorProtocol);
                }
                else
                {
                    SaveProtocol(FactoryProtocol);
                }
            }
            catch (Exception ex)
            {
                MainForm.ShowError(ex);
            }
        }

        private void GDBChildForm_Load(object sender, EventArgs e)
        {
            InitializeData();
            ShowGeodatabase();
        }

        private void GDBChildForm_Closed(object sender, EventArgs e)
        {
            // Releases the COM reference held for the workspace. The field is then cleared, and
            // later code that uses it will find null.
            ComReleaser.ReleaseCOMObject(_workspace);
            _workspace = null;
        }

        #endregion

        #region IGDBView

        public IWorkspace Workspace
        {
            get { return _workspace; }
            // Assigning a value runs the full refresh path: the caption is updated, group 0 is
            // redisplayed and WorkspaceChanged is raised.
            set
            {
                _workspace = value;
                OnWorkspaceChanged(new EventArgs());
            }
        }

        public ErrorProtocol ErrorProtocol
        {
            get { return _ErrorProtocol; }
        }

        public ResultProtocol FactoryProtocol
        {
            get { return _FactoryProtocol; }
        }

        #endregion

    }
}
