namespace DocumentCapture
{
    partial class HorizontalListView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HorizontalListView));
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            this.thumbnailContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.thumbnailView = new DoubleBufferedListView();
            this.thumbnailContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // hScrollBar1
            // 
            resources.ApplyResources(this.hScrollBar1, "hScrollBar1");
            this.hScrollBar1.LargeChange = 3;
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar1_Scroll);
            // 
            // thumbnailContextMenuStrip
            // 
            this.thumbnailContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameToolStripMenuItem1,
            this.deleteImageToolStripMenuItem});
            this.thumbnailContextMenuStrip.Name = "thumbnailContextMenuStrip";
            resources.ApplyResources(this.thumbnailContextMenuStrip, "thumbnailContextMenuStrip");
            // 
            // deleteImageToolStripMenuItem
            // 
            this.deleteImageToolStripMenuItem.Name = "deleteImageToolStripMenuItem";
            resources.ApplyResources(this.deleteImageToolStripMenuItem, "deleteImageToolStripMenuItem");
            this.deleteImageToolStripMenuItem.Click += new System.EventHandler(this.deleteImageToolStripMenuItem_Click);
            // 
            // renameToolStripMenuItem1
            // 
            this.renameToolStripMenuItem1.Name = "renameToolStripMenuItem1";
            resources.ApplyResources(this.renameToolStripMenuItem1, "renameToolStripMenuItem1");
            this.renameToolStripMenuItem1.Click += new System.EventHandler(this.renameToolStripMenuItem1_Click);
            // 
            // thumbnailView
            // 
            this.thumbnailView.AllowDrop = true;
            this.thumbnailView.BackColor = System.Drawing.Color.Black;
            this.thumbnailView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.thumbnailView, "thumbnailView");
            this.thumbnailView.ForeColor = System.Drawing.Color.White;
            this.thumbnailView.LabelEdit = true;
            this.thumbnailView.Name = "thumbnailView";
            this.thumbnailView.OwnerDraw = true;
            this.thumbnailView.Scrollable = false;
            this.thumbnailView.UseCompatibleStateImageBehavior = false;
            this.thumbnailView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.thumbnailView_AfterLabelEdit);
            this.thumbnailView.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.thumbnailView_BeforeLabelEdit);
            this.thumbnailView.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.thumbnailView_DrawItem);
            this.thumbnailView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.thumbnailView_ItemDrag);
            this.thumbnailView.SelectedIndexChanged += new System.EventHandler(this.thumbnailView_SelectedIndexChanged);
            this.thumbnailView.SizeChanged += new System.EventHandler(this.thumbnailView_SizeChanged);
            this.thumbnailView.DragDrop += new System.Windows.Forms.DragEventHandler(this.thumbnailView_DragDrop);
            this.thumbnailView.DragEnter += new System.Windows.Forms.DragEventHandler(this.thumbnailView_DragEnter);
            this.thumbnailView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.thumbnailView_KeyDown);
            this.thumbnailView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.thumbnailView_MouseClick_1);
            this.thumbnailView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.thumbnailView_MouseDown);
            // 
            // HorizontalListView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.thumbnailView);
            this.Controls.Add(this.hScrollBar1);
            this.Name = "HorizontalListView";
            this.SizeChanged += new System.EventHandler(this.HorizontalListView_SizeChanged);
            this.thumbnailContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private DoubleBufferedListView thumbnailView;
        private System.Windows.Forms.HScrollBar hScrollBar1;
        private System.Windows.Forms.ContextMenuStrip thumbnailContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem deleteImageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem renameToolStripMenuItem1;
    }
}
