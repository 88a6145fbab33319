/*
 * Delegate type taking an encode manager and save settings, returning nothing.
 */
namespace DocumentCapture
{
    internal delegate void FileSaveDelegate(FileEncodeManager encoder, SaveSetting saveSetting);
}
