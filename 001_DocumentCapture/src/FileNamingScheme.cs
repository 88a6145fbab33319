/*
 * Builds a save path from an ordered list of naming items: folder items become leading path
 * segments, and the other items are joined with underscores into the file name. SetPageIndex moves
 * every counter to its start plus the page index before ToString is read, so each page gets its
 * own number. Load and Save round-trip the list through an INI file with a "Scheme" section
 * holding the count and one "ItemN" section per item. Clones copy each item, so callers can
 * renumber a copy without touching the original.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DocumentCapture
{
    /// <summary>
    /// A file name built from its items: directory items become folders, the others are joined
    /// with "_" (for example "img_20240101_001").
    /// </summary>
    public class FileNamingScheme : ICloneable
    {
        const string SchemeSection = "Scheme";
        /// <summary>
        /// The order of this list is the order of the parts in the built name.
        /// </summary>
        readonly List<INamingSchemeItem> items = new List<INamingSchemeItem>();

        public FileNamingScheme()
        {
        }

        /// <summary>
        /// Copies every item, so counters of the copy advance on their own.
        /// </summary>
        public FileNamingScheme(FileNamingScheme scheme)
        {
            for (int i = 0; i < scheme.Count; i++)
            {
                // Each item is cloned rather than shared, so setting Counter on the copy leaves
                // the source scheme's counters as they were.
                Add((INamingSchemeItem)scheme.GetItem(i).Clone());
            }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public void Add(INamingSchemeItem item)
        {
            items.Add(item);
        }

        public INamingSchemeItem GetItem(int index)
        {
            return items[index];
        }

        /// <summary>
        /// Sets each counter to its start plus the page index.
        /// </summary>
        public virtual void SetPageIndex(int index)
        {
            foreach (INamingSchemeItem item in items)
            {
                // Only counters are renumbered; fixed and date items give the same text on every
                // page.
                CounterCharacterNamingItem counter = item as CounterCharacterNamingItem;
                if (counter != null)
                {
                    // Example: Start 1 and page index 4 give Counter 5, which a three-digit
                    // counter shows as "005".
                    counter.Counter = counter.Start + index;
                }
            }
        }

        public virtual object Clone()
        {
            return new FileNamingScheme(this);
        }

        public override string ToString()
        {
            StringBuilder folder = new StringBuilder();
            List<string> parts = new List<string>();
            foreach (INamingSchemeItem item in items)
            {
                string text = item.ToString();
                // Items with empty text add neither a folder nor an extra underscore; barcode and
                // OCR items always give empty text.
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }
                if (item.IsDirectory)
                {
                    // Folder items are gathered in list order, wherever they sit among the name
                    // items.
                    folder.Append(text).Append(Path.DirectorySeparatorChar);
                }
                else
                {
                    parts.Add(text);
                }
            }
            // Example: folder "scans", then "img", a date "20240101" and a three-digit counter at
            // 1 give "scans\img_20240101_001" where the separator is a backslash.
            return folder.ToString() + string.Join("_", parts);
        }

        /// <summary>
        /// Replaces the items with those of an INI file written by Save.
        /// </summary>
        public void Load(string path)
        {
            IniDocument ini = new IniDocument();
            ini.Load(path);
            // The list is cleared only after the file has loaded, so an exception from ini.Load
            // leaves the current items in place.
            items.Clear();
            int count = ini.GetValueAsInt(SchemeSection, "Count", 0);
            for (int i = 0; i < count; i++)
            {
                string section = "Item" + i.ToString(CultureInfo.InvariantCulture);
                bool isDirectory = ini.GetValueAsInt(section, "Directory", 0) != 0;
                // A section with a missing or unknown Type adds nothing, so the scheme can end up
                // with fewer items than Count.
                switch (ini.GetValueAsString(section, "Type", string.Empty))
                {
                    case "Fixed":
                        Add(new FixedStringCharacterNamingItem(ini.GetValueAsString(section, "Text", string.Empty), isDirectory));
                        break;
                    case "DateTime":
                        // Date items take the time of loading; only their format is stored.
                        Add(new DateTimeCharacterNamingItem(DateTime.Now, ini.GetValueAsString(section, "Format", string.Empty)));
                        break;
                    case "Counter":
                        CounterCharacterNamingItem counter = new CounterCharacterNamingItem(ini.GetValueAsInt(section, "Digits", 3), ini.GetValueAsInt(section, "Start", 1));
                        // The saved Counter value replaces the start value set by the constructor;
                        // if there is none, the counter stays at Start.
                        counter.Counter = ini.GetValueAsInt(section, "Counter", counter.Start);
                        Add(counter);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the fixed, date and counter items (with the counter's current value) to an INI file.
        /// </summary>
        public void Save(string path)
        {
            IniDocument ini = new IniDocument();
            int count = 0;
            foreach (INamingSchemeItem item in items)
            {
                string section = "Item" + count.ToString(CultureInfo.InvariantCulture);
                if (item is FixedStringCharacterNamingItem)
                {
                    ini.SetValueAsString(section, "Type", "Fixed");
                    ini.SetValueAsString(section, "Text", item.ToString());
                    ini.SetValueAsInt(section, "Directory", item.IsDirectory ? 1 : 0);
                }
                else if (item is DateTimeCharacterNamingItem)
                {
                    ini.SetValueAsString(section, "Type", "DateTime");
                    ini.SetValueAsString(section, "Format", ((DateTimeCharacterNamingItem)item).Format);
                }
                else if (item is CounterCharacterNamingItem)
                {
                    CounterCharacterNamingItem counter = (CounterCharacterNamingItem)item;
                    ini.SetValueAsString(section, "Type", "Counter");
                    ini.SetValueAsInt(section, "Digits", counter.Digits);
                    ini.SetValueAsInt(section, "Start", counter.Start);
                    ini.SetValueAsInt(section, "Counter", counter.Counter);
                }
                else
                {
                    // Items of other types are skipped without using a section number.
                    continue;
                }
                // Counting only written items keeps the section names consecutive from Item0,
                // which is what Load expects.
                count++;
            }
            ini.SetValueAsInt(SchemeSection, "Count", count);
            ini.Save(path);
        }
    }
}
