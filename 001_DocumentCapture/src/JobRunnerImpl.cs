/*
 * Runs one scan on a device's driver through a temporary setting file that carries only whether
 * the driver window shows, then maps the outcome to a result code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DocumentCapture;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Runs a scan project on a device without the driver's window.
    /// </summary>
    internal static class JobRunnerImpl
    {
        public static ProjectResultCode RunProject(IntPtr parentWindowHandle, DeviceInfo device, ProjectInfo project,
            IProjectProgressCallback progressCallback, FileNameRequiredDelegate fileNameRequired, bool showDriverUI)
        {
            // GetTempFileName creates the file, and the finally block deletes it on every path.
            string settingFile = Path.GetTempFileName();
            try
            {
                ScanSetting setting = new ScanSetting();
                setting.DriverUIVisible = showDriverUI;
                setting.Save(settingFile);
                ScanResult result;
                List<string> pages = DeviceRunner.DoScan(parentWindowHandle, device.DriverInfo.Name, settingFile, false, false, false, out result);
                // Any scanned page counts as success, and no pages reads as cancelled.
                return pages.Count > 0 ? ProjectResultCode.Success : ProjectResultCode.Canceled;
            }
            catch (Exception)
            {
                // Any exception is turned into Error instead of reaching the caller.
                return ProjectResultCode.Error;
            }
            finally
            {
                File.Delete(settingFile);
            }
        }
    }
}
