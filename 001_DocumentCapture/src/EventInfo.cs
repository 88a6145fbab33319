/*
 * Reads one button event's Id and DefaultProjectId from the [Event] section of an INI-style file,
 * each 0 when missing. The copy constructor keeps a template's project under another id, and
 * IsSupported accepts any non-null project.
 */
namespace DocumentCapture
{
    /// <summary>
    /// One scanner button event, read from the [Event] section of a .plg file in
    /// SpecialPath.EventInfoDir.
    /// </summary>
    internal class EventInfo
    {
        private const string Section = "Event";

        public EventInfo(string plgFilePath, int modelId)
        {
            IniDocument doc = new IniDocument();
            doc.Load(plgFilePath);
            this.Id = doc.GetValueAsInt(Section, "Id", 0);
            this.DefaultProjectId = doc.GetValueAsInt(Section, "DefaultProjectId", 0);
        }

        /// <summary>
        /// Gives another event id the same default project as an existing event.
        /// </summary>
        public EventInfo(EventInfo template, int eventId)
        {
            this.Id = eventId;
            this.DefaultProjectId = template.DefaultProjectId;
        }

        public int Id { get; private set; }

        public int DefaultProjectId { get; private set; }

        public bool IsSupported(ProjectInfo projectInfo)
        {
            return projectInfo != null;
        }
    }
}
