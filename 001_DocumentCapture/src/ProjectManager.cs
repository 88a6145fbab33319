/*
 * Keeps the list of capture projects for one device, along with that device's action store.
 * Create, called by the constructor, clears and reloads the list. It adds custom profiles from the
 * device's AppInfo1 folder, then a null project and the valid predefined profiles, then loads the
 * actions. Callers add, copy, replace or delete entries in memory and pass one to the job runner
 * through RunProject. A per-model FirstRun value in an INI file records whether projects are
 * deployed for a device.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Permissions;
using DocumentCapture;
using DocumentCapture.IniAccess;
using Mivolix.Action;

namespace DocumentCapture
{
    internal class ProjectManager
    {
        private static readonly CultureInfo CI = CultureInfo.InvariantCulture;

        public DeviceInfo Device { get; set; }
        public ActionStore ActionDataStore { get; private set; }


        /// <summary>
        /// New project IDs run from 700 to 799; ProjectIdEnd itself is excluded.
        /// </summary>
        private const int ProjectIdStart = 700;
        private const int ProjectIdEnd = 800;
        private const string DeployFlagFile = @"CopyCusPro.ini";
        private const string DeployFlagKey = "FirstRun";

        /// <summary>
        /// Filters lazily, so each enumeration asks ei again and sees later changes to the list.
        /// </summary>
        public IEnumerable<ProjectInfo> GetProjectInfo(EventInfo ei)
        {
            foreach (ProjectInfo pi in this.projects)
            {
                if (ei.IsSupported(pi))
                {
                    yield return pi;
                }
            }
        }

        public bool IsProjectDeployed
        {
            get
            {
                string flagFile = Path.Combine(SpecialPath.PhotoScanDataFolder, DeployFlagFile);
                IniDocument iniDocument = new IniDocument();
                iniDocument.Load(flagFile);
                if (this.Device != null)
                {
                    // The section is Model plus the model ID as four uppercase hex digits, e.g.
                    // 418 gives Model01A2; a missing FirstRun reads as 1, meaning not deployed.
                    return iniDocument.GetValueAsInt("Model" + this.Device.ModelId.ToString("X4", CI), DeployFlagKey, 1) != 1;
                }
                return false;
            }
        }

        public IEnumerable<ProjectInfo> Projects
        {
            get
            {
                // Sorting a copy leaves the list order alone, but the loop below writes new
                // OrderHint values into the shared objects: hints 5, 2, 9 become 1, 0, 2, and this
                // runs again each time enumeration starts.
                ProjectInfo[] collection = new ProjectInfo[this.projects.Count];
                this.projects.CopyTo(collection);
                // Equal hints compare as 0, and Array.Sort is not stable, so the order among ties
                // is not fixed.
                Array.Sort<ProjectInfo>(collection, delegate (ProjectInfo item0, ProjectInfo item1) {
                    if (item0.OrderHint != item1.OrderHint)
                    {
                        return (item0.OrderHint < item1.OrderHint) ? -1 : 1;
                    }
                    return 0;
                });
                int orderHint = 0;
                foreach (ProjectInfo info in collection)
                {
                    info.OrderHint = orderHint;
                    orderHint++;
                }
                foreach (ProjectInfo projectInfo in collection)
                {
                    yield return projectInfo;
                }
            }
        }

        public string CurrentDeviceDir
        {
            get { return SpecialPath.GetDeviceDirectory(this.Device); }
        }

        public string CustomSettingDir
        {
            get
            {
                return this.CurrentDeviceDir + Path.DirectorySeparatorChar + "AppInfo1";
            }
        }

        private readonly List<ProjectInfo> projects = new List<ProjectInfo>();

        public ProjectManager(DeviceInfo deviceInfo)
        {
            Create(deviceInfo);
        }

        public void Create(DeviceInfo deviceInfo)
        {
            if (deviceInfo == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }
            this.Device = deviceInfo;
            this.projects.Clear();
            // Custom profiles are added first; unlike predefined ones, a failure reading one
            // propagates out of Create after the list was cleared.
            this.LoadCustomProjects();

            this.LoadPredefinedProjects();
            string loc = Path.Combine(this.CurrentDeviceDir, "actions");
            try
            {
                // Failures building or loading the store are swallowed; if the constructor throws,
                // ActionDataStore keeps its earlier value, null on first use.
                this.ActionDataStore = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"));
                this.ActionDataStore.Location = loc;
                this.ActionDataStore.Load();
            }
            catch (Exception)
            {
            }
        }

        public static void SetProjectDeploymentState(DeviceInfo deviceInfo, bool deployed)
        {
            IniDocument iniDocument = new IniDocument();
            string flagFile = Path.Combine(SpecialPath.PhotoScanDataFolder, DeployFlagFile);
            iniDocument.Load(flagFile);
            // This key is formatted without InvariantCulture, unlike IsProjectDeployed. FirstRun is
            // 0 once deployed and 1 when not, and the file is written only when that changes.
            var modelKey = "Model" + deviceInfo.ModelId.ToString("X4");
            int firstRun = deployed ? 0 : 1;
            if (iniDocument.GetValueAsInt(modelKey, DeployFlagKey, 1) != firstRun)
            {
                iniDocument.SetValueAsInt(modelKey, DeployFlagKey, firstRun);
                iniDocument.Save(flagFile);
            }
        }

        private void LoadPredefinedProjects()
        {
            // The null project is added even when the folder cannot be listed.
            this.projects.Add(ProjectInfo.CreateNullProject());
            try
            {
                foreach (string str in Directory.GetFiles(SpecialPath.AppInfoFolder, "*.plg"))
                {
                    // A profile that cannot be read is skipped, and the others are still loaded.
                    try
                    {
                        ProjectInfo item = new ProjectInfo(str, true);
                        if (item.IsActionValid)
                        {
                            this.projects.Add(item);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void LoadCustomProjects()
        {
            string root = this.CustomSettingDir;

            if (!Directory.Exists(root))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(root, "*.plg"))
            {
                this.projects.Add(new ProjectInfo(file, false));
            }
        }

        public ProjectInfo CreateProject()
        {
            ProjectInfo item = new ProjectInfo();
            item.Id = this.FindEmptyId();
            this.projects.Add(item);
            return item;
        }

        /// <summary>
        /// Returns the lowest ID from 700 to 799 that no loaded project uses, e.g. 702 when 700,
        /// 701 and 703 are taken; when all 100 are taken it returns 0.
        /// </summary>
        private int FindEmptyId()
        {
            Dictionary<int, int> dictionary = new Dictionary<int, int>();
            foreach (ProjectInfo info in this.projects)
            {
                dictionary[info.Id] = 0;
            }
            for (int i = ProjectIdStart; i < ProjectIdEnd; i++)
            {
                if (!dictionary.ContainsKey(i))
                {
                    return i;
                }
            }
            return 0;
        }


        /// <summary>
        /// The LinkDemand makes code access security check that the immediate caller may call
        /// unmanaged code.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public DocumentCaptureCore.ProjectResultCode RunProject(IntPtr parentWindowHandle, ProjectInfo pi, DocumentCaptureCore.IProjectProgressCallback progressCallback,
            FileNameRequiredDelegate fileNameRequiredDelegate)
        {
            // Passes the current device and false as the final argument, returning the runner's
            // result code unchanged.
            return DocumentCaptureCore.JobRunnerImpl.RunProject(parentWindowHandle, this.Device, pi, progressCallback, fileNameRequiredDelegate, false);
        }

        public ProjectInfo DuplicateProject(ProjectInfo pi)
        {
            // The copy gets a fresh ID and is appended, so the source keeps its place and ID.
            ProjectInfo item = new ProjectInfo(pi);
            item.Id = this.FindEmptyId();
            this.projects.Add(item);
            return item;
        }

        public void DeleteProject(ProjectInfo pi)
        {
            // Removes only the first match and does nothing if the project is absent.
            this.projects.Remove(pi);
        }

        public void ReplaceProject(ProjectInfo oldProject, ProjectInfo newProject)
        {
            // Matches with == and keeps the replaced entry's position; an unmatched old project
            // turns this into an append.
            int index = this.projects.FindIndex(delegate (ProjectInfo pi) {
                return pi == oldProject;
            });
            if (index >= 0)
            {
                this.projects.RemoveAt(index);
                this.projects.Insert(index, newProject);
            }
            else
            {
                this.projects.Add(newProject);
            }
        }
    }
}
