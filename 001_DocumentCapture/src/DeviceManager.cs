/*
 * Drives a helper, DeviceRunner.exe beside this assembly, through command-line switches and reads
 * back what it writes into INI files at SpecialPath locations. Constructing a manager enumerates
 * devices once per process, then loads the device list into a dictionary keyed by name. Model
 * details are fetched on demand, rerunning the helper only when the info file lacks the device,
 * and capability reports are cached per device name in a static dictionary. Calls needing a result
 * wait for the helper to exit, the two dialog calls pump window messages while waiting, and the
 * LCD, tray and network updates do not wait.
 */
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Globalization;
using System;

namespace DocumentCapture
{
    class DeviceManager
    {
        /// <summary>
        /// Set after the first enumeration attempt whatever its exit code, so a failed run is not
        /// repeated in this process.
        /// </summary>
        private static bool isInitialized;
        static void Initialize()
        {
            if (!isInitialized)
            {
                EnumerateScannerWithRunner();
            }
            isInitialized = true;
        }

        [Conditional("DEBUG")]
        private static void DebugConfirmPointerSize()
        {
            // Debug-only check, with calls removed from release builds by Conditional, that the
            // process uses 4-byte pointers.
            if (IntPtr.Size != 4)
            {
                throw new System.InvalidOperationException();
            }
        }

        //デバイス列挙
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private static bool EnumerateScannerWithRunner()
        {
            int iTimeS = Environment.TickCount;

            int exitCode;
            string strRunnerPath = GetDeviceRunnerPath();
            using (Process s = new Process())
            {
                //2014/10/22 初回検識時、使用ディレクトリの下に保存されるので
                //先にcreate directoryを実行して下さい
                string direcPath = Path.GetDirectoryName(SpecialPath.DeviceListFile);
                if (!Directory.Exists(direcPath))
                {
                    Directory.CreateDirectory(direcPath);
                }
                
                // Runs /E with the list file path in quotes, blocks until the helper exits, and
                // counts only exit code 0 as success.
                s.StartInfo.Arguments = @"/E /F:""" + SpecialPath.DeviceListFile + @"""";
                s.StartInfo.FileName = strRunnerPath;
                s.Start();
                s.WaitForExit();
                exitCode = s.ExitCode;
            }
            int iTimeF = Environment.TickCount;
            return exitCode == 0;
        }

        //モデル情報取得
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private static bool GetModelInfoWithRunner(string deviceName)
        {
            int iTimeS = Environment.TickCount;

            int exitCode;
            string strRunnerPath = GetDeviceRunnerPath();
            using (Process s = new Process())
            {
                // Model lookup uses /M with the sanitized device name and the info file path.
                s.StartInfo.Arguments = @"/M /DS:""" + SanitizeArgument(deviceName) + @""" /F:""" + SpecialPath.DeviceInfoFile + @"""";
                s.StartInfo.FileName = strRunnerPath;
                s.Start();
                s.WaitForExit();
                exitCode = s.ExitCode;
            }
            int iTimeF = Environment.TickCount;
            return exitCode == 0;
        }

        private static string GetDeviceRunnerPath()
        {
            // The helper is looked up in the executing assembly's folder, not the working
            // directory.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return dir + Path.DirectorySeparatorChar + "DeviceRunner.exe";
        }

        // 引数の引用符を閉じられないように二重引用符を除去する
        private static string SanitizeArgument(string value)
        {
            // Null becomes empty, and a name such as A"B is passed as AB.
            return value == null ? string.Empty : value.Replace("\"", string.Empty);
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        internal static void DeployCustomProject()
        {
            string strRunnerPath = GetDeviceRunnerPath();
            using (Process s = new Process())
            {
                // Waits for the helper but ignores its exit code.
                s.StartInfo.Arguments = @"/DeployCustomProject";
                s.StartInfo.FileName = strRunnerPath;
                s.Start();
                s.WaitForExit();
            }
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        internal static void UpdateFolderMonitor(int nID, bool closeMonitor)
        {
            string strRunnerPath = GetDeviceRunnerPath();
            using (Process s = new Process())
            {
                if (closeMonitor)
                {
                    // The ID is formatted with the invariant culture; /MC is sent when
                    // closeMonitor is true, /MU otherwise.
                    s.StartInfo.Arguments = @"/MC " + nID.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    s.StartInfo.Arguments = @"/MU " + nID.ToString(CultureInfo.InvariantCulture);
                }
                s.StartInfo.FileName = strRunnerPath;
                s.Start();
                s.WaitForExit();
            }
        }

        /// <summary>
        /// Filled once by the constructor; a name listed twice keeps its last entry.
        /// </summary>
        private readonly Dictionary<string, DriverProperty> deviceList = new Dictionary<string, DriverProperty>();
        public DeviceManager()
        {
            // Enumeration runs first because LoadTwainDevices reads the file the helper writes.
            Initialize();

            LoadTwainDevices();
        }

        private void LoadTwainDevices()
        {
            IniDocument doc = new IniDocument();
            doc.Load(SpecialPath.DeviceListFile);
 
            // A missing count yields an empty list. Names come from keys name0 to name(count-1),
            // and each name's own section gives its version, defaulting to 3.0.
            int nCount = doc.GetValueAsInt("AllMivolixDS", "count", 0);
            for (int i = 0; i < nCount; i++)
            {
                string name = doc.GetValueAsString("AllMivolixDS", "name" + i.ToString(CultureInfo.InvariantCulture), "");
                DriverProperty driver = new DriverProperty();
                driver.Name = name;
                driver.MajorVersion = doc.GetValueAsInt(name, "MajorNum", 3);
                driver.MinorVersion = doc.GetValueAsInt(name, "MinorNum", 0);
                deviceList[name] = driver;
            }
        }

        public DeviceInfo GetDeviceInfo(string deviceName)
        {
            DeviceInfo ret = null;

            IniDocument doc = new IniDocument();
            doc.Load(SpecialPath.DeviceInfoFile);
            // A ModelID of 0, including a missing key, means the info file has no entry for this
            // device yet.
            if (doc.GetValueAsInt(deviceName, "ModelID", 0) == 0)
            {
                GetModelInfoWithRunner(deviceName); // デバイス情報を取得

                // WIAの呼び出し直後はいきなりファイルを再読込するとファイルが無い
                // ディレクトリエラーが発生することがある
                System.Threading.Thread.Sleep(500);

                doc.Load(SpecialPath.DeviceInfoFile);
            }
            // Null is returned if the helper still left no model ID. The name must also be in
            // deviceList, or the indexer throws KeyNotFoundException.
            if (doc.GetValueAsInt(deviceName, "ModelID", 0) != 0)
            {
                ret = ReadDeviceInfo(deviceName, doc);
                ret.DriverInfo = deviceList[deviceName];
            }
            return ret;
        }


        /// <summary>
        /// Reads the info file as it stands, without running the helper or checking ModelID, and
        /// attaches the given driver.
        /// </summary>
        public static DeviceInfo GetDeviceInfo(DriverProperty driver)
        {
            string deviceName = driver.Name;
            IniDocument doc = new IniDocument();
            doc.Load(SpecialPath.DeviceInfoFile);
            DeviceInfo ret = ReadDeviceInfo(deviceName, doc);
            ret.DriverInfo = driver;
            return ret;
        }

        private static DeviceInfo ReadDeviceInfo(string deviceName, IniDocument doc)
        {
            DeviceInfo info = DeviceInfo.Create(deviceName, doc);
            info.Capability = new ScannerCapability();

            // Any failure reading ScannerDevCap.ini is swallowed, leaving PSUSupport as
            // DeviceInfo.Create set it.
            try
            {
                // ScannerDevCap.iniからPSU対応の有無を取る
                string pathDevCapIni = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "ScannerDevCap.ini");
                IniDocument devCapDocument = new IniDocument();
                devCapDocument.Load(pathDevCapIni);
                // The section is Model plus the model ID as four uppercase hex digits, so 418
                // gives Model01A2.
                info.PSUSupport = (devCapDocument.GetValueAsInt("Model" + info.ModelId.ToString("X4",
                    CultureInfo.InvariantCulture), "PSUSupported", 0) != 0);
            }
            catch
            {
            }
            return info;
        }

        private static DriverProperty GetDevice(string deviceName)
        {
            // A fresh manager rereads the device list file, skipping enumeration if it already ran
            // in this process; the name must match exactly, or null is returned.
            DeviceManager devMgr = new DeviceManager();
            foreach (DriverProperty prop in devMgr.Devices)
            {
                if (prop.Name == deviceName)
                {
                    return prop;
                }
            }
            return null;
        }

        // DeviceRunner.exe で デバイスの機能情報を取得
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private static bool EnumerateCapabilitiesWithRunner(string deviceName)
        {
            int iTimeS = Environment.TickCount;

            int exitCode;
            string strRunnerPath = GetDeviceRunnerPath();
            using (Process s = new Process())
            {
                // Capability report uses /P and writes into the shared capability file, read later
                // by device name.
                s.StartInfo.Arguments = @"/P /DS:""" + SanitizeArgument(deviceName) + @""" /F:""" + SpecialPath.ScannerCapabilityFile + @"""";
                s.StartInfo.FileName = strRunnerPath;
                s.Start();
                s.WaitForExit();
                exitCode = s.ExitCode;
            }
            int iTimeF = Environment.TickCount;
            return exitCode == 0;
        }

        /// <summary>
        /// Per-process cache with no removal, so each device's report is read from disk only on its
        /// first request.
        /// </summary>
        private static readonly Dictionary<string, ScannerCapability> scannerCaps = new Dictionary<string, ScannerCapability>();

        public static ScannerCapability GetCapability(string deviceName)
        {
            if (scannerCaps.ContainsKey(deviceName))
            {
                return scannerCaps[deviceName];
            }

            // A nonzero exit is tolerated if the file already holds a usable section for the
            // device; otherwise the throw propagates and nothing is cached.
            if (EnumerateCapabilitiesWithRunner(deviceName) == false)
            {
                // コマンド失敗の場合は内容を調べる
                EnsureCapabilityReport(deviceName);
            }

            ScannerCapability cap = new ScannerCapability(SpecialPath.ScannerCapabilityFile, deviceName);
            scannerCaps.Add(deviceName, cap);
            return cap;
        }

        static void EnsureCapabilityReport(string deviceName)
        {
            // failがfalseでもデバイス毎のレポートが存在するかどうかの確認
            IniDocument doc = new IniDocument();
            doc.Load(SpecialPath.ScannerCapabilityFile);

            int Counter = 0;
            // Fewer than two keys in the device's section counts as no report and throws
            // ArgumentException with deviceName as its parameter name.
            foreach (string key in doc.GetSectionKeys(deviceName))
            {
                Counter++;
            }
            if (Counter < 2) {
                throw new ArgumentException("Cannot load device info", deviceName);
            }
        }

        public IEnumerable<DriverProperty> Devices
        {
            get
            {
                // Lazy iterator: nothing runs until the caller enumerates.
                foreach (DriverProperty dev in deviceList.Values)
                {
                    yield return dev;
                }
            }
        }

        //2014/06/26 lcd 更新
        public static void UpdateScannerLCD()
        {
            string strRunnerPath = GetDeviceRunnerPath();
            using (Process s = new Process())
            {
                s.StartInfo.Arguments = @"/U";
                s.StartInfo.FileName = strRunnerPath;
                // Returns without waiting; disposing the Process object only releases its handle
                // and leaves the helper running.
                s.Start();
            }
        }

        //2014/06/26 タスクトレイ更新
        public static void UpdateTaskTray()
        {
            string strRunnerPath = GetDeviceRunnerPath();
            using (Process s = new Process())
            {
                s.StartInfo.Arguments = @"/T";
                s.StartInfo.FileName = strRunnerPath;
                s.Start();
            }
        }

        //2014/07/25 network
        internal static void UpdateNetworkService()
        {
            string strRunnerPath = GetDeviceRunnerPath();
            using (Process s = new Process())
            {
                s.StartInfo.Arguments = @"/N";
                s.StartInfo.FileName = strRunnerPath;
                s.Start();
            }
        }

        public static void ShowDeviceUI(IWin32Window parentWnd, string driverName, string ssfPath)
        {
            int iTimeS = Environment.TickCount;

            string strRunnerPath = GetDeviceRunnerPath();
            using (Process s = new Process())
            {
                // The owner handle goes as hex, so handle 0x1A2B is sent as 1A2B after /WH:.
                s.StartInfo.Arguments = @"/S /DS:""" + SanitizeArgument(driverName) + @""" /F:""" + SanitizeArgument(ssfPath) + @""" /WH:" + parentWnd.Handle.ToInt32().ToString("X", CultureInfo.InvariantCulture) + @"""";
                s.StartInfo.FileName = strRunnerPath;
                s.Start();

                // TWAINを使う場合は適切なスレッドでウインドウを生成しないとモード表示にならない
                // TaskCompletionなどで協調する場合は先にプロセスハンドルを取得すること(タイミングにより失敗する)
                // 以下の方法ならWaitForExitがそのまま使える
                while (!s.WaitForExit(30))
                {
                    // Polls every 30 ms and pumps messages between polls so this UI thread keeps
                    // painting; DoEvents also lets user input run re-entrantly during the wait.
                    Application.DoEvents();
                }
                int exitCode = s.ExitCode;
            }
            int iTimeF = Environment.TickCount;
        }

        internal static void GetCustomData(Form parentWnd, string driverName, string ssfPath)
        {
            int iTimeS = Environment.TickCount;

            string runnerPath = GetDeviceRunnerPath();
            using (Process s = new Process())
            {
                // Same launch and wait as ShowDeviceUI, with /I in place of /S.
                s.StartInfo.Arguments = @"/I /DS:""" + SanitizeArgument(driverName) + @""" /F:""" + SanitizeArgument(ssfPath) + @""" /WH:" + parentWnd.Handle.ToInt32().ToString("X", CultureInfo.InvariantCulture) + @"""";
                s.StartInfo.FileName = runnerPath;
                s.Start();

                // TWAINを使う場合は適切なスレッドでウインドウを生成しないとモード表示にならない
                // TaskCompletionなどで協調する場合は先にプロセスハンドルを取得すること(タイミングにより失敗する)
                // 以下の方法ならWaitForExitがそのまま使える
                while (!s.WaitForExit(30))
                {
                    Application.DoEvents();
                }
                int exitCode = s.ExitCode;
            }
            int iTimeF = Environment.TickCount;
        }
    }
}
