// Stand-in for the Unity engine: Application, Debug, PlayerPrefs, SystemInfo, Screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum NPOTSupport { None, Restricted, Full }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1, SystemSetting = -2;
    }

    public static class Application
    {
        public delegate void LowMemoryCallback();
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// These paths sit under the system temp folder, and each has a setter so a host can move
        /// it. Unity derives them from the install and the platform and gives them no setter.
        /// </summary>
        static readonly string s_root = Path.Combine(Path.GetTempPath(), "UnityEngine");
        public static string dataPath { get; set; } = Path.Combine(s_root, "Data");
        public static string streamingAssetsPath { get; set; } = Path.Combine(s_root, "Data", "StreamingAssets");
        public static string persistentDataPath { get; set; } = Path.Combine(s_root, "persistent");
        /// <summary>
        /// This version string is a fixed default with a setter, while Unity's Application.version
        /// is read-only and comes from the player settings.
        /// </summary>
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.DefaultCompany.Game";
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        internal static NetworkReachability? s_reach;

        // 有任一非回环网卡处于 Up 即视为局域网可达; 宿主可覆盖
        public static NetworkReachability internetReachability
        {
            get
            {
                if (s_reach != null) return s_reach.Value;
                try
                {
                    foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                        if (n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                            return NetworkReachability.ReachableViaLocalAreaNetwork;
                }
                catch (Exception) { }
                return NetworkReachability.NotReachable;
            }
            // Unity's internetReachability is read-only, but this setter pins the answer. The scan
            // above only ever yields NotReachable or ReachableViaLocalAreaNetwork, never carrier
            // data.
            set { s_reach = value; }
        }

        /// <summary>
        /// This only logs the URL, whereas Unity's OpenURL hands it to the system to open, for
        /// example in a browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        /// <summary>
        /// This only sets EngineHost.QuitRequested and leaves stopping to the host loop, whereas
        /// Unity's Quit shuts the player down itself.
        /// </summary>
        public static void Quit() { EngineHost.QuitRequested = true; }

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            LogCallback h = logMessageReceived;
            if (h == null) return;
            try { h(condition, stackTrace, type); }
            catch (Exception e) { Console.WriteLine("logMessageReceived handler failed: " + e); }
        }
    }

    public static class Debug
    {
        internal static int s_main = -1;
        static readonly ConcurrentQueue<Tuple<string, string, LogType>> s_queue = new ConcurrentQueue<Tuple<string, string, LogType>>();

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }

        public static void LogException(Exception exception)
        {
            Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        static void Write(LogType type, object message)
        {
            Emit(type, message == null ? "Null" : message.ToString(), new System.Diagnostics.StackTrace(2, false).ToString());
        }

        // 非主线程的日志排队, 下一帧开始时在主线程派发
        static void Emit(LogType type, string msg, string stack)
        {
            Console.WriteLine(type == LogType.Log ? msg : type == LogType.Exception ? msg + "\n" + stack : type + ": " + msg);
            if (s_main < 0 || s_main == Environment.CurrentManagedThreadId) Application.Raise(msg, stack, type);
            else s_queue.Enqueue(Tuple.Create(msg, stack, type));
        }

        internal static void Flush()
        {
            Tuple<string, string, LogType> t;
            while (s_queue.TryDequeue(out t)) Application.Raise(t.Item1, t.Item2, t.Item3);
        }

        internal static void Clear() { s_queue.Clear(); }
    }

    public static class PlayerPrefs
    {
        static readonly object s_lock = new object();
        static Dictionary<string, string> s_data;
        static string s_file;

        // persistentDataPath 变化时重新读取
        static Dictionary<string, string> Data
        {
            get
            {
                // Prefs live in a JSON file under persistentDataPath, while Unity keeps them in a
                // platform store such as the registry or a plist.
                string f = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_data == null || s_file != f)
                {
                    s_file = f;
                    s_data = new Dictionary<string, string>();
                    try { if (File.Exists(f)) s_data = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(f)); }
                    catch (Exception e) { Console.WriteLine("PlayerPrefs: " + e.Message); }
                }
                return s_data;
            }
        }

        /// <summary>
        /// Each set rewrites the whole file at once through Save. Unity keeps changes in memory and
        /// writes them on Save or on quit.
        /// </summary>
        static void Set(string key, string v) { lock (s_lock) { Data[key] = v; Save(); } }

        static string Get(string key, char type)
        {
            string v;
            lock (s_lock) return Data.TryGetValue(key, out v) && v.Length > 1 && v[0] == type ? v.Substring(2) : null;
        }

        public static void SetString(string key, string value) { Set(key, "s:" + value); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v); }
        public static bool HasKey(string key) { lock (s_lock) return Data.ContainsKey(key); }

        public static void Save()
        {
            lock (s_lock)
            {
                try
                {
                    Dictionary<string, string> d = Data;
                    Directory.CreateDirectory(Path.GetDirectoryName(s_file));
                    File.WriteAllText(s_file, JsonSerializer.Serialize(d));
                }
                catch (Exception e) { Console.WriteLine("PlayerPrefs: " + e.Message); }
            }
        }
    }

    // 读本机能读到的数据; 显卡按无图形设备回答
    public static class SystemInfo
    {
        static string Proc(string file, string key)
        {
            try
            {
                foreach (string l in File.ReadLines(file))
                    if (l.StartsWith(key)) return l.Substring(l.IndexOf(':') + 1).Trim();
            }
            catch (Exception) { }
            return null;
        }

        static string ReadFile(string f)
        {
            try { return File.ReadAllText(f).Trim(); }
            catch (Exception) { return null; }
        }

        public static string deviceModel { get { return ReadFile("/sys/class/dmi/id/product_name") ?? "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] h = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(ReadFile("/etc/machine-id") ?? Environment.MachineName));
                return Convert.ToHexString(h).ToLowerInvariant();
            }
        }

        public static int graphicsDeviceID { get { return 0; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return "Null"; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static int maxTextureSize { get { return 0; } }
        public static NPOTSupport npotSupport { get { return NPOTSupport.None; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return Proc("/proc/cpuinfo", "model name") ?? System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }

        public static int processorFrequency
        {
            get
            {
                double f;
                return double.TryParse(Proc("/proc/cpuinfo", "cpu MHz"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? (int)f : 0;
            }
        }

        public static int systemMemorySize
        {
            get
            {
                long kb;
                string m = Proc("/proc/meminfo", "MemTotal");
                if (m != null && long.TryParse(m.Split(' ')[0], out kb)) return (int)(kb / 1024);
                return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
            }
        }

        public static int supportedRenderTargetCount { get { return 0; } }
        /// <summary>
        /// Each supports flag here is fixed to false whatever the machine can do, unlike Unity,
        /// which reports the device's actual capabilities.
        /// </summary>
        public static bool supports3DTextures { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsComputeShaders { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsImageEffects { get { return false; } }
        public static bool supportsInstancing { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsRenderToCubemap { get { return false; } }
        public static bool supportsShadows { get { return false; } }
        public static bool supportsSparseTextures { get { return false; } }
        public static bool supportsVibration { get { return false; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height here are settable values with portrait defaults, while Unity's are
        /// read-only and report the real screen or window.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
