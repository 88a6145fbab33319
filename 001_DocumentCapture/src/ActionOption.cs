namespace DocumentCapture
{
    /// <summary>
    /// Saved options of one action type: the preset last used, toolbar visibility and order.
    /// </summary>
    public class ActionOption
    {
        public ActionOption()
        {
            this.LastSelectedId = string.Empty;
            this.ShowTransferTool = true;
            this.Visible = true;
        }

        public string LastSelectedId { get; set; }

        public bool ShouldDeleteFile { get; set; }

        public bool ShowTransferTool { get; set; }

        public bool Visible { get; set; }

        public int OrderHint { get; set; }
    }
}
