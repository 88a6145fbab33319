namespace DocumentCapture {
    partial class MainForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
                if (this.imageDatabase != null) {
                    this.imageDatabase.Dispose();
                }
                if (this.originalDataManager != null) {
                    this.originalDataManager.Dispose();
                    this.originalDataManager = null;
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.viewSplitContainer = new System.Windows.Forms.SplitContainer();
            this.mainPanel = new DoubleBufferedPanel();
            this.editToolStrip = new System.Windows.Forms.ToolStrip();
            this.zoomInToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.zoomOutToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.pageFitToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.pageFitToWidthToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.pageFitToHeightToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripViewRangeCombo = new System.Windows.Forms.ToolStripComboBox();
            this.horizontalThumbnailView = new HorizontalListView();
            this.thumbnailToolStrip = new System.Windows.Forms.ToolStrip();
            this.renameToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.pageDeleteToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.thumbnailModeButton = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.pageInfoToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.documentInfoToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.sendToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectScannerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startScanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.undoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.batchRenameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.editImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.trimmingToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.rotateToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.autoEnhanceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualRetouchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bWToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.sepiaToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.softFocusToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.redEyeCorrectionToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolbarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showScanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showEditToolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showActionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showImageToolbarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.actionSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusbarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.zoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomInToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomOutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.actualSizeZoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.pageFitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fitToImageWidthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fitToImageHeightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.applicationOptionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.versionInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.scanToolStrip = new System.Windows.Forms.ToolStrip();
            this.scn_StartLabel = new System.Windows.Forms.ToolStripLabel();
            this.scanLabel = new System.Windows.Forms.ToolStripLabel();
            this.scnBtnStart_Label = new System.Windows.Forms.ToolStripLabel();
            this.scanToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.scnEndLabel = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSpace1 = new System.Windows.Forms.ToolStripLabel();
            this.edit_StartLabel = new System.Windows.Forms.ToolStripLabel();
            this.editLabel = new System.Windows.Forms.ToolStripLabel();
            this.editBtnStart_Label = new System.Windows.Forms.ToolStripLabel();
            this.editToolStripButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.trimmingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rotationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoCorrectionToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.manualCorrectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bWToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sepiaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.softFocusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.redEyeCorrectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editEndLabel = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSpace2 = new System.Windows.Forms.ToolStripLabel();
            this.destinationStartLabel = new System.Windows.Forms.ToolStripLabel();
            this.destinationLabel = new System.Windows.Forms.ToolStripLabel();
            this.destinationBtnStartLabel = new System.Windows.Forms.ToolStripLabel();
            this.jobToolStripSeparator = new System.Windows.Forms.ToolStripLabel();
            this.actionToolEnd = new System.Windows.Forms.ToolStripLabel();
            this.thumbnailView1 = new ThumbnailView();
            this.viewSplitContainer.Panel1.SuspendLayout();
            this.viewSplitContainer.Panel2.SuspendLayout();
            this.viewSplitContainer.SuspendLayout();
            this.editToolStrip.SuspendLayout();
            this.thumbnailToolStrip.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.scanToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // viewSplitContainer
            // 
            resources.ApplyResources(this.viewSplitContainer, "viewSplitContainer");
            this.viewSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.viewSplitContainer.Name = "viewSplitContainer";
            this.viewSplitContainer.Panel1.Controls.Add(this.mainPanel);
            this.viewSplitContainer.Panel1.Controls.Add(this.editToolStrip);
            this.viewSplitContainer.Panel2.Controls.Add(this.horizontalThumbnailView);
            this.viewSplitContainer.Panel2.Controls.Add(this.thumbnailToolStrip);
            // 
            // mainPanel
            // 
            this.mainPanel.AllowDrop = true;
            resources.ApplyResources(this.mainPanel, "mainPanel");
            this.mainPanel.BackColor = System.Drawing.Color.Black;
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.WheelZoom += new System.Windows.Forms.MouseEventHandler(this.mainPanel_WheelZoom);
            this.mainPanel.SizeChanged += new System.EventHandler(this.mainPanel_SizeChanged);
            this.mainPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.mainPanel_DragDrop);
            this.mainPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.mainPanel_DragEnter);
            this.mainPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.mainPanel_Paint);
            this.mainPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mainPanel_MouseDown);
            this.mainPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mainPanel_MouseMove);
            this.mainPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mainPanel_MouseUp);
            // 
            // editToolStrip
            // 
            this.editToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.editToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zoomInToolStripButton,
            this.zoomOutToolStripButton,
            this.pageFitToolStripButton,
            this.pageFitToWidthToolStripButton,
            this.pageFitToHeightToolStripButton,
            this.toolStripViewRangeCombo});
            resources.ApplyResources(this.editToolStrip, "editToolStrip");
            this.editToolStrip.Name = "editToolStrip";
            // 
            // zoomInToolStripButton
            // 
            this.zoomInToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.zoomInToolStripButton, "zoomInToolStripButton");
            this.zoomInToolStripButton.Image = global::DocumentCapture.Properties.Resources.ZoomIn;
            this.zoomInToolStripButton.Name = "zoomInToolStripButton";
            this.zoomInToolStripButton.Click += new System.EventHandler(this.zoomInToolStripButton_Click);
            // 
            // zoomOutToolStripButton
            // 
            this.zoomOutToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.zoomOutToolStripButton, "zoomOutToolStripButton");
            this.zoomOutToolStripButton.Image = global::DocumentCapture.Properties.Resources.ZoomOut;
            this.zoomOutToolStripButton.Name = "zoomOutToolStripButton";
            this.zoomOutToolStripButton.Click += new System.EventHandler(this.zoomOutToolStripButton_Click);
            // 
            // pageFitToolStripButton
            // 
            this.pageFitToolStripButton.Checked = true;
            this.pageFitToolStripButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.pageFitToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.pageFitToolStripButton, "pageFitToolStripButton");
            this.pageFitToolStripButton.Image = global::DocumentCapture.Properties.Resources.Page_Fit;
            this.pageFitToolStripButton.Name = "pageFitToolStripButton";
            this.pageFitToolStripButton.Click += new System.EventHandler(this.pageFitToolStripButton_Click);
            // 
            // pageFitToWidthToolStripButton
            // 
            this.pageFitToWidthToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.pageFitToWidthToolStripButton, "pageFitToWidthToolStripButton");
            this.pageFitToWidthToolStripButton.Image = global::DocumentCapture.Properties.Resources.Width_Fit;
            this.pageFitToWidthToolStripButton.Name = "pageFitToWidthToolStripButton";
            this.pageFitToWidthToolStripButton.Click += new System.EventHandler(this.pageFitToWidthToolStripButton_Click);
            // 
            // pageFitToHeightToolStripButton
            // 
            this.pageFitToHeightToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.pageFitToHeightToolStripButton, "pageFitToHeightToolStripButton");
            this.pageFitToHeightToolStripButton.Image = global::DocumentCapture.Properties.Resources.Height_Fit;
            this.pageFitToHeightToolStripButton.Name = "pageFitToHeightToolStripButton";
            this.pageFitToHeightToolStripButton.Click += new System.EventHandler(this.pageFitToHeightToolStripButton_Click);
            // 
            // toolStripViewRangeCombo
            // 
            resources.ApplyResources(this.toolStripViewRangeCombo, "toolStripViewRangeCombo");
            this.toolStripViewRangeCombo.Items.AddRange(new object[] {
            resources.GetString("toolStripViewRangeCombo.Items"),
            resources.GetString("toolStripViewRangeCombo.Items1"),
            resources.GetString("toolStripViewRangeCombo.Items2"),
            resources.GetString("toolStripViewRangeCombo.Items3"),
            resources.GetString("toolStripViewRangeCombo.Items4"),
            resources.GetString("toolStripViewRangeCombo.Items5"),
            resources.GetString("toolStripViewRangeCombo.Items6"),
            resources.GetString("toolStripViewRangeCombo.Items7"),
            resources.GetString("toolStripViewRangeCombo.Items8")});
            this.toolStripViewRangeCombo.Name = "toolStripViewRangeCombo";
            this.toolStripViewRangeCombo.SelectedIndexChanged += new System.EventHandler(this.toolStripViewRangeCombo_SelectedIndexChanged);
            this.toolStripViewRangeCombo.TextUpdate += new System.EventHandler(this.toolStripViewRangeCombo_TextUpdate);
            this.toolStripViewRangeCombo.Click += new System.EventHandler(this.toolStripViewRangeCombo_Click);
            // 
            // horizontalThumbnailView
            // 
            this.horizontalThumbnailView.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.horizontalThumbnailView, "horizontalThumbnailView");
            this.horizontalThumbnailView.Name = "horizontalThumbnailView";
            this.horizontalThumbnailView.SelectedIndexChanged += new System.EventHandler(this.horizontalThumbnailView_SelectedIndexChanged);
            this.horizontalThumbnailView.DeleteSelectedItems += new System.EventHandler(this.thumbnailView1_DeleteSelectedItems);
            this.horizontalThumbnailView.RenameSelectedItem += new System.EventHandler(this.thumbnailView1_RenameSelectedItem);
            // 
            // thumbnailToolStrip
            // 
            resources.ApplyResources(this.thumbnailToolStrip, "thumbnailToolStrip");
            this.thumbnailToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.thumbnailToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameToolStripButton,
            this.pageDeleteToolStripButton,
            this.thumbnailModeButton});
            this.thumbnailToolStrip.Name = "thumbnailToolStrip";
            // 
            // renameToolStripButton
            // 
            resources.ApplyResources(this.renameToolStripButton, "renameToolStripButton");
            this.renameToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.renameToolStripButton.Name = "renameToolStripButton";
            this.renameToolStripButton.Click += new System.EventHandler(this.renameToolStripButton_Click);
            // 
            // pageDeleteToolStripButton
            // 
            resources.ApplyResources(this.pageDeleteToolStripButton, "pageDeleteToolStripButton");
            this.pageDeleteToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pageDeleteToolStripButton.Name = "pageDeleteToolStripButton";
            this.pageDeleteToolStripButton.Click += new System.EventHandler(this.pageDeleteToolStripButton_Click);
            // 
            // thumbnailModeButton
            // 
            this.thumbnailModeButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            resources.ApplyResources(this.thumbnailModeButton, "thumbnailModeButton");
            this.thumbnailModeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.thumbnailModeButton.Name = "thumbnailModeButton";
            this.thumbnailModeButton.Click += new System.EventHandler(this.thumbnailModeButton_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1,
            this.pageInfoToolStripStatusLabel,
            this.documentInfoToolStripStatusLabel});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            this.toolStripStatusLabel1.Spring = true;
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            resources.ApplyResources(this.toolStripProgressBar1, "toolStripProgressBar1");
            // 
            // pageInfoToolStripStatusLabel
            // 
            this.pageInfoToolStripStatusLabel.Name = "pageInfoToolStripStatusLabel";
            resources.ApplyResources(this.pageInfoToolStripStatusLabel, "pageInfoToolStripStatusLabel");
            // 
            // documentInfoToolStripStatusLabel
            // 
            this.documentInfoToolStripStatusLabel.Name = "documentInfoToolStripStatusLabel";
            resources.ApplyResources(this.documentInfoToolStripStatusLabel, "documentInfoToolStripStatusLabel");
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.scanToolStripMenuItem,
            this.editToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.optionToolStripMenuItem,
            this.helpToolStripMenuItem});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripSeparator1,
            this.sendToolStripMenuItem,
            this.toolStripSeparator2,
            this.closeToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // openToolStripMenuItem
            // 
            resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            resources.ApplyResources(this.saveAsToolStripMenuItem, "saveAsToolStripMenuItem");
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // sendToolStripMenuItem
            // 
            this.sendToolStripMenuItem.Name = "sendToolStripMenuItem";
            resources.ApplyResources(this.sendToolStripMenuItem, "sendToolStripMenuItem");
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            resources.ApplyResources(this.closeToolStripMenuItem, "closeToolStripMenuItem");
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // scanToolStripMenuItem
            // 
            this.scanToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectScannerToolStripMenuItem,
            this.startScanToolStripMenuItem});
            this.scanToolStripMenuItem.Name = "scanToolStripMenuItem";
            resources.ApplyResources(this.scanToolStripMenuItem, "scanToolStripMenuItem");
            this.scanToolStripMenuItem.DropDownOpening += new System.EventHandler(this.scanToolStripMenuItem_DropDownOpening);
            // 
            // selectScannerToolStripMenuItem
            // 
            this.selectScannerToolStripMenuItem.Name = "selectScannerToolStripMenuItem";
            resources.ApplyResources(this.selectScannerToolStripMenuItem, "selectScannerToolStripMenuItem");
            this.selectScannerToolStripMenuItem.Click += new System.EventHandler(this.selectScannerToolStripMenuItem_Click);
            // 
            // startScanToolStripMenuItem
            // 
            resources.ApplyResources(this.startScanToolStripMenuItem, "startScanToolStripMenuItem");
            this.startScanToolStripMenuItem.Name = "startScanToolStripMenuItem";
            this.startScanToolStripMenuItem.Click += new System.EventHandler(this.startScanToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.undoToolStripMenuItem,
            this.toolStripSeparator7,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.toolStripMenuItem5,
            this.renameToolStripMenuItem,
            this.batchRenameToolStripMenuItem,
            this.toolStripSeparator4,
            this.editImageToolStripMenuItem,
            this.selectAllToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
            this.editToolStripMenuItem.DropDownOpening += new System.EventHandler(this.editToolStripMenuItem_DropDownOpening);
            // 
            // undoToolStripMenuItem
            // 
            resources.ApplyResources(this.undoToolStripMenuItem, "undoToolStripMenuItem");
            this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            this.undoToolStripMenuItem.Click += new System.EventHandler(this.undoToolStripMenuItem_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
            // 
            // copyToolStripMenuItem
            // 
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            resources.ApplyResources(this.pasteToolStripMenuItem, "pasteToolStripMenuItem");
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
            // 
            // renameToolStripMenuItem
            // 
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            resources.ApplyResources(this.renameToolStripMenuItem, "renameToolStripMenuItem");
            this.renameToolStripMenuItem.Click += new System.EventHandler(this.renameToolStripMenuItem_Click);
            // 
            // batchRenameToolStripMenuItem
            // 
            this.batchRenameToolStripMenuItem.Name = "batchRenameToolStripMenuItem";
            resources.ApplyResources(this.batchRenameToolStripMenuItem, "batchRenameToolStripMenuItem");
            this.batchRenameToolStripMenuItem.Click += new System.EventHandler(this.batchRenameToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // editImageToolStripMenuItem
            // 
            this.editImageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.trimmingToolStripMenuItem1,
            this.rotateToolStripMenuItem1,
            this.autoEnhanceToolStripMenuItem,
            this.manualRetouchToolStripMenuItem,
            this.bWToolStripMenuItem1,
            this.sepiaToolStripMenuItem1,
            this.softFocusToolStripMenuItem1,
            this.redEyeCorrectionToolStripMenuItem1});
            this.editImageToolStripMenuItem.Name = "editImageToolStripMenuItem";
            resources.ApplyResources(this.editImageToolStripMenuItem, "editImageToolStripMenuItem");
            this.editImageToolStripMenuItem.DropDownOpening += new System.EventHandler(this.editImageToolStripMenuItem_DropDownOpening);
            // 
            // trimmingToolStripMenuItem1
            // 
            this.trimmingToolStripMenuItem1.Name = "trimmingToolStripMenuItem1";
            resources.ApplyResources(this.trimmingToolStripMenuItem1, "trimmingToolStripMenuItem1");
            this.trimmingToolStripMenuItem1.Click += new System.EventHandler(this.trimmingToolStripMenuItem_Click);
            // 
            // rotateToolStripMenuItem1
            // 
            this.rotateToolStripMenuItem1.Name = "rotateToolStripMenuItem1";
            resources.ApplyResources(this.rotateToolStripMenuItem1, "rotateToolStripMenuItem1");
            this.rotateToolStripMenuItem1.Click += new System.EventHandler(this.rotationToolStripMenuItem_Click);
            // 
            // autoEnhanceToolStripMenuItem
            // 
            this.autoEnhanceToolStripMenuItem.Name = "autoEnhanceToolStripMenuItem";
            resources.ApplyResources(this.autoEnhanceToolStripMenuItem, "autoEnhanceToolStripMenuItem");
            this.autoEnhanceToolStripMenuItem.Click += new System.EventHandler(this.autoCorrectionToolStripMenuItem1_Click);
            // 
            // manualRetouchToolStripMenuItem
            // 
            this.manualRetouchToolStripMenuItem.Name = "manualRetouchToolStripMenuItem";
            resources.ApplyResources(this.manualRetouchToolStripMenuItem, "manualRetouchToolStripMenuItem");
            this.manualRetouchToolStripMenuItem.Click += new System.EventHandler(this.manualCorrectionToolStripMenuItem_Click);
            // 
            // bWToolStripMenuItem1
            // 
            this.bWToolStripMenuItem1.Name = "bWToolStripMenuItem1";
            resources.ApplyResources(this.bWToolStripMenuItem1, "bWToolStripMenuItem1");
            this.bWToolStripMenuItem1.Click += new System.EventHandler(this.bWToolStripMenuItem_Click);
            // 
            // sepiaToolStripMenuItem1
            // 
            this.sepiaToolStripMenuItem1.Name = "sepiaToolStripMenuItem1";
            resources.ApplyResources(this.sepiaToolStripMenuItem1, "sepiaToolStripMenuItem1");
            this.sepiaToolStripMenuItem1.Click += new System.EventHandler(this.sepiaToolStripMenuItem_Click);
            // 
            // softFocusToolStripMenuItem1
            // 
            this.softFocusToolStripMenuItem1.Name = "softFocusToolStripMenuItem1";
            resources.ApplyResources(this.softFocusToolStripMenuItem1, "softFocusToolStripMenuItem1");
            this.softFocusToolStripMenuItem1.Click += new System.EventHandler(this.softFocusToolStripMenuItem_Click);
            // 
            // redEyeCorrectionToolStripMenuItem1
            // 
            this.redEyeCorrectionToolStripMenuItem1.Name = "redEyeCorrectionToolStripMenuItem1";
            resources.ApplyResources(this.redEyeCorrectionToolStripMenuItem1, "redEyeCorrectionToolStripMenuItem1");
            this.redEyeCorrectionToolStripMenuItem1.Click += new System.EventHandler(this.redEyeCorrectionToolStripMenuItem_Click);
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            resources.ApplyResources(this.selectAllToolStripMenuItem, "selectAllToolStripMenuItem");
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolbarToolStripMenuItem,
            this.statusbarToolStripMenuItem,
            this.toolStripMenuItem2,
            this.zoomToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            resources.ApplyResources(this.viewToolStripMenuItem, "viewToolStripMenuItem");
            // 
            // toolbarToolStripMenuItem
            // 
            this.toolbarToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showScanToolStripMenuItem,
            this.showEditToolMenuItem,
            this.showActionToolStripMenuItem,
            this.showImageToolbarToolStripMenuItem,
            this.toolStripSeparator6,
            this.actionSettingsToolStripMenuItem});
            this.toolbarToolStripMenuItem.Name = "toolbarToolStripMenuItem";
            resources.ApplyResources(this.toolbarToolStripMenuItem, "toolbarToolStripMenuItem");
            // 
            // showScanToolStripMenuItem
            // 
            this.showScanToolStripMenuItem.Checked = true;
            this.showScanToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showScanToolStripMenuItem.Name = "showScanToolStripMenuItem";
            resources.ApplyResources(this.showScanToolStripMenuItem, "showScanToolStripMenuItem");
            this.showScanToolStripMenuItem.Click += new System.EventHandler(this.showScanToolStripMenuItem_Click);
            // 
            // showEditToolMenuItem
            // 
            this.showEditToolMenuItem.Checked = true;
            this.showEditToolMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showEditToolMenuItem.Name = "showEditToolMenuItem";
            resources.ApplyResources(this.showEditToolMenuItem, "showEditToolMenuItem");
            this.showEditToolMenuItem.Click += new System.EventHandler(this.showEditToolMenuItem_Click);
            // 
            // showActionToolStripMenuItem
            // 
            this.showActionToolStripMenuItem.Checked = true;
            this.showActionToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showActionToolStripMenuItem.Name = "showActionToolStripMenuItem";
            resources.ApplyResources(this.showActionToolStripMenuItem, "showActionToolStripMenuItem");
            this.showActionToolStripMenuItem.Click += new System.EventHandler(this.showActionToolStripMenuItem_Click);
            // 
            // showImageToolbarToolStripMenuItem
            // 
            this.showImageToolbarToolStripMenuItem.Checked = true;
            this.showImageToolbarToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showImageToolbarToolStripMenuItem.Name = "showImageToolbarToolStripMenuItem";
            resources.ApplyResources(this.showImageToolbarToolStripMenuItem, "showImageToolbarToolStripMenuItem");
            this.showImageToolbarToolStripMenuItem.Click += new System.EventHandler(this.showImageToolbarToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // actionSettingsToolStripMenuItem
            // 
            this.actionSettingsToolStripMenuItem.Name = "actionSettingsToolStripMenuItem";
            resources.ApplyResources(this.actionSettingsToolStripMenuItem, "actionSettingsToolStripMenuItem");
            this.actionSettingsToolStripMenuItem.Click += new System.EventHandler(this.actionSettingsToolStripMenuItem_Click);
            // 
            // statusbarToolStripMenuItem
            // 
            this.statusbarToolStripMenuItem.Checked = true;
            this.statusbarToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.statusbarToolStripMenuItem.Name = "statusbarToolStripMenuItem";
            resources.ApplyResources(this.statusbarToolStripMenuItem, "statusbarToolStripMenuItem");
            this.statusbarToolStripMenuItem.Click += new System.EventHandler(this.statusbarToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // zoomToolStripMenuItem
            // 
            this.zoomToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zoomInToolStripMenuItem,
            this.zoomOutToolStripMenuItem,
            this.actualSizeZoomToolStripMenuItem,
            this.toolStripMenuItem3,
            this.pageFitToolStripMenuItem,
            this.fitToImageWidthToolStripMenuItem,
            this.fitToImageHeightToolStripMenuItem});
            this.zoomToolStripMenuItem.Name = "zoomToolStripMenuItem";
            resources.ApplyResources(this.zoomToolStripMenuItem, "zoomToolStripMenuItem");
            // 
            // zoomInToolStripMenuItem
            // 
            this.zoomInToolStripMenuItem.Image = global::DocumentCapture.Properties.Resources.ZoomIn;
            this.zoomInToolStripMenuItem.Name = "zoomInToolStripMenuItem";
            resources.ApplyResources(this.zoomInToolStripMenuItem, "zoomInToolStripMenuItem");
            this.zoomInToolStripMenuItem.Click += new System.EventHandler(this.zoomInToolStripButton_Click);
            // 
            // zoomOutToolStripMenuItem
            // 
            this.zoomOutToolStripMenuItem.Image = global::DocumentCapture.Properties.Resources.ZoomOut;
            this.zoomOutToolStripMenuItem.Name = "zoomOutToolStripMenuItem";
            resources.ApplyResources(this.zoomOutToolStripMenuItem, "zoomOutToolStripMenuItem");
            this.zoomOutToolStripMenuItem.Click += new System.EventHandler(this.zoomOutToolStripButton_Click);
            // 
            // actualSizeZoomToolStripMenuItem
            // 
            this.actualSizeZoomToolStripMenuItem.Name = "actualSizeZoomToolStripMenuItem";
            resources.ApplyResources(this.actualSizeZoomToolStripMenuItem, "actualSizeZoomToolStripMenuItem");
            this.actualSizeZoomToolStripMenuItem.Click += new System.EventHandler(this.actualSizeZoomToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            // 
            // pageFitToolStripMenuItem
            // 
            this.pageFitToolStripMenuItem.Checked = true;
            this.pageFitToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.pageFitToolStripMenuItem.Image = global::DocumentCapture.Properties.Resources.Page_Fit;
            this.pageFitToolStripMenuItem.Name = "pageFitToolStripMenuItem";
            resources.ApplyResources(this.pageFitToolStripMenuItem, "pageFitToolStripMenuItem");
            this.pageFitToolStripMenuItem.Click += new System.EventHandler(this.pageFitToolStripMenuItem_Click);
            // 
            // fitToImageWidthToolStripMenuItem
            // 
            this.fitToImageWidthToolStripMenuItem.Image = global::DocumentCapture.Properties.Resources.Width_Fit;
            this.fitToImageWidthToolStripMenuItem.Name = "fitToImageWidthToolStripMenuItem";
            resources.ApplyResources(this.fitToImageWidthToolStripMenuItem, "fitToImageWidthToolStripMenuItem");
            this.fitToImageWidthToolStripMenuItem.Click += new System.EventHandler(this.fitToImageWidthToolStripMenuItem_Click);
            // 
            // fitToImageHeightToolStripMenuItem
            // 
            this.fitToImageHeightToolStripMenuItem.Image = global::DocumentCapture.Properties.Resources.Height_Fit;
            this.fitToImageHeightToolStripMenuItem.Name = "fitToImageHeightToolStripMenuItem";
            resources.ApplyResources(this.fitToImageHeightToolStripMenuItem, "fitToImageHeightToolStripMenuItem");
            this.fitToImageHeightToolStripMenuItem.Click += new System.EventHandler(this.fitToImageHeightToolStripMenuItem_Click);
            // 
            // optionToolStripMenuItem
            // 
            this.optionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.applicationOptionToolStripMenuItem});
            this.optionToolStripMenuItem.Name = "optionToolStripMenuItem";
            resources.ApplyResources(this.optionToolStripMenuItem, "optionToolStripMenuItem");
            // 
            // applicationOptionToolStripMenuItem
            // 
            this.applicationOptionToolStripMenuItem.Name = "applicationOptionToolStripMenuItem";
            resources.ApplyResources(this.applicationOptionToolStripMenuItem, "applicationOptionToolStripMenuItem");
            this.applicationOptionToolStripMenuItem.Click += new System.EventHandler(this.applicationOptionToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem1,
            this.versionInformationToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // helpToolStripMenuItem1
            // 
            resources.ApplyResources(this.helpToolStripMenuItem1, "helpToolStripMenuItem1");
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripMenuItem1_Click);
            // 
            // versionInformationToolStripMenuItem
            // 
            this.versionInformationToolStripMenuItem.Name = "versionInformationToolStripMenuItem";
            resources.ApplyResources(this.versionInformationToolStripMenuItem, "versionInformationToolStripMenuItem");
            this.versionInformationToolStripMenuItem.Click += new System.EventHandler(this.versionInformationToolStripMenuItem_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 10000;
            this.toolTip1.BackColor = System.Drawing.Color.White;
            this.toolTip1.ForeColor = System.Drawing.Color.Black;
            this.toolTip1.InitialDelay = 1000;
            this.toolTip1.IsBalloon = true;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ShowAlways = true;
            // 
            // scanToolStrip
            // 
            resources.ApplyResources(this.scanToolStrip, "scanToolStrip");
            this.scanToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.scanToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.scn_StartLabel,
            this.scanLabel,
            this.scnBtnStart_Label,
            this.scanToolStripButton,
            this.scnEndLabel,
            this.toolStripSpace1,
            this.edit_StartLabel,
            this.editLabel,
            this.editBtnStart_Label,
            this.editToolStripButton,
            this.editEndLabel,
            this.toolStripSpace2,
            this.destinationStartLabel,
            this.destinationLabel,
            this.destinationBtnStartLabel,
            this.jobToolStripSeparator,
            this.actionToolEnd});
            this.scanToolStrip.Name = "scanToolStrip";
            this.scanToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            // 
            // scn_StartLabel
            // 
            this.scn_StartLabel.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_a;
            resources.ApplyResources(this.scn_StartLabel, "scn_StartLabel");
            this.scn_StartLabel.Name = "scn_StartLabel";
            this.scn_StartLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // scanLabel
            // 
            this.scanLabel.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_b;
            resources.ApplyResources(this.scanLabel, "scanLabel");
            this.scanLabel.Name = "scanLabel";
            this.scanLabel.Padding = new System.Windows.Forms.Padding(2, 0, 8, 0);
            // 
            // scnBtnStart_Label
            // 
            this.scnBtnStart_Label.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_c;
            resources.ApplyResources(this.scnBtnStart_Label, "scnBtnStart_Label");
            this.scnBtnStart_Label.Name = "scnBtnStart_Label";
            this.scnBtnStart_Label.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // scanToolStripButton
            // 
            this.scanToolStripButton.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_d;
            resources.ApplyResources(this.scanToolStripButton, "scanToolStripButton");
            this.scanToolStripButton.Name = "scanToolStripButton";
            this.scanToolStripButton.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.scanToolStripButton.Click += new System.EventHandler(this.scanToolStripButton_Click);
            // 
            // scnEndLabel
            // 
            this.scnEndLabel.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_a;
            resources.ApplyResources(this.scnEndLabel, "scnEndLabel");
            this.scnEndLabel.Name = "scnEndLabel";
            this.scnEndLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // toolStripSpace1
            // 
            this.toolStripSpace1.Name = "toolStripSpace1";
            this.toolStripSpace1.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            resources.ApplyResources(this.toolStripSpace1, "toolStripSpace1");
            // 
            // edit_StartLabel
            // 
            this.edit_StartLabel.BackColor = System.Drawing.SystemColors.Control;
            this.edit_StartLabel.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_a;
            resources.ApplyResources(this.edit_StartLabel, "edit_StartLabel");
            this.edit_StartLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.edit_StartLabel.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.edit_StartLabel.Name = "edit_StartLabel";
            this.edit_StartLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // editLabel
            // 
            this.editLabel.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_b;
            resources.ApplyResources(this.editLabel, "editLabel");
            this.editLabel.Name = "editLabel";
            this.editLabel.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            // 
            // editBtnStart_Label
            // 
            this.editBtnStart_Label.BackColor = System.Drawing.SystemColors.Control;
            this.editBtnStart_Label.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_c;
            resources.ApplyResources(this.editBtnStart_Label, "editBtnStart_Label");
            this.editBtnStart_Label.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.editBtnStart_Label.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.editBtnStart_Label.Name = "editBtnStart_Label";
            this.editBtnStart_Label.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // editToolStripButton
            // 
            this.editToolStripButton.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_d;
            resources.ApplyResources(this.editToolStripButton, "editToolStripButton");
            this.editToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.editToolStripButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.trimmingToolStripMenuItem,
            this.rotationToolStripMenuItem,
            this.autoCorrectionToolStripMenuItem1,
            this.manualCorrectionToolStripMenuItem,
            this.bWToolStripMenuItem,
            this.sepiaToolStripMenuItem,
            this.softFocusToolStripMenuItem,
            this.redEyeCorrectionToolStripMenuItem});
            this.editToolStripButton.Name = "editToolStripButton";
            this.editToolStripButton.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.editToolStripButton.DropDownOpening += new System.EventHandler(this.editToolStripButton_DropDownOpening);
            this.editToolStripButton.Click += new System.EventHandler(this.editToolStripButton_Click);
            // 
            // trimmingToolStripMenuItem
            // 
            this.trimmingToolStripMenuItem.Name = "trimmingToolStripMenuItem";
            resources.ApplyResources(this.trimmingToolStripMenuItem, "trimmingToolStripMenuItem");
            this.trimmingToolStripMenuItem.Click += new System.EventHandler(this.trimmingToolStripMenuItem_Click);
            // 
            // rotationToolStripMenuItem
            // 
            this.rotationToolStripMenuItem.Name = "rotationToolStripMenuItem";
            resources.ApplyResources(this.rotationToolStripMenuItem, "rotationToolStripMenuItem");
            this.rotationToolStripMenuItem.Click += new System.EventHandler(this.rotationToolStripMenuItem_Click);
            // 
            // autoCorrectionToolStripMenuItem1
            // 
            this.autoCorrectionToolStripMenuItem1.Name = "autoCorrectionToolStripMenuItem1";
            resources.ApplyResources(this.autoCorrectionToolStripMenuItem1, "autoCorrectionToolStripMenuItem1");
            this.autoCorrectionToolStripMenuItem1.Click += new System.EventHandler(this.autoCorrectionToolStripMenuItem1_Click);
            // 
            // manualCorrectionToolStripMenuItem
            // 
            this.manualCorrectionToolStripMenuItem.Name = "manualCorrectionToolStripMenuItem";
            resources.ApplyResources(this.manualCorrectionToolStripMenuItem, "manualCorrectionToolStripMenuItem");
            this.manualCorrectionToolStripMenuItem.Click += new System.EventHandler(this.manualCorrectionToolStripMenuItem_Click);
            // 
            // bWToolStripMenuItem
            // 
            this.bWToolStripMenuItem.Name = "bWToolStripMenuItem";
            resources.ApplyResources(this.bWToolStripMenuItem, "bWToolStripMenuItem");
            this.bWToolStripMenuItem.Click += new System.EventHandler(this.bWToolStripMenuItem_Click);
            // 
            // sepiaToolStripMenuItem
            // 
            this.sepiaToolStripMenuItem.Name = "sepiaToolStripMenuItem";
            resources.ApplyResources(this.sepiaToolStripMenuItem, "sepiaToolStripMenuItem");
            this.sepiaToolStripMenuItem.Click += new System.EventHandler(this.sepiaToolStripMenuItem_Click);
            // 
            // softFocusToolStripMenuItem
            // 
            this.softFocusToolStripMenuItem.Name = "softFocusToolStripMenuItem";
            resources.ApplyResources(this.softFocusToolStripMenuItem, "softFocusToolStripMenuItem");
            this.softFocusToolStripMenuItem.Click += new System.EventHandler(this.softFocusToolStripMenuItem_Click);
            // 
            // redEyeCorrectionToolStripMenuItem
            // 
            this.redEyeCorrectionToolStripMenuItem.Name = "redEyeCorrectionToolStripMenuItem";
            resources.ApplyResources(this.redEyeCorrectionToolStripMenuItem, "redEyeCorrectionToolStripMenuItem");
            this.redEyeCorrectionToolStripMenuItem.Click += new System.EventHandler(this.redEyeCorrectionToolStripMenuItem_Click);
            // 
            // editEndLabel
            // 
            this.editEndLabel.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_a;
            resources.ApplyResources(this.editEndLabel, "editEndLabel");
            this.editEndLabel.Name = "editEndLabel";
            this.editEndLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // toolStripSpace2
            // 
            this.toolStripSpace2.Name = "toolStripSpace2";
            this.toolStripSpace2.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            resources.ApplyResources(this.toolStripSpace2, "toolStripSpace2");
            // 
            // destinationStartLabel
            // 
            this.destinationStartLabel.BackColor = System.Drawing.SystemColors.Control;
            this.destinationStartLabel.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_a;
            resources.ApplyResources(this.destinationStartLabel, "destinationStartLabel");
            this.destinationStartLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.destinationStartLabel.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.destinationStartLabel.Name = "destinationStartLabel";
            this.destinationStartLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // destinationLabel
            // 
            this.destinationLabel.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_b;
            resources.ApplyResources(this.destinationLabel, "destinationLabel");
            this.destinationLabel.Name = "destinationLabel";
            this.destinationLabel.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            // 
            // destinationBtnStartLabel
            // 
            this.destinationBtnStartLabel.BackColor = System.Drawing.SystemColors.Control;
            this.destinationBtnStartLabel.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_c;
            resources.ApplyResources(this.destinationBtnStartLabel, "destinationBtnStartLabel");
            this.destinationBtnStartLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.destinationBtnStartLabel.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.destinationBtnStartLabel.Name = "destinationBtnStartLabel";
            this.destinationBtnStartLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // jobToolStripSeparator
            // 
            this.jobToolStripSeparator.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_d;
            resources.ApplyResources(this.jobToolStripSeparator, "jobToolStripSeparator");
            this.jobToolStripSeparator.Name = "jobToolStripSeparator";
            this.jobToolStripSeparator.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            // 
            // actionToolEnd
            // 
            this.actionToolEnd.BackgroundImage = global::DocumentCapture.Properties.Resources.btn_a;
            resources.ApplyResources(this.actionToolEnd, "actionToolEnd");
            this.actionToolEnd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.actionToolEnd.Name = "actionToolEnd";
            this.actionToolEnd.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // thumbnailView1
            // 
            this.thumbnailView1.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.thumbnailView1, "thumbnailView1");
            this.thumbnailView1.Name = "thumbnailView1";
            this.thumbnailView1.ItemSelectionChanged += new System.EventHandler(this.thumbnailView1_ItemSelectionChanged);
            this.thumbnailView1.HideThumbnail += new System.EventHandler(this.thumbnailView1_HideThumbnail);
            this.thumbnailView1.DeleteSelectedItems += new System.EventHandler(this.thumbnailView1_DeleteSelectedItems);
            this.thumbnailView1.RenameSelectedItem += new System.EventHandler(this.thumbnailView1_RenameSelectedItem);
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.viewSplitContainer);
            this.Controls.Add(this.thumbnailView1);
            this.Controls.Add(this.scanToolStrip);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.viewSplitContainer.Panel1.ResumeLayout(false);
            this.viewSplitContainer.Panel1.PerformLayout();
            this.viewSplitContainer.Panel2.ResumeLayout(false);
            this.viewSplitContainer.ResumeLayout(false);
            this.editToolStrip.ResumeLayout(false);
            this.editToolStrip.PerformLayout();
            this.thumbnailToolStrip.ResumeLayout(false);
            this.thumbnailToolStrip.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.scanToolStrip.ResumeLayout(false);
            this.scanToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sendToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem selectScannerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem startScanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem undoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolbarToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showScanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showImageToolbarToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem statusbarToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomInToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomOutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem actualSizeZoomToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fitToImageWidthToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fitToImageHeightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem versionInformationToolStripMenuItem;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.ToolStripMenuItem pageFitToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripMenuItem showActionToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel documentInfoToolStripStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel pageInfoToolStripStatusLabel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem actionSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem applicationOptionToolStripMenuItem;
        private System.Windows.Forms.ToolStripLabel scn_StartLabel;
        private System.Windows.Forms.ToolStripLabel scanLabel;
        private System.Windows.Forms.ToolStripLabel scnBtnStart_Label;
        private System.Windows.Forms.ToolStripButton scanToolStripButton;
        private System.Windows.Forms.ToolStripLabel scnEndLabel;
        private System.Windows.Forms.ToolStripLabel toolStripSpace1;
        private System.Windows.Forms.ToolStripLabel edit_StartLabel;
        private System.Windows.Forms.ToolStripLabel editLabel;
        private System.Windows.Forms.ToolStripLabel editBtnStart_Label;
        private System.Windows.Forms.ToolStripLabel editEndLabel;
        private System.Windows.Forms.ToolStripLabel toolStripSpace2;
        private System.Windows.Forms.ToolStripLabel destinationStartLabel;
        private System.Windows.Forms.ToolStripLabel destinationLabel;
        private System.Windows.Forms.ToolStripLabel destinationBtnStartLabel;
        private System.Windows.Forms.ToolStripLabel jobToolStripSeparator;
        private System.Windows.Forms.ToolStripLabel actionToolEnd;
        private System.Windows.Forms.ToolStrip scanToolStrip;
        private System.Windows.Forms.ToolStripDropDownButton editToolStripButton;
        private System.Windows.Forms.ToolStripMenuItem sepiaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bWToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem softFocusToolStripMenuItem;
        private System.Windows.Forms.SplitContainer viewSplitContainer;
        private DoubleBufferedPanel mainPanel;
        private System.Windows.Forms.ToolStrip editToolStrip;
        private System.Windows.Forms.ToolStripButton zoomInToolStripButton;
        private System.Windows.Forms.ToolStripButton zoomOutToolStripButton;
        private System.Windows.Forms.ToolStripButton pageFitToolStripButton;
        private System.Windows.Forms.ToolStripButton pageFitToWidthToolStripButton;
        private System.Windows.Forms.ToolStripButton pageFitToHeightToolStripButton;
        private System.Windows.Forms.ToolStripComboBox toolStripViewRangeCombo;
        private System.Windows.Forms.ToolStrip thumbnailToolStrip;
        private System.Windows.Forms.ToolStripButton pageDeleteToolStripButton;
        private System.Windows.Forms.ToolStripMenuItem redEyeCorrectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton thumbnailModeButton;
        private ThumbnailView thumbnailView1;
        private System.Windows.Forms.ToolStripMenuItem trimmingToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton renameToolStripButton;
        private System.Windows.Forms.ToolStripMenuItem autoCorrectionToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem rotationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem manualCorrectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editImageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem trimmingToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem autoEnhanceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rotateToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem redEyeCorrectionToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem renameToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem batchRenameToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem showEditToolMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem manualRetouchToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bWToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem sepiaToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem softFocusToolStripMenuItem1;
        private HorizontalListView horizontalThumbnailView;
    }
}
