/*
 * A Windows Forms control that shows each entry of an image database as an owner-drawn thumbnail,
 * and lets the user zoom, rename, reorder by drag and drop, request deletion, or hide the view.
 * The database is reached only through the accessor given to SetImageDatabase, and is fetched
 * again on every use. BuildItems creates one list row per database entry. DrawItem then paints
 * each row by its index from the database's cached thumbnail, so list rows and database indices
 * must stay aligned. Deletion and hiding are raised as events for the host to carry out; renames
 * and moves are written to the database here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DocumentCapture
{
	/// <summary>
	/// ThumbnailViewのUser Controlにより、サムネイル画像の表示のGUIが実装
	/// </summary>
	public class ThumbnailView : UserControl
	{
		// Module method
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

		// User define value
		/// <summary>
		/// サムネイルのサイズ
		/// </summary>
		private const int ThumbnailItemSize = 176; // 仕様

		/// <summary>
		/// While true, SelectedIndexChanged neither raises ItemSelectionChanged nor updates the
		/// toolbar; SelectItem and SelectItems set it around their bulk selection changes.
		/// </summary>
		private bool lockViewUpdate;
		/// <summary>
		/// True between BeforeLabelEdit and AfterLabelEdit; while set, the focused item's label is
		/// not drawn in full, so it does not show under the edit box.
		/// </summary>
		private bool editing;
		/// <summary>
		/// Null until SetImageDatabase is called; GetDatabase then returns null, and callers either
		/// check for that or swallow the exception.
		/// </summary>
		private IImageDatabaseAccessor dbAccessor;

		private System.ComponentModel.IContainer components;
		private DoubleBufferedListView thumbnailListView;
		private System.Windows.Forms.ToolStrip thumbnailToolStrip;
		private System.Windows.Forms.ToolStripButton pageDeleteToolStripButton;
		private System.Windows.Forms.ToolStripButton thumbnailModeButton;
		private System.Windows.Forms.ToolStripButton renameToolStripButton;
		private System.Windows.Forms.ContextMenuStrip thumbnailContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem deleteImageToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renameToolStripMenuItem1;

		/// <summary>
		/// Constructer
		/// </summary>
		public ThumbnailView()
		{
			InitializeComponent();

			try
			{
				// Sets 192 px horizontal and 202 px (176 + 26) vertical icon spacing, leaving room
				// under each thumbnail for its label; any failure keeps the default spacing.
				ListView_SetSpacing(this.thumbnailListView, 192, ThumbnailItemSize + 26);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Exceptions from drawing one item are swallowed, so a bad thumbnail leaves that cell
		/// partly painted instead of breaking the paint cycle.
		/// </summary>
		private void thumbnailListView_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
			try
			{
				DrawImageThumbnail(e);
			}
			catch (OutOfMemoryException)
			{
			}
			catch
			{
			}
		}

		/// <summary>
		/// Packs two 16-bit values into one LPARAM; the low part is cast to ushort so a negative
		/// value cannot sign-extend over the high word. Example: 192 (0xC0) and 202 (0xCA) give
		/// 0x00CA00C0.
		/// </summary>
		private int MakeLong(short lowPart, short highPart)
		{
			return (ushort)lowPart | (highPart << 16);
		}

		private void ListView_SetSpacing(ListView listview, short cx, short cy)
		{
			const int LVM_SETICONSPACING = 0x1035;

			// LVM_SETICONSPACING takes horizontal spacing in the low word and vertical in the high
			// word; reading Handle creates the window handle if it does not exist yet.
			SendMessage(listview.Handle, LVM_SETICONSPACING, IntPtr.Zero, (IntPtr)MakeLong(cx, cy));
		}

		/// <summary>
		/// Uses DisplayName, falling back to the FileName property without its extension when
		/// DisplayName is null, empty or fails to load; returns an empty string when both fail,
		/// including when no database is set.
		/// </summary>
		private string GetItemName(int i)
		{
			string iName = String.Empty;

			ImageDatabase imageDatabase = GetDatabase();
			try
			{
				iName = (string)imageDatabase.GetImageProperty(i, "DisplayName");
			}
			catch
			{
			}

			try
			{
				if (string.IsNullOrEmpty(iName))
				{
					iName = System.IO.Path.GetFileNameWithoutExtension((string)imageDatabase.GetImageProperty(i, "FileName"));
				}
			}
			catch
			{
			}

			return iName;
		}

		/// <summary>
		/// 画像データベースをセットする。
		/// </summary>
		public void SetImageDatabase(IImageDatabaseAccessor imageDb)
		{
			//アクセス時はGetDatabaseを呼び出し、情報を取得する（このクラスが保持しているデータベースの情報はセットされるまでnull）

			dbAccessor = imageDb;
		}


		/// <summary>
		/// サムネイルを描画する。
		/// </summary>
		/// <param name="e">描画イベント条件</param>
		private void DrawImageThumbnail(DrawListViewItemEventArgs e)
		{
			using (Brush bkBrush = new SolidBrush(Color.FromArgb(50, 50, 50)))
			{
				// Dark background inset 8 px on each side, so neighbouring cells show a black gap
				// between them.
				Rectangle bkRect = new Rectangle(e.Bounds.Left + 8, e.Bounds.Top, e.Bounds.Width - 16, e.Bounds.Height);
				e.Graphics.FillRectangle(bkBrush, bkRect);
			}

			if (this.thumbnailListView.Items[e.ItemIndex].Selected)
			{
				// The frame is drawn before the thumbnail, so the image paints over any part of
				// the frame it overlaps.
				DrawThumbnailSelection(e);
			}

			ImageDatabase imageDatabase = GetDatabase();
			if (imageDatabase != null)
			{
				Image thumbnail = imageDatabase.GetCachedThumbnail(e.ItemIndex);
				if (thumbnail != null)
				{
					// Centres the image horizontally in the cell and vertically within the top 176
					// px, leaving the rest for the label. Example: a 192-wide cell and a 160x120
					// image give offsets of 16 and 28.
					Rectangle rect = new Rectangle(e.Bounds.Left + (e.Bounds.Width - thumbnail.Width) / 2, e.Bounds.Top + (ThumbnailItemSize - thumbnail.Height) / 2, thumbnail.Width, thumbnail.Height);
					e.Graphics.DrawImage(thumbnail, rect, new Rectangle(0, 0, thumbnail.Width, thumbnail.Height), GraphicsUnit.Pixel);
				}
			}

			bool textDrawn = false;

			// For the focused item, the full wrapped text is drawn only if it is over 10
			// characters and its height halved plus 1 exceeds the height of its first 10
			// characters. Example: with 15 px lines, a two-line text gives 16 > 15, so it is drawn
			// in full; a one-line text gives 8.5 and falls through.
			if (e.Item.Focused && !editing)
			{
				StringFormat sf = StringFormat.GenericDefault;
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Far;
				using (Brush forecolor = new SolidBrush(e.Item.ForeColor))
				{
					if (e.Item.Text.Length > 10)
					{
						SizeF wSize = e.Graphics
							.MeasureString(e.Item.Text.Substring(0, 10), e.Item.Font, e.Bounds
							.Size, sf);

						if (e.Graphics.MeasureString(e.Item.Text, e.Item.Font, e.Bounds.Size, sf).Height / 2 + 1 > wSize.Height)
						{
							textDrawn = true;
							e.Graphics.DrawString(e.Item.Text, e.Item.Font, forecolor, e.Bounds, sf);
						}
					}
				}
			}

			if (!textDrawn)
			{
				// Default drawing: bottom-aligned, centred and cut with an ellipsis.
				e.DrawText(TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter | TextFormatFlags.WordEllipsis);
			}
		}

		private ImageDatabase GetDatabase()
		{
			if (this.dbAccessor != null)
			{
				return dbAccessor.GetDatabase();
			}

			return null;
		}

		/// <summary>
		/// サムネイルの枠を描画する
		/// </summary>
		/// <param name="e">ListViewイベント引数</param>
		private static void DrawThumbnailSelection(DrawListViewItemEventArgs e)
		{
			// A 176 px wide frame centred on the cell, inset 1 px at the top, drawn with a 3 px
			// light blue pen.
			Rectangle selectRect = new Rectangle((e.Bounds.Left + e.Bounds.Right) / 2 - ThumbnailItemSize / 2, e.Bounds.Top + 1, ThumbnailItemSize, e.Bounds.Height - 3);

			using (Pen selectPen = new Pen(Color.FromArgb(255, 98, 199, 243), 3))
			{
				e.Graphics.DrawRectangle(selectPen, selectRect);
			}
		}

		/// <summary>
		/// オブジェクトに紐付く各画像のタグ情報を基にリストビューにアイテムを追加する。
		/// </summary>
		internal void BuildItems()
		{
			// Does nothing when no database is set; the old rows stay.
			ImageDatabase imageDatabase = GetDatabase();
			if (imageDatabase == null)
			{
				return;
			}

			ImageList newImageList = null;

			try
			{
				thumbnailListView.SuspendLayout();

				// リストビューをクリア
				thumbnailListView.Items.Clear();

				// サムネイル画像リストを作る
				newImageList = new ImageList();
				// No images are ever added; the list's 176x176 ImageSize only gives the list view
				// its item size, and the pictures come from owner drawing.
				newImageList.ColorDepth = ColorDepth.Depth32Bit;
				newImageList.ImageSize = new Size(ThumbnailItemSize, ThumbnailItemSize);

				if (thumbnailListView.LargeImageList != null)
				{
					// The previous image list is disposed before it is replaced.
					thumbnailListView.LargeImageList.Dispose();
				}
				thumbnailListView.LargeImageList = newImageList;

				ListViewItem[] items = new ListViewItem[imageDatabase.ItemCount];
				for (int i = 0; i < imageDatabase.ItemCount; i++)
				{
					// Every row uses image index 0 and takes its name from the database row with
					// the same index.
					items[i] = new ListViewItem(GetItemName(imageDatabase, i), 0);
				}
				thumbnailListView.Items.AddRange(items);

				thumbnailListView.ResumeLayout();

				// Cleared once the list view owns the image list, so finally disposes it only when
				// setup failed before this point.
				newImageList = null;
			}
			catch
			{
			}
			finally
			{
				if (newImageList != null)
				{
					newImageList.Dispose();
				}
			}

			// Selecting the first row raises SelectedIndexChanged, which notifies the host and
			// refreshes the toolbar.
			if (thumbnailListView.Items.Count > 0)
				thumbnailListView.Items[0].Selected = true;
		}

		private static string GetItemName(ImageDatabase imageDatabase, int i)
		{
			string iName = String.Empty;
			try
			{
				iName = (string)imageDatabase.GetImageProperty(i, "DisplayName");
			}
			catch
			{
			}

			try
			{
				if (string.IsNullOrEmpty(iName))
				{
					iName = System.IO.Path.GetFileNameWithoutExtension((string)imageDatabase.GetImageProperty(i, "FileName"));
				}
			}
			catch
			{
			}
			return iName;
		}

		#region Events

		/// <summary>
		/// サムネイル非表示UIが押された時に発生するイベント。
		/// </summary>
		public event EventHandler HideThumbnail;

		#endregion

		#region Eventss public

		/// <summary>
		/// サムネイル非表示UIをクリックした際のイベント
		/// </summary>
		/// <param name="sender">イベントの着生オブジェクト</param>
		/// <param name="e">イベント引数</param>
		private void thumbnailModeButton_Click(object sender, EventArgs e)
		{
			if (HideThumbnail != null)
			{
				HideThumbnail(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// リストビューのアイテムを選択時、大きめのプレビュー画像を表示するイベント
		/// </summary>
		/// <param name="sender">イベントの着生オブジェクト</param>
		/// <param name="e">イベント引数</param>
		private void thumbnailListView_DoubleClick(object sender, EventArgs e)
		{
			ShowPicture();
		}

		private void ShowPicture()
		{
			try
			{
				if (this.thumbnailListView.SelectedIndices.Count > 0)
				{
					// Shows the first selected image in a modal zoom dialog, disposed when it
					// closes; any failure, including a missing database, is swallowed.
					using (ZoomViewForm zForm = new ZoomViewForm())
					{
						zForm.TargetImage = this.GetDatabase().GetImage(thumbnailListView.SelectedIndices[0]);
						zForm.Text = GetItemName(thumbnailListView.SelectedIndices[0]);
						zForm.ShowDialog(this);
						return;
					}
				}
				else
				{
					return;
				}
			}
			catch
			{
			}
		}

		private void zoomToolStripButton_Click(object sender, EventArgs e)
		{
			ShowPicture();
		}

		/// <summary>
		/// Yields indices lazily from the list view's live selection, in the order the list view
		/// reports them.
		/// </summary>
		public IEnumerable<int> SelectedIndices
		{
			get
			{
				foreach (int i in this.thumbnailListView.SelectedIndices)
				{
					yield return i;
				}
			}
		}

		/// <summary>
		/// リストビューのアイテム名を編集後のイベント
		/// </summary>
		/// <remarks>
		/// 入力した名前が重複している場合はデータベースに格納しない
		/// </remarks>
		/// <param name="sender">イベントの着生オブジェクト</param>
		/// <param name="e">イベント引数</param>
		private void thumbnailListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// Cleared first so that every outcome, including a cancelled edit, restores normal
			// label drawing.
			editing = false;//アイテムの編集完了フラグ
			
			// Label is null when the edit ends without a change. An empty name is rejected as
			// well. Under Mono a label ended with Enter still holds the key's line break.
			string label = (e.Label ?? string.Empty).TrimEnd('\r', '\n');
			if (string.IsNullOrEmpty(label))
			{
				e.CancelEdit = true;
				return;
			}

			ImageDatabase imageDatabase = GetDatabase();
			try
			{
				Guid nId = (Guid)imageDatabase.GetImageProperty(e.Item, "Id");

				// The duplicate test is exact and case-sensitive, and only compares DisplayName
				// values, not the file names shown for entries without one.
				for (int i = 0; i < imageDatabase.ItemCount; i++)
				{
					// 現在選択中のアイテム以外で
					if (i != e.Item)
					{
						// 同名のアイテムが存在していたら
						if (label == (string)imageDatabase.GetImageProperty(i, "DisplayName"))
						{
							//キャンセル
							MessageBox.Show(Properties.Resources.Message_SameNameExist, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
							e.CancelEdit = true;
							return;
						}
					}
				}

				foreach (char c in System.IO.Path.GetInvalidFileNameChars())
				{
					if (label.IndexOf(c) >= 0)
					{
						// The resource text holds a literal backslash-n sequence, which is turned
						// into real line breaks.
						MessageBox.Show(Properties.Resources.Message_InvalidFileNameChars.Replace("\\n", Environment.NewLine), Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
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

			// Reached only when the name is non-empty, unique and holds no invalid file-name
			// characters.
			SetNewName(e, label, imageDatabase);
		}

		/// <summary>
		/// 画像データベースに新名を格納する
		/// </summary>
		/// <param name="e">リストビューのイベント</param>
		/// <param name="label">新名</param>
		/// <param name="database">登録先</param>
		private void SetNewName(LabelEditEventArgs e, string label, ImageDatabase database)
		{
			try
			{
				string newLabel = label;
				// An overlong name is cut to AppConstants.MaxNameLen and set on the row directly.
				// Cancelling the edit keeps the list view from replacing it with the typed text;
				// for example, a limit of 5 turns "abcdefg" into "abcde".
				if (label.Length > AppConstants.MaxNameLen)
				{
					newLabel = label.Substring(0, AppConstants.MaxNameLen);
					thumbnailListView.Items[e.Item].Text = newLabel;
					e.CancelEdit = true;
				}
				database.SetImageProperty(e.Item, "DisplayName", newLabel);
			}
			catch
			{
			}
		}

		/// <summary>
		/// リストビューで選択したアイテムを変更時のイベント
		/// </summary>
		/// <remarks>
		/// 選択変更の通知と、ツールバー上のリネーム・削除の活性判定
		/// </remarks>
		/// <param name="sender">イベントの着生オブジェクト</param>
		/// <param name="e">イベント引数</param>
		private void thumbnailListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Selection changes made by SelectItem or SelectItems are not reported while the lock
			// is held.
			if (this.lockViewUpdate)
				return;

			if (ItemSelectionChanged != null)
			{
				ItemSelectionChanged(this, e);
			}

			UpdateImageEditorUI();
		}

		#endregion

		internal void UpdateImageEditorUI()
		{
			// Rename and delete are enabled only while at least one row is selected.
			bool enabled = (thumbnailListView.SelectedIndices.Count > 0) ? true : false;
			renameToolStripButton.Enabled = enabled;
			pageDeleteToolStripButton.Enabled = enabled;
		}

		internal void SelectAllItem()
		{
			// Not locked, so each row selected raises SelectedIndexChanged.
			for (int i = 0; i < this.thumbnailListView.Items.Count; i++)
			{
				this.thumbnailListView.Items[i].Selected = true;
			}
		}

		internal void EnterRenameMode()
		{
			if (this.thumbnailListView.SelectedIndices.Count > 0)
			{
				// Edits the first selected row; BeginEdit leads to BeforeLabelEdit and later
				// AfterLabelEdit.
				thumbnailListView.Items[thumbnailListView.SelectedIndices[0]].BeginEdit();
			}
		}

		private void renameToolStripButton_Click(object sender, EventArgs e)
		{
			EnterRenameMode();
		}

		public event EventHandler ItemDeleteRequested;
		public event EventHandler ItemSelectionChanged;

		private void pageDeleteToolStripButton_Click(object sender, EventArgs e)
		{
			if (ItemDeleteRequested != null)
			{
				ItemDeleteRequested(this, EventArgs.Empty);
			}
		}

		internal void DeleteItem(int delItem)
		{
			// Removes only the list row, not the database entry; indices out of range are ignored.
			if (delItem >= 0 && delItem < thumbnailListView.Items.Count)
				thumbnailListView.Items.RemoveAt(delItem);
		}

		internal void SelectItem(int itemIndex)
		{
			this.lockViewUpdate = true;

			// 全てのサムネイル項目を走査して
			for (int index = 0; index < this.thumbnailListView.Items.Count; index++)
			{
				// 指定したインデックス以外のサムネイルは非選択にする
				if (index != itemIndex)
					this.thumbnailListView.Items[index].Selected = false;
			}

			// The lock is released before the target is selected, so that final change can reach
			// listeners. An index at or past the row count only clears the selection.
			this.lockViewUpdate = false;

			// リストビューのアイテム数が、選択するインデックスより大きいか
			if (this.thumbnailListView.Items.Count > itemIndex)
			{
				// 指定したインデックスのサムネイルを、選択状態にする。
				this.thumbnailListView.Items[itemIndex].Selected = true;
			}
		}

		internal void SelectItems(int[] items)
		{
			this.lockViewUpdate = true;
			
			// Selects exactly the given indices, all under the lock, so no selection event is
			// raised.
			for (int index = 0; index < this.thumbnailListView.Items.Count; index++)
				this.thumbnailListView.Items[index].Selected = (Array.IndexOf(items, index) >= 0);

			this.lockViewUpdate = false;
		}

		#region 並び替え

		/// <summary>
		/// サムネイル項目のドラッグ処理
		/// </summary>
		private void thumbnailListView_ItemDrag(object sender, ItemDragEventArgs e)
		{
			// A drag starts only with exactly one row selected, so the array always holds one
			// index.
			if (this.thumbnailListView.SelectedIndices.Count == 1)
			{
				// 選択しているIndexの数でインデックスを格納する配列を作る
				int[] dragItems = new int[this.thumbnailListView.SelectedIndices.Count];

				// 選択しているIndex数分走査
				for (int index = 0; index < this.thumbnailListView.SelectedIndices.Count; index++)
				{
					// UIから選択しているインデックスを取得
					dragItems[index] = this.thumbnailListView.SelectedIndices[index];
				}

				// The data is an int[] of row indices; DragEnter and DragDrop accept only that
				// type from this list view.
				DoDragDrop(dragItems, DragDropEffects.Move);
			}
		}

		/// <summary>
		/// ドラッグ処理時
		/// </summary>
		private void thumbnailListView_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(int[])) && sender == thumbnailListView)
				e.Effect = DragDropEffects.Move;
		}

		/// <summary>
		/// ドラッグ終了処理
		/// </summary>
		private void thumbnailListView_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(int[])) && sender == thumbnailListView)
			{
				try
				{
					this.DoThumbnailDragAndDrop(e);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// サムネイルドラッグ&ドロップの移動処理
		/// </summary>
		/// <param name="e">DragEventArgs</param>
		private void DoThumbnailDragAndDrop(DragEventArgs e)
		{
			//選択したインデックス番号（配列）
			int[] selItems = (int[])e.Data.GetData(typeof(int[]));
			
			//番号の小さいページから移動させるためのソート
			Array.Sort(selItems);

			//ドロップしたUI上の座標をオリジンとした座標に変換する
			Point cPoint = thumbnailListView.PointToClient(new Point(e.X, e.Y));
			
			//変換した座標から、マウスポインタの位置に存在するアイテム情報を取得する
			ListViewItem item = thumbnailListView.GetItemAt(cPoint.X, cPoint.Y);

			ImageDatabase database = GetDatabase();

			//アイテムあるかつ選択項目数とアイテム数がちゃんとあってるなら
			if (item != null && selItems.Length != 0 && selItems.Length < thumbnailListView.Items.Count)
			{
				// Ids are captured first because indices shift as entries move.
				Guid[] dragID = new Guid[selItems.Length];

				for (int i = 0; i < selItems.Length; i++)
				{
					//移動先が移動元だったら何もしない
					if (selItems[i] == item.Index)
						return;
					
					//ドラッグ元ナンバーをぶち込んでる配列を走査しながら、Guid型の配列に
					//ドラッグ元のIDを格納していく
					dragID[i] = (Guid)database.GetImageProperty(selItems[i], "Id");
				}

				//ドラッグ元ナンバーをぶち込んでる配列のうち、
				//0番目の項目の番号からGuidを取得する
				Guid firstDragID = (Guid)database.GetImageProperty(selItems[0], "Id");

				//ドロップ先のアイテムからGuidを取得する
				Guid dropID = (Guid)database.GetImageProperty(item.Index, "Id");

				for (int i = 0; i < selItems.Length; i++)
				{
					// The drop target's index is looked up again by Id each time, as earlier moves
					// can change it.
					int targetIndex = database.FindIndex(dropID);
					database.MoveImage(targetIndex, dragID[i], false);
				}

				// Rows are not reordered; their names are re-read and their images are redrawn by
				// index.
				this.RefreshItemName();

				//移動した項目のうち、最初に移動した項目を選択状態にする
				this.SelectItem(database.FindIndex(firstDragID));
				// Forces a repaint, because thumbnails are drawn from database indices that have
				// just changed.
				thumbnailListView.Invalidate();
			}
		}

		/// <summary>
		/// 各アイテムの表示名をデータベースから取得しなおす
		/// </summary>
		private void RefreshItemName()
		{
			for (int i = 0; i < this.thumbnailListView.Items.Count; i++)
			{
				// Each row gets the name of the database entry at its index, so row and database
				// order must already match.
				this.thumbnailListView.Items[i].Text = GetItemName(i);
			}
		}

		#endregion

		private void thumbnailListView_MouseClick(object sender, MouseEventArgs e)
		{
			int selectedCount = 0;
			foreach (int i in this.SelectedIndices)
			{
				selectedCount++;
			}
			// The context menu opens only on a right click with at least one row selected.
			if (selectedCount > 0 && ((e.Button & MouseButtons.Right) != 0))
			{
				this.thumbnailContextMenuStrip.Show(thumbnailListView, e.Location);
			}
		}

		public event EventHandler DeleteSelectedItems;
		public event EventHandler RenameSelectedItem;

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

		private void thumbnailListView_BeforeLabelEdit(object sender, LabelEditEventArgs e)
		{
			// Set before the edit box opens so the focused label's full text is not drawn under
			// it.
			editing = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				// components holds the context menu; child controls are disposed by the base
				// class.
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ThumbnailView));
            this.thumbnailToolStrip = new System.Windows.Forms.ToolStrip();
            this.renameToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.pageDeleteToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.thumbnailModeButton = new System.Windows.Forms.ToolStripButton();
            this.thumbnailListView = new DocumentCapture.DoubleBufferedListView();
            this.thumbnailContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.renameToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.thumbnailToolStrip.SuspendLayout();
            this.thumbnailContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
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
            resources.ApplyResources(this.thumbnailModeButton, "thumbnailModeButton");
            this.thumbnailModeButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.thumbnailModeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.thumbnailModeButton.Name = "thumbnailModeButton";
            this.thumbnailModeButton.Click += new System.EventHandler(this.thumbnailModeButton_Click);
            // 
            // thumbnailListView
            // 
            resources.ApplyResources(this.thumbnailListView, "thumbnailListView");
            this.thumbnailListView.AllowDrop = true;
            this.thumbnailListView.BackColor = System.Drawing.Color.Black;
            this.thumbnailListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.thumbnailListView.ForeColor = System.Drawing.Color.White;
            this.thumbnailListView.GridLines = true;
            this.thumbnailListView.HideSelection = false;
            this.thumbnailListView.LabelEdit = true;
            this.thumbnailListView.Name = "thumbnailListView";
            this.thumbnailListView.OwnerDraw = true;
            this.thumbnailListView.UseCompatibleStateImageBehavior = false;
            this.thumbnailListView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.thumbnailListView_AfterLabelEdit);
            this.thumbnailListView.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.thumbnailListView_BeforeLabelEdit);
            this.thumbnailListView.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.thumbnailListView_DrawItem);
            this.thumbnailListView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.thumbnailListView_ItemDrag);
            this.thumbnailListView.SelectedIndexChanged += new System.EventHandler(this.thumbnailListView_SelectedIndexChanged);
            this.thumbnailListView.DragDrop += new System.Windows.Forms.DragEventHandler(this.thumbnailListView_DragDrop);
            this.thumbnailListView.DragEnter += new System.Windows.Forms.DragEventHandler(this.thumbnailListView_DragEnter);
            this.thumbnailListView.DoubleClick += new System.EventHandler(this.thumbnailListView_DoubleClick);
            this.thumbnailListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.thumbnailListView_MouseClick);
            // 
            // thumbnailContextMenuStrip
            // 
            resources.ApplyResources(this.thumbnailContextMenuStrip, "thumbnailContextMenuStrip");
            this.thumbnailContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameToolStripMenuItem1,
            this.deleteImageToolStripMenuItem});
            this.thumbnailContextMenuStrip.Name = "thumbnailContextMenuStrip";
            // 
            // renameToolStripMenuItem1
            // 
            resources.ApplyResources(this.renameToolStripMenuItem1, "renameToolStripMenuItem1");
            this.renameToolStripMenuItem1.Name = "renameToolStripMenuItem1";
            this.renameToolStripMenuItem1.Click += new System.EventHandler(this.renameToolStripMenuItem1_Click);
            // 
            // deleteImageToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteImageToolStripMenuItem, "deleteImageToolStripMenuItem");
            this.deleteImageToolStripMenuItem.Name = "deleteImageToolStripMenuItem";
            this.deleteImageToolStripMenuItem.Click += new System.EventHandler(this.deleteImageToolStripMenuItem_Click);
            // 
            // ThumbnailView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.thumbnailListView);
            this.Controls.Add(this.thumbnailToolStrip);
            this.Name = "ThumbnailView";
            this.thumbnailToolStrip.ResumeLayout(false);
            this.thumbnailToolStrip.PerformLayout();
            this.thumbnailContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
