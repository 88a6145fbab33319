namespace Mivolix.DocumentCapture
{
    /// <summary>
    /// Layout of the main window (AppGlobalSettings.AppUIMode): EasyUI is the full window; any
    /// other value shrinks it to the scan toolbar and status bar, without the Edit and View menus.
    /// </summary>
    public enum AppUIMode
    {
        EasyUI = 0,
    }
}
