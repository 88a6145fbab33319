/*
 * Holds one shared settings object that the program reads and writes through Instance.
 * LoadFromXmlFile swaps it for the one read from the XML file, and SaveToXmlFile writes the
 * current one back. XmlSerializer builds the object with the public constructor and then sets only
 * the elements the file contains. So the defaults set in the constructor stay for any value that
 * an older or shorter file does not have.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Mivolix.Action.Tools;

namespace DocumentCapture
{
    /// <summary>
    /// Settings of the whole program, kept as XML in the user's data folder.
    /// </summary>
    public class AppGlobalSettings
    {
        const string SettingsFileName = "AppGlobalSettings.xml";

        /// <summary>
        /// Starts as the defaults, so Instance can be used before LoadFromXmlFile runs.
        /// </summary>
        static AppGlobalSettings instance = new AppGlobalSettings();

        public AppGlobalSettings()
        {
            this.ActionToolbarVisible = true;
            this.ImageToolbarVisible = true;
            this.ScanToolbarVisible = true;
            this.EditToolbarVisible = true;
            this.StatusBarVisible = true;
            this.AppUIMode = (int)Mivolix.DocumentCapture.AppUIMode.EasyUI;
            this.LastSelectedScanner = string.Empty;
            this.ActionOptions = new SerializableDictionary<string, ActionOption>();
        }

        public static AppGlobalSettings Instance
        {
            get { return instance; }
        }

        public bool ActionToolbarVisible { get; set; }

        public bool ImageToolbarVisible { get; set; }

        public bool ScanToolbarVisible { get; set; }

        public bool EditToolbarVisible { get; set; }

        public bool StatusBarVisible { get; set; }

        public bool IsMaximized { get; set; }

        public int WindowWidth { get; set; }

        public int WindowHeight { get; set; }

        /// <summary>0 shows the preview, 1 the thumbnails.</summary>
        public int ViewMode { get; set; }

        /// <summary>
        /// Stored as int, not the enum, so the file holds a plain number; EasyUI is 0.
        /// </summary>
        public int AppUIMode { get; set; }

        public bool PreviewIsMaximized { get; set; }

        public int PreviewWindowWidth { get; set; }

        public int PreviewWindowHeight { get; set; }

        public string LastSelectedScanner { get; set; }

        /// <summary>
        /// Keyed by string; each value holds one action type's saved options.
        /// </summary>
        public SerializableDictionary<string, ActionOption> ActionOptions { get; set; }

        static string SettingsFile
        {
            get { return Path.Combine(SpecialPath.PhotoScanDataFolder, SettingsFileName); }
        }

        /// <summary>
        /// Reads the settings file; a missing or unreadable file gives the defaults.
        /// </summary>
        public static void LoadFromXmlFile()
        {
            AppGlobalSettings settings = null;
            try
            {
                string file = SettingsFile;
                if (File.Exists(file))
                {
                    using (FileStream stream = File.OpenRead(file))
                    {
                        settings = (AppGlobalSettings)new XmlSerializer(typeof(AppGlobalSettings)).Deserialize(stream);
                    }
                }
            }
            catch (Exception)
            {
                // A file that cannot be read or parsed gives the same result as a missing one.
                settings = null;
            }
            // A file can leave the dictionary null, so an empty one is put in and callers never
            // get a null ActionOptions.
            if (settings != null && settings.ActionOptions == null)
            {
                settings.ActionOptions = new SerializableDictionary<string, ActionOption>();
            }
            instance = settings ?? new AppGlobalSettings();
        }

        public static void SaveToXmlFile()
        {
            // File.Create replaces any existing file. Unlike loading, a failure here is not caught
            // and reaches the caller.
            using (FileStream stream = File.Create(SettingsFile))
            {
                new XmlSerializer(typeof(AppGlobalSettings)).Serialize(stream, instance);
            }
        }
    }
}
