using System;
using System.Collections.Generic;

namespace DocumentCapture
{
    /// <summary>
    /// Item Ids on the clipboard, with the process that put them there and whether they were
    /// copied (0) or cut (1). Serializable, because the clipboard hands back a copy.
    /// </summary>
    [Serializable]
    public class ImageFileIndices
    {
        public ImageFileIndices(Guid[] ids, int processId, int sourceOperation)
        {
            this.Items = new List<Guid>(ids);
            this.ProcessId = processId;
            this.SourceOperation = sourceOperation;
        }

        public List<Guid> Items { get; private set; }
        public int ProcessId { get; private set; }
        public int SourceOperation { get; private set; }
    }
}
