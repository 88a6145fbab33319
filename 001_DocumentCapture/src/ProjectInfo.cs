/*
 * Holds a scan project's Id, order hint and action identifier. They are loaded from the Project
 * section of a .plg file (defaulting to 0, 0 and an empty string), copied from another instance,
 * or left unset for the null project. IsActionValid is true only when the action identifier is
 * non-empty.
 */
namespace DocumentCapture
{
    /// <summary>
    /// A scan project, read from the [Project] section of a .plg file.
    /// </summary>
    internal class ProjectInfo
    {
        private const string Section = "Project";
        /// <summary>
        /// Kept private; other code can only see whether it is set, through IsActionValid.
        /// </summary>
        private string actionTypeId;

        public ProjectInfo()
        {
        }

        public ProjectInfo(string plgFile, bool predefined)
        {
            IniDocument doc = new IniDocument();
            doc.Load(plgFile);
            this.Id = doc.GetValueAsInt(Section, "Id", 0);
            this.OrderHint = doc.GetValueAsInt(Section, "OrderHint", 0);
            this.actionTypeId = doc.GetValueAsString(Section, "Action", string.Empty);
        }

        public ProjectInfo(ProjectInfo source)
        {
            this.Id = source.Id;
            this.OrderHint = source.OrderHint;
            this.actionTypeId = source.actionTypeId;
        }

        /// <summary>
        /// The project that runs no action.
        /// </summary>
        public static ProjectInfo CreateNullProject()
        {
            // Both ints stay 0 and the action stays null, so IsActionValid is false.
            return new ProjectInfo();
        }

        public int Id { get; set; }

        public int OrderHint { get; set; }

        public bool IsActionValid
        {
            get { return !string.IsNullOrEmpty(this.actionTypeId); }
        }
    }
}
