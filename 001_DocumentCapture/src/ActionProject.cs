using System;

namespace Mivolix.Action
{
    /// <summary>
    /// A stored preset of an action type, found in the ActionStore by its id.
    /// </summary>
    public class ActionProject
    {
        public ActionProject(Guid uid)
        {
            this.Uid = uid;
        }

        public Guid Uid { get; private set; }
    }
}
