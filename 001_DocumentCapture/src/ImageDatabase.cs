using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using Mivolix.Imaging;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    /// <summary>
    /// The pages of the main window, in order. Each item is one image file with the properties
    /// "Id" (Guid), "DisplayName" and "FileName". A file handed in as temporary belongs to the
    /// database and is deleted with its item. Display images are decoded on demand and a few are
    /// cached; thumbnails (long side 160 px) are made when an item is added. Safe to use from the
    /// loader's worker thread while the UI thread paints.
    /// </summary>
    public class ImageDatabase : IImageDatabase, IDisposable
    {
        const int ThumbnailSize = 160;
        const int CacheSize = 4;

        readonly object sync = new object();
        readonly List<Item> items = new List<Item>();
        readonly List<Item> cached = new List<Item>();
        IDbImageFactory imageFactory;
        IImageReaderFactory readerFactory;
        int cacheLocks;
        bool disposed;

        public int ItemCount
        {
            get { lock (this.sync) { return this.items.Count; } }
        }

        public void SetImageFactory(IDbImageFactory factory)
        {
            this.imageFactory = factory;
        }

        public void SetReaderFactory(IImageReaderFactory factory)
        {
            this.readerFactory = factory;
        }

        public object GetImageProperty(int index, string key)
        {
            lock (this.sync) { return this.items[index].GetProperty(key); }
        }

        public object GetImageProperty(Guid id, string key)
        {
            lock (this.sync) { return this.Find(id).GetProperty(key); }
        }

        public void SetImageProperty(int index, string key, object value)
        {
            lock (this.sync) { this.items[index].Properties[key] = value; }
        }

        public void SetImageProperty(Guid id, string key, object value)
        {
            lock (this.sync) { this.Find(id).Properties[key] = value; }
        }

        public Size GetImageSize(int index)
        {
            lock (this.sync) { return this.items[index].Size; }
        }

        public float GetResolutionX(int index)
        {
            lock (this.sync) { return this.items[index].DpiX; }
        }

        public float GetResolutionY(int index)
        {
            lock (this.sync) { return this.items[index].DpiY; }
        }

        public int FindIndex(Guid id)
        {
            lock (this.sync) { return this.items.FindIndex(item => item.Id == id); }
        }

        /// <summary>
        /// The item's display image, decoded on first use and kept in the cache; null when it
        /// cannot be decoded. The database disposes it.
        /// </summary>
        public Image GetImage(int index)
        {
            lock (this.sync) { return this.GetDisplayImage(this.items[index]); }
        }

        public Image GetImage(Guid id)
        {
            lock (this.sync) { return this.GetDisplayImage(this.Find(id)); }
        }

        public Image GetCachedThumbnail(int index)
        {
            lock (this.sync) { return this.items[index].Thumbnail; }
        }

        /// <summary>
        /// A new reader of the item's file; the caller disposes it.
        /// </summary>
        public IImageReader CreateImageReader(int index)
        {
            Item item;
            lock (this.sync) { item = this.items[index]; }
            return this.readerFactory.Create(item);
        }

        public IEnumerable<string> GetFiles()
        {
            lock (this.sync) { return this.items.ConvertAll(item => item.FileName); }
        }

        /// <summary>
        /// Adds the file as a new item at anchorIndex + 1 (anchor -1 is the top).
        /// </summary>
        public void InsertImage(int anchorIndex, string file, bool temporary)
        {
            Item item = new Item(Guid.NewGuid(), file, temporary);
            try
            {
                this.ReadFile(item);
            }
            catch
            {
                item.Dispose();
                throw;
            }
            lock (this.sync)
            {
                if (this.disposed)
                {
                    item.Dispose();
                    throw new ObjectDisposedException(this.GetType().Name);
                }
                this.items.Insert(Math.Max(0, Math.Min(anchorIndex + 1, this.items.Count)), item);
            }
        }

        /// <summary>
        /// Replaces the file of an item, keeping its Id and DisplayName.
        /// </summary>
        public void SetImage(Guid id, string file, bool temporary)
        {
            Item update = new Item(id, file, temporary);
            this.ReadFile(update);
            lock (this.sync)
            {
                Item item = this.Find(id);
                this.Uncache(item);
                if (item.Temporary && item.FileName != file)
                {
                    DeleteFile(item.FileName);
                }
                if (item.Thumbnail != null)
                {
                    item.Thumbnail.Dispose();
                }
                item.Properties["FileName"] = file;
                item.Temporary = temporary;
                item.Size = update.Size;
                item.DpiX = update.DpiX;
                item.DpiY = update.DpiY;
                item.Thumbnail = update.Thumbnail;
            }
        }

        /// <summary>
        /// Moves an item next to the item at anchorIndex: before it, or after it when after is
        /// true (anchor -1 is then the top). Returns the new index, or -1 when the item is not
        /// found or is the anchor itself.
        /// </summary>
        public int MoveImage(int anchorIndex, Guid id, bool after)
        {
            lock (this.sync)
            {
                int from = this.items.FindIndex(item => item.Id == id);
                Item anchor = anchorIndex >= 0 && anchorIndex < this.items.Count ? this.items[anchorIndex] : null;
                if (from < 0 || this.items[from] == anchor)
                {
                    return -1;
                }
                Item moved = this.items[from];
                this.items.RemoveAt(from);
                int to = anchor == null ? (after ? 0 : this.items.Count) : this.items.IndexOf(anchor) + (after ? 1 : 0);
                this.items.Insert(to, moved);
                return to;
            }
        }

        public void RemoveAt(int index)
        {
            lock (this.sync)
            {
                Item item = this.items[index];
                this.items.RemoveAt(index);
                this.Uncache(item);
                item.Dispose();
            }
        }

        public void Clear()
        {
            lock (this.sync)
            {
                foreach (Item item in this.items)
                {
                    item.Dispose();
                }
                this.items.Clear();
                this.cached.Clear();
            }
        }

        /// <summary>
        /// Frees every cached display image.
        /// </summary>
        public void PurgeCache()
        {
            lock (this.sync)
            {
                foreach (Item item in this.cached.ToArray())
                {
                    this.Uncache(item);
                }
            }
        }

        /// <summary>
        /// While the returned lock is held the cache keeps only the latest display image, so
        /// readers and encoders have the memory.
        /// </summary>
        public IDisposable CreateCacheLock()
        {
            return new CacheLock(this);
        }

        public void Dispose()
        {
            lock (this.sync)
            {
                this.Clear();
                this.disposed = true;
            }
        }

        Item Find(Guid id)
        {
            Item item = this.items.Find(i => i.Id == id);
            if (item == null)
            {
                throw new ArgumentException(id.ToString());
            }
            return item;
        }

        Image GetDisplayImage(Item item)
        {
            if (item.Image == null)
            {
                item.Image = this.imageFactory.CreateImage(item.FileName);
                if (item.Image == null)
                {
                    return null;
                }
                this.cached.Add(item);
                int limit = this.cacheLocks > 0 ? 1 : CacheSize;
                while (this.cached.Count > limit)
                {
                    this.Uncache(this.cached[0]);
                }
            }
            return item.Image == null ? null : item.Image.Image;
        }

        void Uncache(Item item)
        {
            this.cached.Remove(item);
            if (item.Image != null)
            {
                item.Image.Dispose();
                item.Image = null;
            }
        }

        /// <summary>
        /// Reads the size and resolution of the item's file and makes its thumbnail.
        /// </summary>
        void ReadFile(Item item)
        {
            using (IImageReader reader = this.readerFactory.Create(item))
            {
                if (reader == null)
                {
                    throw new IOException(item.FileName);
                }
                IDbImage image = reader as IDbImage;
                item.Size = new Size(reader.Width, reader.Height);
                item.DpiX = image != null ? image.HorizontalResolution : reader.HorizontalResolution;
                item.DpiY = image != null ? image.VerticalResolution : reader.VerticalResolution;
            }
            if (item.DpiX <= 0 || item.DpiY <= 0)
            {
                item.DpiX = item.DpiY = Mivolix.PhotoScan.IO.PngReader.DefaultDpi;
            }
            using (IDbImage display = this.imageFactory.CreateImage(item.FileName))
            {
                if (display != null && display.Image != null)
                {
                    item.Thumbnail = CreateThumbnail(display.Image);
                }
            }
        }

        static Image CreateThumbnail(Image image)
        {
            double scale = Math.Min(1.0, (double)ThumbnailSize / Math.Max(image.Width, image.Height));
            Bitmap thumbnail = new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
            using (Graphics g = Graphics.FromImage(thumbnail))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, thumbnail.Width, thumbnail.Height);
            }
            return thumbnail;
        }

        static void DeleteFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        class CacheLock : IDisposable
        {
            ImageDatabase database;

            public CacheLock(ImageDatabase database)
            {
                this.database = database;
                lock (database.sync) { database.cacheLocks++; }
            }

            public void Dispose()
            {
                if (this.database != null)
                {
                    lock (this.database.sync) { this.database.cacheLocks--; }
                    this.database = null;
                }
            }
        }

        class Item : IImageFile, IDisposable
        {
            public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

            public Item(Guid id, string file, bool temporary)
            {
                this.Properties["Id"] = id;
                this.Properties["FileName"] = file;
                this.Temporary = temporary;
            }

            public Guid Id
            {
                get { return (Guid)this.Properties["Id"]; }
            }

            public string FileName
            {
                get { return (string)this.Properties["FileName"]; }
            }

            public bool Temporary { get; set; }
            public Size Size { get; set; }
            public float DpiX { get; set; }
            public float DpiY { get; set; }
            public IDbImage Image { get; set; }
            public Image Thumbnail { get; set; }

            public object GetProperty(string keyword)
            {
                object value;
                this.Properties.TryGetValue(keyword, out value);
                return value;
            }

            /// <summary>
            /// Frees the images and deletes the file when it belongs to the database.
            /// </summary>
            public void Dispose()
            {
                if (this.Image != null)
                {
                    this.Image.Dispose();
                    this.Image = null;
                }
                if (this.Thumbnail != null)
                {
                    this.Thumbnail.Dispose();
                    this.Thumbnail = null;
                }
                if (this.Temporary)
                {
                    DeleteFile(this.FileName);
                }
            }
        }
    }
}
