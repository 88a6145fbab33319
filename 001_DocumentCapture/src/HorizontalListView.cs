/*
 * Shows the images of an image database as one horizontal row of owner-drawn thumbnails that
 * scrolls one item at a time. The list view holds a fixed set of slots, and the scroll bar's Value
 * is the database index shown in the first slot, so slot i shows item Value + i. LayoutItems
 * counts how many slots fit in the first row and sizes the scroll bar; UpdateItems and
 * UpdateSelectionState then copy names and selection from database indices into the slots. The
 * selection is kept as database indices in selectedIndices, with originPoint and focusPoint as the
 * Shift-range anchor and moving end. Every change of Selected made from code is bracketed by the
 * updating flag so the list view's own selection event does not rebuild the selection from the
 * slots.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.IO;
using DocumentCapture.Properties;

namespace DocumentCapture
{
    public partial class HorizontalListView : UserControl
    {
        /// <summary>
        /// Raised after the selection held in selectedIndices changes, whether by mouse, keyboard,
        /// scrolling or SelectAllItem.
        /// </summary>
        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// Set through SetImageDatabase; ImageDb asks it for the database on every use, so no
        /// database is held here.
        /// </summary>
        private IImageDatabaseAccessor dbAccessor;

        /// <summary>
        /// Edge of each thumbnail slot in pixels; also the ImageList size that gives the list view
        /// its item spacing.
        /// </summary>
        const int ThumbnailItemSize = 100;
        /// <summary>
        /// Target size of a drawn thumbnail, 84 pixels, used as the scale numerator in
        /// DrawImageThumbnail.
        /// </summary>
        const int SmallImageSize = (ThumbnailItemSize - 16);
        /// <summary>
        /// Upper bound on list view slots; BuildThumbnail creates min(itemCount, 100).
        /// </summary>
        const int MaxHorItems = 100;
        /// <summary>
        /// How many slots fit in the first row, as found by LayoutItems; only these slots map to
        /// database items.
        /// </summary>
        int rowVisibleItemCount = 1;
        /// <summary>
        /// Number of images in the database at the last BuildThumbnail.
        /// </summary>
        int itemCount = 0;
        /// <summary>
        /// While true, thumbnailView_SelectedIndexChanged ignores changes made from code.
        /// </summary>
        private bool updating = false;
        /// <summary>
        /// True while a label is being edited in place; scrolling cancels the edit and drawing
        /// skips its own label text.
        /// </summary>
        private bool editing = false;

        /// <summary>
        /// Selected items as database indices, not slot indices, so a selection survives scrolling
        /// off screen.
        /// </summary>
        List<int> selectedIndices = new List<int>();
        /// <summary>
        /// Anchor of a Shift range as a database index; -1 means no anchor yet.
        /// </summary>
        int originPoint = -1;
        /// <summary>
        /// Moving end of a Shift range as a database index, moved by Shift+arrow keys and
        /// Shift+click.
        /// </summary>
        int focusPoint = -1;

        public HorizontalListView()
        {
            InitializeComponent();
            // Paints the control through a back buffer to avoid flicker while the thumbnails are
            // redrawn.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // No images are ever added to this list; its 100×100 size only sets the slot size in
            // the large icon view, while the pictures come from the database.
            ImageList imageList = new System.Windows.Forms.ImageList();
            imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            imageList.ImageSize = new System.Drawing.Size(ThumbnailItemSize, ThumbnailItemSize);
            if (thumbnailView.LargeImageList != null)
            {
                thumbnailView.LargeImageList.Dispose();
            }
            thumbnailView.LargeImageList = imageList;
            // The wheel event is wired here rather than in the designer; each notch moves the
            // strip by one item.
            thumbnailView.MouseWheel += new MouseEventHandler(thumbnailView_MouseWheel);
        }

        /// <summary>
        /// Returns the live list; it is replaced, not changed, on each new selection, so a caller
        /// holding it keeps the old contents.
        /// </summary>
        public List<int> SelectedIndexes
        {
            get { return selectedIndices; }
        }

        private void thumbnailView_MouseWheel(object sender, MouseEventArgs e)
        {
            if (hScrollBar1.Visible)
            {
                int oldvalue = hScrollBar1.Value;

                // A positive delta scrolls left by one item, anything else right by one, clamped
                // between 0 and the largest reachable Value, Maximum − LargeChange + 1.
                if (e.Delta > 0)
                    hScrollBar1.Value = Math.Min(hScrollBar1.Maximum - hScrollBar1.LargeChange + 1, Math.Max(0, hScrollBar1.Value - 1));
                else
                    hScrollBar1.Value = Math.Min(hScrollBar1.Maximum - hScrollBar1.LargeChange + 1, Math.Max(0, 1 + hScrollBar1.Value));

                // Slots are refilled only when the offset really moved, so a wheel turn at either
                // end does nothing.
                if (oldvalue != hScrollBar1.Value)
                {
                    // An open edit box would stay over a slot that now shows another item, so it
                    // is cancelled first.
                    if (editing)
                        CancelEdit();
                    UpdateItems();
                    UpdateSelectionState();
                }
            }
        }

        /// <summary>
        /// Dragging or clicking the scroll bar only changes the offset; names and selection flags
        /// of every slot are then refreshed for it.
        /// </summary>
        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            if (editing)
            {
                CancelEdit();
            }

            UpdateItems();
            UpdateSelectionState();
        }

        private static void CancelEdit()
        {
            try
            {
                // Sends the Escape key to the focused edit box to cancel the in-place label edit;
                // a failure to send is ignored.
                SendKeys.Send("\u001B");
            }
            catch
            { }
        }

        /// <summary>
        /// Blanks every slot, then names each visible slot after database item Value + i, or leaves
        /// it blank past the end. Tag mirrors the text so that BeforeLabelEdit can refuse blank
        /// slots. Example: 10 items, 7 visible, Value 3 gives slots 0–6 items 3–9.
        /// </summary>
        private void UpdateItems()
        {
            ClearThumbnailItem();
            try
            {
                for (int i = 0; i < rowVisibleItemCount; i++)
                {
                    if (hScrollBar1.Value + i >= itemCount)
                    {
                        thumbnailView.Items[i].Text = string.Empty;
                        thumbnailView.Items[i].Tag = string.Empty;
                    }
                    else
                    {
                        thumbnailView.Items[i].Text = GetItemName(hScrollBar1.Value + i);
                        thumbnailView.Items[i].Tag = thumbnailView.Items[i].Text;
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Blanks all slots, including those beyond the visible row, so no stale name stays on a
        /// hidden slot.
        /// </summary>
        private void ClearThumbnailItem()
        {
            try
            {
                for (int i = 0; i < thumbnailView.Items.Count; i++)
                {
                    thumbnailView.Items[i].Text = string.Empty;
                    thumbnailView.Items[i].Tag = string.Empty;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Rebuilds the slots from the database with the scroll offset reset to 0, lays them out
        /// again and reapplies the selection to the new slots.
        /// </summary>
        public void UpdateListView()
        {
            BuildThumbnail(false);
            updating = true;
            LayoutItems();
            thumbnailView.Invalidate();
            updating = false;
            UpdateSelectionState();
        }

        /// <summary>
        /// A new width changes how many slots fit in the first row, so the layout is recounted;
        /// LayoutItems also resets the offset to 0.
        /// </summary>
        private void thumbnailView_SizeChanged(object sender, EventArgs e)
        {
            if(thumbnailView.Items.Count > 0)
            {
                updating = true;
                LayoutItems();
                thumbnailView.Invalidate();
                updating = false;
                UpdateSelectionState();
            }
        }

        /// <summary>
        /// Copies the selection onto the visible slots: slot n becomes Selected exactly when
        /// database index Value + n is in selectedIndices. Example: Value 4, selection {5, 9}, 7
        /// visible slots gives slots 1 and 5 selected.
        /// </summary>
        private void UpdateSelectionState()
        {
            updating = true;
            int indexno = 0;
            for (int i = hScrollBar1.Value; i < hScrollBar1.Value + rowVisibleItemCount; i++)
            {
                thumbnailView.Items[indexno].Selected = IsSelected(i);
                indexno++;
            }
            updating = false;
        }

        /// <summary>
        /// Starts from all items fitting with no scroll bar, then walks the slots; the first one
        /// whose top lies more than 32 pixels down begins a second row, so its index is the visible
        /// count. Maximum is set so that the largest reachable Value, Maximum − LargeChange + 1,
        /// equals itemCount − visible. Example: 20 items, 7 fit, LargeChange 3 gives Maximum 15 and
        /// a last offset of 13, showing items 13–19.
        /// </summary>
        private void LayoutItems()
        {
            rowVisibleItemCount = itemCount;
            hScrollBar1.Visible = false;
            hScrollBar1.Value = 0;
            for (int i = 0; i < itemCount; i++)
            {
                int top = thumbnailView.GetItemRect(i).Top;
                if (top > 32)
                {
                    rowVisibleItemCount = i;
                    if(rowVisibleItemCount >= itemCount)
                    {
                        break;
                    }
                    hScrollBar1.Visible = true;
                    hScrollBar1.BringToFront();
                    hScrollBar1.Maximum = itemCount - i + hScrollBar1.LargeChange - 1;
                    break;
                }
            }
            UpdateItems();
        }

        private void DrawImageThumbnail(DrawListViewItemEventArgs e)
        {
            // Dark backing tile, inset 8 pixels on each side so neighbouring tiles are separated
            // by a gap.
            using (Brush br = new SolidBrush(Color.FromArgb(50, 50, 50)))
            {
                Rectangle backRect = new Rectangle(e.Bounds.Left + 8, e.Bounds.Top, e.Bounds.Width - 16, e.Bounds.Height);
                e.Graphics.FillRectangle(br, backRect);
            }

            // The slot index is turned into the database index before the selection test and
            // thumbnail lookup.
            int nIndex = e.ItemIndex + hScrollBar1.Value;
            if (IsSelected(nIndex))
                DrawThumbnailSelection(e);

            if (ImageDb != null)
            {
                Image image = ImageDb.GetCachedThumbnail(nIndex);
                if(image != null)
                {
                    // Scales the cached thumbnail by 84/160 and centres it horizontally in the
                    // slot and vertically in the 100-pixel tile. Example: a 160×120 thumbnail
                    // becomes 84×63, placed 18 pixels from the top.
                    int w = image.Width * SmallImageSize / 160;
                    int h = image.Height * SmallImageSize / 160;

                    Rectangle rt = new Rectangle(e.Bounds.Left + ((e.Bounds.Width - w) / 2), e.Bounds.Top + ((ThumbnailItemSize - h) / 2), w, h);

                    e.Graphics.DrawImage(image, rt, new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                }
            }

            bool bDrawText = false;
            // For the focused item with a name over 10 characters, the full name and its first 10
            // characters are measured; when the full name is more than about twice as tall, it is
            // drawn whole and wrapped, bottom-aligned, instead of cut short.
            if(e.Item.Focused && !editing)
            {
                StringFormat format = StringFormat.GenericDefault;
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Far;
                using (Brush brush = new SolidBrush(e.Item.ForeColor))
                {
                    if (e.Item.Text.Length > 10)
                    {
                        string testText = e.Item.Text.Substring(0, 10);
                        SizeF sz = e.Graphics.MeasureString(testText, e.Item.Font, e.Bounds.Size, format);
                        SizeF all = e.Graphics.MeasureString(e.Item.Text, e.Item.Font, e.Bounds.Size, format);
                        if (all.Height / 2f + 1 > sz.Height)
                        {
                            bDrawText = true;
                            e.Graphics.DrawString(e.Item.Text, e.Item.Font, brush, e.Bounds, format);
                        }
                    }
                }
            }

            // Otherwise the name is drawn by the list view itself, centred at the bottom and cut
            // with an ellipsis at a word break.
            if (!bDrawText)
            {
                e.DrawText(TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom | TextFormatFlags.WordEllipsis);
            }
        }

        private static void DrawThumbnailSelection(DrawListViewItemEventArgs e)
        {
            // A 3-pixel light blue frame inside the tile, inset 8 pixels on the left and narrowed
            // to stay within the backing tile.
            Rectangle selectRect = new Rectangle(e.Bounds.Left + (8), e.Bounds.Top + 1, e.Bounds.Width - 3 - 16, e.Bounds.Height - 3);

            using (Pen pen = new Pen(Color.FromArgb(255, 98, 199, 243), 3.0f))
            {
                e.Graphics.DrawRectangle(pen, selectRect);
            }
        }

        private void thumbnailView_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            try
            {
                // Slots beyond the visible row or past the last item are not drawn at all, so they
                // stay blank on the black background; drawing errors only skip the slot.
                if (e.ItemIndex + hScrollBar1.Value < itemCount && e.ItemIndex < rowVisibleItemCount)
                    DrawImageThumbnail(e);
            }
            catch
            {
                return;
            }
        }

        //ドラッグアンドドロップ操作されたとき
        private void thumbnailView_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Only an int[] payload dropped onto the list view itself is accepted, which is what
            // thumbnailView_ItemDrag sends.
            if (e.Data.GetDataPresent(typeof(int[])) && sender == thumbnailView)
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        //ドラッグアンドドロップ操作された場合、一つを選択して移動し、残りを追従させる。
        private void thumbnailView_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            //ドロップされたとき
            if (e.Data.GetDataPresent(typeof(int[])) && sender == thumbnailView)
            {
                // Any failure while moving images is ignored and leaves the list as it was at that
                // point.
                try
                {
                    DoThumbnailDragAndDrop(e);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Only stores the accessor; the strip shows nothing until BuildThumbnail or UpdateListView
        /// is called.
        /// </summary>
        public void SetImageDatabase(IImageDatabaseAccessor dbAccessor)
        {
            this.dbAccessor = dbAccessor;
        }

        /// <summary>
        /// Null when no accessor is set; every caller that reads through it first checks for null
        /// or assumes a database exists.
        /// </summary>
        private ImageDatabase ImageDb
        {
            get
            {
                if (dbAccessor == null)
                    return null;
                return dbAccessor.GetDatabase();
            }
        }

        /// <summary>
        /// Uses the DisplayName property and falls back to the file name without its extension when
        /// that is empty or cannot be read. Example: no display name and file "scan01.jpg" gives
        /// "scan01". Without a database the name is empty.
        /// </summary>
        private string GetItemName(int i)
        {
            string result = string.Empty;
            ImageDatabase database = this.ImageDb;
            if (database == null)
            {
                return string.Empty;
            }
            try
            {
                result = (string)database.GetImageProperty(i, "DisplayName");
            }
            catch
            { }

            try
            {
                if (string.IsNullOrEmpty(result))
                {
                    result = Path.GetFileNameWithoutExtension((string)database.GetImageProperty(i, "FileName"));
                }
            }
            catch
            { }

            return result;
        }

        private void thumbnailView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // A drag starts only with exactly one selected item; the payload carries its database
            // index.
            if (SelectedIndexes.Count == 1)
            {
                int[] dragItems = new int[SelectedIndexes.Count];
                for (int i = 0; i < SelectedIndexes.Count; i++)
                {
                    dragItems[i] = SelectedIndexes[i];
                }
                DoDragDrop(dragItems, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Moves the dragged images to the position of the item under the drop point. The indices
        /// are sorted, and the drop is ignored when it lands on a dragged item or outside every
        /// slot.
        /// </summary>
        private void DoThumbnailDragAndDrop(DragEventArgs e)
        {
            int[] itemOrders = (int[])e.Data.GetData(typeof(int[]));

            Array.Sort(itemOrders);

            Point pos = thumbnailView.PointToClient(new Point(e.X, e.Y));
            ListViewItem destItem = thumbnailView.GetItemAt(pos.X, pos.Y);
            if (destItem != null && itemOrders.Length > 0 && itemOrders.Length < thumbnailView.Items.Count)
            {
                // Images are tracked by Id because each move shifts the indices of the others.
                Guid[] ids = new Guid[itemOrders.Length];
                for (int i = 0; i < itemOrders.Length; i++)
                {
                    if (itemOrders[i] == destItem.Index + hScrollBar1.Value)
                    {
                        return;
                    }
                    ids[i] = (Guid)ImageDb.GetImageProperty(itemOrders[i], "Id");
                }

                //移動対象の先頭―あとで対象を探す
                Guid targetBaseID = (Guid)ImageDb.GetImageProperty(itemOrders[0], "Id");
                //移動先ID
                Guid targetID = (Guid)ImageDb.GetImageProperty(destItem.Index + hScrollBar1.Value, "Id");

                for (int i = 0; i < itemOrders.Length; i++)
                {
                    // The target's index is looked up again on each pass since the previous move
                    // may have shifted it.
                    int targetIndex = ImageDb.FindIndex(targetID);
                    ImageDb.MoveImage(targetIndex, ids[i], false);
                }

                // Slot names are refreshed for the new order, then the first moved image is
                // selected and scrolled into view by its Id.
                RefreshName();

                int itemIndex = ImageDb.FindIndex(targetBaseID);
                SelectItem(itemIndex);
                EnsureVisible(itemIndex);
                thumbnailView.Invalidate();
            }
        }


        /// <summary>
        /// Renames only the slots that map to an existing item; Tag is left as it was.
        /// </summary>
        private void RefreshName()
        {
            for (int i = 0; i < thumbnailView.Items.Count; i++)
            {
                if (i + hScrollBar1.Value < itemCount)
                {
                    thumbnailView.Items[i].Text = GetItemName(i + hScrollBar1.Value);
                }
            }
        }

        /// <summary>
        /// Replaces the selection and repaints; slot Selected flags are not touched and no
        /// SelectedIndexChanged is raised.
        /// </summary>
        internal void SelectItems(int[] items)
        {
            selectedIndices = new List<int>(items);
            this.thumbnailView.Invalidate();
        }

        /// <summary>
        /// An index outside 0 to itemCount − 1 clears the selection instead.
        /// </summary>
        internal void SelectItem(int itemIndex)
        {
            if (itemIndex >= 0 && itemCount > itemIndex)
                selectedIndices = new List<int>(new int[] { itemIndex });
            else
                selectedIndices = new List<int>();

            this.thumbnailView.Invalidate();
        }

        /// <summary>
        /// Linear search over the selected database indices.
        /// </summary>
        public bool IsSelected(int index)
        {
            for (int i = 0; i < selectedIndices.Count; i++)
            {
                if (index == selectedIndices[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing without a database. Creates min(itemCount, 100) slots named after the first
        /// items, lays them out (which resets the offset to 0) and, when asked, restores the old
        /// offset clamped to the new range. Example: offset 13, now 15 items with 7 visible gives
        /// offset 8.
        /// </summary>
        internal void BuildThumbnail(bool preserveScrollPosition)
        {
            if (ImageDb == null)
                return;

            itemCount = ImageDb.ItemCount;
            int originalOffset = hScrollBar1.Value;

            ListViewItem[] items = new ListViewItem[Math.Min(itemCount, MaxHorItems)];
            for (int i = 0; i < items.Length; i++)
            {
                string itemName = GetItemName(i);
                ListViewItem item = new ListViewItem(itemName, 0);
                item.Tag = itemName;
                items[i] = item;
            }
            thumbnailView.Items.Clear();
            thumbnailView.Items.AddRange(items);

            LayoutItems();

            if (preserveScrollPosition)
            {
                hScrollBar1.Value = Math.Max(0, Math.Min(originalOffset, (hScrollBar1.Maximum - hScrollBar1.LargeChange + 1)));
            }
        }

        /// <summary>
        /// The index is not used; the strip is rebuilt from the database while keeping the scroll
        /// offset.
        /// </summary>
        internal void DeleteItem(int delItem)
        {
            BuildThumbnail(true);
        }

        /// <summary>
        /// Removes the slots only; itemCount and the selection are left as they were.
        /// </summary>
        internal void ClearItems()
        {
            thumbnailView.Items.Clear();
        }

        internal void SelectAllItem()
        {
            // With no database the selection list is left as it was, but all slots are still
            // marked selected and the event is still raised.
            if(ImageDb != null)
            {
                this.selectedIndices = new List<int>(ImageDb.ItemCount);
                for (int i = 0; i < ImageDb.ItemCount; i++)
                {
                    selectedIndices.Add(i);
                }
                this.thumbnailView.Invalidate();

            }
            // The flag keeps thumbnailView_SelectedIndexChanged from rebuilding the selection
            // from the visible slots; the change is told once the slots are set.
            updating = true;
            for (int i = 0; i < thumbnailView.Items.Count; i++)
            {
                thumbnailView.Items[i].Selected = true;
            }
            updating = false;
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Scrolls the first selected item into view and opens the in-place editor on its slot;
        /// nothing happens if it has no slot.
        /// </summary>
        internal void EnterEdit()
        {
            if (this.selectedIndices.Count > 0)
            {
                EnsureVisible(selectedIndices[0]);
                ListViewItem item = GetItem(this.selectedIndices[0]);
                if (item != null)
                {
                    item.BeginEdit();
                    editing = true;
                }
            }
        }

        /// <summary>
        /// Turns a database index into its slot by subtracting the offset; a slot index outside the
        /// list throws and yields null.
        /// </summary>
        private ListViewItem GetItem(int itemIndex)
        {
            if (itemIndex < 0 || itemIndex > itemCount)
            {
                return null;
            }
            itemIndex -= hScrollBar1.Value;
            try
            {
                return thumbnailView.Items[itemIndex];
            }
            catch
            { }
            return null;
        }

        private void EnsureVisible(int itemIndex)
        {
            // Brings the item to the left edge when it is at or before the first visible slot or
            // past the last one, clamped to the largest reachable Value so the strip does not
            // scroll past its end.
            if (hScrollBar1.Value >= itemIndex || itemIndex >= hScrollBar1.Value + rowVisibleItemCount)
            {
                hScrollBar1.Value = Math.Min(itemIndex, hScrollBar1.Maximum - hScrollBar1.LargeChange + 1);
                // The new offset changes which item each slot shows, so names and selection flags
                // are refreshed.
                UpdateItems();
                UpdateSelectionState();
            }
        }

        private void thumbnailView_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            try
            {
                // Blank slots past the last item carry an empty Tag and cannot be renamed.
                if ((string)thumbnailView.Items[e.Item].Tag == string.Empty)
                {
                    e.CancelEdit = true;
                    return;
                }
                editing = true;
            }
            catch
            { }
        }

        /// <summary>
        /// Replaces the selection by the inclusive range between the anchor and target, dropping
        /// indices at or past itemCount, then syncs the slots and raises SelectedIndexChanged.
        /// </summary>
        private void ExtendSelection(int target)
        {
            selectedIndices = new List<int>();
            int start = Math.Min(target, originPoint);
            int end = Math.Max(target, originPoint);
            for (int i = start; i <= end; i++)
            {
                if (i < itemCount)
                    selectedIndices.Add(i);
            }
            UpdateSelectionState();
            SelectedIndexChanged.Invoke(this, EventArgs.Empty);
        }

        private void thumbnailView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changes made from code are not read back from the slots.
            if (updating)
                return;

            // Clicking empty space clears the list view's selection; the whole selection and both
            // anchors are cleared with it.
            if (thumbnailView.SelectedIndices.Count == 0)
            {
                selectedIndices = new List<int>();
                originPoint = -1;
                focusPoint = -1;
                SelectedIndexChanged.Invoke(this, EventArgs.Empty);
                return;
            }

            // The first selection sets the anchor and moving end to the database index of the
            // first selected slot.
            if (originPoint == -1)
            {
                focusPoint = thumbnailView.SelectedIndices[0] + hScrollBar1.Value;
                originPoint = thumbnailView.SelectedIndices[0] + hScrollBar1.Value;
            }

            // With Shift held the range is built by thumbnailView_MouseDown or
            // thumbnailView_KeyDown instead.
            if ((System.Windows.Forms.Control.ModifierKeys & Keys.Shift) != 0)
                return;

            // With Ctrl held the new selection starts from the current one, so items scrolled out
            // of view stay selected; without it, it starts empty and the anchor moves to the
            // clicked item.
            List<int> newSelectedIndices = new List<int>(selectedIndices);
	    //修飾キーが押されていない場合は選択状態をクリアする
            if ((System.Windows.Forms.Control.ModifierKeys & Keys.Control) == 0)
	    {
                 newSelectedIndices = new List<int>();
                 originPoint = thumbnailView.SelectedIndices[0] + hScrollBar1.Value;
	    }

            // Adds each selected visible slot's database index if missing and removes each
            // unselected one if present. Example: offset 5, Ctrl held, selection {2, 6}, slots 1
            // and 3 selected gives {2, 6, 8}.
            for (int i = 0; i < Math.Min(thumbnailView.Items.Count, rowVisibleItemCount); i++)
            {
                int globalIndex = hScrollBar1.Value + i;

                if (thumbnailView.Items[i].Selected)
                {
                    bool found = false;
                    for (int k = 0; k < newSelectedIndices.Count; k++)
                    {
                        if (newSelectedIndices[k] == globalIndex)
                            found = true;
                    }
                    if(found == false)
                    {
                        newSelectedIndices.Add(globalIndex);
                    }
                }
                else
                {
                    bool found = false;
                    for (int k = 0; k < newSelectedIndices.Count; k++)
                    {
                        if (newSelectedIndices[k] == globalIndex)
                            found = true;
                    }
                    if (found)
                    {
                        newSelectedIndices.Remove(globalIndex);
                    }
                }
                newSelectedIndices.Sort();
                selectedIndices = newSelectedIndices;
            }

            thumbnailView.Invalidate();
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged.Invoke(this, EventArgs.Empty);
            }
        }

        private void thumbnailView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            editing = false;
            if (ImageDb == null)
                return;

            // A cancelled or unchanged edit arrives with a null label, and an empty name is
            // refused as well. Under Mono a label ended with Enter still holds the key's line break.
            string label = (e.Label ?? string.Empty).TrimEnd('\r', '\n');
            if (string.IsNullOrEmpty(label))
            {
                e.CancelEdit = true;
                return;
            }

            // The edited slot is turned into its database index.
            int index = e.Item + hScrollBar1.Value;
            ImageDatabase database = ImageDb;

            try
            {
                // Another image with the same display name refuses the label.
                for (int i = 0; i < database.ItemCount; i++)
                {
                    if (i != index)
                    {
                        string name = (string)database.GetImageProperty(i, "DisplayName");
                        if (name == label)
                        {
                            MessageBox.Show(Resources.Message_SameNameExist, Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            e.CancelEdit = true;
                            return;
                        }
                    }
                }

                // Characters not allowed in a file name also refuse the label; the message
                // resource's literal \n markers become real line breaks.
                char[] invalidNameChars = System.IO.Path.GetInvalidFileNameChars();
                foreach (char invalidChar in invalidNameChars)
                {
                    if (label.IndexOf(invalidChar) >= 0)
                    {
                        MessageBox.Show(Resources.Message_InvalidFileNameChars.Replace(@"\n", Environment.NewLine), Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.CancelEdit = true;
                        return;
                    }
                }
            }
            catch
            {
                // A name that could not be checked is not stored.
                e.CancelEdit = true;
                return;
            }
            SetNewName(e, label, index, database);
        }

        /// <summary>
        /// Cuts the label to AppConstants.MaxNameLen characters and stores it as DisplayName. When
        /// cut, the slot text is set directly and the edit is cancelled so the list view keeps the
        /// shortened text instead of the typed one.
        /// </summary>
        private void SetNewName(LabelEditEventArgs e, string label, int index, ImageDatabase database)
        {
            string newName = label;
            try
            {
                if (label.Length > AppConstants.MaxNameLen)
                {
                    newName = label.Substring(0, AppConstants.MaxNameLen);
                    thumbnailView.Items[e.Item].Text = newName;
                    e.CancelEdit = true;
                }
            }
            catch
            { }

            database.SetImageProperty(index, "DisplayName", newName);
        }

        private void thumbnailView_KeyDown(object sender, KeyEventArgs e)
        {
            // e.Handled is never set, so the list view's own arrow-key handling still runs; this
            // handler adds Shift ranges and scrolling at the edges of the row.
            try
            {
                if (e.KeyCode == System.Windows.Forms.Keys.Left)
                {
                    // Shift+Left moves the range end one item left, never below index 0.
                    if (originPoint != -1 && ((int)(System.Windows.Forms.Control.ModifierKeys) & (int)Keys.Shift) != 0
                        && focusPoint > 0)
                    {
                        focusPoint--;
                        SetShiftSelection();
                    }
                    // On the first visible slot the strip scrolls left by one item.
                    if (thumbnailView.Items.Count > 0 && thumbnailView.Items[0].Focused)
                    {
                        ScrollToLeft();
                        SetShiftSelection();
                    }
                }

                if (e.KeyCode == System.Windows.Forms.Keys.Right)
                {
                    // Shift+Right moves the range end one item right, never past the last item.
                    if (originPoint != -1 && ((int)(System.Windows.Forms.Control.ModifierKeys) & (int)Keys.Shift) != 0
                        && focusPoint >= 0 && focusPoint < itemCount - 1)
                    {
                        focusPoint++;
                        SetShiftSelection();
                    }
                    // On the last visible slot the strip scrolls right by one item.
                    if (thumbnailView.Items.Count > 0 && thumbnailView.Items[rowVisibleItemCount - 1].Focused)
                    {
                        ScrollToRight();
                        SetShiftSelection();
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Only acts while Shift is held and both anchors are set; selects the inclusive range
        /// between anchor and moving end, clipped to itemCount.
        /// </summary>
        private void SetShiftSelection()
        {
            if ((System.Windows.Forms.Control.ModifierKeys & Keys.Shift) != 0 && originPoint != -1 && focusPoint >= 0)
            {
                selectedIndices = new List<int>();
                int start = Math.Min(focusPoint, originPoint);
                int end = Math.Max(focusPoint, originPoint);
                for (int i = start; i <= end; i++)
                {
                    if(i < itemCount)
                        selectedIndices.Add(i);
                }
                UpdateSelectionState();
                SelectedIndexChanged.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Does nothing while the scroll bar is hidden. Moves right one item up to the last offset;
        /// without Shift, selects the item in the last visible slot and raises SelectedIndexChanged
        /// only when the offset changed.
        /// </summary>
        private void ScrollToRight()
        {
            int oldvalue = hScrollBar1.Value;
            if (hScrollBar1.Visible)
            {
                hScrollBar1.Value = Math.Min(hScrollBar1.Maximum - hScrollBar1.LargeChange + 1, hScrollBar1.Value + 1);
                UpdateItems();
                if ((System.Windows.Forms.Control.ModifierKeys & Keys.Shift) == 0)
                {
                    SelectItem(hScrollBar1.Value + rowVisibleItemCount - 1);
                    UpdateSelectionState();
                    if (oldvalue != hScrollBar1.Value)
                        SelectedIndexChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Moves left one item, not below 0; without Shift, selects the item in the first visible
        /// slot and raises SelectedIndexChanged only when the offset changed.
        /// </summary>
        private void ScrollToLeft()
        {
            int oldvalue = hScrollBar1.Value;
            hScrollBar1.Value = Math.Max(0, hScrollBar1.Value - 1);
            UpdateItems();
            if ((System.Windows.Forms.Control.ModifierKeys & Keys.Shift) == 0)
            {
                SelectItem(hScrollBar1.Value);
                UpdateSelectionState();
                if (oldvalue != hScrollBar1.Value)
                    SelectedIndexChanged.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shift+click with an anchor set moves the range end to the clicked item's database index
        /// and selects the range.
        /// </summary>
        private void thumbnailView_MouseDown(object sender, MouseEventArgs e)
        {
            if (originPoint != -1 && (((int)System.Windows.Forms.Control.ModifierKeys) & (int)Keys.Shift) != 0)
            {
                ListViewItem item = thumbnailView.GetItemAt(e.X, e.Y);
                if (item != null)
                {
                    focusPoint = item.Index + hScrollBar1.Value;
                    SetShiftSelection();
                }
            }
        }

        /// <summary>
        /// Raised by the context menu's delete item; removing the images is left to the handler.
        /// </summary>
        public event EventHandler DeleteSelectedItems;

        /// <summary>
        /// Raised by the context menu's rename item; the handler decides how to start the rename.
        /// </summary>
        public event EventHandler RenameSelectedItem;

        private void thumbnailView_MouseClick_1(object sender, MouseEventArgs e)
        {
            // The context menu opens on a right click only while something is selected.
            if (this.SelectedIndexes.Count > 0 && (e.Button & MouseButtons.Right) != 0)
            {
                thumbnailContextMenuStrip.Show(thumbnailView, e.Location);
            }
        }

        private void deleteImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DeleteSelectedItems != null)
            {
                DeleteSelectedItems(this, EventArgs.Empty);
            }
        }

        private void renameToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (RenameSelectedItem != null)
            {
                RenameSelectedItem(this, EventArgs.Empty);
            }
        }

        private void HorizontalListView_SizeChanged(object sender, EventArgs e)
        {
            // Setting Dock to None and back to Bottom makes the scroll bar dock again along the
            // new bottom edge.
            hScrollBar1.Dock = DockStyle.None;
            hScrollBar1.Dock = DockStyle.Bottom;
        }
    }
}
