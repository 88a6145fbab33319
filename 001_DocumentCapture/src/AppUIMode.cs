namespace Mivolix.DocumentCapture
{
    /// <summary>
    /// Layout of the main window: EasyUI is the full window; CompactUI shrinks it to the scan
    /// toolbar and status bar, without the Edit and View menus.
    /// </summary>
    public enum AppUIMode
    {
        EasyUI = 0,
        CompactUI = 1,
    }
}
