using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DocumentCapture;

namespace Mivolix.Action
{
    /// <summary>
    /// One action type as its .adi file (section [Action]) describes it: name, icons, what it needs
    /// from the save, and the plug-in factories that create its actions and their settings UI.
    /// A plug-in's type id is asked from its factory; only the built-in action names it in the file.
    /// </summary>
    public class ActionManager
    {
        const string Section = "Action";

        readonly IActionFactory factory;
        readonly IActionSettingUIFactory uiFactory;
        readonly IActionSettingUIFactory2 uiFactory2;
        readonly SaveFormat[] supportedFormats;

        /// <summary>
        /// Throws when the plug-in cannot be loaded or gives no type id.
        /// </summary>
        public ActionManager(string adiFile)
        {
            IniDocument doc = new IniDocument();
            doc.Load(adiFile);
            string adiDir = Path.GetDirectoryName(Path.GetFullPath(adiFile));

            string assembly = doc.GetValueAsString(Section, "Assembly", string.Empty);
            string uiAssembly = doc.GetValueAsString(Section, "UIAssembly", assembly);
            this.factory = (IActionFactory)CreatePluginObject(assembly, doc.GetValueAsString(Section, "Factory", string.Empty));
            this.uiFactory = (IActionSettingUIFactory)CreatePluginObject(uiAssembly, doc.GetValueAsString(Section, "SettingUIFactory", string.Empty));
            this.uiFactory2 = (IActionSettingUIFactory2)CreatePluginObject(uiAssembly, doc.GetValueAsString(Section, "SettingUIFactory2", string.Empty));
            this.TypeId = (this.factory != null) ? this.factory.GetSupportedTypeId()[0] : new Guid(doc.GetValueAsString(Section, "TypeId", string.Empty));

            this.Name = doc.GetValueAsString(Section, "Name", Path.GetFileNameWithoutExtension(adiFile));
            this.IconFile = Path.Combine(adiDir, doc.GetValueAsString(Section, "IconFile", string.Empty));
            this.Icon32File = Path.Combine(adiDir, doc.GetValueAsString(Section, "Icon32File", string.Empty));
            this.IsSaveRequired = doc.GetValueAsInt(Section, "SaveRequired", 0) != 0;
            this.DestinationSelectionToolDisabled = doc.GetValueAsInt(Section, "DestinationSelectionToolDisabled", 0) != 0;
            this.IsOnetimeActionSupported = doc.GetValueAsInt(Section, "OnetimeActionSupported", 1) != 0;
            this.Enabled = doc.GetValueAsInt(Section, "Enabled", 1) != 0;
            this.OrderHint = doc.GetValueAsInt(Section, "OrderHint", 0);

            string formats = doc.GetValueAsString(Section, "SupportedFileFormat", string.Empty);
            if (formats.Length > 0)
            {
                List<SaveFormat> list = new List<SaveFormat>();
                foreach (string format in formats.Split(','))
                {
                    list.Add((SaveFormat)Enum.Parse(typeof(SaveFormat), format.Trim()));
                }
                this.supportedFormats = list.ToArray();
            }
            this.Actions = new List<ActionProject>();
        }

        public string Name { get; private set; }

        public Guid TypeId { get; private set; }

        /// <summary>
        /// The 16-pixel icon of the Send menu.
        /// </summary>
        public string IconFile { get; private set; }

        /// <summary>
        /// The toolbar button's picture.
        /// </summary>
        public string Icon32File { get; private set; }

        public bool Enabled { get; set; }

        public int OrderHint { get; set; }

        public bool IsOnetimeActionSupported { get; private set; }

        /// <summary>
        /// The pages are saved to files before the action runs.
        /// </summary>
        public bool IsSaveRequired { get; private set; }

        /// <summary>
        /// No transfer dialog (save settings with the action's settings panel) is shown.
        /// </summary>
        public bool DestinationSelectionToolDisabled { get; private set; }

        /// <summary>
        /// The stored presets, in the order the store keeps them.
        /// </summary>
        public IEnumerable<ActionProject> Actions { get; internal set; }

        internal bool HasSettingUI
        {
            get { return this.uiFactory != null; }
        }

        /// <summary>
        /// The formats the action takes; null for all.
        /// </summary>
        public SaveFormat[] GetSupportedFileFormat()
        {
            return this.supportedFormats;
        }

        /// <summary>
        /// An action restored from the XML its Save wrote; null when the type has no factory.
        /// </summary>
        public IAction CreateAction(string xmlFile)
        {
            if (this.factory == null)
            {
                return null;
            }
            return this.factory.Create(this.TypeId, xmlFile);
        }

        /// <summary>
        /// Null when the type has no runner UI, as the built-in save has none.
        /// </summary>
        public IActionRunnerUI CreateRunnerForm()
        {
            if (this.uiFactory == null)
            {
                return null;
            }
            return this.uiFactory.CreateRunnerUI(this.TypeId);
        }

        /// <summary>
        /// The settings panel of the transfer dialog; NotSupportedException when the type has none.
        /// </summary>
        public IActionSettingUI2 CreateSettingControl()
        {
            if (this.uiFactory2 == null)
            {
                throw new NotSupportedException();
            }
            return this.uiFactory2.Create(this.TypeId);
        }

        /// <summary>
        /// The editor of the type's preset list; null when the type has none.
        /// </summary>
        internal IActionSettingUI CreateSettingUI()
        {
            if (this.uiFactory == null)
            {
                return null;
            }
            return this.uiFactory.Create(this.TypeId);
        }

        /// <summary>
        /// Creates typeName from the assembly beside the program; null when no type is named.
        /// </summary>
        static object CreatePluginObject(string assemblyFile, string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            string dir = Path.GetDirectoryName(typeof(ActionManager).Assembly.Location);
            Assembly assembly = Assembly.LoadFrom(Path.Combine(dir, assemblyFile));
            return Activator.CreateInstance(assembly.GetType(typeName, true));
        }
    }
}
