using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DocumentCapture
{
    /// <summary>
    /// Windows-style INI text: [section] headers and key=value lines. Section and key names are
    /// matched without regard to case; comments (;) and other lines are dropped on save.
    /// </summary>
    public class IniDocument
    {
        readonly List<string> sectionOrder = new List<string>();
        readonly Dictionary<string, List<KeyValuePair<string, string>>> sections =
            new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Replaces the content with the file's. A file that does not exist gives an empty document.
        /// </summary>
        public void Load(string fileName)
        {
            this.sectionOrder.Clear();
            this.sections.Clear();
            if (!File.Exists(fileName))
            {
                return;
            }
            string section = null;
            foreach (string rawLine in File.ReadAllLines(fileName, Encoding.Default))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line[0] == ';')
                {
                    continue;
                }
                if (line[0] == '[' && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    GetSection(section, true);
                    continue;
                }
                int pos = line.IndexOf('=');
                if (section == null || pos <= 0)
                {
                    continue;
                }
                SetValueAsString(section, line.Substring(0, pos).Trim(), line.Substring(pos + 1).Trim());
            }
        }

        /// <summary>
        /// Writes every section, creating the folder when needed.
        /// </summary>
        public void Save(string fileName)
        {
            StringBuilder text = new StringBuilder();
            foreach (string section in this.sectionOrder)
            {
                text.Append('[').Append(section).Append("]\r\n");
                foreach (KeyValuePair<string, string> pair in this.sections[section])
                {
                    text.Append(pair.Key).Append('=').Append(pair.Value).Append("\r\n");
                }
                text.Append("\r\n");
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(dir);
            File.WriteAllText(fileName, text.ToString(), Encoding.Default);
        }

        public string GetValueAsString(string section, string key, string defaultValue)
        {
            List<KeyValuePair<string, string>> entries = GetSection(section, false);
            if (entries != null)
            {
                int index = FindKey(entries, key);
                if (index >= 0)
                {
                    return entries[index].Value;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// The value as a decimal integer; a missing key or a value that is not a number gives the default.
        /// </summary>
        public int GetValueAsInt(string section, string key, int defaultValue)
        {
            int value;
            string text = GetValueAsString(section, key, null);
            if (text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public void SetValueAsString(string section, string key, string value)
        {
            List<KeyValuePair<string, string>> entries = GetSection(section, true);
            int index = FindKey(entries, key);
            if (index >= 0)
            {
                entries[index] = new KeyValuePair<string, string>(entries[index].Key, value ?? string.Empty);
            }
            else
            {
                entries.Add(new KeyValuePair<string, string>(key, value ?? string.Empty));
            }
        }

        public void SetValueAsInt(string section, string key, int value)
        {
            SetValueAsString(section, key, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The keys of a section in file order; none when the section is missing.
        /// </summary>
        public IEnumerable<string> GetSectionKeys(string section)
        {
            List<string> keys = new List<string>();
            List<KeyValuePair<string, string>> entries = GetSection(section, false);
            if (entries != null)
            {
                foreach (KeyValuePair<string, string> pair in entries)
                {
                    keys.Add(pair.Key);
                }
            }
            return keys;
        }

        List<KeyValuePair<string, string>> GetSection(string section, bool create)
        {
            List<KeyValuePair<string, string>> entries;
            if (!this.sections.TryGetValue(section, out entries) && create)
            {
                entries = new List<KeyValuePair<string, string>>();
                this.sections.Add(section, entries);
                this.sectionOrder.Add(section);
            }
            return entries;
        }

        static int FindKey(List<KeyValuePair<string, string>> entries, string key)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (string.Equals(entries[i].Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}

namespace DocumentCapture.IniAccess
{
    // ProjectManager.cs imports this namespace; IniDocument itself is in DocumentCapture, where
    // the callers that import only System.* find it.
}
