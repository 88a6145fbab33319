using System.Collections.Generic;

namespace DocumentCapture
{
    /// <summary>
    /// Job separation part of a save setting. No control sets it, so it stays off.
    /// </summary>
    public class JobSeparationSettings
    {
        readonly List<IImageFilterSetting> filters = new List<IImageFilterSetting>();

        public bool UseJobSeparation { get; set; }

        public bool DeleteSeparatorPage { get; set; }

        public int FilterCount
        {
            get { return filters.Count; }
        }

        public IImageFilterSetting GetItem(int index)
        {
            return filters[index];
        }
    }
}
