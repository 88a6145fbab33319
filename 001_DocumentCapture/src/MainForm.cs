/*
 * Runs the main window of a document capture program. The window keeps the loaded pages in one
 * ImageDatabase. It shows them either as a single-page preview with a horizontal thumbnail strip
 * or as a full thumbnail grid, and it routes scans, file loads, image effects and output actions
 * through that store. File and scan loads run on backgroundWorker1: StartWorker passes a
 * FileLoadParam to an ImageLoader, and RunWorkerCompleted rebuilds the thumbnails, restores a
 * selection and refreshes the toolbars. Output goes through the DoAction overloads, which save
 * every page with DoSaveWithDefault, often into a temporary folder, and then pass the saved files
 * to an IAction under a progress dialog. Shared state includes isDirty, the zoom fields,
 * lockViewUpdate and the busy flag that BusyLock sets. The constructor must select a device and
 * load the actions before InitializeUIStatus, because the toolbar visibility code walks the action
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Mivolix.Action;
using Mivolix.Imaging;
using Mivolix.Imaging.IO;
using Mivolix.Imaging.Filter;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;
using Mivolix.Action.Tools;
using Mivolix.DocumentCapture;
using DocumentCaptureCore;


namespace DocumentCapture {
    public partial class MainForm : Form, ICanvasInfo, IRecognitionResultWindow, IImageDatabaseAccessor, IImageNameProvider {
        const int SmallImageSize = 84;
        const int ThumbnailItemSize = 100;

        /// <summary>
        /// Filter string for the open dialog, written as label and pattern pairs split by '|'. The
        /// first pair lists every supported extension, and each later pair lists one format.
        /// Dragged files are checked against the separate list in IsSupported, so adding a format
        /// here does not make it droppable.
        /// </summary>
        readonly string FileFilter = Properties.Resources.String_AllSupportedFile +
                "|*.jpg;*.bmp;*.tiff;*tif;*.jpe;*.jpeg;*.png;" +
 "|JPEG|*.jpg;*.jpe;*.jpeg|BITMAP|*.bmp;|TIFF|*.tiff;*.tif|PNG|*.png";

        const string PrintActionGuid = "4BC1135B-AFE0-483f-8B86-1F5DA1314D55";

        /// <summary>
        /// The one page store that every view, save, action and effect reads. The indices that the
        /// thumbnail views report as selected are indices into this store. OnClosed disposes it.
        /// </summary>
        readonly ImageDatabase imageDatabase = new ImageDatabase();
        const int WheelDelta = 120;

        /// <summary>
        /// Current fit mode, which decides the IPageZoom that GetPageZoom builds. The Page_Fit
        /// start value matches the page-fit button and menu item, which the designer marks as
        /// checked.
        /// </summary>
        PageZoomMode pageZoom = PageZoomMode.Page_Fit;
        PageViewStyle pageViewStyle = PageViewStyle.SinglePage;
        /// <summary>
        /// Scale used only in Actual_Size mode, where 1.0 means 100%. It is set from the combo
        /// text, from the zoom steps and from 100% actual size. GetPageZoom may write it back after
        /// ActualSizeZoom clamps it.
        /// </summary>
        double pageZoomRate = 1.0;

        /// <summary>
        /// Percent steps for ZoomIn and ZoomOut. The list must stay in ascending order: ZoomIn
        /// scans forward for the first value above the current zoom, and ZoomOut scans backward for
        /// the first value below it.
        /// </summary>
        readonly double[] ZoomList = new double[] { 10.0, 25.0, 50.0, 75.0, 100.0, 125.0, 150.0, 200.0, 400.0 };

        /// <summary>
        /// Extra pixels added below the total layout height in AdjustPagePosition.
        /// </summary>
        const int BottomMargin = 10;
        /// <summary>
        /// One toolbar button for each enabled one-time action, inserted into scanToolStrip.
        /// UpdateToolBar enables these buttons as a group, ShowActionToolbar shows or hides them,
        /// and the action settings dialog removes and rebuilds them.
        /// </summary>
        List<ToolStripItem> actionButtons = new List<ToolStripItem>();
        /// <summary>
        /// Send-menu items for the same actions, enabled alongside actionButtons.
        /// </summary>
        List<ToolStripMenuItem> actionMenus = new List<ToolStripMenuItem>();
        /// <summary>
        /// Insert index in scanToolStrip.Items. With the designer items, slot 15 holds
        /// jobToolStripSeparator, so each button lands just after destinationBtnStartLabel. Every
        /// button is inserted at this same index, so a later insert appears to the left of earlier
        /// ones.
        /// </summary>
        const int ActionToolBarTailPosition = 15;
        /// <summary>
        /// The file-name mode the user picked during the current save. SaveProc resets it to New
        /// before encoding, and it checks the value afterwards so that an error raised after Cancel
        /// does not show the unknown-error box.
        /// </summary>
        DocumentCaptureCore.FileNameCreationMode lastFileSaveResult;

        /// <summary>
        /// Value stored in ImageFileIndices.SourceOperation. DoPaste runs DoCopyData for 0 and
        /// DoCutData for any other value.
        /// </summary>
        const int CopyOperation = 0;
        const int CutOperation = 1;
        const int MaxItem = 10;
        const int SmallItemSize = 170;

        /// <summary>
        /// Holds the pre-edit copy of each page, keyed by its Id. A copy is taken the first time an
        /// effect changes that page. Undo restores from it, and page deletion drops it.
        /// </summary>
        private OriginalFileStore originalDataManager = new OriginalFileStore();

        private List<String> tempSaveFiles = new List<String>();

        //返還レジストリキー。
        const string SaveRegistryRoot = "Software\\Mivolix\\Easy Photo Scan\\CustomProjectFFFF";

        //ドラッグ移動終了座標と移動方向
        Point ptClickPosition = Point.Empty;

        /// <summary>
        /// Guard that stops the combo's TextUpdate handler from running UpdateViewZoom again while
        /// a zoom update is already running.
        /// </summary>
        bool updatingZoom = false;

        //リスト選択状態変更イベント等の関数処理フラグ(Trueで処理中)
        bool lockViewUpdate = false;

        /// <summary>
        /// Built by SelectDevice for the chosen scanner and null until a device is accepted.
        /// Scanning, UpdateUIMode and the drag checks read its Device.
        /// </summary>
        ProjectManager projectManager = null;
        /// <summary>
        /// Computes page rectangles and draws the selected page. UpdateAutoScrollSize replaces it
        /// on every recalculation.
        /// </summary>
        IPageLayout pageLayout;

        /// <summary>
        /// Loaded from the extension .adi files in InitializeAction. It supplies the ActionManager
        /// for each action type and creates the configured actions.
        /// </summary>
        ActionStore actionDataStore;

        /// <summary>
        /// Set when pages are added, pasted, edited or deleted, and cleared after a save. The
        /// IsDirty property also requires at least one page.
        /// </summary>
        bool isDirty = false;

        /// <summary>
        /// True while a BusyLock is alive. IsFormBusy combines it with the loader state so that
        /// DrawItem skips full drawing.
        /// </summary>
        bool isProcessingImage = false;

        /// <summary>
        /// The construction order matters. Settings load before the device and action setup, which
        /// read the last scanner and the action options. The actions exist before
        /// InitializeUIStatus shows or hides their buttons. Screen DPI is recorded before any page
        /// is decoded.
        /// </summary>
        public MainForm() {
            InitializeComponent();
            this.scanToolStrip.Renderer = new CustomRenderer();
            // The designer does not hook this event. Here the grid's delete request goes to the
            // same confirm-and-delete path as the menu.
            this.thumbnailView1.ItemDeleteRequested += new EventHandler(thumbnailView1_ItemDeleteRequested);

            // An initial layout lets Paint run before the first UpdateAutoScrollSize replaces it.
            this.pageLayout = new SingleImageLayout(this);
            this.InitializeIF();

            AppGlobalSettings.LoadFromXmlFile();
            // Clears leftovers from an earlier run before any load or scan writes new temporary
            // files.
            CleanUpTempFiles();

            this.Icon = Properties.Resources.PCIcon;

            // Blocks in the device selection loop. When no supported device is accepted, an
            // OperationCanceledException or an ArgumentException leaves the constructor, so the
            // form is not created.
            this.LoadDeviceSettings();

            // Sets the global PNG writer factory before any save can run.
            InitializeFileEncoder();
            this.InitializePageStyleTag();

            this.UpdateProjects();

            this.InitializeUIStatus();

            // PngReaderFactory.CreateImage reads ScreenManager.Instance to size its decodes, so
            // this must run before any page is decoded.
            ScreenManager.Create(this);
        }

        //一時フォルダを削除する。
        //システム終了時に削除していないことが稀にあるため起動時にファイルを削除する。
        private static void CleanUpTempFiles() {
            // Deletes the temporary folder recursively, then recreates it empty. Any failure, such
            // as a locked file, is swallowed so that startup continues, which can leave older
            // files in place.
            try {
                string tempDir = ProjectUtility.GetTempDirectory();
                if (Directory.Exists(tempDir)) {
                    Directory.Delete(tempDir, true);
                }
                Directory.CreateDirectory(tempDir);
            }
            catch {

            }
        }

        //各インターフェース経由の通信を設定する。
        private void InitializeIF() {
            // Both views read pages through this form's IImageDatabaseAccessor members, so they
            // always see the same store.
            this.thumbnailView1.SetImageDatabase(this);
            this.horizontalThumbnailView.SetImageDatabase(this);
            // One factory serves both the decoded display images and the line readers. It accepts
            // only .png files, which is why pastes and reset copies are written as PNG.
            this.imageDatabase.SetImageFactory(new PngReaderFactory());
            this.imageDatabase.SetReaderFactory(new PngReaderFactory());
        }

        private void LoadDeviceSettings() {
            // Device dialogs are skipped when the form is hosted in the designer.
            if (!DesignMode)
            {
                // A NotSupportedException from SelectDevice, raised for an unsupported scanner
                // when the selector should appear, restarts the selection. Any other non-OK result
                // ends construction with OperationCanceledException.
                while (true)
                {
                    try
                    {
                        if (this.SelectDevice(false) != DialogResult.OK)
                        {
                            throw new OperationCanceledException();
                        }
                    }
                    catch (NotSupportedException)
                    {
                        //対応していないきーが指されたらデバイス選択からやり直し。
                        continue;
                    }
                    break;
                }
                // Actions are loaded only after a device has been accepted.
                this.InitializeAction();
            }
        }

        //エンコーダファクトリを設定する。
        static void InitializeFileEncoder() {
            // A failure to set the factory is swallowed so that startup continues.
            try {
                PngFactoryManager.Instance.Factory = new PngFileWriterFactory();
            }
            catch {
            }
        }

        /// <summary>
        /// Raised by the grid view for a delete request. It goes through the same confirmation as
        /// the menu command.
        /// </summary>
        void thumbnailView1_ItemDeleteRequested(object sender, EventArgs e) {
            this.DeleteSelectedItem();
        }

        void InitializeUIStatus() {
            // Suspends layout so that the toolbar visibility, window size and view mode are
            // applied in one layout pass.
            SuspendLayout();
            //ツールボタンの状態を初期化する。
            ShowActionToolbar(AppGlobalSettings.Instance.ActionToolbarVisible);
            // Each Show helper also syncs its menu check mark and recomputes scanToolStrip
            // visibility from the three group checks. The strip ends hidden only when the scan,
            // edit and action groups are all off.
            ShowImageToolbar(AppGlobalSettings.Instance.ImageToolbarVisible);
            ShowScanToolbar(AppGlobalSettings.Instance.ScanToolbarVisible);
            ShowEditToolbar(AppGlobalSettings.Instance.EditToolbarVisible);

            //ステータスバーの状態を初期化する。
            statusStrip1.Visible = AppGlobalSettings.Instance.StatusBarVisible;
            statusbarToolStripMenuItem.Checked = AppGlobalSettings.Instance.StatusBarVisible;

            // The saved size is applied only when both values are positive, so a zero left by a
            // first run keeps the designer size.
            if (AppGlobalSettings.Instance.WindowWidth > 0 && AppGlobalSettings.Instance.WindowHeight > 0) {
                this.Width = AppGlobalSettings.Instance.WindowWidth;
                this.Height = AppGlobalSettings.Instance.WindowHeight;
            }

            //サムネイル表示を初期化する。
            if (AppGlobalSettings.Instance.ViewMode == 1) {
                // MainForm_FormClosing writes ViewMode 1 when the grid was showing at exit.
                this.EnterThumbnailMode();
            }

            if (AppGlobalSettings.Instance.IsMaximized) {
                // The window is maximized after the size is set, so restoring the window later
                // returns to the saved size.
                this.WindowState = FormWindowState.Maximized;
            }
            ResumeLayout();

            if (AppGlobalSettings.Instance.AppUIMode != 0) {
                // Runs after ResumeLayout because UpdateMainUIMode reads scanToolStrip.Bottom to
                // size the compact window.
                this.UpdateMainUIMode();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e) {
            // Settings are written after the window has closed. Write errors are swallowed so that
            // closing never fails.
            base.OnFormClosed(e);

            try
            {
                AppGlobalSettings.SaveToXmlFile();
                // The naming scheme exists only if the options dialog was accepted or
                // GetDefaultScheme ran during this session.
                if (this.defaultNameSetting != null)
                {
                    this.defaultNameSetting.Save(GetDefaultNameSettingPath());
                }

            }
            catch (Exception)
            {
                //do nothing
            }
        }

        /// <summary>
        /// GetDefaultScheme loads from this same path and OnFormClosed writes to it.
        /// </summary>
        static string GetDefaultNameSettingPath() {
            return Path.Combine(SpecialPath.PhotoScanDataFolder, "defaultNameSetting.ini");
        }

        void UpdateProjects() {
        }

        #region PageStyleTag
        void InitializePageStyleTag() {
        }
        #endregion

        void InitializeAction() {
            // One ActionStore is built over every .adi file in the extensions folder.
            // Directory.GetFiles throws if that folder is missing, and nothing here catches the
            // exception.
            actionDataStore = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"));
            string actionDataDir = Path.Combine(SpecialPath.PhotoScanDataFolder, "action");
            // The per-user action folder is created before Load so the store has a Location.
            // Default actions are written under its Defaults subfolder.
            Directory.CreateDirectory(actionDataDir);
            this.actionDataStore.Location = actionDataDir;
            this.actionDataStore.Load();

            // Layout is suspended while the menu items and buttons are added one by one.
            this.scanToolStrip.SuspendLayout();
            this.InitializeActionTools();
            this.scanToolStrip.ResumeLayout();
        }

        /// <summary>
        /// Builds a Send-menu item whose Tag holds the action TypeId, which actionMenuItem_Click
        /// casts back. A missing or unreadable icon is ignored. The item starts disabled until
        /// UpdateToolBar sees pages.
        /// </summary>
        ToolStripMenuItem CreateActionToolMenuItem(ActionManager am, string file) {
            ToolStripMenuItem item = new ToolStripMenuItem();
            try {
                item.Text = am.Name;
                item.Tag = am.TypeId;
                try {
                    if (File.Exists(am.IconFile)) {
                        item.Image = new Bitmap(am.IconFile);
                    }
                }
                catch (Exception) {
                }

                item.Enabled = false;

                item.Click += new EventHandler(actionMenuItem_Click);
            }
            catch (Exception) {
                item.Dispose();
            }
            return item;
        }

        void actionMenuItem_Click(object sender, EventArgs e) {
            try {
                // Any exception from the cast or from running the action is swallowed, so a failed
                // action leaves no message here.
                Guid typeId = (Guid)((ToolStripMenuItem)sender).Tag;
                this.DoAction(typeId);
            }
            catch {
            }
        }

        /// <summary>
        /// Builds a toolbar button from the action's 32-pixel icon file. It returns null when the
        /// bitmap cannot be read, after disposing whatever was created, and CreateActionButton then
        /// skips that action.
        /// </summary>
        ToolStripItem CreateActionToolButton(ActionManager am, string file) {
            ToolStripItem item = null;
            Bitmap bitmap = null;

            try {
                item = new ToolStripButton();
                bitmap = new Bitmap(file);

                item.Image = bitmap;
                item.Size = new Size(45, 45);
                item.ToolTipText = am.Name;
                item.AutoSize = true;
                item.Padding = new Padding(6, 0, 6, 0);
                item.ImageScaling = ToolStripItemImageScaling.None;
                item.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                item.DisplayStyle = ToolStripItemDisplayStyle.Image;
                // The TypeId in Tag is read back on click and in SaveActionToolbarSettings.
                item.Tag = am.TypeId;

                item.Click += new EventHandler(actionToolButton_Click);
                // Starts disabled. UpdateToolBar enables the button once pages exist and no load
                // is running.
                item.Enabled = false;
                item.BackgroundImage = Properties.Resources.btn_d;
                item.BackgroundImageLayout = ImageLayout.Stretch;
                return item;
            }
            catch (Exception) {
                if (item != null) {
                    item.Dispose();
                }
                if (bitmap != null) {
                    bitmap.Dispose();
                }
            }
            return null;
        }

        void actionToolButton_Click(object sender, EventArgs e) {
            try {
                Guid typeId = (Guid)((ToolStripButton)sender).Tag;
                this.DoAction(typeId);
            }
            catch {
            }
        }

        void saveAsToolStripMenuItem_Click(object sender, EventArgs e) {
            this.TransferToFolder();
        }

        /// <summary>
        /// Runs the action with this fixed type id through DoAction. Save As and the Yes answer in
        /// ConfirmBeforeChanges both use it. If the store has no such action, DoAction returns
        /// without doing anything.
        /// </summary>
        void TransferToFolder() {
            try {
                this.DoAction(new Guid("10EF8CE2-EF9C-479e-8A2E-83EA3265CDFA"));
            }
            catch {
            }
        }

        /// <summary>
        /// Passed to encoder.Save as the file-name callback. When the encoder calls it from a
        /// thread other than the UI thread, Invoke moves the dialog onto the UI thread.
        /// </summary>
        DocumentCaptureCore.FileNameCreationMode DoFileNamePrompt() {
            if (this.InvokeRequired)
            {
                return (DocumentCaptureCore.FileNameCreationMode)this.Invoke(new FileNameRequiredDelegate(FileNamePrompt));
            }
            else
            {
                return FileNamePrompt();
            }
        }

        /// <summary>
        /// Shows the name-conflict prompt modally and records the chosen mode so that SaveProc can
        /// tell a cancel from a real failure.
        /// </summary>
        private DocumentCaptureCore.FileNameCreationMode FileNamePrompt()
        {
            using (FileNamePromptForm form = new FileNamePromptForm())
            {
                form.ShowDialog(this);
                this.lastFileSaveResult = form.Mode;
                return this.lastFileSaveResult;
            }
        }


        /// <summary>
        /// Run by BusyDialog.DoTask. An IOException's Source string separates disk-full and
        /// format-limit errors. Any other IOException shows the unknown-error box unless the user
        /// picked Cancel in the name prompt during this save.
        /// </summary>
        void SaveProc(FileEncodeManager encoder, SaveSetting setting) {
            lastFileSaveResult = FileNameCreationMode.New;
            try {
                encoder.Save(setting, this.DoFileNamePrompt);
            }
            catch (IOException ex) {
                if (ex.Source == "Disk Full") {
                    MessageBox.Show(Properties.Resources.Message_DiskSpaceNoEnough, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (ex.Source == "Format Error") {
                    MessageBox.Show(Properties.Resources.Message_FileFormatLimitation, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (lastFileSaveResult != FileNameCreationMode.Cancel) {
                    MessageBox.Show(Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception) {
                MessageBox.Show(Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Creates one reader per page and gives each reader to both the encoder and the naming
        /// scheme, so every output is named from its page's DisplayName. The cache is purged before
        /// and after so that decoded previews do not compete with the encode for memory. The method
        /// returns the written files and marks the document clean.
        /// </summary>
        List<TargetFileInfo> DoSaveWithDefault(SaveSetting setting)
        {
            List<IImageReader> files = new List<IImageReader>();
            try {
                // While this lock is alive, DrawItem skips full drawing for any paint that arrives
                // during the save.
                using (new BusyLock(this)) {
                    DisplayNameNamingScheme namingScheme = new DisplayNameNamingScheme();
                    FileEncodeManager encoder = new FileEncodeManager(namingScheme);
                    // Registry root under which the encoder keeps its settings.
                    encoder.SaveRegistryRoot = SaveRegistryRoot;
                    for (int i = 0; i < this.imageDatabase.ItemCount; i++) {
                        IImageReader reader = this.imageDatabase.CreateImageReader(i);
                        encoder.AddSourceFile(reader);
                        namingScheme.AddFile(reader);
                        files.Add(reader);
                    }
                    this.imageDatabase.PurgeCache();

                    using (this.imageDatabase.CreateCacheLock()) {
                        using (BusyDialog dlg = new BusyDialog()) {
                            dlg.DoTask(SaveProc, encoder, setting, this);
                        }
                    }
                    this.imageDatabase.PurgeCache();

                    // Each written file is listed, with its subfolder below the save root recorded
                    // as RelativeDir.
                    List<TargetFileInfo> result = CreateTargetFileInfo(encoder, setting);
                    // The clean flag is cleared even for saves into a temporary folder made for a
                    // transfer action.
                    this.isDirty = false;
                    // An empty result is reported as an image-processing warning only when job
                    // separation removed its separator pages.
                    if (IsSeparatorError(setting, result))
                    {
                        MessageBox.Show(this, Properties.Resources.Message_Error_ImageProcess, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    return result;
                }
            }finally {
                // The readers are disposed even when the save throws. The encoder and namingScheme
                // share these same readers.
                foreach (IImageReader reader in files) {
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// True only when the save produced zero files while job separation is on with separator
        /// deletion. Deleting separator pages is the case that can leave nothing to write.
        /// </summary>
        private static bool IsSeparatorError(SaveSetting setting, List<TargetFileInfo> files)
        {
            return files != null && files.Count == 0
                && setting.JobSeparationSettings.UseJobSeparation
                && setting.JobSeparationSettings.DeleteSeparatorPage;
        }

        /// <summary>
        /// Uses the last confirmed save setting from the ini when one exists, and otherwise a fresh
        /// default. Getting the path also creates the settings folder.
        /// </summary>
        private static SaveSetting GetDefaultSaveSetting() {
            string path = GetDefaultSaveSettingPath();
            SaveSetting saveSetting = null;
            if (File.Exists(path)) {
                saveSetting = new SaveSetting(path);
            }
            else {
                saveSetting = new SaveSetting();
            }
            return saveSetting;
        }

        /// <summary>
        /// Example: the save root is C:\Out and a file is C:\Out\Job1\a.png. The folder C:\Out\Job1
        /// is longer than the root, and the substring after the root and its separator is "Job1",
        /// which becomes RelativeDir. A file written directly into C:\Out gets no RelativeDir.
        /// </summary>
        private static List<TargetFileInfo> CreateTargetFileInfo(FileEncodeManager encodeManager, SaveSetting setting) {
            List<TargetFileInfo> files = new List<TargetFileInfo>();
            foreach (string file in encodeManager.ResultFiles) {
                TargetFileInfo target = new TargetFileInfo(file);
                // Without a setting there is no root to compare against, so no file gets a
                // relative folder.
                if (setting != null) {
                    string rootSaveFolder = setting.GetSaveFolder();
                    string fileSaveFolder = Path.GetDirectoryName(file);
                    if (fileSaveFolder.Contains(rootSaveFolder)) {
                        string relativePath = string.Empty;
                        if (fileSaveFolder.Length > rootSaveFolder.Length) {
                            relativePath = fileSaveFolder.Substring(rootSaveFolder.Length + 1, fileSaveFolder.Length - rootSaveFolder.Length - 1);
                        }
                        if (!string.IsNullOrEmpty(relativePath)) {
                            target.SetProperty("RelativeDir", relativePath);
                        }
                    }
                }
                files.Add(target);
            }
            return files;
        }

        /// <summary>
        /// Dispatches an action by type. An action that needs saved files and allows the
        /// destination tool goes through the transfer dialog. Every other action saves locally, or
        /// uses the source files, and then runs. The busy lock covers both paths, and the preview
        /// is repainted afterwards.
        /// </summary>
        void DoAction(Guid typeId) {
            ActionManager am = this.actionDataStore.GetActionManager(typeId);
            if (am == null) {
                return;
            }
            using (new BusyLock(this)) {
                ActionManager manager = this.actionDataStore.GetActionManager(typeId);
                if (manager != null && manager.IsSaveRequired && !manager.DestinationSelectionToolDisabled) {
                    Guid targetActionId = GetLastSelectedActionId(typeId);
                    TransferWithTool(typeId, targetActionId);
                    mainPanel.Invalidate();
                }
                else {
                    // The save dialog, the encode and the runner dialog all run from here under
                    // the busy lock.
                    this.SaveLocalAndTransfer(am);
                    mainPanel.Invalidate();
                }
            }
        }

        void SaveLocalAndTransfer(ActionManager am) {
            // Returns null when the user cancels the save dialog, and an empty list when nothing
            // was written. In both cases nothing runs.
            List<TargetFileInfo> filenameList = PrepareLocalSavedFiles(am);
            if (filenameList == null || filenameList.Count == 0) {
                return;
            }
            int retryCount = 0;
            // Loops until the runner call returns true. That call returns true once retryCount
            // reaches 10, so the runner dialog appears at most ten times, for retryCount 0 through
            // 9.
            while (true) {
                if (DoAction(am, filenameList, retryCount)) {
                    break;
                }
                retryCount++;
            }
        }

        /// <summary>
        /// Reads the last chosen target for this action type from the settings. It returns
        /// Guid.Empty when there is no entry, the stored id is empty, or the stored text does not
        /// parse as a Guid.
        /// </summary>
        private static Guid GetLastSelectedActionId(Guid actionTypeId) {
            Guid lastSelectedActionId = Guid.Empty;
            if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(actionTypeId.ToString()))
            {
                string selectedIdString = AppGlobalSettings.Instance.ActionOptions[actionTypeId.ToString()].LastSelectedId;
                try
                {
                    if (string.IsNullOrEmpty(selectedIdString))
                    {
                        return lastSelectedActionId;
                    }
                    lastSelectedActionId = new Guid(selectedIdString);
                }
                catch
                {
                }
            }
            return lastSelectedActionId;
        }

        /// <summary>
        /// Shows the destination dialog and returns a factory for the chosen target. It returns
        /// null for an action that does not use the tool, when the dialog refuses the manager, or
        /// when the user cancels. createLocalCopy reports the dialog's checkbox.
        /// </summary>
        ActionFactory ShowTransferDialog(Guid typeId, bool disableSaveSetting, out bool createLocalCopy) {
            Guid targetActionId = GetLastSelectedActionId(typeId);
            createLocalCopy = false;

            ActionManager am = this.actionDataStore.GetActionManager(typeId);
            if (am == null || !am.IsSaveRequired || am.DestinationSelectionToolDisabled) {
                return null;
            }

            using (TransferToolForm dialog = new TransferToolForm()) {
                // TransferFiles passes true on retries because the files have already been saved,
                // so the save options are locked.
                dialog.DisableSaveSetting = disableSaveSetting;
                // Fills an empty id from the last selected id in the settings and leaves a
                // non-empty id unchanged.
                targetActionId = GetTargetActionUid(typeId, targetActionId);
                SaveFormat[] formatFilter = am.GetSupportedFileFormat();
                if (formatFilter != null) {
                    dialog.FormatFilter = formatFilter;
                }
                dialog.SetImageDatabase(this.imageDatabase);
                string defaultSaveSettingPath = GetDefaultSaveSettingPath();
                if (File.Exists(defaultSaveSettingPath)) {
                    dialog.SaveSetting = new SaveSetting(defaultSaveSettingPath);
                }
                // A false result from SetActionManager aborts the dialog before it is shown.
                if (!dialog.SetActionManager(this.actionDataStore, am)) {
                    return null;
                }
                // A remembered target is preselected. Without one, the default action stored as
                // XML under Defaults, if any, is offered instead.
                if (targetActionId != Guid.Empty) {
                    dialog.TargetActionId = targetActionId;
                }
                else {
                    IAction defaultAction = GetDefaultAction(this.actionDataStore.Location, am);
                    if (defaultAction != null) {
                        dialog.DefaultAction = defaultAction;
                    }
                }
                // Restores the local-copy checkbox from the per-type ini before the dialog opens.
                LoadToolSettings(typeId, dialog);
                if (dialog.ShowDialog(this) == DialogResult.OK) {
                    // The save setting and the checkbox are stored as soon as the dialog is
                    // accepted, even if the transfer later fails.
                    dialog.SaveSetting.Save(defaultSaveSettingPath);
                    SaveToolSettings(am.TypeId, dialog);

                    // A chosen target gives a factory with an empty location, which creates the
                    // target from the store. With no target, the dialog's default action is
                    // written under Defaults and the factory is given that location, so
                    // CreateAction reads it back from there.
                    if (dialog.TargetActionId != Guid.Empty) {
                        SaveSelectedActionSettings(typeId, dialog.TargetActionId, false);
                        createLocalCopy = dialog.CreateLocalCopy;
                        return new ActionFactory(this.actionDataStore, string.Empty, am, dialog.TargetActionId);
                    }
                    else {
                        this.SaveDefaultAction(this.actionDataStore.Location, dialog.DefaultAction);
                        SaveSelectedActionSettings(typeId, Guid.Empty, false);
                        createLocalCopy = dialog.CreateLocalCopy;
                        return new ActionFactory(this.actionDataStore, this.actionDataStore.Location, am, dialog.TargetActionId);
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Repeats ShowTransferDialog's own test on the action type, then runs the transfer only
        /// when the dialog returns a factory.
        /// </summary>
        void TransferWithTool(Guid typeId, Guid actionUid) {
            ActionManager am = this.actionDataStore.GetActionManager(typeId);
            if (am != null && am.IsSaveRequired && !am.DestinationSelectionToolDisabled) {

                bool createLocalCopy = false;
                ActionFactory factory = ShowTransferDialog(typeId, false, out createLocalCopy);
                if (factory != null) {
                    DoAction(factory, createLocalCopy);
                }
            }
        }

        /// <summary>
        /// Reads the key General/CreateLocalCopy from settings\&lt;typeId&gt;.ini, where any
        /// non-zero value means true. A missing or unreadable file leaves the dialog's default.
        /// </summary>
        static void LoadToolSettings(Guid typeId, TransferToolForm dialog) {
            try {
                string filename = Path.Combine(Path.Combine(SpecialPath.PhotoScanDataFolder, "settings"), typeId.ToString() + ".ini");
                IniDocument doc = new IniDocument();
                doc.Load(filename);
                dialog.CreateLocalCopy = (doc.GetValueAsInt("General", "CreateLocalCopy", 0) != 0);
            }
            catch {
            }
        }

        /// <summary>
        /// Loads, changes one key and saves, so other keys in the file survive. If the load throws,
        /// the write is skipped, because both share one try.
        /// </summary>
        static void SaveToolSettings(Guid typeId, TransferToolForm dialog) {
            try {
                string filename = Path.Combine(Path.Combine(SpecialPath.PhotoScanDataFolder, "settings"), typeId.ToString() + ".ini");

                IniDocument doc = new IniDocument();
                doc.Load(filename);

                doc.SetValueAsInt("General", "CreateLocalCopy", dialog.CreateLocalCopy ? 1 : 0);

                doc.Save(filename);
            }
            catch {
            }
        }

        /// <summary>
        /// Writes the action to &lt;location&gt;\Defaults\&lt;action TypeId&gt;.xml.
        /// GetDefaultAction reads the path built from the manager's TypeId, so the two refer to the
        /// same file only when those ids are equal.
        /// </summary>
        void SaveDefaultAction(string location, IAction action) {
            try {
                string defaultDir = Path.Combine(location, "Defaults");
                Directory.CreateDirectory(defaultDir);
                string xmlFile = Path.Combine(defaultDir, action.TypeId.ToString() + ".xml");
                action.Save(xmlFile);
            }
            catch {
            }
        }

        /// <summary>
        /// Returns null when the XML cannot be read or the manager cannot build an action from it.
        /// </summary>
        static IAction GetDefaultAction(string location, ActionManager targetActionManager) {
            try {
                string defaultDir = Path.Combine(location, "Defaults");
                string xmlFile = Path.Combine(defaultDir, targetActionManager.TypeId.ToString() + ".xml");
                return targetActionManager.CreateAction(xmlFile);
            }
            catch {
            }
            return null;
        }


        /// <summary>
        /// Returns false only when the settings entry for this type turns the tool off, a target id
        /// is set, and the store can create that target. In every other case the tool is shown.
        /// </summary>
        private bool ShouldShowUI(Guid typeId, TransferToolForm dialog) {
            bool showTransferTool = true;
            if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeId.ToString()))
            {
                showTransferTool = AppGlobalSettings.Instance.ActionOptions[typeId.ToString()].ShowTransferTool;

                if (!showTransferTool && dialog.TargetActionId != Guid.Empty)
                {
                    if (this.actionDataStore.CreateAction(typeId, dialog.TargetActionId) == null)
                    {
                        //if target UI is not installed
                        showTransferTool = true;
                    }
                }
                else
                {
                    showTransferTool = true;
                }
            }
            return showTransferTool;
        }

        /// <summary>
        /// Saves every page into a FileCache temporary folder using the default settings with the
        /// folder overridden, then transfers those files. The cache is disposed when this method
        /// returns, after the transfer ends.
        /// </summary>
        private void DoAction(ActionFactory factory, bool createLocalCopy) {
            using (FileCache tempFiles = new FileCache()) {
                SaveSetting tempSetting = GetDefaultSaveSetting();
                // UserDefined makes the encoder honour TargetFolder instead of a preset location.
                tempSetting.TargetFolderIndex = TargetFolderIndex.UserDefined;
                tempSetting.TargetFolder = tempFiles.Folder;
                tempFiles.Add(DoSaveWithDefault(tempSetting));

                List<TargetFileInfo> tempSavedFileList = tempFiles.Files;
                // Nothing is transferred when the save was cancelled or job separation left no
                // files.
                if (tempSavedFileList == null || tempSavedFileList.Count == 0) {
                    return;
                }

                TransferFiles(factory, tempSavedFileList, createLocalCopy);
            }
        }

        /// <summary>
        /// Makes up to 10 attempts. When the action reports an error, the transfer dialog reopens
        /// with the save options locked so the user can pick another destination. Cancelling that
        /// dialog, or the progress dialog, ends the loop.
        /// </summary>
        private void TransferFiles(ActionFactory factory, List<TargetFileInfo> tempSavedFileList, bool createLocalCopy)
        {
            int tryCount = 0;
            do
            {
                IAction targetAction = factory.CreateAction();
                if (targetAction == null)
                {
                    return;
                }

                try
                {
                    // On success with a local copy requested, the pages are encoded a second time
                    // using the default save setting.
                    if (DoAction(factory.TargetActionManager, targetAction, tempSavedFileList.ToArray()))
                    {
                        if (createLocalCopy)
                        {
                            DoSaveWithDefault(GetDefaultSaveSetting());
                        }
                        return;
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                tryCount++;
                if (tryCount >= 10)
                {
                    break;
                }
                // A null factory from a cancelled dialog ends the do-while.
                factory = ShowTransferDialog(factory.TargetActionManager.TypeId, true, out createLocalCopy);
            } while (factory != null);
        }

        /// <summary>
        /// Best-effort delete. A file that is missing or locked is skipped without a message.
        /// </summary>
        void DeleteFiles(List<TargetFileInfo> files) {
            foreach (TargetFileInfo file in files) {
                try {
                    if (File.Exists(file.FileName)) {
                        File.Delete(file.FileName);
                    }
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Replaces an empty actionUid with the stored last selected id when that id parses. A
        /// non-empty actionUid is returned unchanged.
        /// </summary>
        private static Guid GetTargetActionUid(Guid typeId, Guid actionUid) {
            if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeId.ToString()))
            {
                string selectedAction = AppGlobalSettings.Instance.ActionOptions[typeId.ToString()].LastSelectedId;
                if (!string.IsNullOrEmpty(selectedAction) && actionUid == Guid.Empty)
                {
                    try
                    {
                        actionUid = new Guid(selectedAction);
                    }
                    catch
                    {
                    }
                }
            }
            return actionUid;
        }

        /// <summary>
        /// Records the chosen target and the delete flag for this type. When the settings have no
        /// entry for the type yet, SaveActionToolbarSettings first rebuilds the options with one
        /// entry per manager. The settings file is written straight away.
        /// </summary>
        private void SaveSelectedActionSettings(Guid typeId, Guid targetActionId, bool shouldDeleteFile)
        {
            string strTypeId = typeId.ToString();
            if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(strTypeId))
            {
                AppGlobalSettings.Instance.ActionOptions[strTypeId].LastSelectedId = targetActionId.ToString();
                AppGlobalSettings.Instance.ActionOptions[strTypeId].ShouldDeleteFile = shouldDeleteFile;
            }
            else
            {
                this.SaveActionToolbarSettings();
                if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(strTypeId))
                {
                    AppGlobalSettings.Instance.ActionOptions[strTypeId].LastSelectedId = targetActionId.ToString();
                    AppGlobalSettings.Instance.ActionOptions[strTypeId].ShouldDeleteFile = shouldDeleteFile;
                }
            }
            AppGlobalSettings.SaveToXmlFile();
        }

        /// <summary>
        /// Builds the configured actions of this type and preselects the first one in the runner
        /// form. It returns false only when the run reports an error, which makes
        /// SaveLocalAndTransfer call again with retryCount plus one.
        /// </summary>
        private bool DoAction(ActionManager am, List<TargetFileInfo> files, int retryCount) {
            List<IAction> list = new List<IAction>();
            foreach (ActionProject ap in am.Actions) {
                IAction action = this.actionDataStore.CreateAction(am.TypeId, ap.Uid);
                if (action != null) {
                    list.Add(action);
                }
            }
            IAction selectedAction = null;
            if (list.Count > 0) {
                selectedAction = list[0];
            }

            ActionStore store = this.actionDataStore;

            // An action with no runner UI, such as the built-in save, is done once saved.
            using (IActionRunnerUI form = am.CreateRunnerForm()) {
                // An action with no runner UI, such as the built-in save, is done once saved.
                if (form == null) {
                    return true;
                }
                if (selectedAction != null) {
                    try {
                        // Runner forms that do not support preselection throw
                        // NotImplementedException, which is ignored.
                        form.SelectedAction = selectedAction;
                    }
                    catch (NotImplementedException) {
                    }
                }
                // A runner form that is not a Control gets only the first attempt. Retrying it
                // ends the loop.
                if (!(form is Control) && retryCount > 0) {
                    return true;
                }
                if (retryCount >= 10) {
                    return true;
                }
                DialogResult result = form.ShowSetting(this);
                if (result == DialogResult.OK) {
                    try {
                        if (form.SelectedAction != null) {
                            // The edited action is stored before it runs, so its settings persist
                            // even if the run fails.
                            store.Update(am.TypeId, new IAction[] { form.SelectedAction });
                            return this.DoAction(am, form.SelectedAction, files.ToArray());
                        }
                    }
                    catch (OperationCanceledException) {
                        return true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// For actions that need saved files, shows the save dialog and encodes the pages. It
        /// returns null on cancel. Other actions get the pages' current source paths directly,
        /// without saving.
        /// </summary>
        private List<TargetFileInfo> PrepareLocalSavedFiles(ActionManager am)
        {
            List<TargetFileInfo> files = new List<TargetFileInfo>();
            if (am.IsSaveRequired)
            {
                if (this.ShowSaveDialog(am.GetSupportedFileFormat()) != DialogResult.OK)
                {
                    return null;
                }
                files = DoSaveWithDefault(GetDefaultSaveSetting());
            }
            else
            {
                foreach (string item in this.imageDatabase.GetFiles()) {
                    files.Add(new TargetFileInfo(item));
                }
            }
            return files;
        }

        /// <summary>
        /// Adds every file to the action and runs it under a progress dialog. The result is false
        /// when the dialog reports an error or an ActionException is thrown. A cancel is raised as
        /// OperationCanceledException for the callers to catch. The progress bar is always reset.
        /// </summary>
        bool DoAction(ActionManager am, IAction action, TargetFileInfo[] files) {
            foreach (TargetFileInfo item in files) {
                action.AddFile(item);
            }

            bool result = true;
            try {
                this.toolStripProgressBar1.Visible = true;

                using (ActionProgressForm dlg = new ActionProgressForm()) {
                    dlg.DoAction(am.Name, action, this);
                    result = !dlg.HasError;
                    if (dlg.IsCanceled) {
                        throw new OperationCanceledException();
                    }
                }
                return result;
            }
            catch (ActionException) {
                result = false;
                return result;
            }
            finally {
                this.toolStripProgressBar1.Value = 0;
                this.toolStripProgressBar1.Visible = false;
            }
        }

        protected override void OnClosed(EventArgs e) {
            // Releases the page store after the window closes.
            this.imageDatabase.Dispose();
            base.OnClosed(e);
        }

        bool IsPageScrollMode() {
            // Home and End scrolling does nothing in these page view styles.
            return this.pageViewStyle == PageViewStyle.SinglePage
                || this.pageViewStyle == PageViewStyle.TwoUp
                || this.pageViewStyle == PageViewStyle.VerticalTwoUp
            || this.pageViewStyle == PageViewStyle.FourUp;
        }

        void openToolStripMenuItem_Click(object sender, EventArgs e) {
            // The load runs asynchronously, so the clean flag is cleared here before the new pages
            // have arrived.
            LoadFiles(false);
            this.isDirty = false;
        }

        /// <summary>
        /// Yes runs the save-to-folder action and reports OK. No is returned as it is. Only Cancel
        /// makes the caller abort the close.
        /// </summary>
        DialogResult ConfirmBeforeChanges() {
            DialogResult result = MessageBox.Show(this, Properties.Resources.Message_SaveCaution,
                                     Properties.Resources.String_AppName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result == DialogResult.Yes) {
                this.TransferToFolder();
                result = DialogResult.OK;
            }
            return result;
        }

        /// <summary>画像を読み込む。</summary>
        /// <param name="addImage">true:追加読み込み。false:画像を新規に読み込む。</param>
        void LoadFiles(bool addImage) {
            addImage = true;
            using (OpenFileDialog dlg = new OpenFileDialog()) {
                dlg.Filter = this.FileFilter;
                dlg.Multiselect = true;
                if (dlg.ShowDialog(this) == DialogResult.OK) {
                    if (!addImage) {
                        this.imageDatabase.Clear();
                    }
                    // IsTemporary false means load errors are listed in a message box when the
                    // worker finishes.
                    FileLoadParam param = new FileLoadParam();
                    param.IsTemporary = false;
                    param.Files = dlg.FileNames;
                    this.StartWorker(param);
                }
            }
        }

#region ToolBar(Drop down List)

        /// <summary>ツールバーの有効状態を更新する。</summary>
        void UpdateToolBar() {
            // Output and zoom controls are enabled only when pages exist and no load is running.
            bool hasEnabled = imageDatabase.ItemCount > 0;
            if (this.backgroundWorker1.IsBusy) {
                hasEnabled = false;
            }

            foreach (ToolStripItem button in this.actionButtons) {
                button.Enabled = hasEnabled;
            }
            foreach (ToolStripMenuItem menu in this.actionMenus) {
                menu.Enabled = hasEnabled;
            }
            saveAsToolStripMenuItem.Enabled = hasEnabled;
            pageFitToolStripButton.Enabled = hasEnabled;
            pageFitToWidthToolStripButton.Enabled = hasEnabled;
            pageFitToHeightToolStripButton.Enabled = hasEnabled;
            zoomInToolStripButton.Enabled = hasEnabled;
            zoomOutToolStripButton.Enabled = hasEnabled;
            toolStripViewRangeCombo.Enabled = hasEnabled;
        }

        #endregion

        #region Background Worker

        /// <summary>
        /// Runs on the worker thread. ImageLoader adds pages to the store and reports progress
        /// through the worker. It receives e, and RunWorkerCompleted casts e.Result to a
        /// FileLoadCompletionParam.
        /// </summary>
        void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e) {
            FileLoadCompletionParam param = new FileLoadCompletionParam();
            FileLoadParam loadParam = (FileLoadParam)e.Argument;
            ImageLoader loader = new ImageLoader(this.imageDatabase, this);
            loader.LoadImages(loadParam, new ReportProgressHandler(this.backgroundWorker1.ReportProgress), e);
        }

        void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            try {
                // Progress can arrive while the form is closing, so a disposed bar is skipped.
                if (!this.toolStripProgressBar1.IsDisposed) {
                    this.toolStripProgressBar1.Value = e.ProgressPercentage;
                }
            }
            catch (NullReferenceException) {
            }
        }

        void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            FileLoadCompletionParam completionResult = null;
            // A cancelled load skips the result and the thumbnail rebuild, but the progress and
            // busy UI are still reset below.
            if (!e.Cancelled) {
                completionResult = (FileLoadCompletionParam)e.Result;
                CreateThumbnailList(false);
            }

            this.toolStripProgressBar1.Value = 0;
            this.toolStripProgressBar1.Visible = false;
            if (this.GetSelectedItems().Count == 0) {
                SelectItem(0);
                // In Fit Page a selection change keeps the scroll range, which was set above
                // while nothing was selected.
                UpdateAutoScrollSize();
            }
            this.UpdateToolBar();

            UpdateImageEditorUI();
            this.SetLoadingStateUI(false);
            toolStripStatusLabel1.Text = string.Empty;

            ShowCompletionError(completionResult);

            UpdateItemSelectionStatus();
        }

        /// <summary>
        /// Selects in whichever view is currently visible.
        /// </summary>
        private void SelectItems(int[] items) {
            if (IsThumbnailMode) {
                thumbnailView1.SelectItems(items);
            }
            else {
                horizontalThumbnailView.SelectItems(items);
            }
        }

        private void SelectItem(int itemIndex)
        {
            // -1 is ignored, which DeleteSelectedItem relies on when the last page is removed.
            if (itemIndex == -1)
            {
                return;
            }
            if (IsThumbnailMode)
            {
                thumbnailView1.SelectItem(itemIndex);
            }
            else
            {
                horizontalThumbnailView.SelectItem(itemIndex);
            }
        }

        /// <summary>
        /// Disables scanning and opening while a load runs. Toggling the whole scanToolStrip also
        /// covers the action buttons.
        /// </summary>
        void SetLoadingStateUI(bool loading)
        {
            scanToolStripButton.Enabled = !loading;

            startScanToolStripMenuItem.Enabled = !loading;

            scanToolStrip.Enabled = !loading;
            openToolStripMenuItem.Enabled = !loading;
        }


        /// <summary>
        /// A lone failed PDF shows only the PDF message. Otherwise the message gets the failure
        /// count as {0} and up to ten file names as {1}, with "..." when more failed. Scan loads,
        /// which are temporary, skip this list but still show the PDF message.
        /// </summary>
        void ShowCompletionError(FileLoadCompletionParam completionResult)
        {
            if (completionResult != null && completionResult.ErrorFiles.Count > 0)
            {
                if (completionResult.ErrorFiles.Count == 1 && String.Compare(Path.GetExtension(completionResult.ErrorFiles[0]), ".PDF", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ShowPdfError(completionResult);
                    return;
                }
                bool hasPdfError = false;
                // The resource text holds a literal backslash-n, which is turned into real line
                // breaks here.
                string message = Properties.Resources.String_FileLoad2_Error.Replace(@"\n", Environment.NewLine);
                string files = string.Empty;
                int listedCount = 0;
                foreach (string errorFile in completionResult.ErrorFiles)
                {
                    if(listedCount >= 10)
                    {
                        break;
                    }
                    // Only the first ten failures are checked for a PDF.
                    hasPdfError |= String.Compare(Path.GetExtension(errorFile), ".PDF", StringComparison.OrdinalIgnoreCase) == 0;
                    files += Environment.NewLine + Path.GetFileName(errorFile);
                    listedCount++;
                }
                if(completionResult.ErrorFiles.Count > 10)
                {
                    files = files + Environment.NewLine + @"...";
                }
                message = string.Format(CultureInfo.CurrentCulture, message, completionResult.ErrorFiles.Count, files);
                if (!completionResult.IsTemporary)
                {
                    MessageBox.Show(this, message, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                if (hasPdfError)
                {
                    ShowPdfError(completionResult);
                }
            }
        }

        void ShowPdfError(FileLoadCompletionParam completionResult)
        {
            if (completionResult.IsEncryptedPdf)
            {
                MessageBox.Show(this, Properties.Resources.Message_SecurityPDFLoadError.Replace(@"\n", Environment.NewLine), Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                MessageBox.Show(this, Properties.Resources.Message_PDFLoadError.Replace(@"\n", Environment.NewLine), Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// The grid rebuilds its own items. The preview mode rebuilds the strip and then recomputes
        /// the scroll area for the selected page.
        /// </summary>
        void CreateThumbnailList(bool preserveScrollPosition) {
            if (this.IsThumbnailMode) {
                thumbnailView1.BuildItems();
                thumbnailView1.Invalidate();
            }
            else {
                this.BuildLargeViewThumbnail(preserveScrollPosition);
                this.UpdateAutoScrollSize();
            }
        }

        void BuildLargeViewThumbnail(bool preserveScrollPosition) {
            horizontalThumbnailView.BuildThumbnail(preserveScrollPosition);
        }

        /// <summary>
        /// Falls back to the file name without its extension when DisplayName is empty or
        /// unreadable. It returns an empty string if both lookups fail.
        /// </summary>
        string GetItemName(int i) {
            string name = string.Empty;
            try {
                name = (string)this.imageDatabase.GetImageProperty(i, "DisplayName");
            }
            catch {
            }
            try {
                if (string.IsNullOrEmpty(name)) {
                    name = Path.GetFileNameWithoutExtension((string)this.imageDatabase.GetImageProperty(i, "FileName"));
                }
            }
            catch {
            }
            return name;
        }
        #endregion

        #region AutoScroll設定更新
        /// <summary>
        /// Stops re-entry when changing AutoScroll resizes the panel and SizeChanged calls back
        /// into UpdateAutoScrollSize.
        /// </summary>
        bool updatingAutoScrollSize = false;

        void UpdateAutoScrollSize() {
            if (this.updatingAutoScrollSize) {
                return;
            }
            // Failures are swallowed and the guard is released afterwards, so one bad page does
            // not block later updates.
            try {
                this.updatingAutoScrollSize = true;

                this.DoUpdateAutoScrollSize(0);
            }
            catch (Exception) {
                //do nothing
            }
            this.updatingAutoScrollSize = false;
        }

        void DoUpdateAutoScrollSize(int depth) {
            // Builds a fresh layout from every page, then narrows the scroll extent to the
            // selected page alone, because only that page is drawn.
            this.pageLayout = this.CreatePagePainter();
            Size totalSize = this.AdjustPagePosition();

            bool shouldRelayout = false;
            if (this.horizontalThumbnailView.SelectedIndexes.Count > 0) {
                int selectedIndex = this.horizontalThumbnailView.SelectedIndexes[0];
                totalSize = pageLayout.GetItemRectangle(selectedIndex).Size;
            }
            
            // If scroll bars have just appeared, the client area has shrunk, so the layout is
            // recomputed once more with the new client size.
            this.UpdateAutoScrollLayout(ref totalSize, ref shouldRelayout);

            UpdateZoomInfo();

            this.mainPanel.Invalidate();

            // Clears the document status text once pages exist.
            if (this.imageDatabase.ItemCount > 0) {
                documentInfoToolStripStatusLabel.Text = string.Empty;
            }

            // depth limits this to one extra pass.
            if (depth == 0 & shouldRelayout) {
                DoUpdateAutoScrollSize(depth + 1);
            }
        }

        /// <summary>
        /// Example: the client area is 800x600 and the page is 900x600. The width is over by 100,
        /// so scrolling turns on with a minimum size of 900x600, and a relayout is requested if
        /// scrolling was off before. A page that fits turns scrolling off.
        /// </summary>
        void UpdateAutoScrollLayout(ref Size totalSize, ref bool shouldRelayout) {
            if (totalSize.Height - this.mainPanel.ClientSize.Height > 0 ||
                totalSize.Width - this.mainPanel.ClientSize.Width > 0) {
                if (!this.mainPanel.AutoScroll) {
                    shouldRelayout = true;
                }
                this.mainPanel.AutoScroll = true;
                this.mainPanel.AutoScrollMinSize = totalSize;
            }
            else {
                this.mainPanel.AutoScroll = false;
                this.mainPanel.AutoScrollMinSize = new Size(0, 0);
            }
        }

        void UpdatePageScrollLayout(ref Size totalSize, ref bool shouldRelayout) {
            if (this.IsPageScrollMode()) {
                int pageCount = pageLayout.LayoutPageCount;
            }
        }

#endregion
        private IPageLayout CreatePagePainter() {
            return new SingleImageLayout(this);
        }

        /// <summary>
        /// For each page, computes its drawn size from the panel size, the screen DPI and the page
        /// DPI under the current zoom mode and view style, and adds it to the layout with a flag on
        /// the last page. The total height gets BottomMargin added.
        /// </summary>
        Size AdjustPagePosition() {
            Size totalSize = Size.Empty;
            for (int i = 0; i < imageDatabase.ItemCount; i++) {
                Size imgSize = imageDatabase.GetImageSize(i);
                Size drawSize = Size.Empty;
                using (Graphics g = this.CreateGraphics()) {
                    drawSize = this.CalcDrawSize(g, this.mainPanel.ClientSize, imgSize, this.pageViewStyle, this.pageZoom, imageDatabase.GetResolutionX(i), imageDatabase.GetResolutionY(i));
                }
                this.pageLayout.AddPageItem(drawSize, (imageDatabase.ItemCount - 1 == i));
            }
            totalSize = this.pageLayout.TotalSize;
            totalSize.Height += BottomMargin;
            return totalSize;
        }

        private Size CalcDrawSize(Graphics g, Size areaSize, Size imgSize, PageViewStyle pageViewStyle, PageZoomMode pageZoom, float imgDpiX, float imgDpiY) {
            return this.GetPageZoom(pageZoom).
                                    CalcDrawSize(new ImageInfo(areaSize, g.DpiX, g.DpiY),
                                    new ImageInfo(imgSize, imgDpiX, imgDpiY), pageViewStyle);
        }

        /// <summary>
        /// For Actual_Size, ActualSizeZoom may clamp the requested rate, and the clamped value is
        /// written back to pageZoomRate. Any unknown mode falls back to page fit.
        /// </summary>
        private IPageZoom GetPageZoom(PageZoomMode pageZoom) {
            IPageZoom result = null;
            switch (pageZoom) {
                case PageZoomMode.Actual_Size:
                    result = new ActualSizeZoom(this.pageZoomRate);
                    this.pageZoomRate = ((ActualSizeZoom)result).PageZoom;
                    break;
                case PageZoomMode.Height_Fit:
                    result = new HeightFitZoom();
                    break;
                case PageZoomMode.Page_Fit:
                    result = new PageFitZoom();
                    break;
                case PageZoomMode.Width_Fit:
                    result = new WidthFitZoom();
                    break;
                default:
                    result = new PageFitZoom();
                    break;
            }
            return result;
        }

        void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
            // Stops any load first so the worker does not keep adding pages while the close is
            // confirmed.
            if (this.backgroundWorker1.IsBusy) {
                this.backgroundWorker1.CancelAsync();
            }

            // The window state below is recorded even when the user cancels the close.
            if (this.IsDirty) {
                if (this.ConfirmBeforeChanges() == DialogResult.Cancel) {
                    e.Cancel = true;
                }
            }

            AppGlobalSettings.Instance.IsMaximized = (this.WindowState == FormWindowState.Maximized);

            // RestoreBounds holds the normal size while the window is maximized or minimized, so
            // that size is saved instead of the screen size.
            if (AppGlobalSettings.Instance.IsMaximized || this.WindowState == FormWindowState.Minimized) {
                AppGlobalSettings.Instance.WindowWidth = this.RestoreBounds.Width;
                AppGlobalSettings.Instance.WindowHeight = this.RestoreBounds.Height;
            }
            else {
                AppGlobalSettings.Instance.WindowWidth = this.Width;
                AppGlobalSettings.Instance.WindowHeight = this.Height;
            }

            if (IsThumbnailMode) {
                AppGlobalSettings.Instance.ViewMode = 1;
            }
            else {
                AppGlobalSettings.Instance.ViewMode = 0;
            }
        }

        void mainPanel_Paint(object sender, PaintEventArgs e) {
            // Bilinear scaling and SourceCopy apply only to this draw. Both are restored
            // afterwards for any later painting on the same Graphics.
            System.Drawing.Drawing2D.InterpolationMode oldInterpolationMode = e.Graphics.InterpolationMode;
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;

            System.Drawing.Drawing2D.CompositingMode oldCompositingMode = e.Graphics.CompositingMode;
            e.Graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;

            DrawImage(e);

            e.Graphics.InterpolationMode = oldInterpolationMode;
            e.Graphics.CompositingMode = oldCompositingMode;
        }

        /// <summary>
        /// Draws the lowest selected index. Nothing is drawn when the strip has no selection.
        /// </summary>
        void DrawImage(PaintEventArgs e) {
            if (this.pageLayout != null)
            {
                if (this.horizontalThumbnailView.SelectedIndexes.Count > 0)
                {
                    int itemIndex = -1;
                    foreach (int id in this.horizontalThumbnailView.SelectedIndexes)
                    {
                        if (itemIndex == -1)
                        {
                            itemIndex = id;
                        }
                        else
                        {
                            itemIndex = Math.Min(itemIndex, id);
                        }
                    }

                    if (itemIndex >= 0)
                    {
                        // A failed draw, such as one where DrawItem purged the cache after running
                        // out of memory, is attempted once more.
                        if (!DrawItem(e, itemIndex))
                        {
                            DrawItem(e, itemIndex);
                        }
                    }
                    else
                    {
                        e.Graphics.FillRectangle(Brushes.Black, e.ClipRectangle);
                    }
                }
            }
        }

        /// <summary>
        /// While a load or a BusyLock is active, it skips the full draw and reports success, so
        /// paints during long work do not decode pages. Running out of memory purges the cache and
        /// forces collection, then returns false so that DrawImage retries once.
        /// </summary>
        private bool DrawItem(PaintEventArgs e, int itemIndex) {
            try {
                if (this.IsFormBusy && this.imageDatabase.ItemCount > itemIndex && itemIndex >= 0) {
                    Size size = this.imageDatabase.GetImageSize(itemIndex);
                    long itemSize = size.Width * size.Height;
                        return true;
                }

                //処理中で無い場合はフルの大きさの描画。
                pageLayout.DrawPage(e.Graphics, itemIndex, imageDatabase);
                return true;
            }
            catch (InvalidOperationException) {
            }
            catch (NullReferenceException) {
            }
            catch (OutOfMemoryException) {
                this.imageDatabase.PurgeCache();
                ForceGC();
            }
            catch {
            }
            return false;
        }

        /// <summary>
        /// Collects, waits for finalizers to release their resources, then collects again to
        /// reclaim the objects those finalizers freed.
        /// </summary>
        static void ForceGC() {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Opens the detailed save dialog with the last setting, after checking its folder. On OK
        /// it persists the new setting and runs the job-separation and naming filters, whose result
        /// becomes the return value. Cancelling the dialog returns the dialog's own result.
        /// </summary>
        DialogResult ShowSaveDialog(SaveFormat[] supportedFileFormats) {
            DialogResult result = DialogResult.Cancel;
            using (DetailSaveDialog dlg = new DetailSaveDialog()) {
                dlg.SaveRegistryKey = SaveRegistryRoot;
                if (supportedFileFormats != null) {
                    dlg.FormatFilter = supportedFileFormats;
                }
                dlg.SetImageDatabase(this.imageDatabase);
                string saveSettingPath = GetDefaultSaveSettingPath();
                if (File.Exists(saveSettingPath)) {
                    SaveSetting ss = new SaveSetting(saveSettingPath);
                    ValidateTargetFolder(ss);
                    dlg.SaveSetting = ss;
                }
                if (dlg.ShowDialog(this) == DialogResult.OK) {
                    // Multi-page formats with more than 999 pages get an information notice before
                    // the save continues.
                    if (this.imageDatabase.ItemCount > 999) {
                        if (dlg.SaveSetting.Format == SaveFormat.MultiTiff ||
                            dlg.SaveSetting.Format == SaveFormat.MultiPng) {
                            if (MessageBox.Show(Properties.Resources.Message_MultiPage999Limitation,
                                                Properties.Resources.String_AppName, MessageBoxButtons.OK,
                                                MessageBoxIcon.Information) != DialogResult.OK) {
                                return DialogResult.Cancel;
                            }
                        }
                    }
                    // Above 300 MB (314,572,800 bytes) of working set, the cache is purged and a
                    // collection is forced before encoding.
                    if (Environment.WorkingSet > 300L * 1024 * 1024) {
                        this.imageDatabase.PurgeCache();
                        ForceGC();
                    }
                    File.Delete(saveSettingPath);

                    dlg.SaveSetting.Save(saveSettingPath);
                    // The result comes from the filters, so the user can still cancel after
                    // rejecting the recognition results.
                    result = this.ApplySaveFilter(result, dlg.SaveSetting);
                }
                else {
                    result = dlg.DialogResult;
                }
            }
            return result;
        }

        /// <summary>
        /// A user-defined folder whose drive root no longer exists, such as an unplugged removable
        /// drive, falls back to My Pictures.
        /// </summary>
        static void ValidateTargetFolder(SaveSetting setting) {
            try {
                if (setting.TargetFolderIndex == TargetFolderIndex.UserDefined &&
                    !Directory.Exists(Path.GetPathRoot(setting.TargetFolder))) {
                    setting.TargetFolderIndex = TargetFolderIndex.MyPicture;
                    setting.TargetFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Takes the first job-separation filter when separation is on. From the naming scheme,
        /// takes a barcode or OCR filter built from its naming item, where the last matching
        /// non-folder item wins. Both go to ProcessFilter, which may call back ShowConfirmation on
        /// this form.
        /// </summary>
        DialogResult ApplySaveFilter(DialogResult result, SaveSetting saveSetting) {
            JobSeparationFilterManager filterManager = new JobSeparationFilterManager(this.imageDatabase);
            IImageFilterSetting jobSeparationFilter = null;
            IImageFilterSetting databaseRenameFilter = null;
            if (saveSetting.JobSeparationSettings.UseJobSeparation && saveSetting.JobSeparationSettings.FilterCount > 0) {
                jobSeparationFilter = saveSetting.JobSeparationSettings.GetItem(0);
            }

            for (int i = 0; i < saveSetting.FileNamingScheme.Count; i++) {
                INamingSchemeItem item = saveSetting.FileNamingScheme.GetItem(i);
                if (item.IsDirectory) {
                    continue;
                }
                if (item is BarcodeCharacterNamingItem) {
                    databaseRenameFilter = new BarcodeFilterSetting {
                        BarcodeSettings = ((BarcodeCharacterNamingItem)item).BarcodeSettings
                    };
                }
                if (item is OcrCharacterNamingItem) {
                    databaseRenameFilter = new OcrFilterSetting {
                        OcrSettings = ((OcrCharacterNamingItem)item).OcrSettings
                    };
                }
            }

            result = filterManager.ProcessFilter(jobSeparationFilter, databaseRenameFilter, this);
            return result;
        }

        /// <summary>
        /// Creates the settings folder so callers can write the ini straight away.
        /// </summary>
        private static string GetDefaultSaveSettingPath() {
            string settingFolder = Path.Combine(SpecialPath.PhotoScanDataFolder, "settings");
            Directory.CreateDirectory(settingFolder);
            return Path.Combine(settingFolder, "defaultSave.ini");
        }

        private static string GetToolSettingPath(Guid id) {
            string settingFolder = Path.Combine(SpecialPath.PhotoScanDataFolder, "settings"); ;
            Directory.CreateDirectory(settingFolder);
            return Path.Combine(settingFolder, "Tool" + id.ToString() + ".xml");
        }

        void DoScan() {
            // Toolbar and menu scans always append the scanned pages.
            LoadFromScanner(false, FileLoadOperation.Add, this.UseMivolixScanMode);
        }

        private void scanToolStripButton_Click(object sender, EventArgs e) {
            this.DoScan();
        }

        void startScanToolStripMenuItem_Click(object sender, EventArgs e) {
            this.DoScan();
        }

        /// <summary>
        /// Stores the mode, recomputes the layout and the zoom label, then syncs the check marks.
        /// Actual size is checked only when the rate is within 1e-6 of 1.0, so at 125% no fit item
        /// is checked.
        /// </summary>
        void UpdatePageFitStyle(PageZoomMode style) {
            this.pageZoom = style;
            this.UpdateAutoScrollSize();
            this.mainPanel.Invalidate(true);

            pageFitToolStripMenuItem.Checked = (style == PageZoomMode.Page_Fit);
            fitToImageWidthToolStripMenuItem.Checked = (style == PageZoomMode.Width_Fit);
            fitToImageHeightToolStripMenuItem.Checked = (style == PageZoomMode.Height_Fit);
            actualSizeZoomToolStripMenuItem.Checked = (style == PageZoomMode.Actual_Size && Math.Abs(this.pageZoomRate - 1.0) < 0.000001);

            pageFitToolStripButton.Checked = (style == PageZoomMode.Page_Fit);
            pageFitToWidthToolStripButton.Checked = (style == PageZoomMode.Width_Fit);
            pageFitToHeightToolStripButton.Checked = (style == PageZoomMode.Height_Fit);
        }

        void fitToImageWidthToolStripMenuItem_Click(object sender, EventArgs e) {
            this.UpdatePageFitStyle(PageZoomMode.Width_Fit);
        }

        void actualSizeZoomToolStripMenuItem_Click(object sender, EventArgs e) {
            // Sets 100% before applying the mode, so the clamp and the check mark see the new
            // rate.
            this.pageZoomRate = 1.0;
            this.toolStripViewRangeCombo.Text = "100%";
            this.UpdatePageFitStyle(PageZoomMode.Actual_Size);
        }

        void fitToImageHeightToolStripMenuItem_Click(object sender, EventArgs e) {
            this.UpdatePageFitStyle(PageZoomMode.Height_Fit);
        }

        void pageFitToolStripMenuItem_Click(object sender, EventArgs e) {
            this.UpdatePageFitStyle(PageZoomMode.Page_Fit);
        }

        void pageFitToolStripButton_Click(object sender, EventArgs e) {
            this.UpdatePageFitStyle(PageZoomMode.Page_Fit);
        }

        void pageFitToWidthToolStripButton_Click(object sender, EventArgs e) {
            this.UpdatePageFitStyle(PageZoomMode.Width_Fit);
        }

        void pageFitToHeightToolStripButton_Click(object sender, EventArgs e) {
            this.UpdatePageFitStyle(PageZoomMode.Height_Fit);
        }

        void mainPanel_SizeChanged(object sender, EventArgs e) {
            // The fit modes depend on the panel size, so every resize recomputes the layout.
            this.UpdateAutoScrollSize();
            this.mainPanel.Invalidate(true);
        }

        /// <summary>
        /// Any failure, such as an unsupported or busy device, is swallowed. SelectDevice throws
        /// before it replaces projectManager, so the previous device stays in use.
        /// </summary>
        void selectScannerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try {
                if (this.SelectDevice(true) == DialogResult.OK) {
                    this.UpdateProjects();
                }
            }
            catch (Exception) {
                //do nothing
            }
        }

        /// <summary>
        /// Preselects the current or last scanner. The selector always appears when
        /// mustShowSelector is set, and otherwise only when the dialog asks for it. A missing
        /// device or a ModelId of 0 throws ArgumentException. An unsupported device shows a message
        /// and then throws NotSupportedException or OperationCanceledException. Only
        /// InvalidOperationException is caught here, turned into a message and a Cancel result.
        /// </summary>
        DialogResult SelectDevice(bool mustShowSelector) {
            try {
                using (DeviceSelectorForm dlg = new DeviceSelectorForm()) {

                    if (projectManager != null)
                    {
                        dlg.SelectedDevice = this.projectManager.Device.DriverInfo.Name;
                    }
                    else
                    {
                        dlg.SelectedDevice = AppGlobalSettings.Instance.LastSelectedScanner;
                    }

                    // Keeps the dialog from being shown a second time when it was already forced
                    // open.
                    bool showSelector = false;
                    if (mustShowSelector) {
                        showSelector = true;
                        if (dlg.ShowDialog(this) != DialogResult.OK) {
                            return dlg.DialogResult;
                        }
                    }
                    if (!showSelector && dlg.ShouldShowSelector) {
                        if (dlg.ShowDialog(this) != DialogResult.OK) {
                            return dlg.DialogResult;
                        }
                    }

                    DeviceManager manager = new DeviceManager();
                    DeviceInfo deviceInfo = manager.GetDeviceInfo(dlg.SelectedDevice);
                    if (deviceInfo == null) {
                        string message = Properties.Resources.String_ScannerBusy.Replace(@"\n", Environment.NewLine);
                        MessageBox.Show(this, message, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        throw new ArgumentException("Cannot load device info", dlg.SelectedDevice);
                    }
                    if (deviceInfo.ModelId == 0) {
                        throw new ArgumentException("Cannot load device info", dlg.SelectedDevice);
                    }

                    if (!deviceInfo.PSUSupport)
                    {
                        string message = Properties.Resources.Message_UnsupportedScanner.Replace(@"\n", Environment.NewLine);
                        MessageBox.Show(this, message, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // NotSupportedException makes LoadDeviceSettings restart the selection.
                        // OperationCanceledException ends it.
                        if (dlg.ShouldShowSelector)
                        {
                            throw new NotSupportedException();
                        }
                        throw new OperationCanceledException();
                    }

                    // The scanner is remembered only after every check has passed.
                    AppGlobalSettings.Instance.LastSelectedScanner = dlg.SelectedDevice;

                    this.projectManager = new ProjectManager(deviceInfo);
                    UpdateUIMode();
                }
                return DialogResult.OK;
            }
            catch (InvalidOperationException ex) {
                MessageBox.Show(ex.Message, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return DialogResult.Cancel;
        }

        /// <summary>スキャナーのイベント種別に応じてメインウィンドウの状態を更新する。</summary>
        void UpdateUIMode() {
            // A device whose EventType is Stan disables opening, scanning and editing from the
            // main window.
            bool enable = (projectManager.Device.EventType != ScannerEventType.Stan);
            openToolStripMenuItem.Enabled = enable;
            scanToolStripButton.Enabled = enable;
            editToolStripButton.Enabled = enable;
            startScanToolStripMenuItem.Enabled = enable;
        }


        #region PageStyleTag
        void UpdatePageStyleCheckState() {
        }

        void pageViewStyleToolStripMenuItem_Click(object sender, EventArgs e) {
            // The menu item's Tag holds the PageViewStyle it selects.
            pageViewStyle = (PageViewStyle)((ToolStripMenuItem)sender).Tag;
            UpdatePageStyleCheckState();
            UpdateAutoScrollSize();
        }
        #endregion

        void horizontalThumbnailView_SelectedIndexChanged(object sender, EventArgs e) {
            // Ignored while lockViewUpdate is set, during deletes and cut-and-paste. In page fit
            // the scroll area already matches, so only the repaint runs.
            if (this.lockViewUpdate) {
                return;
            }

            this.UpdateItemSelectionStatus();

            if (!IsThumbnailMode && this.pageZoom != PageZoomMode.Page_Fit) {
                UpdateAutoScrollSize();
            }
            this.mainPanel.Invalidate();
        }

        /// <summary>
        /// Handles the list view the same way as the strip.
        /// </summary>
        void thumbnailListView_SelectedIndexChanged(object sender, EventArgs e) {
            if (this.lockViewUpdate) {
                return;
            }

            this.UpdateItemSelectionStatus();

            if (!IsThumbnailMode && this.pageZoom != PageZoomMode.Page_Fit) {
                UpdateAutoScrollSize();
            }
            this.mainPanel.Invalidate();
        }

        void UpdateItemSelectionStatus() {
            this.UpdatePageInfoStatus();
            this.UpdateImageEditorUI();
            this.UpdateZoomInfo();
        }

        /// <summary>
        /// The clipboard is queried only here, when the Edit menu opens. Paste needs this program's
        /// ImageFileIndices and an idle loader. Undo needs a stored original for at least one
        /// selected page.
        /// </summary>
        void editToolStripMenuItem_DropDownOpening(object sender, EventArgs e) {
            bool exists = HasImageSelection;

            //※クリップボード参照は動作が重いので必要な時以外は参照しない。
            IDataObject dataObject = Clipboard.GetDataObject();
            pasteToolStripMenuItem.Enabled = dataObject != null && dataObject.GetDataPresent(typeof(ImageFileIndices))
                && !this.backgroundWorker1.IsBusy;

            if (this.backgroundWorker1.IsBusy) {
                exists = false;
            }
            deleteToolStripMenuItem.Enabled = exists;
            copyToolStripMenuItem.Enabled = exists;

            List<int> itemList = GetSelectedItems();
            List<Guid> files = new List<Guid>();
            foreach (int item in itemList) {
                files.Add((Guid)this.imageDatabase.GetImageProperty(item, "Id"));
            }

            undoToolStripMenuItem.Enabled = this.originalDataManager.HasData(files) && !backgroundWorker1.IsBusy;
            renameToolStripMenuItem.Enabled = HasImageSelection && !backgroundWorker1.IsBusy;
            batchRenameToolStripMenuItem.Enabled = imageDatabase.ItemCount > 0 && !backgroundWorker1.IsBusy;
        }

        bool IsThumbnailMode {
            // The grid's visibility alone decides which view is the source of selection.
            get {
                return this.thumbnailView1.Visible;
            }
        }

        /// <summary>
        /// Paste follows the selection here. The Edit menu re-checks paste against the clipboard
        /// each time it opens.
        /// </summary>
        void UpdateImageEditorUI() {
            bool exists = HasImageSelection;

            if (this.backgroundWorker1.IsBusy) {
                exists = false;
            }

            deleteToolStripMenuItem.Enabled = exists;
            copyToolStripMenuItem.Enabled = exists;
            pasteToolStripMenuItem.Enabled = exists;
            pageDeleteToolStripButton.Enabled = exists;
            renameToolStripButton.Enabled = exists;
            renameToolStripMenuItem.Enabled = exists;
        }

        bool HasImageSelection {
            get {
                bool result = false;
                // Stops at the first index, because the grid's SelectedIndices is only enumerated.
                if (IsThumbnailMode) {
                    foreach (int i in thumbnailView1.SelectedIndices) {
                        result = true;
                        break;
                    }
                }
                else {
                    result = this.horizontalThumbnailView.SelectedIndexes.Count > 0;
                }
                return result;
            }
        }

        /// <summary>選択中のアイテムの情報のステータスへの出力。</summary>
        void UpdatePageInfoStatus() {
            // Uses the first selected index. String_ItemInfo receives the name, the width and the
            // height. An index outside the store clears the label.
            int itemIndex = -1;
            if (this.IsThumbnailMode) {
                foreach (int id in thumbnailView1.SelectedIndices) {
                    itemIndex = id;
                    break;
                }
            }
            else {
                if (horizontalThumbnailView.SelectedIndexes.Count > 0) {
                    itemIndex = horizontalThumbnailView.SelectedIndexes[0];
                }
            }
            if (itemIndex >= 0 && itemIndex < imageDatabase.ItemCount) {
                try {
                    Size size = imageDatabase.GetImageSize(itemIndex);
                    pageInfoToolStripStatusLabel.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.String_ItemInfo,
                        GetItemName(itemIndex),
                        size.Width.ToString(CultureInfo.CurrentCulture),
                        size.Height.ToString(CultureInfo.CurrentCulture));
                }
                catch {
                }
            }
            else {
                pageInfoToolStripStatusLabel.Text = String.Empty;
            }
        }

        /// <summary>選択中のアイテムの拡大率をツールバーに出力。</summary>
        void UpdateZoomInfo() {
            // Shows the ratio for the page selected in the strip, for example 0.5 as "50.0%". In
            // Actual_Size the combo already holds the user's rate, so it is left unchanged.
            try {
                IPageZoom pageZoomer = GetPageZoom(this.pageZoom);
                using (Graphics graphics = this.CreateGraphics()) {
                    if (this.horizontalThumbnailView.SelectedIndexes.Count > 0) {
                        int selectedIndex = this.horizontalThumbnailView.SelectedIndexes[0];
                        Size pageSize = this.imageDatabase.GetImageSize(selectedIndex);
                        if (pageSize.Width > 0 && pageSize.Height > 0) {
                            double zoom = pageZoomer.GetZoomRatio(
                                                    new ImageInfo(this.mainPanel.ClientSize, graphics.DpiX, graphics.DpiY),
                                                    new ImageInfo(pageSize, this.imageDatabase.GetResolutionX(selectedIndex), this.imageDatabase.GetResolutionY(selectedIndex)),
                                                    this.pageViewStyle);
                            if (this.pageZoom != PageZoomMode.Actual_Size) {
                                this.toolStripViewRangeCombo.Text = (zoom * 100).ToString("F1") + "%";
                            }
                        }
                    }
                }
            }
            catch (Exception) {
                //do nothing
            }
        }

        void pageScrollBar_ValueChanged(object sender, EventArgs e) {
            this.mainPanel.Invalidate();
        }

        /// <summary>
        /// Progress callback that mirrors a percentage into the status bar.
        /// </summary>
        void ReportTransformProgress(object sender, ProgressChangedEventArgs e) {
            this.toolStripProgressBar1.Value = e.ProgressPercentage;
        }

        void pageDeleteToolStripButton_Click(object sender, EventArgs e) {
            DeleteSelectedItem();
            this.UpdatePageInfoStatus();
        }

        /// <summary>
        /// Asks first, then removes from the highest index down so lower indices stay valid. With
        /// {2,5} selected, 5 goes first, because removing 2 first would shift 5 to 4.
        /// lockViewUpdate keeps the selection handlers quiet until the views are rebuilt.
        /// </summary>
        void DeleteSelectedItem() {
            if (MessageBox.Show(Properties.Resources.Message_DeleteCaution.Replace(@"\n", Environment.NewLine), Properties.Resources.String_AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel) {
                return;
            }

            List<int> deletedItems = GetSelectedItems();
            if (deletedItems.Count == 0) {
                return;
            }
            this.lockViewUpdate = true;
            // Taken before the sort, so the next selection is the first index in the view's
            // selection order, not necessarily the lowest. After removal it points at the item
            // that moved into that slot, or at the new last item when the end was deleted.
            int nextIndex = deletedItems[0];
            // Filled by sorted position, not by view order.
            Guid[] itemIdList = new Guid[deletedItems.Count];
            //昇順に並び変えて最後尾から削除していく
            deletedItems.Sort();
            for (int i = deletedItems.Count - 1; i >= 0; i--) {
                int item = deletedItems[i];
                if (IsThumbnailMode) {
                    // The grid removes its own item. The strip is rebuilt once after the loop.
                    thumbnailView1.DeleteItem(item);
                }
                Guid itemId = (Guid)this.imageDatabase.GetImageProperty(item, "Id");
                itemIdList[i] = itemId;
                this.imageDatabase.RemoveAt(item);
                // The stored original goes with the page, so undo cannot restore it.
                this.originalDataManager.DeleteItem(itemId);
            }
            if (!IsThumbnailMode) {
                this.horizontalThumbnailView.UpdateListView();
            }
            // A clipboard holding any deleted id is cleared so a later paste cannot refer to it.
            UpdateClipboard(itemIdList);
            this.lockViewUpdate = false;
            this.UpdateAutoScrollSize();
            this.mainPanel.Invalidate();
            // Example: with three pages, deleting index 2 leaves a count of 2, and Math.Min(2, 1)
            // selects index 1. Deleting every page gives -1, which SelectItem ignores.
            this.SelectItem(Math.Min(nextIndex, this.imageDatabase.ItemCount - 1));
            thumbnailView1.Invalidate();
            UpdateToolBar();
            UpdateImageEditorUI();
            this.isDirty = true;
        }

        /// <summary>
        /// Clears the clipboard only when it holds this process's ImageFileIndices and at least one
        /// listed id was deleted. Data from another process is left alone.
        /// </summary>
        void UpdateClipboard(Guid[] itemList) {
            IDataObject dataObject = Clipboard.GetDataObject();
            bool found = false;
            if (dataObject != null && dataObject.GetDataPresent(typeof(ImageFileIndices))) {
                ImageFileIndices data = (ImageFileIndices)dataObject.GetData(typeof(ImageFileIndices));
                
                this.imageDatabase.PurgeCache();

                int curProcessId = Process.GetCurrentProcess().Id;
                if (data.ProcessId == curProcessId) {
                    foreach (Guid item in data.Items) {
                        if (Array.FindIndex<Guid>(itemList, delegate(Guid id) {
                            return (id == item);
                        }) >= 0) {
                            found = true;
                            break;
                        }
                    }
                }
            }
            if (found) {
                Clipboard.Clear();
            }
        }

        void deleteToolStripMenuItem_Click(object sender, EventArgs e) {
            DeleteSelectedItem();
        }

        void networkScanSettingToolStripMenuItem_Click(object sender, EventArgs e) {
        }

        void monitorFolderSettingToolStripMenuItem_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// Toggles the check, applies it, and records it in the settings, which are written when
        /// the form closes.
        /// </summary>
        void showScanToolStripMenuItem_Click(object sender, EventArgs e) {
            showScanToolStripMenuItem.Checked = !showScanToolStripMenuItem.Checked;
            ShowScanToolbar(this.showScanToolStripMenuItem.Checked);
            AppGlobalSettings.Instance.ScanToolbarVisible = this.showScanToolStripMenuItem.Checked;
        }

        void showEditToolMenuItem_Click(object sender, EventArgs e) {
            showEditToolMenuItem.Checked = !showEditToolMenuItem.Checked;
            ShowEditToolbar(this.showEditToolMenuItem.Checked);
            AppGlobalSettings.Instance.EditToolbarVisible = this.showEditToolMenuItem.Checked;
        }

        /// <summary>
        /// The whole strip is hidden only when the edit, action and scan checks are all off.
        /// toolStripSpace2 is also set by ShowActionToolbar, so it follows whichever call ran last.
        /// </summary>
        void ShowEditToolbar(bool visible)
        {
            this.edit_StartLabel.Visible = visible;
            if (this.showEditToolMenuItem.Checked != visible)
            {
                this.showEditToolMenuItem.Checked = visible;
            }
            this.editBtnStart_Label.Visible = visible;
            this.editToolStripButton.Visible = visible;
            this.editLabel.Visible = visible;
            this.editEndLabel.Visible = visible;
            this.toolStripSpace2.Visible = visible;
            if (visible || this.showActionToolStripMenuItem.Checked || this.showScanToolStripMenuItem.Checked)
            {
                this.scanToolStrip.Visible = true;
            }
            else
            {
                this.scanToolStrip.Visible = false;
            }
        }

        /// <summary>
        /// Hides or shows the scan group, then keeps the strip visible while any other group's
        /// check is set.
        /// </summary>
        void ShowScanToolbar(bool visible)
        {
            this.scanToolStripButton.Visible = visible;
            if (this.showScanToolStripMenuItem.Checked != visible)
            {
                this.showScanToolStripMenuItem.Checked = visible;
            }
            this.scn_StartLabel.Visible = visible;
            this.scanLabel.Visible = visible;
            this.scnBtnStart_Label.Visible = visible;
            this.scnEndLabel.Visible = visible;
            if (visible || this.showActionToolStripMenuItem.Checked || this.showEditToolMenuItem.Checked)
            {
                this.scanToolStrip.Visible = true;
            }
            else
            {
                this.scanToolStrip.Visible = false;
            }
        }

        /// <summary>
        /// The check mark is synced before the strip test, which reads all three checks.
        /// </summary>
        void ShowActionToolbar(bool visible)
        {
            if (this.showActionToolStripMenuItem.Checked != visible)
            {
                this.showActionToolStripMenuItem.Checked = visible;
            }
            foreach (ToolStripButton button in this.actionButtons)
            {
                button.Visible = visible;
            }
            this.destinationLabel.Visible = visible;
            this.toolStripSpace2.Visible = visible;
            this.jobToolStripSeparator.Visible = visible;

            this.destinationStartLabel.Visible = visible;
            this.destinationBtnStartLabel.Visible = visible;
            this.actionToolEnd.Visible = visible;

            if (this.showScanToolStripMenuItem.Checked
                || this.showActionToolStripMenuItem.Checked
                || this.showEditToolMenuItem.Checked)
            {
                this.scanToolStrip.Visible = true;
            }
            else
            {
                this.scanToolStrip.Visible = false;
            }
        }

        /// <summary>
        /// Controls the zoom toolbar above the preview, separately from scanToolStrip.
        /// </summary>
        void ShowImageToolbar(bool visible)
        {
            if (this.showImageToolbarToolStripMenuItem.Checked != visible)
            {
                this.showImageToolbarToolStripMenuItem.Checked = visible;
            }
            this.editToolStrip.Visible = this.showImageToolbarToolStripMenuItem.Checked;
        }

        void showActionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.showActionToolStripMenuItem.Checked = !this.showActionToolStripMenuItem.Checked;
            ShowActionToolbar(this.showActionToolStripMenuItem.Checked);
            AppGlobalSettings.Instance.ActionToolbarVisible = this.showActionToolStripMenuItem.Checked;
        }

        void showImageToolbarToolStripMenuItem_Click(object sender, EventArgs e) {
            this.showImageToolbarToolStripMenuItem.Checked = !this.showImageToolbarToolStripMenuItem.Checked;
            ShowImageToolbar(this.showImageToolbarToolStripMenuItem.Checked);
            AppGlobalSettings.Instance.ImageToolbarVisible = this.showImageToolbarToolStripMenuItem.Checked;
        }


        void statusbarToolStripMenuItem_Click(object sender, EventArgs e) {
            // The new state is written to the settings when the form closes.
            statusbarToolStripMenuItem.Checked = !statusbarToolStripMenuItem.Checked;
            statusStrip1.Visible = statusbarToolStripMenuItem.Checked;
            AppGlobalSettings.Instance.StatusBarVisible = statusStrip1.Visible;
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            // Home and End scroll the form itself, and only outside the page scroll styles.
            switch (e.KeyCode) {
                case Keys.Home:
                    SetToHomePosition();
                    break;
                case Keys.End:
                    SetToEndPosition();
                    break;
            }

            base.OnKeyDown(e);
        }

#region Form position control
        void SetToEndPosition() {
            if (!IsPageScrollMode()) {
                this.AutoScrollPosition = new Point(0, this.AutoScrollMinSize.Height);
            }
        }

        void SetToHomePosition() {
            if (!IsPageScrollMode()) {
                this.AutoScrollPosition = new Point(0, 0);
            }
        }
#endregion

        void closeToolStripMenuItem_Click(object sender, EventArgs e) {
            this.Close();
        }
        void versionInformationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (VersionDialog dlg = new VersionDialog())
            {
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// After OK, persists the visibility and order, removes every action button, clears the
        /// action menus and the Send submenu, and rebuilds them from the store. Menu items of
        /// disabled managers are then hidden and the enable state refreshed.
        /// </summary>
        void actionSettingsToolStripMenuItem_Click(object sender, EventArgs e) {
            using (ActionSettingsForm form = new ActionSettingsForm(this.actionDataStore)) {
                if (form.ShowDialog(this) == DialogResult.OK) {
                    this.SaveActionToolbarSettings();

                    this.scanToolStrip.SuspendLayout();
                    foreach (ToolStripItem button in this.actionButtons) {
                        this.scanToolStrip.Items.Remove(button);
                    }
                    this.actionButtons.Clear();
                    this.actionMenus.Clear();
                    this.sendToolStripMenuItem.DropDownItems.Clear();
                    this.InitializeActionTools();
                    ShowActionToolbar(AppGlobalSettings.Instance.ActionToolbarVisible);
                    this.scanToolStrip.ResumeLayout();

                    foreach (ToolStripMenuItem menuItem in this.actionMenus) {
                        Guid typeId = (Guid)menuItem.Tag;
                        ActionManager am = this.actionDataStore.GetActionManager(typeId);
                        if (am != null)
                        {
                            menuItem.Visible = am.Enabled;
                        }
                    }
                    UpdateToolBar();
                }
            }
        }

        /// <summary>
        /// Makes each button's visibility follow its manager's Enabled flag. It then rebuilds
        /// ActionOptions with one entry per manager in the store, keeping the existing entries, so
        /// the stored target ids survive and types no longer in the store drop out.
        /// </summary>
        private void SaveActionToolbarSettings()
        {
            foreach (ToolStripButton item in this.actionButtons)
            {
                Guid typeId = (Guid)item.Tag;
                ActionManager am = this.actionDataStore.GetActionManager(typeId);
                if (am != null)
                {
                    item.Visible = am.Enabled;
                }
            }

            SerializableDictionary<string, ActionOption> newTypeIdList = new SerializableDictionary<string, ActionOption>();
            foreach (ActionManager am in this.actionDataStore.Item)
            {
                ActionOption option = new ActionOption();
                if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(am.TypeId.ToString()))
                {
                    option = AppGlobalSettings.Instance.ActionOptions[am.TypeId.ToString()];
                }
                option.Visible = am.Enabled;
                option.OrderHint = am.OrderHint;

                newTypeIdList.Add(am.TypeId.ToString(), option);
            }
            AppGlobalSettings.Instance.ActionOptions = newTypeIdList;

            AppGlobalSettings.SaveToXmlFile();
        }

        /// <summary>
        /// Skips managers with an empty TypeId and applies the saved order and visibility to
        /// one-time actions. The menu is built in ascending OrderHint. The buttons are built in
        /// descending order because each one is inserted at the same index: hints 1, 2, 3 inserted
        /// as 3, 2, 1 display as 1, 2, 3. List.Sort is not stable, so equal hints can appear in any
        /// order.
        /// </summary>
        void InitializeActionTools() {
            List<ActionManager> sortList = new List<ActionManager>();

            foreach (ActionManager am in this.actionDataStore.Item) {
                if (am.TypeId == Guid.Empty) {
                    continue;
                }
                sortList.Add(am);

                if (am.IsOnetimeActionSupported) {
                    try {
                        string key = am.TypeId.ToString();
                        if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(key))
                        {
                            am.OrderHint = AppGlobalSettings.Instance.ActionOptions[key].OrderHint;
                            am.Enabled = AppGlobalSettings.Instance.ActionOptions[key].Visible;
                        }
                    }
                    catch (IOException) {
                    }
                }
            }
            sortList.Sort(delegate(ActionManager item0, ActionManager item1) {
                if (item0.OrderHint != item1.OrderHint)
                {
                    if (item0.OrderHint < item1.OrderHint)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                return 0;
            });
            CreateActionMenu(sortList);

            sortList.Sort(delegate(ActionManager item0, ActionManager item1) {
                if (item0.OrderHint != item1.OrderHint)
                {
                    if (item0.OrderHint < item1.OrderHint)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                return 0;
            });
            CreateActionButton(sortList);
        }

        /// <summary>
        /// Only one-time actions that are enabled get a Send-menu item.
        /// </summary>
        private void CreateActionMenu(List<ActionManager> sortList)
        {
            foreach (ActionManager am in sortList)
            {
                string file = am.Icon32File;
                if (am.IsOnetimeActionSupported && am.Enabled)
                {
                    try
                    {
                        ToolStripMenuItem item = CreateActionToolMenuItem(am, file);
                        item.Visible = am.Enabled;
                        this.actionMenus.Add(item);
                        this.sendToolStripMenuItem.DropDownItems.Add(item);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Only one-time actions that are enabled and have a readable icon get a button.
        /// </summary>
        private void CreateActionButton(List<ActionManager> sortList)
        {
            this.scanToolStrip.SuspendLayout();
            foreach (ActionManager am in sortList)
            {
                if (am.TypeId == Guid.Empty || !am.IsOnetimeActionSupported)
                {
                    continue;
                }
                string file = am.Icon32File;
                try
                {
                    if (am.Enabled)
                    {
                        ToolStripItem button = CreateActionToolButton(am, file);
                        // An action whose icon cannot be read gets no button.
                        if (button == null)
                        {
                            continue;
                        }
                        button.Visible = am.Enabled;
                        this.actionButtons.Add(button);
                        this.scanToolStrip.Items.Insert(ActionToolBarTailPosition, button);
                    }
                }
                catch (IOException)
                {
                }
            }
            this.scanToolStrip.ResumeLayout();
        }

        #region ICanvasInfo メンバ

        /// <summary>
        /// AutoScrollPosition reads as negative when scrolled, so 100 pixels to the right gives
        /// -100.
        /// </summary>
        public int HorizontalScrollPosition {
            get {
                return this.mainPanel.AutoScrollPosition.X;
            }
        }

        /// <summary>
        /// The flag counts only when pages exist, so closing with an empty list never prompts.
        /// </summary>
        public bool IsDirty {
            get {
                return this.isDirty && this.imageDatabase.ItemCount > 0;
            }
        }

        public int VerticalScrollPosition {
            get {
                return this.mainPanel.AutoScrollPosition.Y;
            }
        }

        public Size CanvasSize {
            get {
                return this.mainPanel.ClientSize;
            }
        }
        #endregion

        /// <summary>
        /// Drops are refused for a device whose EventType is Stan. With no device, the check throws
        /// and falls through to the file test. One supported extension is enough to accept the
        /// drop.
        /// </summary>
        void mainPanel_DragEnter(object sender, DragEventArgs e) {
            try {
                if (this.projectManager.Device.EventType == ScannerEventType.Stan) {
                    e.Effect = DragDropEffects.None;
                    return;
                }
            }
            catch {
            }
            if (e.Data.GetDataPresent("FileDrop")) {
                string[] files = (string[])e.Data.GetData("FileDrop");
                if (IsSupported(files)) {
                    e.Effect = DragDropEffects.Copy;
                }
                else {
                    e.Effect = DragDropEffects.None;
                }
            }
        }

        /// <summary>
        /// The comparison ignores case through upper-casing, so "a.Png" matches ".PNG". It returns
        /// on the first match, so a drop of a.png and b.pdf is accepted and the loader reports the
        /// PDF afterwards.
        /// </summary>
        bool IsSupported(string[] files) {
            Dictionary<string, string> fileFilter = new Dictionary<string, string>();
            fileFilter[".JPG"] = "";
            fileFilter[".JPEG"] = "";
            fileFilter[".JPE"] = "";
            fileFilter[".BMP"] = "";
            fileFilter[".TIF"] = "";
            fileFilter[".TIFF"] = "";
            fileFilter[".PNG"] = "";

            foreach (string file in files) {
                string extension = Path.GetExtension(file).ToUpperInvariant();
                if (fileFilter.ContainsKey(extension)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same Stan check as DragEnter, then starts a non-temporary load so any failures
        /// are listed.
        /// </summary>
        void mainPanel_DragDrop(object sender, DragEventArgs e) {
            try {
                if (this.projectManager.Device.EventType == ScannerEventType.Stan) {
                    e.Effect = DragDropEffects.None;
                    return;
                }
            }
            catch {
            }
            string[] files = (string[])e.Data.GetData("FileDrop");
            FileLoadParam param = new FileLoadParam();
            param.Files = files;
            param.IsTemporary = false;
            if (files.Length > 0) {
                this.toolStripProgressBar1.Visible = true;
                this.StartWorker(param);
            }
        }

        /// <summary>
        /// A request made while a load is running is ignored. The cache is purged before loading,
        /// and the controls are disabled once the worker reports busy.
        /// </summary>
        void StartWorker(FileLoadParam param) {
            if (this.backgroundWorker1.IsBusy) {
                return;
            }
            this.imageDatabase.PurgeCache();
            toolStripStatusLabel1.Text = Properties.Resources.String_LoadingImage;
            this.toolStripProgressBar1.Visible = true;
            this.backgroundWorker1.RunWorkerAsync(param);

            Thread.Sleep(0);
            this.UpdateImageEditorUI();
            this.UpdateToolBar();
            this.SetLoadingStateUI(true);
        }

        /// <summary>
        /// Stores the selected ids with the process id and the operation, so a paste can be limited
        /// to this process. The first selected page is also added as a bitmap for other programs.
        /// Failures are ignored.
        /// </summary>
        void SetClipboardData(int sourceMode) {
            try {
                List<Guid> ids = new List<Guid>();
                foreach (int item in this.GetSelectedItems()) {
                    ids.Add((Guid)this.imageDatabase.GetImageProperty(item, "Id"));
                }
                ImageFileIndices data = new ImageFileIndices(ids.ToArray(), Process.GetCurrentProcess().Id, sourceMode);
                DataObject dataObject = new DataObject();
                dataObject.SetData(data);
                if (this.GetSelectedItems().Count > 0) {
                    dataObject.SetImage(new Bitmap(this.imageDatabase.GetImage(this.GetSelectedItems()[0])));
                }
                Clipboard.SetDataObject(dataObject);
            }
            catch (Exception) {
                //do nothing
            }
        }

        void copyToolStripMenuItem_Click(object sender, EventArgs e) {
            if (this.GetSelectedItems().Count > 0) {
                this.SetClipboardData(CopyOperation);
            }
        }

        void cutToolStripMenuItem_Click(object sender, EventArgs e) {
            if (this.GetSelectedItems().Count > 0) {
                this.SetClipboardData(CutOperation);
            }
        }

        /// <summary>
        /// The cursor is restored even when the paste fails. The dirty flag is set whatever the
        /// outcome.
        /// </summary>
        void pasteToolStripMenuItem_Click(object sender, EventArgs e) {
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject == null) {
                return;
            }
            Cursor oldCursor = this.Cursor;
            try {
                this.Cursor = Cursors.WaitCursor;
                this.DoPaste(dataObject);
            }
            catch (Exception) {
                //do nothing
            }
            finally {
                this.Cursor = oldCursor;
            }
            this.isDirty = true;
        }



        /// <summary>
        /// Data from another process is ignored, because its ids mean nothing in this store.
        /// </summary>
        private void DoPaste(IDataObject dataObject) {
            if (dataObject.GetDataPresent(typeof(ImageFileIndices))) {
                ImageFileIndices data = (ImageFileIndices)dataObject.GetData(typeof(ImageFileIndices));
                this.imageDatabase.PurgeCache();
                int currentProcessId = Process.GetCurrentProcess().Id;

                if (data.ProcessId == currentProcessId) {
                    horizontalThumbnailView.SuspendLayout();

                    if (data.SourceOperation == CopyOperation) {
                        this.DoCopyData(data);
                    }
                    else {
                        this.DoCutData(data);
                    }
                    this.UpdateAutoScrollSize();
                    horizontalThumbnailView.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// The target is the last selected index, or the strip's selection count minus one when
        /// nothing is selected. Ids are moved in reverse, each to that same index, so they end up
        /// in their original order. A negative MoveImage result steps the target back by one, never
        /// below 0. The selection then moves to target plus one with the handlers suppressed.
        /// </summary>
        private void DoCutData(ImageFileIndices files) {
            int itemIndex = horizontalThumbnailView.SelectedIndexes.Count - 1;
            List<int> selectedItemIndexes = GetSelectedItems();
            if (selectedItemIndexes.Count > 0) {
                itemIndex = selectedItemIndexes[selectedItemIndexes.Count - 1];
            }
            List<Guid> reverseList = new List<Guid>();
            foreach (Guid file in files.Items) {
                reverseList.Add(file);
            }
            for (int i = reverseList.Count - 1; i >= 0; i--) {
                Guid file = reverseList[i];
                if (imageDatabase.MoveImage(itemIndex, file, true) < 0) {
                    itemIndex = Math.Max(itemIndex - 1, 0);
                }
            }
            this.RefreshAllViews();

            this.lockViewUpdate = true;
            SelectItem(itemIndex + 1);
            this.lockViewUpdate = false;
        }

        /// <summary>
        /// Returns DisplayName only, with no fallback to the file name, and an empty string when it
        /// is missing.
        /// </summary>
        private string GetItemName(Guid imageId) {
            try {
                object name = imageDatabase.GetImageProperty(imageId, "DisplayName");
                if (name != null) {
                    return (string)name;
                }
            }
            catch {
            }
            return string.Empty;
        }

        /// <summary>
        /// Inserts each copy at the same index in reverse order so the copies keep their original
        /// order. The first failure stops the remaining copies and shows an error.
        /// </summary>
        private void DoCopyData(ImageFileIndices files) {
            int itemIndex = horizontalThumbnailView.SelectedIndexes.Count - 1;

            List<int> selectedItemIndexes = GetSelectedItems();
            if (selectedItemIndexes.Count > 0) {
                itemIndex = selectedItemIndexes[selectedItemIndexes.Count - 1];
            }
            List<Guid> reverseList = new List<Guid>();
            foreach (Guid file in files.Items) {
                reverseList.Add(file);
            }
            try {
                for (int i = reverseList.Count - 1; i >= 0; i--) {
                    Guid file = reverseList[i];
                    using (IImageReader reader = imageDatabase.CreateImageReader(imageDatabase.FindIndex(file))) {
                        string itemName = GetItemName(file);
                        if (reader != null) {
                            this.PasteImage(itemIndex, reader, itemName);
                        }
                    }
                }
            }
            catch (Exception) {
                MessageBox.Show(this, Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.RefreshAllViews();
        }

        /// <summary>
        /// Decodes the source line by line into a new temporary PNG and inserts it after index,
        /// where the new page is read back at index + 1. Its display name is the copy format,
        /// capped at 97 characters before CreateNewDisplayName makes it unique.
        /// </summary>
        private void PasteImage(int index, IImageReader reader, string itemName) {
            string fileName = ProjectUtility.GetTempFileName(".png");
            using (IImageWriter writer = new PngFileWriterFactory().CreateFileWriter(fileName, reader.Width, reader.Height, reader.PixelFormat, reader.HorizontalResolution, reader.VerticalResolution, reader.Palette)) {
                reader.SeekToBegin();
                // The buffer is sized for four bytes per pixel.
                byte[] line = new byte[reader.Width * 4];
                int height = reader.Height;
                for (int i = 0; i < height; i++) {
                    reader.ReadLine(line);
                    writer.WriteLine(line);
                }
            }
            this.imageDatabase.InsertImage(index, fileName, true);
            try {
                Guid id = (Guid)this.imageDatabase.GetImageProperty(index + 1, "Id");
                string displayName = string.Format(CultureInfo.CurrentCulture, Properties.Resources.String_CopyName, itemName);
                if (displayName.Length > 97) {
                    displayName = displayName.Substring(0, 97);
                }
                this.imageDatabase.SetImageProperty(id, "DisplayName", CreateNewDisplayName(id, displayName));
            }
            catch {
            }
        }

        /// <summary>
        /// Scans every page except imageId, and on a clash retries with base_NNN from the start.
        /// With "Scan" and "Scan_001" present, "Scan" becomes "Scan_001", which clashes and becomes
        /// "Scan_002", which is free. An unreadable page is skipped.
        /// </summary>
        private string CreateNewDisplayName(Guid imageId, string itemName) {
            int count = 1;
            string newItemName = itemName;
            bool foundFlag = false;
            int i = 0;
            while (i < this.imageDatabase.ItemCount) {
                try {
                    foundFlag = false;
                    Guid id = (Guid)this.imageDatabase.GetImageProperty(i, "Id");
                    if (id != imageId) {
                        if (this.GetItemName(id) == newItemName) {
                            newItemName = itemName + @"_" + count.ToString("D3", CultureInfo.InvariantCulture);
                            count++;
                            i = 0;
                            foundFlag = true;
                        }
                    }
                }
                catch {
                }
                if (!foundFlag) {
                    i++;
                }
            }
            return newItemName;
        }

        void fromScannerToolStripMenuItem_Click(object sender, EventArgs e) {
            this.LoadFromScanner(false, FileLoadOperation.Add, UseMivolixScanMode);
        }

        /// <summary>
        /// Always true, so LoadFromScanner always takes the scan-dialog path.
        /// </summary>
        bool UseMivolixScanMode
        {
            get
            {
                return true;
            }
        }

        private void LoadFromScanner(bool shouldClearData, FileLoadOperation operation, bool showTwainUI)
        {
            shouldClearData = false;
            operation = FileLoadOperation.Add;
            // With no device yet, selection is attempted once without forcing the dialog. The scan
            // is abandoned if no device results.
            if (this.projectManager == null) {
                try {
                    this.SelectDevice(false);
                }
                catch (Exception) {
                    //do nothing
                }
            }
            if (this.projectManager == null) {
                return;
            }

            if (showTwainUI) {
                ScanWithTwainUI(shouldClearData, operation);
                // Brings the main window back to the front after the scan dialog closes.
                this.Activate();
            }
        }

        private void ScanWithTwainUI(bool shouldClearData, FileLoadOperation operation) {
            using (ScanProgressDialog dlg = new ScanProgressDialog())
            {
                // Returns the paths of the scanned files. The window is brought forward both
                // before and after the load starts.
                List<string> fileList = dlg.StartStan(this, this.projectManager);
                UnsafeNativeMethods.SetForegroundWindow(this.Handle);
                this.ProcessScanData(shouldClearData, operation, fileList.ToArray());
                UnsafeNativeMethods.SetForegroundWindow(this.Handle);
            }
        }

        /// <summary>
        /// Marks the document dirty only when files came back. The load is temporary, so failures
        /// are not listed, and it inserts at the first selected page. The strip is cleared before
        /// the worker rebuilds it.
        /// </summary>
        private void ProcessScanData(bool shouldClearData, FileLoadOperation operation, string[] fileList)
        {
            if (shouldClearData) {
                this.imageDatabase.Clear();
            }

            if (fileList.Length != 0) {
                this.isDirty = true;
            }

            FileLoadParam param = new FileLoadParam();
            param.IsTemporary = true;
            param.Operation = operation;
            if (this.GetSelectedItems().Count > 0) {
                param.InsertPosition = this.GetSelectedItems()[0];
            }
            List<int> processItems = new List<int>();
            param.ReplaceItems = processItems;

            horizontalThumbnailView.ClearItems();

            param.Files = fileList;
            this.StartWorker(param);
        }

        void deleteImageToolStripMenuItem_Click(object sender, EventArgs e) {
            this.DeleteSelectedItem();
        }

        /// <summary>
        /// Clicking the combo applies the current text as a zoom, with the TextUpdate handler
        /// suppressed.
        /// </summary>
        void toolStripViewRangeCombo_Click(object sender, EventArgs e) {
            this.updatingZoom = true;
            this.UpdateViewZoom();
            this.updatingZoom = false;
        }

        /// <summary>
        /// Skipped while a zoom update is already running.
        /// </summary>
        void toolStripViewRangeCombo_TextUpdate(object sender, EventArgs e) {
            if (this.updatingZoom) {
                return;
            }
            this.updatingZoom = true;
            this.UpdateViewZoom();
            this.updatingZoom = false;
        }

        /// <summary>
        /// Example: "125%" parses as 125, giving a rate of 1.25 and Actual_Size. Text that does not
        /// parse, such as "abc", is replaced with the current rate, such as "100.0%". Parsing uses
        /// the current culture.
        /// </summary>
        void UpdateViewZoom() {
            double zoom = 100.0;
            if (double.TryParse(this.toolStripViewRangeCombo.Text.TrimEnd('%'), out zoom)) {
                this.pageZoomRate = zoom / 100.0;
                double finalZoomRate = this.pageZoomRate;
                this.UpdatePageFitStyle(PageZoomMode.Actual_Size);
                // ActualSizeZoom can clamp the requested rate. The combo text is rewritten only
                // when the applied rate differs by more than ZoomEpsilon, so in-range typing is left
                // as typed.
                if (finalZoomRate + ActualSizeZoom.ZoomEpsilon <= this.pageZoomRate || finalZoomRate - ActualSizeZoom.ZoomEpsilon >= this.pageZoomRate) {
                    this.toolStripViewRangeCombo.Text = (this.pageZoomRate * 100).ToString("F1", CultureInfo.CurrentCulture) + "%";
                }
            }
            else {
                this.toolStripViewRangeCombo.Text = (this.pageZoomRate * 100).ToString("F1", CultureInfo.CurrentCulture) + "%";
            }
        }

        /// <summary>
        /// Used by the toolbar button, the menu item, and the wheel through ZoomIn.
        /// </summary>
        void zoomInToolStripButton_Click(object sender, EventArgs e) {
            this.ZoomIn();
        }

        /// <summary>
        /// Example: from "60.0%" the first step above 60 is 75, giving "75.0%". At 400 or above it
        /// stays at 400. Unparsable text leaves the zoom unchanged.
        /// </summary>
        void ZoomIn() {
            double curZoom = 100.0;
            if (double.TryParse(this.toolStripViewRangeCombo.Text.TrimEnd('%'), out curZoom)) {
                double nextValue = ZoomList[ZoomList.Length - 1];
                for (int i = 0; i < ZoomList.Length; i++) {
                    if (ZoomList[i] > curZoom) {
                        nextValue = ZoomList[i];
                        break;
                    }
                }
                this.pageZoomRate = nextValue / 100.0;
                this.toolStripViewRangeCombo.Text = (this.pageZoomRate * 100).ToString("F1", CultureInfo.CurrentCulture) + "%";
                this.UpdatePageFitStyle(PageZoomMode.Actual_Size);
            }
        }

        void zoomOutToolStripButton_Click(object sender, EventArgs e) {
            this.ZoomOut();
        }

        /// <summary>
        /// Example: from 60 the first step below is 50. At 10 or below no step is smaller, so 5
        /// stays 5.
        /// </summary>
        void ZoomOut() {
            double curZoom = 100.0;
            if (double.TryParse(this.toolStripViewRangeCombo.Text.TrimEnd('%'), out curZoom)) {
                double nextValue = curZoom;
                for (int i = ZoomList.Length - 1; i >= 0; i--) {
                    if (ZoomList[i] < curZoom) {
                        nextValue = ZoomList[i];
                        break;
                    }
                }
                this.pageZoomRate = nextValue / 100.0;
                this.toolStripViewRangeCombo.Text = (this.pageZoomRate * 100).ToString("F1", CultureInfo.CurrentCulture) + "%";
                this.UpdatePageFitStyle(PageZoomMode.Actual_Size);
            }
        }

        /// <summary>
        /// Rebuilds the thumbnails and recomputes the scroll area after bulk changes to the store.
        /// </summary>
        void RefreshAllViews() {
            this.CreateThumbnailList(false);
            this.horizontalThumbnailView.Invalidate();
            this.UpdateAutoScrollSize();
        }

        #region Special Functions for Category D scanner
        /// <summary>
        /// Each of these scan handlers passes its FileLoadOperation and marks the document dirty,
        /// even if no page arrives.
        /// </summary>
        void addFromScannerToolStripMenuItem1_Click(object sender, EventArgs e) {
            this.LoadFromScanner(false, FileLoadOperation.Add, UseMivolixScanMode);
            this.isDirty = true;
        }

        void insertFromScannerToolStripMenuItem1_Click(object sender, EventArgs e) {
            this.LoadFromScanner(false, FileLoadOperation.Insert, UseMivolixScanMode);
            this.isDirty = true;
        }

        void replaceFromScannerToolStripMenuItem1_Click(object sender, EventArgs e) {
            this.LoadFromScanner(false, FileLoadOperation.Replace, UseMivolixScanMode);
            this.isDirty = true;
        }

        void addFromFileToolStripMenuItem_Click(object sender, EventArgs e) {
            this.LoadFiles(true);
            this.isDirty = true;
        }
        #endregion

        /// <summary>
        /// Choosing a preset applies it in the same way as typed text.
        /// </summary>
        private void toolStripViewRangeCombo_SelectedIndexChanged(object sender, EventArgs e) {
            UpdateViewZoom();
        }

        /// <summary>
        /// Edits a copy of the default naming scheme. An accepted scheme replaces the default and
        /// is written when the form closes.
        /// </summary>
        void applicationOptionToolStripMenuItem_Click(object sender, EventArgs e) {
            using (FileNameOptionDialogForm dlg = new FileNameOptionDialogForm()) {
                dlg.NameScheme = new FileNamingScheme(this.GetDefaultScheme());
                if (dlg.ShowDialog(this) == DialogResult.OK) {
                    this.defaultNameSetting = dlg.NameScheme;
                }
            }
        }

        /// <summary>
        /// Outside the Easy UI, the window shrinks to the toolbar and status bar, its height is
        /// locked by equal minimum and maximum, its width is capped at 9999 and maximize is
        /// disabled. The Easy UI restores sizing with a height of 500. The Edit and View menus
        /// appear only in the Easy UI.
        /// </summary>
        void UpdateMainUIMode() {
            if (AppGlobalSettings.Instance.AppUIMode != (int)(AppUIMode.EasyUI)) {
                scanToolStrip.Visible = true;

                //if not restore the normal size, the ClientSize does not change.
                if (WindowState == FormWindowState.Maximized) {
                    WindowState = FormWindowState.Normal;
                }
                ClientSize = new Size(ClientSize.Width, scanToolStrip.Bottom + statusStrip1.Height);
                this.MinimumSize = new Size(0, this.Height);
                this.MaximumSize = new Size(9999, this.Height);
                MaximizeBox = false;
            }
            else {
                FormBorderStyle = FormBorderStyle.Sizable;
                statusStrip1.SizingGrip = true;
                this.MinimumSize = new Size(0, 0);
                this.MaximumSize = new Size(0, 0);
                Size = new Size(Size.Width, 500);
                MaximizeBox = true;
            }
            editToolStripMenuItem.Visible = (AppGlobalSettings.Instance.AppUIMode == (int)(AppUIMode.EasyUI));
            this.viewToolStripMenuItem.Visible = (AppGlobalSettings.Instance.AppUIMode == (int)(AppUIMode.EasyUI));
        }

        delegate DialogResult ShowConfirmationDelegate(IWin32Window window, IImageFilterSetting setting, IImageDatabase database, bool isSeparator);

        /// <summary>
        /// Filter processing may call this from another thread. Invoke runs the confirmation dialog
        /// on the UI thread.
        /// </summary>
        public DialogResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, bool isSeparator) {
            if (this.InvokeRequired) {
                return (DialogResult)this.Invoke(new ShowConfirmationDelegate(JobSeparationFilterManager.ShowFilterResultConfirmation), this, setting, database, isSeparator);
            }
            else {
                return JobSeparationFilterManager.ShowFilterResultConfirmation(this, setting, database, isSeparator);
            }
        }

        private void helpToolStripMenuItem1_Click(object sender, EventArgs e) {
            HelpUtility.ShowHelp(this, 0);
        }

        private void undoToolStripMenuItem_Click(object sender, EventArgs e) {
            if (MessageBox.Show(Properties.Resources.Message_ResetImage, Properties.Resources.String_AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK) {
                DoReset();
            }
        }

        /// <summary>
        /// For each selected page with a stored original, copies that original to a new temporary
        /// file and swaps it in, so the stored original stays available for a later undo. A failure
        /// on one page skips only that page. The selection is restored afterwards.
        /// </summary>
        private void DoReset() {
            List<int> selected = this.GetSelectedItems();
            foreach (int index in selected) {
                try {
                    Guid id = (Guid)this.imageDatabase.GetImageProperty(index, "Id");
                    string file = this.originalDataManager.GetOriginalFile(id);
                    if (File.Exists(file)) {
                        string dstFile = ProjectUtility.GetTempFileName(Path.GetExtension(file));
                        File.Copy(file, dstFile);
                        this.imageDatabase.SetImage(id, dstFile, true);
                    }
                }
                catch {
                }
            }
            this.RefreshAllViews();
            if (selected.Count > 0) {
                this.SelectItems(selected.ToArray());
            }
            this.isDirty = true;
        }

        private void scanToolStripMenuItem_DropDownOpening(object sender, EventArgs e) {
        }

        private void sepiaToolStripMenuItem_Click(object sender, EventArgs e) {
            using (SepiaEffect effect = new SepiaEffect()) {
                this.DoEffect(effect);
            }
        }

        private void bWToolStripMenuItem_Click(object sender, EventArgs e) {
            using (BWEffect effect = new BWEffect()) {
                this.DoEffect(effect);
            }
        }

        private void softFocusToolStripMenuItem_Click(object sender, EventArgs e) {
            using (SoftFocus effect = new SoftFocus()) {
                this.DoEffect(effect);
            }
        }

        /// <summary>
        /// Purges the cache first when memory is high, then runs the effect dialog with the cache
        /// lock held. After the dialog it purges and disposes the previews before swapping the
        /// results in, saving originals for pages edited for the first time. Any failure shows a
        /// generic error.
        /// </summary>
        private void DoEffect(IBitmapEffect effect) {
            this.PrepareEffect();
            try {
                List<int> items = this.GetSelectedItems();
                bool hasChanged = false;
                using (ImageProcessorForm form = new ImageProcessorForm()) {
                    if (items.Count > 0) {
                        using (this.imageDatabase.CreateCacheLock()) {
                            form.Effect = effect;
                            form.SetTarget(this.imageDatabase, items.ToArray());
                            hasChanged = this.ProcessEffectDialog(form);
                        }
                        Stopwatch sw = new Stopwatch();
                        sw.Start();
                        this.imageDatabase.PurgeCache();
                        form.DisposeImage();
                        if (hasChanged) {
                            this.UpdateProcessedImage(form, items);
                        }
                        sw.Stop();
                    }
                }
                items.Sort();
                // The selection is restored only when something changed.
                if (items.Count > 0 & hasChanged) {
                    this.SelectItems(items.ToArray());
                    this.isDirty = true;
                }
            }
            catch {
                MessageBox.Show(Properties.Resources.Message_UnknownError);
            }
            this.UpdateItemSelectionStatus();
        }

        /// <summary>
        /// A private memory threshold of 128 MB (134,217,728 bytes). If the size query fails, the
        /// cache is purged anyway.
        /// </summary>
        private void PrepareEffect() {
            try {
                Process process = Process.GetCurrentProcess();
                if (process.PrivateMemorySize64 > 128L * 1024 * 1024) {
                    this.imageDatabase.PurgeCache();
                }
            }
            catch {
                this.imageDatabase.PurgeCache();
            }
        }

        /// <summary>
        /// The busy lock keeps main panel paints from decoding pages while the dialog is open.
        /// </summary>
        private bool ProcessEffectDialog(ImageProcessorForm form) {
            bool hasChanged = false;
            using (new BusyLock(this)) {
                hasChanged = (form.ShowDialog(this) == DialogResult.OK);
            }
            return hasChanged;
        }

        /// <summary>
        /// Result i belongs to items[i], the order given to SetTarget. The original is saved only
        /// once per id, so undo returns to the state before the first edit.
        /// </summary>
        private void UpdateProcessedImage(ImageProcessorForm form, List<int> items) {
            Cursor oldCursor = this.Cursor;
            try {
                this.Cursor = Cursors.WaitCursor;
                for (int i = 0; i < items.Count; i++) {
                    string resultFile = form.GetResultFile(i);
                    if (File.Exists(resultFile)) {
                        Guid id = (Guid)this.imageDatabase.GetImageProperty(items[i], "Id");
                        if (!this.originalDataManager.ContainsImage(id)) {
                            this.originalDataManager.SaveOriginal(id, this.imageDatabase);
                        }
                        this.imageDatabase.SetImage(id, resultFile, true);
                    }
                }
                // Rebuilds the thumbnails and keeps the strip's scroll position.
                CreateThumbnailList(true);
            }
            finally {
                this.Cursor = oldCursor;
            }
        }

        private void redEyeCorrectionToolStripMenuItem_Click(object sender, EventArgs e) {
            using (RedeyeCorrectionEffect effect = new RedeyeCorrectionEffect()) {
                this.DoEffect(effect);
            }
        }

        /// <summary>
        /// Returns the indices in the order the visible view reports them, which is not always
        /// sorted.
        /// </summary>
        private List<int> GetSelectedItems() {
            List<int> selectedItems = new List<int>();
            if (this.IsThumbnailMode) {
                foreach (int itemIndex in this.thumbnailView1.SelectedIndices) {
                    selectedItems.Add(itemIndex);
                }
            }
            else {
                foreach (int itemIndex in this.horizontalThumbnailView.SelectedIndexes) {
                    selectedItems.Add(itemIndex);
                }
            }
            return selectedItems;
        }

        private void trimmingToolStripMenuItem_Click(object sender, EventArgs e) {
            using (CroppingEffect effect = new CroppingEffect()) {
                DoEffect(effect);
            }
        }

        private void autoCorrectionToolStripMenuItem1_Click(object sender, EventArgs e) {
            using (AutoLevelEffect effect = new AutoLevelEffect()) {
                DoEffect(effect);
            }
        }

        private void manualCorrectionToolStripMenuItem_Click(object sender, EventArgs e) {
            using (ManualRetouchEffect effect = new ManualRetouchEffect()) {
                DoEffect(effect);
            }
        }

        private void rotationToolStripMenuItem_Click(object sender, EventArgs e) {
            using (RotationEffect effect = new RotationEffect()) {
                DoEffect(effect);
            }
        }

        private void thumbnailListView_BeforeLabelEdit(object sender, LabelEditEventArgs e) {
        }

        /// <summary>
        /// An empty label, a DisplayName already used by another page, or an invalid file-name
        /// character cancels the edit. If a check itself throws, the rename is still applied.
        /// </summary>
        private void thumbnailListView_AfterLabelEdit(object sender, LabelEditEventArgs e) {
            if (string.IsNullOrEmpty(e.Label)) {
                e.CancelEdit = true;
                return;
            }
            try {
                for (int i = 0; i < this.imageDatabase.ItemCount; i++) {
                    if (i != e.Item) {
                        if (e.Label == (string)this.imageDatabase.GetImageProperty(i, "DisplayName")) {
                            MessageBox.Show(Properties.Resources.Message_SameNameExist, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            e.CancelEdit = true;
                            return;
                        }
                    }
                }
                char[] invalidChars = Path.GetInvalidFileNameChars();
                foreach (char c in invalidChars) {
                    if (e.Label.IndexOf(c) >= 0) {
                        //詳細を表示する。
                        MessageBox.Show(Properties.Resources.Message_InvalidFileNameChars.Replace(@"\n", Environment.NewLine),
                            Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.CancelEdit = true;
                        return;
                    }
                }
            }
            catch {
            }
            this.imageDatabase.SetImageProperty(e.Item, "DisplayName", e.Label);
        }

        /// <summary>
        /// Capturing the mouse keeps drag events arriving when the pointer leaves the panel.
        /// </summary>
        private void mainPanel_MouseDown(object sender, MouseEventArgs e) {
            mainPanel.Capture = true;
            this.ptClickPosition = e.Location;
        }

        /// <summary>
        /// Example: the scroll position reads (-100,-50), and the mouse moves 10 pixels right and 5
        /// down. The new position is (100-10, 50-5) = (90,45), so the content follows the mouse.
        /// The setter takes positive values while the getter returns negative ones.
        /// </summary>
        private void mainPanel_MouseMove(object sender, MouseEventArgs e) {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left) {
                if (this.ptClickPosition != Point.Empty) {
                    int vertValue = e.Location.Y - this.ptClickPosition.Y;
                    int horizValue = e.Location.X - this.ptClickPosition.X;
                        horizValue = -this.mainPanel.AutoScrollPosition.X - horizValue;
                        vertValue = -this.mainPanel.AutoScrollPosition.Y - vertValue;
                    this.mainPanel.AutoScrollPosition = new Point(horizValue, vertValue);
                }
                this.ptClickPosition = e.Location;
            }
        }

        private void mainPanel_MouseUp(object sender, MouseEventArgs e) {
            // Point.Empty marks that no drag is in progress.
            this.ptClickPosition = Point.Empty;
            mainPanel.Capture = false;
        }

        private void thumbnailModeButton_Click(object sender, EventArgs e) {
            this.EnterThumbnailMode();
        }

        /// <summary>
        /// The selection is captured before switching, because GetSelectedItems reads whichever
        /// view is visible.
        /// </summary>
        private void EnterThumbnailMode() {
            int[] selectedItems = this.GetSelectedItems().ToArray();
            viewSplitContainer.Visible = false;
            thumbnailView1.Visible = true;
            CreateThumbnailList(false);
            this.SelectItems(selectedItems);
            this.UpdateItemSelectionStatus();
            mainPanel.Invalidate();
            thumbnailView1.UpdateImageEditorUI();
            thumbnailView1.Invalidate();
        }

        /// <summary>
        /// Same order in reverse: the selection is read from the grid before it is hidden, then
        /// applied to the strip.
        /// </summary>
        private void thumbnailView1_HideThumbnail(object sender, EventArgs e)
        {
            int[] selectedItems = this.GetSelectedItems().ToArray();
            viewSplitContainer.Visible = true;
            thumbnailView1.Visible = false;

            this.CreateThumbnailList(false);
            if (!this.IsThumbnailMode && this.pageZoom != PageZoomMode.Page_Fit)
            {
                this.UpdateAutoScrollSize();
            }
            this.horizontalThumbnailView.SelectItems(selectedItems);
            this.UpdateItemSelectionStatus();
            this.mainPanel.Invalidate();
        }

        public ImageDatabase GetDatabase() {
            return imageDatabase;
        }

        private void renameToolStripButton_Click(object sender, EventArgs e) {
            this.EnterRenameInPreviewMode();
        }

        private void EnterRenameInPreviewMode() {
            this.horizontalThumbnailView.EnterEdit();
        }

        /// <summary>
        /// Names every page from the chosen scheme. CreateNew advances the counters after each page
        /// and makes each name unique. The confirmation text turns its literal backslash-n into
        /// newlines.
        /// </summary>
        private void batchRenameToolStripMenuItem_Click(object sender, EventArgs e) {
            using (FileNameOptionDialogForm dlg = new FileNameOptionDialogForm()) {
                dlg.Text = Properties.Resources.String_BatchRename;
                if (dlg.ShowDialog(this) == DialogResult.OK) {
                    if (MessageBox.Show(Properties.Resources.Message_BatchRenameConfirmation.Replace(@"\n", "\n"), Properties.Resources.String_AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK) {
                        FileNamingScheme scheme = dlg.NameScheme;
                        for (int i = 0; i < this.imageDatabase.ItemCount; i++) {
                            this.imageDatabase.SetImageProperty(i, "DisplayName", this.CreateNew(scheme));
                        }
                        this.CreateThumbnailList(false);
                    }
                }
            }
        }

        private INamingSchemeItem GetDefaultDateTimeNameFormat() {
            return new DateTimeCharacterNamingItem(DateTime.Now, ProjectUtility.GetDefaultDateFormat());
        }

        /// <summary>
        /// Advances every counter item in the scheme by one.
        /// </summary>
        private void AddCounter(FileNamingScheme scheme) {
            for (int i = 0; i < scheme.Count; i++) {
                INamingSchemeItem item = scheme.GetItem(i);
                if (item is CounterCharacterNamingItem) {
                    ((CounterCharacterNamingItem)item).Counter = ((CounterCharacterNamingItem)item).Counter + 1;
                }
            }
        }

        /// <summary>
        /// Makes baseName unique against every page. Guid.Empty excludes no page.
        /// </summary>
        public string Create(string baseName) {
            return CreateNewDisplayName(Guid.Empty, baseName);
        }

        /// <summary>
        /// A null scheme uses the shared default, whose counters keep advancing across calls for
        /// the whole session.
        /// </summary>
        public string CreateNew(FileNamingScheme scheme) {
            if (scheme == null) {
                scheme = this.GetDefaultScheme();
            }
            string result = this.Create(scheme.ToString());
            AddCounter(scheme);
            return result;
        }

        /// <summary>
        /// Naming scheme for saves. The encoder selects a page with SetPageIndex, and ToString
        /// returns that page's DisplayName plus _NNN from the first counter item, passed through
        /// GetValidFileName. Any failure yields "img". The readers belong to DoSaveWithDefault,
        /// which disposes them, and Clone shares the same readers.
        /// </summary>
        class DisplayNameNamingScheme : FileNamingScheme {
            int index = 0;
            readonly List<IImageReader> files = new List<IImageReader>();
            CounterCharacterNamingItem counter;

            public void AddFile(IImageReader file) {
                this.files.Add(file);
            }

            public override string ToString() {
                try {
                    string name = (string)this.files[index].GetProperty("DisplayName");
                    // The counter item is looked up once and then reused.
                    if (counter == null) {
                        for (int i = 0; i < this.Count; i++) {
                            if (this.GetItem(i) is CounterCharacterNamingItem) {
                                counter = (CounterCharacterNamingItem)this.GetItem(i);
                                break;
                            }
                        }
                    }
                    if (counter != null) {
                        // Example: counter 7 gives "Page_007".
                        name = name + @"_" + counter.Counter.ToString("D3", CultureInfo.InvariantCulture);
                    }
                    name = ProjectUtility.GetValidFileName(name);
                    return name;
                }
                catch {

                }
                return "img";
            }

            public override void SetPageIndex(int index) {
                this.index = index;
            }

            public override Object Clone() {
                DisplayNameNamingScheme scheme = new DisplayNameNamingScheme();
                scheme.index = this.index;
                foreach (IImageReader file in this.files) {
                    scheme.AddFile(file);
                }
                return scheme;
            }
        }

        /// <summary>
        /// Loads the scheme lazily from its ini. When the file is missing or fails to load, it uses
        /// "img", the current date and time, and a counter item.
        /// </summary>
        private FileNamingScheme GetDefaultScheme() {
            if (this.defaultNameSetting == null) {
                this.defaultNameSetting = new FileNamingScheme();
                string path = MainForm.GetDefaultNameSettingPath();
                try {
                    if (File.Exists(path)) {
                        this.defaultNameSetting.Load(path);
                    }
                    else {
                        this.defaultNameSetting.Add(new FixedStringCharacterNamingItem("img", false));
                        this.defaultNameSetting.Add(GetDefaultDateTimeNameFormat());
                        this.defaultNameSetting.Add(new CounterCharacterNamingItem(3, 1));
                    }
                }
                catch {
                    this.defaultNameSetting = new FileNamingScheme();
                    this.defaultNameSetting.Add(new FixedStringCharacterNamingItem("img", false));
                    this.defaultNameSetting.Add(GetDefaultDateTimeNameFormat());
                    this.defaultNameSetting.Add(new CounterCharacterNamingItem(3, 1));
                }
            }
            return this.defaultNameSetting;
        }

        private void editToolStripButton_Click(object sender, EventArgs e) {
            this.editToolStripButton.ShowDropDown();
        }

        /// <summary>
        /// The effect entries are enabled only while a page is selected.
        /// </summary>
        private void editToolStripButton_DropDownOpening(object sender, EventArgs e) {
            bool exists = this.HasImageSelection;
            this.trimmingToolStripMenuItem.Enabled = exists;
            this.rotationToolStripMenuItem.Enabled = exists;
            this.redEyeCorrectionToolStripMenuItem.Enabled = exists;
            this.sepiaToolStripMenuItem.Enabled = exists;
            this.bWToolStripMenuItem.Enabled = exists;
            this.softFocusToolStripMenuItem.Enabled = exists;
            this.manualCorrectionToolStripMenuItem.Enabled = exists;
            this.autoCorrectionToolStripMenuItem1.Enabled = exists;
        }

        private void thumbnailView1_ItemSelectionChanged(object sender, EventArgs e) {
            this.UpdatePageInfoStatus();
            this.UpdateImageEditorUI();
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e) {
            if (this.IsThumbnailMode) {
                this.thumbnailView1.SelectAllItem();
            }
            else {
                this.horizontalThumbnailView.SelectAllItem();
            }
        }

        /// <summary>
        /// Same rule as the toolbar drop-down, applied to the Edit menu's image submenu.
        /// </summary>
        private void editImageToolStripMenuItem_DropDownOpening(object sender, EventArgs e) {
            bool exists = this.HasImageSelection;
            this.trimmingToolStripMenuItem1.Enabled = exists;
            this.rotateToolStripMenuItem1.Enabled = exists;
            this.redEyeCorrectionToolStripMenuItem1.Enabled = exists;
            this.sepiaToolStripMenuItem1.Enabled = exists;
            this.bWToolStripMenuItem1.Enabled = exists;
            this.softFocusToolStripMenuItem1.Enabled = exists;
            this.manualRetouchToolStripMenuItem.Enabled = exists;
            this.autoEnhanceToolStripMenuItem.Enabled = exists;
            this.redEyeCorrectionToolStripMenuItem1.Enabled = exists;
        }

        private void renameToolStripMenuItem_Click(object sender, EventArgs e) {
            if (this.IsThumbnailMode) {
                this.thumbnailView1.EnterRenameMode();
            }
            else {
                EnterRenameInPreviewMode();
            }
        }

        private void renameToolStripMenuItem1_Click(object sender, EventArgs e) {
            if (this.IsThumbnailMode) {
                this.thumbnailView1.EnterRenameMode();
            }
            else {
                EnterRenameInPreviewMode();
            }
        }

        private void thumbnailView1_RenameSelectedItem(object sender, EventArgs e) {
            if (this.IsThumbnailMode) {
                this.thumbnailView1.EnterRenameMode();
            }
            else {
                EnterRenameInPreviewMode();
            }
        }

        private void thumbnailView1_DeleteSelectedItems(object sender, EventArgs e) {
            this.DeleteSelectedItem();
        }

        private void mainPanel_WheelZoom(object sender, MouseEventArgs e) {
            // A positive wheel delta zooms in. Zero or negative zooms out one step.
            if (e.Delta > 0) {
                ZoomIn();
            }
            else {
                ZoomOut();
            }
        }

        /// <summary>
        /// Holds the screen DPI captured at startup. Instance is null until Create runs.
        /// </summary>
        internal class ScreenManager {
            static ScreenManager instance = null;
            public static void Create(Control control) {
                instance = new ScreenManager();
                using (Graphics g = control.CreateGraphics()) {
                    instance = new ScreenManager();
                    instance.DpiX = g.DpiX;
                    instance.DpiY = g.DpiY;
                }
            }
            public static void Create(Graphics g) {
                instance = new ScreenManager();
                instance.DpiX = g.DpiX;
                instance.DpiY = g.DpiY;
                 
            }

            public static ScreenManager Instance {
                get {
                    return instance;
                }
            }

            public float DpiX {
                get;
                set;
            }
            public float DpiY {
                get;
                set;
            }
        }

        /// <summary>
        /// Serves two roles. The factory fills Size, the resolutions and a decoded Image for
        /// display, with no file attached. Create opens it as a line reader on an IImageFile for
        /// saving and copying. Its float resolutions are rounded for IImageReader, so 299.7 becomes
        /// 300.
        /// </summary>
        class PngDbImage : IDbImage {
            string fileName = String.Empty;
            Mivolix.PhotoScan.IO.PngReader readerImpl = null;
            private readonly IImageFile file;
            public PngDbImage(IImageFile file) {
                this.file = file;
            }

            #region IDbImage メンバ
            public int FrameCount {
                get { return 1; }
            }

            public int SelectActiveFrame(int index) {
                return 0;
            }

            public Size Size
            {
                get;
                set;
            }

            public float HorizontalResolution
            {
                get;
                set;
            }

            public float VerticalResolution
            {
                get;
                set;
            }

            int IImageReader.HorizontalResolution
            {
                get
                {
                     return (int)Math.Round(this.HorizontalResolution);
                }
            }

            int IImageReader.VerticalResolution
            {
                get
                {
                    return (int)Math.Round(this.VerticalResolution);
                }
            }
             
            public System.Drawing.Imaging.PixelFormat PixelFormat
            {
                get;
                set;
            }

            public System.Drawing.Image Image
            {
                get;
                set;
            }

            public void Dispose()
            {
                if (this.Image != null)
                {
                    this.Image.Dispose();
                    this.Image = null;
                }
                if (this.readerImpl != null)
                {
                    this.readerImpl.Dispose();
                    this.readerImpl = null;
                }
            }

            /// <summary>
            /// Any earlier reader is disposed first. One DPI value is used for both axes.
            /// </summary>
            public bool Open(string fileName) {
                this.fileName = fileName;
                if (this.readerImpl != null) {
                    this.readerImpl.Dispose();
                    this.readerImpl = null;
                }
                this.readerImpl = new Mivolix.PhotoScan.IO.PngReader();
                if (this.readerImpl.Open(fileName)) {
                    this.Size = new Size(this.readerImpl.Width, this.readerImpl.Height);
                    this.VerticalResolution = this.HorizontalResolution = this.readerImpl.Dpi;
                    this.PixelFormat = this.readerImpl.Format;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Returns false when no file is open.
            /// </summary>
            public bool ReadLine(byte[] buffer) {
                if (this.readerImpl == null) {
                    return false;
                }
                return this.readerImpl.ReadLine(buffer);
            }

            public int Stride
            {
                get;
                set;
            }

            public int Width
            {
                get {
                    return this.Size.Width;
                }
            }

            public int Height
            {
                get {
                    return this.Size.Height;
                }
            }

            /// <summary>
            /// Restarts reading by closing and reopening the file. If the file has gone, no reader
            /// remains and ReadLine returns false.
            /// </summary>
            public void SeekToBegin() {
                if (this.readerImpl != null) {
                    this.readerImpl.Close();
                    this.readerImpl = null;
                }
                if (File.Exists(this.fileName)) {
                    this.readerImpl = new Mivolix.PhotoScan.IO.PngReader();
                    this.readerImpl.Open(this.fileName);
                }
            }

            /// <summary>
            /// Decodes the whole file at full size.
            /// </summary>
            public Bitmap CreateBitmap() {
                return new Bitmap(this.fileName);
            }

            public Color[] Palette
            {
                get
                {
                    // Returns an empty palette when no file is open.
                    if (this.readerImpl == null) {
                        return new Color[] { };
                    }
                    return readerImpl.Palette;
                }
            }

            public string FileName
            {
                get
                {
                    return this.fileName;
                }
            }

            /// <summary>
            /// Properties come from the attached IImageFile, and display images have none.
            /// </summary>
            public object GetProperty(string keyword) {
                if (this.file != null) {
                    return this.file.GetProperty(keyword);
                }
                return null;
            }

            #endregion

        }

        /// <summary>
        /// Accepts only .png files, for both display images and readers.
        /// </summary>
        internal class PngReaderFactory : IDbImageFactory, IImageReaderFactory {
            #region IDbImageFactory メンバ
            public bool CanCreate(string file) {
                return (Path.GetExtension(file).ToUpperInvariant() == ".PNG");
            }

            /// <summary>
            /// Decodes at scale factors 1, 0.5, 0.25, 0.125 and 0.0625 until one gives an image. A
            /// file that cannot be opened returns null at once.
            /// </summary>
            public IDbImage CreateImage(string file) {
                double pow = 1.0;
                int level = 0;
                do {
                    using (Mivolix.PhotoScan.IO.PngReader reader = new Mivolix.PhotoScan.IO.PngReader()) {
                        try {
                            if (reader.Open(file)) {
                                PngDbImage image = CreateImage(pow, reader);
                                if (image.Image != null) {
                                    return image;
                                }
                            }
                            else {
                                //ファイルが存在しない可能性が高い。
                                return null;
                            }
                        }
                        catch {

                        }
                    }
                    pow *= 0.5;
                    level++;
                } while (level <= 4);
                return null;
            }

            /// <summary>
            /// Example: a 3000x2000 page at 300 DPI on a 96 DPI screen. 4 * 3000 * 96 / 300 = 3840,
            /// which is more than 2048, so the size is 3840 at scale 1 and 1920 at scale 0.5.
            /// </summary>
            private static PngDbImage CreateImage(double pow, Mivolix.PhotoScan.IO.PngReader reader) {
                PngDbImage image = new PngDbImage(null);
                image.Size = new Size(reader.Width, reader.Height);
                image.VerticalResolution = image.HorizontalResolution = reader.Dpi;
                image.PixelFormat = reader.Format;
                int pixels = Math.Max(reader.Width, reader.Height);
                float sizeForDpiX = (4 * pixels * ScreenManager.Instance.DpiX / reader.Dpi);
                float sizeForDpiY = (4 * pixels * ScreenManager.Instance.DpiY / reader.Dpi);
                int defaultSize = (int)(Math.Max(2048, Math.Max(sizeForDpiX, sizeForDpiY)) * pow);
                image.Image = reader.CreateBitmap(defaultSize);

                return image;
            }
            #endregion

            #region IImageReaderFactory メンバ

            /// <summary>
            /// Returns a reader opened on the file, or null for a non-PNG file or one that fails to
            /// open, which is disposed.
            /// </summary>
            public IImageReader Create(IImageFile file) {
                if (this.CanCreate(file.FileName)) {
                    PngDbImage reader = new PngDbImage(file);
                    if (reader.Open(file.FileName)) {
                        return reader;
                    }
                    reader.Dispose();
                }
                return null;
            }
            #endregion
        }

        #region 処理のロック
        /// <summary>
        /// True while a load runs or a BusyLock is alive.
        /// </summary>
        private bool IsFormBusy {
            get {
                return this.backgroundWorker1.IsBusy || this.isProcessingImage;
            }
        }

        /// <summary>
        /// True when no device is known. Otherwise it follows the device's custom UI capability.
        /// </summary>
        private bool CanSupportCustomUI {
            get {
                if (this.projectManager == null) {
                    return true;
                }
                if (this.projectManager.Device == null) {
                    return true;
                }
                return this.projectManager.Device.Capability.SupportCustomUI;
            }
        }

        /// <summary>
        /// Sets the busy flag and clears it on Dispose. The flag is a bool, not a count, so it
        /// reads false as soon as any lock is disposed, even while an outer lock is still alive.
        /// </summary>
        internal class BusyLock : IDisposable {
            private readonly MainForm mainForm;
            public BusyLock(MainForm form) {
                this.mainForm = form;
                this.mainForm.isProcessingImage = true;
            }
            #region IDisposable メンバ

            public void Dispose() {
                if (this.mainForm != null) {
                    this.mainForm.isProcessingImage = false;
                }
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// Default naming scheme. Null until GetDefaultScheme or the options dialog sets it, and
        /// saved at close when set.
        /// </summary>
        private FileNamingScheme defaultNameSetting = null;

        internal class AutoRotateTransform : IImageTransform {
            #region IImageTransform メンバ
            public event EventHandler RequestMemory;

            /// <summary>
            /// Returns the auto-rotated image from TransformFilter.
            /// </summary>
            public Image DoCommand(Image img) {
                return new TransformFilter().AutoRotateImage((Bitmap)img);
            }
            #endregion

        }

        internal class AutoDeskewTransform : IImageTransform {
            #region IImageTransform メンバ
            public event EventHandler RequestMemory;

            /// <summary>
            /// Returns the auto-deskewed image from TransformFilter.
            /// </summary>
            public Image DoCommand(Image img) {
                return new TransformFilter().AutoDeskewImage((Bitmap)img);
            }
            #endregion
        }

        /// <summary>
        /// Recreates the target action for each transfer attempt. A non-empty location reads the
        /// default action XML from its Defaults folder. Otherwise the store builds the action for
        /// TargetActionId.
        /// </summary>
        class ActionFactory {
            private readonly string location;
            public ActionFactory(ActionStore dataStore, string location, ActionManager actionManager, Guid targetId) {
                this.TargetActionId = targetId;
                this.ActionDataStore = dataStore;
                this.location = location;
                this.TargetActionManager = actionManager;
            }

            public ActionManager TargetActionManager { get; private set; }

            public ActionStore ActionDataStore { get; private set; }
            public Guid TargetActionId { get; set; }

            public IAction CreateAction() {
                if (!string.IsNullOrEmpty(this.location)) {
                    return GetDefaultAction(this.location, this.TargetActionManager);
                }
                return this.ActionDataStore.CreateAction(this.TargetActionManager.TypeId, this.TargetActionId);
            }
        }
    }
}
