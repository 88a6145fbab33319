using System;

namespace DocumentCapture
{
    /// <summary>
    /// Format, target folder, naming scheme and job separation of a save, kept in an INI file.
    /// </summary>
    public class SaveSetting
    {
        const string Section = "Save";

        public SaveSetting()
        {
            Format = SaveFormat.Jpeg;
            TargetFolderIndex = TargetFolderIndex.MyPicture;
            TargetFolder = string.Empty;
            FileNamingScheme = new FileNamingScheme();
            JobSeparationSettings = new JobSeparationSettings();
        }

        /// <summary>
        /// Reads the settings Save wrote; a missing value keeps its default.
        /// </summary>
        public SaveSetting(string path)
            : this()
        {
            IniDocument ini = new IniDocument();
            ini.Load(path);
            Format = (SaveFormat)ini.GetValueAsInt(Section, "Format", (int)Format);
            TargetFolderIndex = (TargetFolderIndex)ini.GetValueAsInt(Section, "TargetFolderIndex", (int)TargetFolderIndex);
            TargetFolder = ini.GetValueAsString(Section, "TargetFolder", TargetFolder);
        }

        public SaveFormat Format { get; set; }

        public TargetFolderIndex TargetFolderIndex { get; set; }

        /// <summary>
        /// The folder typed by the user, used when TargetFolderIndex is UserDefined.
        /// </summary>
        public string TargetFolder { get; set; }

        public FileNamingScheme FileNamingScheme { get; set; }

        public JobSeparationSettings JobSeparationSettings { get; set; }

        public void Save(string path)
        {
            IniDocument ini = new IniDocument();
            ini.SetValueAsInt(Section, "Format", (int)Format);
            ini.SetValueAsInt(Section, "TargetFolderIndex", (int)TargetFolderIndex);
            ini.SetValueAsString(Section, "TargetFolder", TargetFolder);
            ini.Save(path);
        }

        public string GetSaveFolder()
        {
            switch (TargetFolderIndex)
            {
                case TargetFolderIndex.UserDefined:
                    return TargetFolder;
                case TargetFolderIndex.Document:
                    return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                default:
                    return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
        }
    }
}
