namespace DocumentCapture
{
    /// <summary>
    /// Saves through the encode manager using the given save settings.
    /// </summary>
    internal delegate void FileSaveDelegate(FileEncodeManager param, SaveSetting saveSetting);
}
