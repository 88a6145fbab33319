using System;
using System.Collections.Generic;
using System.IO;
using DocumentCapture;

namespace Mivolix.Action
{
    /// <summary>
    /// The action types read from the .adi files, and the presets of each type kept under
    /// Location: &lt;typeId&gt;/&lt;uid&gt;.xml as IAction.Save writes it, listed in order in
    /// &lt;typeId&gt;/actions.ini.
    /// </summary>
    public class ActionStore
    {
        const string IndexFile = "actions.ini";
        const string IndexSection = "Actions";

        readonly List<ActionManager> managers = new List<ActionManager>();

        /// <summary>
        /// A definition that fails to load, such as a plug-in that is missing or gives no type id,
        /// is left out.
        /// </summary>
        public ActionStore(string[] adiFiles)
        {
            foreach (string file in adiFiles)
            {
                try
                {
                    this.managers.Add(new ActionManager(file));
                }
                catch (Exception)
                {
                }
            }
        }

        public string Location { get; set; }

        public IEnumerable<ActionManager> Item
        {
            get { return this.managers; }
        }

        /// <summary>
        /// Null when no loaded type has the id.
        /// </summary>
        public ActionManager GetActionManager(Guid typeId)
        {
            foreach (ActionManager am in this.managers)
            {
                if (am.TypeId == typeId)
                {
                    return am;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads each type's preset list; entries that are not ids are skipped.
        /// </summary>
        public void Load()
        {
            foreach (ActionManager am in this.managers)
            {
                IniDocument index = new IniDocument();
                index.Load(Path.Combine(GetTypeFolder(am.TypeId), IndexFile));
                List<ActionProject> projects = new List<ActionProject>();
                foreach (string key in index.GetSectionKeys(IndexSection))
                {
                    try
                    {
                        projects.Add(new ActionProject(new Guid(index.GetValueAsString(IndexSection, key, string.Empty))));
                    }
                    catch (FormatException)
                    {
                    }
                }
                am.Actions = projects;
            }
        }

        /// <summary>
        /// The stored preset; null when it is missing or its plug-in cannot read it.
        /// </summary>
        public IAction CreateAction(Guid typeId, Guid uid)
        {
            ActionManager am = GetActionManager(typeId);
            string file = GetActionFile(typeId, uid);
            if (am == null || !File.Exists(file))
            {
                return null;
            }
            try
            {
                return am.CreateAction(file);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces the type's whole preset list with the given actions, in their order.
        /// </summary>
        public void Update(Guid typeId, IAction[] actions)
        {
            ActionManager am = GetActionManager(typeId);
            if (am == null)
            {
                return;
            }
            string folder = GetTypeFolder(typeId);
            Directory.CreateDirectory(folder);
            IniDocument index = new IniDocument();
            List<ActionProject> projects = new List<ActionProject>();
            foreach (IAction action in actions)
            {
                action.Save(GetActionFile(typeId, action.Id));
                index.SetValueAsString(IndexSection, "Action" + projects.Count, action.Id.ToString());
                projects.Add(new ActionProject(action.Id));
            }
            foreach (ActionProject old in am.Actions)
            {
                if (!projects.Exists(delegate(ActionProject p) { return p.Uid == old.Uid; }))
                {
                    File.Delete(GetActionFile(typeId, old.Uid));
                }
            }
            index.Save(Path.Combine(folder, IndexFile));
            am.Actions = projects;
        }

        string GetTypeFolder(Guid typeId)
        {
            return Path.Combine(this.Location, typeId.ToString());
        }

        string GetActionFile(Guid typeId, Guid uid)
        {
            return Path.Combine(GetTypeFolder(typeId), uid.ToString() + ".xml");
        }
    }
}
