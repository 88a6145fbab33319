using System.Collections.Generic;

namespace DocumentCapture
{
    /// <summary>
    /// A saved file handed to an action, with extra properties such as "RelativeDir".
    /// </summary>
    internal class TargetFileInfo : Mivolix.Action.IFileInfo
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public TargetFileInfo(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }

        public void SetProperty(string name, object value)
        {
            properties[name] = value;
        }
    }
}
