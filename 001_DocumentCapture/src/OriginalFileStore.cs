/*
 * Keeps a temporary copy of each image's original, keyed by image id, so that it can be restored
 * later. SaveOriginal fills an entry in one of two ways: it copies the source JPG or PNG file, or
 * it saves the database's rendered image as a PNG. GetOriginalFile and ContainsImage read the
 * entries and treat a missing file as absent. DeleteItem and Dispose delete the temporary files,
 * ignore any delete errors and drop the entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

namespace DocumentCapture
{
    internal class OriginalFileStore : IDisposable
    {
        /// <summary>
        /// Maps an image id to the path of its temporary copy; each path stored here is created by
        /// SaveOriginal and deleted by DeleteItem or Dispose.
        /// </summary>
        private readonly Dictionary<Guid, String> fileStore = new Dictionary<Guid, String>();

        #region IDisposable メンバ

        public void Dispose()
        {
            foreach (String file in this.fileStore.Values)
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
            this.fileStore.Clear();
        }

        #endregion

        /// <summary>
        /// Returns String.Empty when there is no copy; an entry whose file has vanished is removed
        /// here, so later calls also see it as absent.
        /// </summary>
        internal String GetOriginalFile(Guid imageId)
        {
            if (this.fileStore.ContainsKey(imageId))
            {
                if (File.Exists(this.fileStore[imageId]))
                {
                    return this.fileStore[imageId];
                }
                else
                {
                    this.fileStore.Remove(imageId);
                }
            }
            return String.Empty;
        }

        internal void SaveOriginal(Guid imageId, ImageDatabase database)
        {
            // A copy is made only once per image; a recorded copy whose file still exists is kept
            // as it is.
            if (!this.fileStore.ContainsKey(imageId) ||
                !File.Exists(this.fileStore[imageId]))
            {
                try
                {
                    String fileName = (String)database.GetImageProperty(imageId, "FileName");
                    String ext = Path.GetExtension(fileName).ToLowerInvariant();
                    // Only JPG and PNG sources are copied byte for byte; any other extension, or a
                    // failure while reading the property or copying, falls through to the PNG save
                    // below.
                    if (ext == ".jpg" || ext == ".png")
                    {
                        String tempFileName = ProjectUtility.GetTempFileName(ext);
                        File.Copy(fileName, tempFileName);
                        this.fileStore[imageId] = tempFileName;
                        return;
                    }
                }
                catch
                {
                }

                // If this also fails, the exception is swallowed and no entry is recorded, so
                // ContainsImage stays false for the image.
                try
                {
                    // ファイルの保存方式をpngに変更
                    Bitmap bmp = (Bitmap)database.GetImage(imageId);
                    String tempFileName = ProjectUtility.GetTempFileName(".png");
                    ProjectUtility.SaveAsPng(bmp, tempFileName);
                    this.fileStore[imageId] = tempFileName;
                }
                catch
                {
                }
            }
        }

        internal Boolean ContainsImage(Guid imageId)
        {
            return this.fileStore.ContainsKey(imageId) &&
                File.Exists(this.fileStore[imageId]);
        }

        /// <summary>
        /// Unlike ContainsImage, this checks only the keys and not whether the files still exist;
        /// an empty list gives false.
        /// </summary>
        internal bool HasData(List<Guid> itemGuids)
        {
            foreach (var itemGuid in itemGuids)
            {
                if (this.fileStore.ContainsKey(itemGuid))
                {
                    return true;
                }
            }
            return false;
        }

        internal void DeleteItem(Guid itemGuid)
        {
            if (this.fileStore.ContainsKey(itemGuid))
            {
                try
                {
                    File.Delete(this.fileStore[itemGuid]);
                }
                catch
                {
                }
                // The entry is removed even when deleting the file fails.
                this.fileStore.Remove(itemGuid);
            }
        }
    }
}
