/*
 * Reserves a fresh temp folder and deletes the files recorded against it on disposal. The
 * constructor tries EpPSU0, EpPSU1 and so on under the system temp path, and creates the first one
 * that doesn't exist. Add only records file entries. Dispose deletes each recorded file, then the
 * folder tree, ignoring errors, and clears the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DocumentCaptureCore;
using System.Globalization;

namespace DocumentCapture
{
    internal class FileCache : IDisposable
    {
        readonly string tempFolder;

        public FileCache()
        {
            int index = 0;
            // The index is appended to the last path segment, so the first candidate is
            // temp\EpPSU0.
            tempFolder = Path.Combine(Path.GetTempPath(), "EpPSU") + index.ToString(CultureInfo.InvariantCulture);
            while (Directory.Exists(tempFolder) == true)
            {
                index++;
                tempFolder = Path.Combine(Path.GetTempPath(), "EpPSU") + index.ToString(CultureInfo.InvariantCulture);
            }
            Directory.CreateDirectory(tempFolder);
            Files = new List<TargetFileInfo>();
        }

        public void Add(List<TargetFileInfo> files)
        {
            Files.AddRange(files);
        }

        public string Folder
        {
            get { return tempFolder; }
        }

        public List<TargetFileInfo> Files { get; protected set; }

        #region IDisposable メンバ

        //ファイルを削除
        public void Dispose()
        {
            foreach (TargetFileInfo item in Files)
            {
                // Errors are swallowed per file so that one failure doesn't stop the rest.
                try
                {
                    File.Delete(item.FileName);
                }
                catch
                {
                }
            }
            try
            {
                Directory.Delete(tempFolder, true);
            }
            catch
            {
            }
            Files.Clear();
        }

        #endregion
    }
}
