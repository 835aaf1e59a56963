/*
 * Runs the startup resource pipeline. It downloads a JSON server config over HTTP and picks the
 * entries that match this app's version and package. From those it decides whether to unpack the
 * packaged resources, download the files that changed in a remote manifest, or go straight to
 * initialization. Control moves through coroutines that each start the next from a callback:
 * CheckExtractResource, CheckGameVersion, CheckPreLuaName, CheckEnvironment, MatchWebVersion, then
 * CompareAndGetNewerVersion or OnCheckUpdate, DoStartDownLoadFiles, OnResourceInited,
 * OnInitialize, ShowNotice and OnInitOK. Shared fields carry the chosen config, target version,
 * missing local files and in-flight downloads between steps. Update draws download size and speed
 * from the counters that OnThreadCompleted keeps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Threading;
using System.ComponentModel;
using System.Linq;
using LuaFramework;
using System.IO;
using System;
using LuaFramework.Common;

namespace LuaFramework {
    public class GameManager: Manager {
        /// <summary>
        /// In-flight downloads keyed by destination path under Util.DataPath. DoStartDownLoadFiles
        /// adds entries and OnThreadCompleted removes one only when its download is accepted. The
        /// entry count throttles how many downloads start and also signals when the whole batch is
        /// done.
        /// </summary>
        private Dictionary<string, DownLoadInfo> needDownloadFiles = new Dictionary<string, DownLoadInfo>();
        /// <summary>
        /// Set in OnStartDownLoadFiles. Cleared in OnResourceInited, or before the restart prompt
        /// when a dll was downloaded. While it is true, Update redraws the size and speed display.
        /// </summary>
        private bool isDownLoading = false;
        /// <summary>
        /// Sum of mSize over every file queued in OnCheckUpdate. It is the denominator of the
        /// progress bar in Update.
        /// </summary>
        private long downLoadTotalSize;
        /// <summary>
        /// Bytes of downloads already accepted. Update adds the partial bytes of in-flight files to
        /// this to get the current total.
        /// </summary>
        private long currentDownLoadSize;

        /// <summary>
        /// One sample of time since startup and total bytes downloaded. Update uses these samples
        /// to work out speed over a sliding window.
        /// </summary>
        protected struct DownLoadStep
        {
            public float Time;
            public long DownLoadSize;
            public DownLoadStep(float Time, long DownLoadSize)
            {
                this.Time = Time;
                this.DownLoadSize = DownLoadSize;
            }
        }

        /// <summary>
        /// Samples ordered oldest first. Update drops those older than five seconds, and
        /// OnResourceInited clears the list.
        /// </summary>
        protected List<DownLoadStep> downloadStep = new List<DownLoadStep>();

        /// <summary>
        /// Download state for one file. Its URLs are the candidates a retry can switch between, and
        /// RData is the manifest entry used to check the size and MD5 of the result.
        /// </summary>
        protected class DownLoadInfo {
            public string Url;
            public string Url_bak;
            public string Url_Ip;
            public string FileName;
            /// <summary>
            /// BytesReceived is the latest count reported for the current attempt and is compared
            /// with RData.mSize on completion. MaxBytesReceived is the highest count seen and is
            /// never reset on retry, so the displayed progress does not go backwards.
            /// </summary>
            public long BytesReceived = 0;
            public long MaxBytesReceived = 0;
            /// <summary>
            /// Number of failed attempts. OnThreadCompleted uses it to choose between the primary
            /// and the backup URL.
            /// </summary>
            public int ErrNum;
            public ResourceData RData;
			/// <summary>
			/// Rises after an MD5 mismatch. Because the MD5 check runs only while this is zero,
			/// later attempts for the same file are accepted on size alone.
			/// </summary>
			public int Md5MatchCount = 0;

            public DownLoadInfo(string url, string url_bak,string ipUrl,string fileName,ResourceData rData) {
                Url = url;
                Url_bak = url_bak;
                Url_Ip = ipUrl;
                FileName = fileName;
                RData = rData;
            }
        }

        /// <summary>
        /// One manifest line: file name relative to DataPath, u3d code, size in bytes and MD5.
        /// </summary>
        public class ResourceData {
            public string mFileName;
            public string mU3dCode;
            public long mSize;
            public string mMD5;

            public ResourceData(string fileName,string u3dCode,long size,string md5) {
                mFileName = fileName;
                mU3dCode = u3dCode;
                mSize = size;
                mMD5 = md5;
            }

            /// <summary>
            /// Copies all four fields from another entry into this instance.
            /// </summary>
            public void SetValue(ResourceData rd) {
                mFileName = rd.mFileName;
                mU3dCode = rd.mU3dCode;
                mSize = rd.mSize;
                mMD5 = rd.mMD5;
            }

            /// <summary>
            /// 通过Hash判断是否内容相同
            /// </summary>
            public bool Equals(ResourceData rd) {
                // Treats two entries as the same content if this entry's u3d code is non-empty and
                // equal to the other's. Failing that, it checks whether this entry's MD5 is
                // non-empty and equal. If both of this entry's fields are empty the result is
                // false, which makes OnCheckUpdate queue the file.
                if (mU3dCode != string.Empty && mU3dCode == rd.mU3dCode) {
                    return true;
                }

                if(mMD5 != string.Empty && mMD5 == rd.mMD5) {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Joins the fields with '|' in the same order GetResourceDataByFile reads them. The
            /// size is written as a decimal number.
            /// </summary>
            public string description() {
                return mFileName + "|" + mU3dCode + "|" + mSize + "|" + mMD5;
            }
        }

        /// <summary>
        /// Pairs a file key with a path value. FinderName gives the fixed name of the list file
        /// these pairs belong to.
        /// </summary>
        public class ResourceFinder
        {
            private string mFileKey;
            private string mPathValue;
            public ResourceFinder(string fileName, string path)
            {
                mFileKey = fileName;
                mPathValue = path;
            }
            public static string FinderName
            {
                get { return "finders.txt"; }
            }
            public string FileKey
            {
                get { return mFileKey; }
                set { mFileKey = value; }
            }

            public string PathValue
            {
                get { return mPathValue; }
                set { mPathValue = value; }
            }

            public void SetValue(ResourceFinder rf)
            {
                mFileKey = rf.mFileKey;
                mPathValue = rf.mPathValue;
            }

            /// <summary>
            /// True only when both the key and the path match exactly.
            /// </summary>
            public bool Equals(ResourceFinder rf)
            {
                return mFileKey == rf.FileKey && mPathValue == rf.PathValue;
            }

            public string description()
            {
                return mFileKey + "|" + mPathValue;
            }
        }

        /// <summary>
        /// Loaded from local storage in Awake. It chooses "debug" or "release" as the second format
        /// argument of every base URL.
        /// </summary>
        public bool isDebug;
        /// <summary>
        /// Primary base URL. It is formatted in GetWebUrl and may be replaced by the server
        /// config's ChangeWebUrl.
        /// </summary>
        public string webUrl = string.Empty;
        /// <summary>
        /// Alternative base URL. DownloadData switches to it on some attempts, and each file
        /// download gets its own IP-based URL built from it.
        /// </summary>
        public string ipUrl = string.Empty;
        /// <summary>
        /// Optional backup base URL taken from BakWebUrl in the server config. When it is empty,
        /// retries never switch to a backup.
        /// </summary>
        public string webUrl_Bak = string.Empty;
        /// <summary>
        /// Target resource version, read from ResUpdateVersion. It is part of every file download
        /// URL, and OnResourceInited writes it to the local version file unless it is empty or "0".
        /// </summary>
        private string webVersion = string.Empty;

        public string GameVersion = string.Empty;
        // lua的pre文件的内容
        public string CallLuaString = string.Empty;
        /// <summary>
        /// Recomputed from NoMatchMd5 at the start of each download batch. When it is false,
        /// OnThreadCompleted accepts a file on size alone.
        /// </summary>
        public bool isMatchMd5 = true;

        public int Progress = 0;
        /// <summary>
        /// Raw ServerList entries from the last parsed config, kept in file order. GetServerData
        /// reads them by index.
        /// </summary>
        public List<LitJson.JSONNode> m_ServerInfoList = new List<LitJson.JSONNode>();

        /// <summary>
        /// Four config entries, searched in index order. Slot 0 matches this version and package,
        /// slot 1 this version with an empty package, slot 2 an empty version with this package,
        /// and slot 3 an empty version and an empty package.
        /// </summary>
        private LitJson.JSONNode[] m_ServerConfig = new LitJson.JSONNode[4];
        /// <summary>
        /// Replaces the remote config when AppConst.DebugMode is on. GetServerConfig returns an
        /// empty string for any key missing from this table.
        /// </summary>
        private Dictionary<string, string> m_DebugServerConfig = new Dictionary<string, string>
        {
            {"NoticeName", "Notice.nocache" },
            {"SocketAddress", "192.168.1.252"},
            {"SocketPort", "6100"},
            {"DomainAddress", string.Empty}
        };

        // 文件监听器
        private AssetBundleWatcher watcher;
        // 下载客户端
        private WebDownload downloadClient = null;

        // 下载事件回调
        private System.Net.DownloadDataCompletedEventArgs downloadEventArgs;

        // 是否正在下载
        private bool isDataDownloading = true;

        // 已下载大小
        private long bytesReceived = 0;
        /// <summary>
        /// The web request events write this progress fraction, bytesReceived and
        /// isDataDownloading. DownloadData polls them once per frame. They are reset at the start
        /// of every attempt.
        /// </summary>
        private float progressPercentage = 0;

        /// <summary>
        /// Created empty only in the install branch that skips uncompressing. After that,
        /// RecordUpdateFile appends each downloaded file name to it, and GetLocalBadFiles limits
        /// its checks to the names it holds.
        /// </summary>
        private string updateFilesFileName = "update_files.txt";
        /// <summary>
        /// Files listed in the local manifest that are missing or zero-length. GetLocalBadFiles
        /// fills it, and OnCheckUpdate queues these files for download even when the manifest
        /// entries match.
        /// </summary>
        private HashSet<string> badFiles = new HashSet<string>();
        /// <summary>
        /// Result of the last unzip. 0 means success and any other value is the extractor's error
        /// code; it holds -1 until an unzip runs.
        /// </summary>
        private int resultUnZip = -1;

        /// <summary>
        /// Logs device and app information. It then loads the debug flag, builds both base URLs,
        /// creates the watcher on "scenes/" and subscribes to the web client's events. These steps
        /// must come before CheckExtractResource, because the later steps use the URLs, the watcher
        /// and the client.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            string info = "Title:当前系统基础信息：\n" +
                     "设备模型：" + SystemInfo.deviceModel + "\n" +
                     "设备名称：" + SystemInfo.deviceName + "\n" +
                     "设备类型：" + SystemInfo.deviceType + "\n" +
                     "设备唯一标识符：" + SystemInfo.deviceUniqueIdentifier + "\n" +

                     "显卡标识符：" + SystemInfo.graphicsDeviceID + "\n" +
                     "显卡设备名称：" + SystemInfo.graphicsDeviceName + "\n" +
                     "显卡厂商：" + SystemInfo.graphicsDeviceVendor + "\n" +
                     "显卡厂商ID:" + SystemInfo.graphicsDeviceVendorID + "\n" +
                     "显卡支持版本:" + SystemInfo.graphicsDeviceVersion + "\n" +
                     "显存（M）：" + SystemInfo.graphicsMemorySize + "\n" +
                     "显卡支持Shader层级：" + SystemInfo.graphicsShaderLevel + "\n" +

                     "支持最大图片尺寸：" + SystemInfo.maxTextureSize + "\n" +
                     "npotSupport：" + SystemInfo.npotSupport + "\n" +

                     "操作系统：" + SystemInfo.operatingSystem + "\n" +
                     "CPU处理核数：" + SystemInfo.processorCount + "\n" +
                     "CPU类型：" + SystemInfo.processorType + "\n" +
                     "supportedRenderTargetCount：" + SystemInfo.supportedRenderTargetCount + "\n" +

                     "supports3DTextures：" + SystemInfo.supports3DTextures + "\n" +
                     "supportsAccelerometer：" + SystemInfo.supportsAccelerometer + "\n" +
                     "supportsComputeShaders：" + SystemInfo.supportsComputeShaders + "\n" +
                     "supportsGyroscope：" + SystemInfo.supportsGyroscope + "\n" +
                     "supportsImageEffects：" + SystemInfo.supportsImageEffects + "\n" +
                     "supportsInstancing：" + SystemInfo.supportsInstancing + "\n" +
                     "supportsLocationService：" + SystemInfo.supportsLocationService + "\n" +
                     "supportsRenderToCubemap：" + SystemInfo.supportsRenderToCubemap + "\n" +
                     "supportsShadows：" + SystemInfo.supportsShadows + "\n" +
                     "supportsSparseTextures：" + SystemInfo.supportsSparseTextures + "\n" +
                     "supportsVibration：" + SystemInfo.supportsVibration + "\n" +

                     "processorFrequency：" + SystemInfo.processorFrequency + "\n" +
                     "内存大小：" + SystemInfo.systemMemorySize;

            // Reports numbered startup checkpoints through Util. Later steps report higher
            // numbers, ending with 100 in OnInitOK.
            Util.PostOssWeb_StartProgress(10);
            Util.Log(info);
            Util.Log("AppVersion:" + Application.version);
            Util.Log("Identifier:" + Application.identifier);
            Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.High;

            isDebug = Util.LoadBoolLocal("isDebug", false);
            webUrl = GetWebUrl();
            ipUrl = GetIpUrl();
            watcher = new AssetBundleWatcher("scenes/");

            downloadClient = new WebDownload();

            downloadClient.DownloadProgressChanged += downloadClient_DownloadProgressChanged;
            downloadClient.DownloadDataCompleted += downloadClient_DownloadDataCompleted;
        }
				
		/// <summary>
		/// Does nothing when Awake has not yet created the watcher.
		/// </summary>
		public void StopAssetBundlesWatch()
		{
			if (watcher == null) 
			{
				return;
			}

			watcher.Stop ();
		}

        /// <summary>
        /// While files download, refreshes the size line and the speed line on every tenth frame.
        /// </summary>
        void Update() {
            if (isDownLoading) {
                if(Time.frameCount % 10 != 0) {
                    return;
                }

                // Adds the partial bytes of unfinished files to the bytes of finished ones to get
                // the total downloaded so far.
                long cSize = currentDownLoadSize + GetDownLoadingSize();
                float currentTime = Time.realtimeSinceStartup;
                downloadStep.Add(new DownLoadStep(currentTime, cSize));
                long oldSize = 0;
                float oldTime = 0;
                // Drops samples older than five seconds and keeps the oldest one still inside the
                // window as the baseline. The sample just added always stays, so the loop always
                // stops with a baseline.
                while (downloadStep.Count > 0)
                {
                    DownLoadStep item = downloadStep[0];
                    oldSize = item.DownLoadSize;
                    oldTime = item.Time;

                    if (currentTime - item.Time <= 5)
                    {
                        break;
                    }
                    downloadStep.RemoveAt(0);
                }
                long speed = 0;
                float delayTime = currentTime - oldTime;
                if (delayTime > 0) {
                    // Bytes per second across the window. Example: baseline 600000 bytes at 10.0s
                    // and current 3000000 bytes at 14.8s gives 2400000 / 4.8 = 500000. When the
                    // only sample is the current one, the delay is zero and the speed stays 0.
                    speed = (long)((cSize - oldSize) / delayTime);
                }
                
                // Both sizes shown are two thirds of the byte counts. For example, 3000000 of
                // 9000000 bytes is displayed as the converted sizes of 2000000 and 6000000. The
                // progress bar below uses the unscaled ratio.
                UpdateView.Instance.UpdateDescribe(Main.Instance.GetLanguageString(13) + Util.ConverToSizeUnit(cSize * 2 / 3) + "/" + Util.ConverToSizeUnit(downLoadTotalSize * 2 / 3));
                UpdateView.Instance.UpdateContentAndProgress(Main.Instance.GetLanguageString(24) + Util.ConverToSizeUnit(speed) + "/s     ", cSize / (float)downLoadTotalSize);
            }
        }

        /// <summary>
        /// Starts a DownloadData coroutine. The callback gets the UTF-8 text on success, or an
        /// empty string on failure when canFail is set. With neither, the callback is never called.
        /// </summary>
        void GetWebUrlFileData(string url, string name, Callback<string> callback,string progressTitle,bool isPreferenceIp,bool isRetry, bool canFail) {
            StartCoroutine(DownloadData(url, name, callback, progressTitle, isPreferenceIp, isRetry, canFail));
        }

        /// <summary>
        /// Keeps the byte count and fraction of the current request for DownloadData's polling
        /// loop.
        /// </summary>
        void downloadClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            bytesReceived = e.BytesReceived;
            progressPercentage = (float)bytesReceived / e.TotalBytesToReceive;
        }

        /// <summary>
        /// Stores the result and ends DownloadData's wait loop. A request that is cancelled also
        /// arrives here.
        /// </summary>
        void downloadClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e) {
            downloadEventArgs = e;
            isDataDownloading = false;
        }

        /// <summary>
        /// Fetches one text file with up to 13 attempts. It shows a title and a progress bar that
        /// only moves forward across all attempts.
        /// </summary>
        IEnumerator DownloadData(string url, string name, Callback<string> callback, string progressTitle, bool isPreferenceIp, bool isRetry, bool canFail) {
            UpdateView.Instance.UpdateContentAndProgress(progressTitle, 0);

            yield return new WaitForEndOfFrame();

            float maxProgressPercentage = 0;

            // Each attempt resets the shared fields so that a late event from an earlier request's
            // bookkeeping cannot end the new wait early.
            for (int i = 0; i < 13; i++ )
            {
                downloadEventArgs = null;
                isDataDownloading = true;
                bytesReceived = 0;
                progressPercentage = 0;

                string downUrl = url + name;
                if (isPreferenceIp) {
                    downUrl = ipUrl + name;
                }

                // Attempts 0, 6 and 12 swap to the other base. Without isPreferenceIp, those
                // attempts use ipUrl and the rest use url. With it, those three use url and the
                // rest use ipUrl.
                if ( i % 6 == 0) {
                    downUrl = downUrl.Contains(url) ? (ipUrl + name) : (url + name);
                }
                // The same client is reused, so any request still pending is cancelled before a
                // new one starts.
                downloadClient.CancelAsync();
                downloadClient.DownloadDataAsync(new Uri(downUrl));

                // Busy-waits one frame at a time until the completion event sets isDataDownloading
                // to false.
                while (isDataDownloading)
                {
                    if (maxProgressPercentage < progressPercentage)
                    {
                        maxProgressPercentage = progressPercentage;
                    }
                    UpdateView.Instance.UpdateContentAndProgress(progressTitle, maxProgressPercentage);
                    yield return new WaitForEndOfFrame();
                }

                if (downloadEventArgs.Error == null && !downloadEventArgs.Cancelled)
                {
                    break;
                }
            }

            // When every attempt fails, canFail hands an empty string to the caller. Otherwise the
            // error is logged by exception type and the flow stops here, unless isRetry offers a
            // dialog that restarts this whole download.
            if (downloadEventArgs.Error != null || downloadEventArgs.Cancelled) {
                if (canFail) {
                    callback(string.Empty);
                    yield break;
                }
                if (downloadEventArgs.Error is System.ArgumentNullException) {
                    UnityEngine.Debug.LogError(" GetWebUrlFileData 参数为 null:  "+url + name+ downloadEventArgs.Error);
                }
                else if (downloadEventArgs.Error is System.Net.WebException) {
                    UnityEngine.Debug.LogError(" GetWebUrlFileData 通过组合构成的 URI BaseAddress 和 address 无效。- 或 -下载数据时出错。" + url + name+ downloadEventArgs.Error);
                }
                else if (downloadEventArgs.Error is System.NotSupportedException) {
                    UnityEngine.Debug.LogError(" GetWebUrlFileData NotSupportedException: "+ url + name+ downloadEventArgs.Error);
                }
                else {
                    UnityEngine.Debug.LogError("GetWebUrlFileData: " + downloadEventArgs.Error);
                }
                if (isRetry) {
                    UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(25), 
                        Main.Instance.GetLanguageString(26), Main.Instance.GetLanguageString(27), delegate () {
                        GetWebUrlFileData(url, name, callback, progressTitle, isPreferenceIp, isRetry, canFail);
                    });
                }

                yield break;
            }

            // The response body is decoded as UTF-8 before it is passed on.
            string fileData = Encoding.UTF8.GetString(downloadEventArgs.Result);

            callback(fileData);

            yield return null;

        }

        /// <summary>
        /// 资源初始化
        /// </summary>
        public void CheckExtractResource() {
            // In DebugMode, skips every network step and initializes at once. Otherwise it shows
            // the app version, waits for the network check, and then fetches the server config in
            // update mode or goes straight to the local environment checks.
            Util.PostOssWeb_StartProgress(20);
            if (AppConst.DebugMode) {
                OnResourceInited();
            }
            else {
                UpdateView.Instance.UpdateGameVersionCode(Application.version);
                Main.Instance.CheckNetWork(delegate () {
                    if (AppConst.UpdateMode) {
                        StartCoroutine(CheckGameVersion());
                    }
                    else {
                        StartCoroutine(CheckEnvironment());
                    }
                });
            }
        }

        /// <summary>
        /// Downloads and parses the server config from webUrl. It stops if parsing fails, since
        /// ParseJsonData has already shown a quitting dialog.
        /// </summary>
        IEnumerator CheckGameVersion() {
            Util.PostOssWeb_StartProgress(21);
            // 通过web读取一个json默认配置文件
            GetWebUrlFileData(webUrl, AppConst.ServerConfigName, delegate (string fileData) {
                if (!ParseJsonData(fileData)) {
                    return;
                }

                // When the config names a new base URL, it is saved locally and re-applied by
                // GetWebUrl or GetIpUrl, and the config is fetched again from the new address.
                // GetWebUrl writes the saved value into AppConst.WebUrl, and GetIpUrl does the
                // same for AppConst.IpUrl. On the next pass the comparison finds them equal, so
                // the loop ends.
                bool isChange = false;
                string ChangeWebUrl = GetServerConfig("ChangeWebUrl");
                
                if (ChangeWebUrl != string.Empty && !AppConst.WebUrl.Equals(ChangeWebUrl)) {
                    Util.SaveStrInLocal("ChangeWebUrl", ChangeWebUrl);
                    webUrl = GetWebUrl();
                    isChange = true;
                 
                }

                string ChangeIpUrl = GetServerConfig("ChangeIpUrl");
  
                if (ChangeIpUrl != string.Empty && !AppConst.IpUrl.Equals(ChangeIpUrl))
                {
                    Util.SaveStrInLocal("ChangeIpUrl", ChangeIpUrl);
                    ipUrl = GetIpUrl();
                    isChange = true;
                }

                if (isChange)
                {
                    StartCoroutine(CheckGameVersion());
                    return;
                }

                // With IsOpenFileWatch set to "1", starts the watcher. DoCopyAndUnCompressRes
                // checks the same key later.
                if(GetServerConfig("IsOpenFileWatch") == "1") {
                    watcher.Start();
                }

                if (GetServerConfig("HideInitProcess") == "1")
                {
                    UpdateView.Instance.SetUpdateState(false);
                }
                else {
                    UpdateView.Instance.SetUpdateState(true);
                }

                // The backup URL is read only after the config has been parsed, because it comes
                // from BakWebUrl.
                webUrl_Bak = GetWebUrl_Bak();

                StartCoroutine(CheckPreLuaName());

            }, Main.Instance.GetLanguageString(28), true, true, false);
            yield return null;
        }

        /// <summary>
        /// When PreLuaName is set, downloads that file and keeps its text in CallLuaString.
        /// OnInitOK later passes that text to Lua. In every case the flow continues with
        /// CheckEnvironment.
        /// </summary>
        IEnumerator CheckPreLuaName() {
            Util.PostOssWeb_StartProgress(24);

            string preLuaName = GetServerConfig("PreLuaName");
            if (preLuaName != string.Empty) {
                GetWebUrlFileData(webUrl, preLuaName, delegate (string fileData) {
                    // 前置lua文本内容
                    CallLuaString = fileData;
                    StartCoroutine(CheckEnvironment());
                }, Main.Instance.GetLanguageString(28), false, true, false);
                yield break;
            }

            StartCoroutine(CheckEnvironment());
            yield return null;
        }

        /// <summary>
        /// Resources are unpacked from the bundled archive unless NoUncompress is present and not
        /// "0".
        /// </summary>
        public bool IsUncompress() {
            return GetServerConfig("NoUncompress") == string.Empty || GetServerConfig("NoUncompress") == "0";
        }

        /// <summary>
        /// Chooses among three paths, based on whether a local version file exists and on the
        /// NoUncompress setting. The paths are: unpack the bundled archive, copy a few bundled
        /// files, or compare the existing local version with the web version.
        /// </summary>
        IEnumerator CheckEnvironment() {
            Util.PostOssWeb_StartProgress(23);
            string mainFilePath = Util.DataPath + AppConst.VersionFileName;

            // In this test mode, any local version text, or an empty one, goes straight to the web
            // version check.
            if(AppConst.TestNoZip) {
                string version = FileTool.readAllText(mainFilePath, null);
                if (string.IsNullOrEmpty (version)) {
                    version = string.Empty;
                }
                Main.Instance.CheckNetWork(delegate()  {
                    StartCoroutine(MatchWebVersion(version));
                });
                yield break;
            }

            // Outside audit mode, NeedUpdateApp "1" blocks startup. The only choice offered opens
            // AppDownLoadUrl and quits.
            if (GetServerConfig("IsAudit") != "1" && GetServerConfig("NeedUpdateApp") == "1") {
                UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(29), Main.Instance.GetLanguageString(30), 
                    Main.Instance.GetLanguageString(7), delegate () {
                    Application.OpenURL(GetServerConfig("AppDownLoadUrl"));
                    Util.QuitGame(); 
                });
                yield break;
            }
            // No local version file means a first run or a wiped data folder.
            if (!File.Exists(mainFilePath)) {
                // Copies the bundled version file to a temp file so it can be read.
                // OnCopyAndUnCompressRes then wipes DataPath, unpacks, and writes that version.
                if( IsUncompress ()) {
                    UpdateView.Instance.UpdateDescribe(Main.Instance.GetLanguageString(14));
                    UpdateView.Instance.SetProgressAndContentState(false);

                    string from = Util.AppContentPath() + AppConst.VersionFileName;
                    string temp = Util.DataPath + "temp";
                    yield return StartCoroutine(CopyFile(from, temp, string.Empty, string.Empty));
                    if(!resultCopyFile) {
                        yield break;
                    }
                    string version = FileTool.readAllText(temp, null);
                    //需要复制资源
                    UpdateView.Instance.UpdateResVersionCode(version);
                    OnCopyAndUnCompressRes(version);
                } 
                else {
                    // Copies the file list, the version file, and the Lua bundle with its manifest
                    // from the package into DataPath. The Lua files are stored in the package
                    // under an MD5-derived name.
                    FileTool.createDirectory(Util.DataPath);
                    //资源文件
                    string[] copyFiles = { AppConst.FilesName, AppConst.VersionFileName, "lua/lua.unity3d", "lua/lua.unity3d.manifest" };
                    foreach (string copyFile in copyFiles) {
                        bool isLuaFile = copyFile.StartsWith("lua");
                        string copyFileName = isLuaFile ? Util.md5(copyFile+AppConst.XORKey):copyFile;
                        //获取到需要复制的文件数据
                        WWW www = new WWW(Util.AppContentPath() + copyFileName);
                        yield return www;

                        if (www.error != null) {
                            UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(37), string.Format(Main.Instance.GetLanguageString(40), copyFile,www.error), Main.Instance.GetLanguageString(31), delegate () {
                                Util.QuitGame();
                            });
                            yield break;
                        }

                        byte[] fileData = www.bytes;

                        // Each byte is XORed with the key character at index i modulo the key
                        // length. Applying the same key again restores the original bytes.
                        if (isLuaFile && AppConst.XORKey != string.Empty) {
                            //解密异或
                            for (int i = 0, len = fileData.Length; i < len; i++)
                            {
                                int keyIndex = i % AppConst.XORKey.Length;
                                fileData[i] = (byte)(fileData[i] ^ AppConst.XORKey[keyIndex]);
                            }
                        }
                        FileTool.writeBytesToFile(Util.DataPath + copyFile, fileData, true);
                    }

                    string version = FileTool.readAllText(Util.DataPath + AppConst.VersionFileName, null);  //安装包携带的版本号
                    UpdateView.Instance.UpdateResVersionCode(version);
                    // Creates the empty update list that marks this install mode for
                    // GetLocalBadFiles and RecordUpdateFile.
                    File.Create(Util.DataPath + updateFilesFileName).Dispose();
                    if (GetServerConfig("IsAudit") == "1")
                    {
                        OnResourceInited();
                    }
                    else {
                        //匹配最新版本资源
                        yield return StartCoroutine(MatchWebVersion(version));
                    }
                }
            } else {
                // A version file already exists, so only a comparison with the web version is
                // needed, after the network check.
                string version = FileTool.readAllText(mainFilePath, null);  //安装包携带的版本号
                UpdateView.Instance.UpdateResVersionCode(version);
                Main.Instance.CheckNetWork(delegate() {
                    StartCoroutine(MatchWebVersion(version));
                });
            }
        }

        /// <summary>
        /// Returns a config value as a string, or an empty string when no slot has the key. Callers
        /// compare against "1" and string.Empty, so a missing key reads as off.
        /// </summary>
        public string GetServerConfig(string key) {
            if (AppConst.DebugMode) {
                if (m_DebugServerConfig.ContainsKey(key)) {
                    return m_DebugServerConfig[key];
                }
                return string.Empty;
            }

            // The first non-null slot that has the key wins. Example: if slot 0 lacks IsAudit and
            // slot 1 has "0", the result is "0", even if slots 2 and 3 hold other values.
            for(int i = 0;i < 4;i++) {
                if(m_ServerConfig[i] == null) {
                    continue;
                }
                if (m_ServerConfig[i][key] != null)
                {
                    return m_ServerConfig[i][key].Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// An index past the end returns an empty string. A negative index is not checked here.
        /// </summary>
        public string GetServerData(int index, string key) {
            if (index >= m_ServerInfoList.Count) {
                return string.Empty;
            }

            return m_ServerInfoList[index][key];
        }

        /// <summary>
        /// Rebuilds the config slots and the server list from the JSON text. On a missing required
        /// slot or a parse error it shows a dialog whose button quits, then returns false.
        /// </summary>
        bool ParseJsonData(string fileData) {
            Util.PostOssWeb_StartProgress(22);
            try
            {
                // Reset first, so a second fetch after a URL change cannot mix old and new
                // entries.
                m_ServerConfig = new LitJson.JSONNode[4];
                m_ServerInfoList.Clear();
                LitJson.JSONNode serverInfo = LitJson.JSON.Parse(fileData);
                // Sorts each VersionList entry into a slot by VersionID and PackageName.
                // PackageName matches exactly, or as a substring when IsMatchBroad is "1". Later
                // entries for the same slot overwrite earlier ones.
                foreach (LitJson.JSONNode tmpJson in serverInfo["VersionList"].AsArray)
                {
                    if (Application.version.Equals(tmpJson["VersionID"].Value)) {
                        string isBroad = tmpJson["IsMatchBroad"].Value;
                        if (Application.identifier.Equals(tmpJson["PackageName"].Value) ||
                            (isBroad == "1" && Application.identifier.Contains(tmpJson["PackageName"].Value))) {
                            m_ServerConfig[0] = tmpJson;
                        }
                        else if (tmpJson["PackageName"].Value == string.Empty) {
                            m_ServerConfig[1] = tmpJson;
                        }
                    }
                    else if (tmpJson["VersionID"].Value == string.Empty) {
                        string isBroad = tmpJson["IsMatchBroad"].Value;
                        if (Application.identifier.Equals(tmpJson["PackageName"].Value) ||
                            (isBroad == "1" && Application.identifier.Contains(tmpJson["PackageName"].Value))) {
                            m_ServerConfig[2] = tmpJson;
                        }
                        else if (tmpJson["PackageName"].Value == string.Empty) {
                            m_ServerConfig[3] = tmpJson;
                        }
                    }
                }
               
                foreach (LitJson.JSONNode tmpJson in serverInfo["ServerList"].AsArray)
                {
                    m_ServerInfoList.Add(tmpJson);
                }

                // Slots 1, 2 and 3 are required and slot 0 is optional. Each missing slot has its
                // own message.
                if (m_ServerConfig[1] == null) {
                    UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(29), Main.Instance.GetLanguageString(32), Main.Instance.GetLanguageString(31), delegate() {
                        Util.QuitGame();
                    });
                    return false;
                }

                if (m_ServerConfig[2] == null)
                {
                    UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(29), Main.Instance.GetLanguageString(33), Main.Instance.GetLanguageString(31), delegate () {
                        Util.QuitGame();
                    });
                    return false;
                }

                if (m_ServerConfig[3] == null)
                {
                    UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(29), Main.Instance.GetLanguageString(34), Main.Instance.GetLanguageString(31), delegate () {
                        Util.QuitGame();
                    });
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception, such as text that is not JSON or a missing array, is logged,
                // reported with the app version, and ends in the quitting dialog.
                UnityEngine.Debug.LogError("ParseJsonData faild "+ fileData);
                Util.PostOssWeb("ConnectDataError", new string[] { "AppVersion", Application.version , "ParseException", e.ToString() });
                UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(29), Main.Instance.GetLanguageString(35), Main.Instance.GetLanguageString(31), delegate () {
                    Util.QuitGame();
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// 比较 安装包携带的资源版本和WEB最新资源版本
        /// </summary>
        IEnumerator CompareAndGetNewerVersion(string version) {
            // Reads the bundled version through a temp file and deletes it afterwards. If the
            // package is newer than the local resources, it either unpacks again or deletes all
            // local data. It then continues to audit initialization or to the update check.
            Util.PostOssWeb_StartProgress(50);
            if (!AppConst.TestNoZip) {
                //读取安装包携带的资源版本
                string tempFile = Util.DataPath + "tempVersionCode.txt";
                yield return StartCoroutine(CopyFile(Util.AppContentPath() + AppConst.VersionFileName, tempFile, Main.Instance.GetLanguageString(36), string.Empty));
                if(!resultCopyFile) {
                    yield break;
                }
                string apkversion = FileTool.readAllText(tempFile, null);
                FileTool.deleteFile(tempFile);

                if( DataHelper.IsVersionHigh(apkversion, version)) { //如果安装包的版本号高于本地的资源版本  替换手机资源为APK里的资源
                    if (IsUncompress()) {
                        OnCopyAndUnCompressRes(apkversion);
                        yield break;
                    }
                    else {
                        // With no unpacking, local data is deleted and the local manifest goes
                        // with it. OnCheckUpdate then finds no local entries and queues every web
                        // file.
                        FileTool.deleteDirectory(Util.DataPath, true); 
                    }
                }
            }

            // Audit mode clears webVersion, so OnResourceInited leaves the local version file
            // untouched.
            if (GetServerConfig("IsAudit") == "1")
            {
                webVersion = string.Empty;
                OnResourceInited();
            }
            else
            {
                OnCheckUpdate();
            }
        }

        /// <summary>
        /// 获取web最新的资源版本信息
        /// </summary>
        IEnumerator MatchWebVersion(string version) {
            // Compares the local version with ResUpdateVersion and also scans for missing or empty
            // local files.
            yield return new WaitForEndOfFrame();
            Util.PostOssWeb_StartProgress(40);
            if (!AppConst.UpdateMode) {
                OnResourceInited();
                yield break;
            }
            webVersion = GetServerConfig("ResUpdateVersion");

            // Forcing an update empties the local version, so only an empty or "0" web version
            // with no bad files can skip the update.
            if (AppConst.TestForceUpdate) {
                version = string.Empty;
            }
            badFiles.Clear();
            GetLocalBadFiles(badFiles);
            // Skips updating only when no listed file is missing or empty and the web version is
            // equal to the local one, empty, or "0". Example: local "1.2", web "1.2", one empty
            // file, so the update check runs.
            if ( (version.Equals(webVersion) || webVersion == string.Empty || webVersion == "0" ) && badFiles.Count == 0) {
                OnResourceInited();
                yield break;
            }

            StartCoroutine(CompareAndGetNewerVersion(version));
        }
        /// <summary>
        /// Reads the local manifest and adds to badFiles each entry whose file is missing or zero
        /// bytes. With no manifest the set stays empty.
        /// </summary>
        void GetLocalBadFiles(HashSet<string> badFiles) {
            string resUrl = Util.DataPath + AppConst.FilesName;
            string cacheFileText = FileTool.readAllText(resUrl, null);
            Dictionary<string, ResourceData> localDataDic = GetResourceDataByFile(cacheFileText);
            HashSet<string> developFiles = new HashSet<string>();

            bool isDevelopUpdate = File.Exists(Util.DataPath + updateFilesFileName);

            if(isDevelopUpdate) {
                string[] devFiles = File.ReadAllLines(Util.DataPath + updateFilesFileName);
                foreach (string tmpFile in devFiles)
                {
                    developFiles.Add(tmpFile);
                }
            }

            foreach (KeyValuePair<string, ResourceData> item in localDataDic) {
                
                // When the update list exists and unpacking is off, only files recorded in that
                // list are checked.
                if (isDevelopUpdate && !developFiles.Contains(item.Key) && !IsUncompress()) {
                    continue;
                }
                // Entries whose path leaves DataPath are never checked.
                if (!IsPathInsideDataPath(item.Key)) {
                    continue;
                }
                FileInfo fileInfo = new FileInfo(Util.DataPath + item.Key);
                if (!fileInfo.Exists || fileInfo.Length == 0)
                {
                    badFiles.Add(item.Key);
                }
            }
        }

        /// <summary>
        /// 拷贝和解压数据
        /// </summary>
        void OnCopyAndUnCompressRes(string version) {
            // The try covers only starting the coroutine. Errors raised after its first yield do
            // not reach this handler.
            try
            {
                StartCoroutine(DoCopyAndUnCompressRes(version));
            }
            catch (Exception)
            {
                UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(37), Main.Instance.GetLanguageString(38), Main.Instance.GetLanguageString(31), delegate () {
                    Util.QuitGame();
                });
            }
        }
        /// <summary>
        /// Shared result of the last CopyFile call. Callers read it right after yielding on
        /// CopyFile. An empty input list leaves it at its previous value.
        /// </summary>
        static bool resultCopyFile = false;
        /// <summary>
        /// Wraps one file pair as single-item lists.
        /// </summary>
        static IEnumerator CopyFile(string infile, string outfile, string title, string XORKey = "") {
            yield return CopyFile(new List<string>() { infile }, new List<string>() { outfile }, title, XORKey);
        }
        /// <summary>
        /// Copies each source URL to a local path through WWW, with optional XOR decoding. Any read
        /// or write failure sets the result to false and ends in a quitting dialog.
        /// </summary>
        static IEnumerator CopyFile(List<string> infileList, List<string> outfileList, string title, string XORKey = "") {
            if(infileList.Count == 0) {
                yield break;
            }

            if (infileList.Count != outfileList.Count)
            {
                UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(29), Main.Instance.GetLanguageString(39), Main.Instance.GetLanguageString(31), delegate () {
                    Util.QuitGame();
                });
                yield break;
            }

            int count = infileList.Count;
            for (int i = 0; i < count; i++)
            {
                string infile = infileList[i];
                string outfile = outfileList[i];

                // Deletes the target first, so a failed copy leaves no stale file under that name.
                FileTool.deleteFile(outfile);

                WWW www = new WWW(infile);
                while (!www.isDone)
                {
                    // Shows i plus this file's fraction divided by the file count. For one file,
                    // this runs from 0 to 1.
                    UpdateView.Instance.UpdateContentAndProgress(title, i + www.progress / count);
                    yield return new WaitForEndOfFrame();
                }

                yield return www;

                if (www.error != null)
                {
                    resultCopyFile = false;
                    Util.LogError("拷贝文件出错,原因：" + www.error + "infile: " + infile);
                    Util.PostOssWeb("CopyFileError", new string[] { "Error:", www.error, "file", infile });
                    UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(29), string.Format(Main.Instance.GetLanguageString(40), outfile, www.error), Main.Instance.GetLanguageString(31), delegate () {
                        Util.QuitGame();
                    });
                    yield break;
                }
                // Set once the read succeeds. It is set back to false if the write then fails.
                resultCopyFile = true;
                byte[] data = www.bytes;
				
                // An empty source produces an empty target file and skips decoding and writing.
                if (data.Length == 0) {
                    File.Create (outfile).Dispose();
                    continue;
                }

                if (XORKey != string.Empty)
                {
                    for (int j = 0, len = data.Length; j < len; j++)
                    {
                        int keyIndex = j % XORKey.Length;
                        data[j] = (byte)(data[j] ^ XORKey[keyIndex]);
                    }
                }
                if (!FileTool.writeBytesToFile(outfile, data, false))
                {
                    resultCopyFile = false;
                    Util.LogError("拷贝文件出错,原因：写入错误" + outfile);
                    Util.PostOssWeb("CopyFileError", new string[] { "Error:", "写入错误", "file", outfile });
                    UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(29), string.Format(Main.Instance.GetLanguageString(41), outfile), Main.Instance.GetLanguageString(31), delegate () {
                        Util.QuitGame();
                    });
                    yield break;
                }
            }

            // The bar is pinned at full once every pair has been copied.
            UpdateView.Instance.UpdateContentAndProgress(title, 1);
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Writes text without appending. On failure it logs, reports the path, shows a quitting
        /// dialog and returns false, so callers just stop.
        /// </summary>
        bool WriteTextFiles(string path, string content) {
            if (!FileTool.WriteAllText(path, content, false))
            {
                Util.LogError("写文件出错,原因：写入错误");
                Util.PostOssWeb("WriteTextFiles", new string[] { "Error:", "写入错误", "Path", path });
                UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(29), string.Format(Main.Instance.GetLanguageString(42),path), Main.Instance.GetLanguageString(31), delegate () {
                    Util.QuitGame();
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// 拷贝和解压资源
        /// </summary>
        IEnumerator DoCopyAndUnCompressRes(string version) {
            // Wipes DataPath, copies and decodes the bundled archive, and extracts it into
            // DataPath. It deletes the archive, writes the version file, and then moves on to the
            // web version check, or straight to initialization in audit mode.
            Util.PostOssWeb_StartProgress(30);
            FileTool.deleteDirectory(Util.DataPath, true);

            Debug.Log("资源加载...");

            UpdateView.Instance.UpdateDescribe(Main.Instance.GetLanguageString(5));
            UpdateView.Instance.UpdateContentAndProgress(Main.Instance.GetLanguageString(11), 0);
            yield return new WaitForEndOfFrame();

            List<string> infileList = new List<string>();
            List<string> outfileList = new List<string>();
            // Builds the single archive pair res1.data, from the package to DataPath.
            for (int i = 1; i <= 1; i++)
            {
                infileList.Add(Util.AppContentPath() + "res"+ i + ".data");
                outfileList.Add(Util.DataPath + "res" + i + ".data");
            }
            
            yield return CopyFile(infileList, outfileList, Main.Instance.GetLanguageString(11), AppConst.XORKey);

            if (!resultCopyFile) {
                yield break;
            }

            Debug.Log("解压资源...");
            UpdateView.Instance.UpdateDescribe(Main.Instance.GetLanguageString(17));
            UpdateView.Instance.UpdateContentAndProgress(Main.Instance.GetLanguageString(18), 0);
            
            yield return new WaitForEndOfFrame();

            //解压到那个文件路径
            string dirPath = Util.DataPath;
            // resultUnZip is 0 after success. Any other value means UnzipWithPath has already
            // shown a quitting dialog.
            yield return StartCoroutine(UnzipWithPath(outfileList, dirPath, true));

            if (resultUnZip != 0) 
            {
                yield break;
            }
            
            // The extracted archive copy is deleted before the version file is written.
            UpdateView.Instance.UpdateDescribe(Main.Instance.GetLanguageString(19));
            //删除res1.data
            FileTool.deleteFile(outfileList);

            if (GetServerConfig("IsOpenFileWatch") == "1") 
            {
                watcher.Start();
            }
            
            // The version file is written last. A run that stops earlier leaves no version file,
            // so the next launch takes the unpack path again.
            if (!WriteTextFiles(Util.DataPath + AppConst.VersionFileName, version)) {
                yield break;
            }

            if (GetServerConfig("IsAudit") == "1")
            {
                OnResourceInited();
            }
            else
            {
                yield return StartCoroutine(MatchWebVersion(version));
            }
        }

    /// <summary>
    /// 解压资源
    /// </summary>
        public IEnumerator UnzipWithPath(string path, string dirPath,bool largeFile) {
            // Wraps one archive path as a single-item list.
            yield return UnzipWithPath(new List<string>() { path }, dirPath, largeFile);
        }

        /// <summary>
        /// Extracts each archive into dirPath on its own background thread. It waits for each
        /// thread before starting the next, and drives a smoothed progress bar from counters the
        /// extractor updates.
        /// </summary>
        public IEnumerator UnzipWithPath(List<string> pathList, string dirPath, bool largeFile)
        {
            // Reset to success first. Any thread that fails overwrites it with its error code.
            resultUnZip = 0;
            if (pathList.Count == 0)
            {
                yield break;
            }

            int count = pathList.Count;

            int overCount = 0;
            int totalFiles = 0;
            
            // One single-element counter per archive, which the extractor thread updates while the
            // coroutine reads it.
            int[][] progress = new int[count][];

            string errPath = string.Empty;

            Util.TLogWarning("before");
            for (int i = 0; i < count; i++) {
                string path = pathList[i];
                FileTool.createDirectory(dirPath);
                progress[i] = new int[1];
            }
            
            float showProgress = 0;
            int[] totalFilesPtr = new int[1];  //为了保证子线程能设置总文件大小  这里要有这个内存不能放进线程方法中
            for (int i = 0; i < count; i++)
            {
                string path = pathList[i];
                int index = i;
                bool isRun = true;
                // The thread records a non-zero code and the failing path, then sets isRun to
                // false. That ends the polling loop below, so the next archive starts only after
                // this one finishes.
                System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart((object o) => {
                    int ret = Un7zip.doExtract7z(path, dirPath, progress[index], totalFilesPtr);
                    if (ret != 0) {
                        resultUnZip = ret;
                        errPath = path;
                    }
                        
                    overCount++;
                    isRun = false;
                }));
                t.Priority = System.Threading.ThreadPriority.Highest;
                t.Start();
               
                while (isRun)
                {
                    int curProgress = 0;
                    for (int j = 0; j < count; j++)
                    {
                        curProgress = curProgress + progress[j][0];
                    }

                    // The total file count stays 0 until the extractor reports it, and the bar
                    // holds still until then.
                    if (totalFiles == 0) {
                        totalFiles = totalFilesPtr[0];
                    }
                    else {
                        // The bar follows real progress when real progress is ahead. Otherwise it
                        // creeps forward by a step that shrinks as the bar fills, and it never
                        // passes 0.99.
                        float currentProgress = curProgress / (float)totalFiles;
                        if (showProgress < currentProgress) {
                            showProgress = currentProgress;
                        }
                        else if(showProgress < 0.99f) {
                            float addOne = 0.001f;
                            float div;
                            // Example: at 0.3, div is 0.3 / 0.1 = 3, so the bar gains 0.001 / 3
                            // per frame. At 0.95, div is 95, so the gain is about 0.0000105 per
                            // frame.
                            if (showProgress < 0.1f)
                            {
                                div = 1;
                            }
                            else if (showProgress < 0.5f)
                            {
                                div = showProgress / 0.1f;
                            }
                            else if (showProgress < 0.67f)
                            {
                                div = showProgress / 0.07f;
                            }
                            else if (showProgress < 0.78f)
                            {
                                div = showProgress / 0.15f;
                            }
                            else if (showProgress < 0.93f)
                            {
                                div = showProgress / 0.05f;
                            }
                            else
                            {
                                div = showProgress / 0.01f;
                            }
                            addOne /= div;
                            showProgress += addOne;
                            if (showProgress > 0.99f) {
                                showProgress = 0.99f;
                            }
                        }
                    }

                    UpdateView.Instance.UpdateContentAndProgress(Main.Instance.GetLanguageString(18), showProgress);
                    yield return new WaitForEndOfFrame();
                }
            }

            // A failure shows the last failing archive path and error code in a dialog that quits.
            if (resultUnZip != 0) {
                Util.LogError("解压异常,错误码：" + resultUnZip);
                Util.PostOssWeb("UnzipError", new string[] { "ErrorCode", resultUnZip.ToString()});
                UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(37), string.Format(Main.Instance.GetLanguageString(43),errPath, resultUnZip), Main.Instance.GetLanguageString(31), delegate () {
                    Util.QuitGame();
                });
            }

            Util.TLogWarning("end");
        }

        /// <summary>
        /// True when the last character is '/'. An empty path makes the index lookup throw.
        /// </summary>
        static bool IsDirectory(string path) {
            if (path[path.Length - 1] == '/') {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rejects empty paths and any manifest path that resolves outside DataPath. Example:
        /// "../x" resolves to the parent folder and fails the prefix test. Errors from path
        /// resolution also give false.
        /// </summary>
        private static bool IsPathInsideDataPath(string relativePath) {
            if (string.IsNullOrEmpty(relativePath)) {
                return false;
            }
            try {
                string dataPath = Util.DataPath;
                // The base path ends in exactly one separator, so a sibling folder whose name
                // merely starts with the same text does not pass.
                string baseFull = Path.GetFullPath(string.IsNullOrEmpty(dataPath) ? "." : dataPath)
                    .TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
                string targetFull = Path.GetFullPath(dataPath + relativePath);
                return targetFull.StartsWith(baseFull, StringComparison.Ordinal);
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Parses manifest text into entries keyed by file name. Each non-empty line is
        /// "name|u3dCode|size" with an optional "|md5". Empty or null text gives an empty
        /// dictionary.
        /// </summary>
        public static Dictionary<string, ResourceData> GetResourceDataByFile(string filesText)
        {
            Dictionary<string, ResourceData> localDataDic = new Dictionary<string, ResourceData>();
            if (string.IsNullOrEmpty(filesText))
            {
                return localDataDic;
            }
            string[] files = filesText.Split('\n');
            for (int i = 0; i < files.Length; i++)
            {
                if (string.IsNullOrEmpty(files[i])) continue;
                // A line with fewer than three fields, or a size that is not a number, throws out
                // of this method.
                string fileName = files[i].Split('|')[0];

                string u3dCode = files[i].Split('|')[1].Trim();
                long size = long.Parse(files[i].Split('|')[2]);
                
                string md5 = string.Empty;
                if (files[i].Split('|').Length > 3)
                {
                    md5 = files[i].Split('|')[3].Trim();
                }

                ResourceData rd = new ResourceData(fileName, u3dCode, size,md5);

                // A repeated name is logged, and the later line replaces the earlier one.
                if (localDataDic.ContainsKey(fileName)) {
                    Util.LogError("files.txt有重复内容:" + fileName);
                    localDataDic[fileName] = rd;
                }
                else {
                    localDataDic.Add(fileName, rd);
                }
            }
            return localDataDic;
        }

        /// <summary>
        /// 检查是否更新
        /// </summary>
        void OnCheckUpdate() {
            // After the network check, downloads the web manifest for webVersion. It queues each
            // valid entry that is absent locally, differs by content, or is in badFiles, then
            // starts the batch.
            UpdateView.Instance.UpdateDescribe(Main.Instance.GetLanguageString(20));
            Main.Instance.CheckNetWork(delegate () {
                Util.PostOssWeb_StartProgress(60);
                if (!AppConst.UpdateMode) {
                    OnResourceInited();
                    return;
                }

                GetWebUrlFileData(webUrl, webVersion + "/" + AppConst.FilesName, delegate (string fileData) {
                    UpdateView.Instance.UpdateDescribe(Main.Instance.GetLanguageString(21));
                    string resUrl = Util.DataPath + AppConst.FilesName;
                    string cacheFileText = FileTool.readAllText(resUrl, null);
                    // Forcing an update treats the local manifest as empty, so every web entry is
                    // queued.
                    if (AppConst.TestForceUpdate)
                    {
                        cacheFileText = string.Empty;
                    }
                    Dictionary<string, ResourceData> localDataDic = GetResourceDataByFile(cacheFileText);
                    Dictionary<string, ResourceData> webDataDic = GetResourceDataByFile(fileData);
                    List<ResourceData> downList = new List<ResourceData>();
                    foreach (KeyValuePair<string, ResourceData> item in webDataDic) {
                        if (!IsPathInsideDataPath(item.Value.mFileName)) {
                            Util.LogError("files.txt中的文件路径无效:" + item.Value.mFileName);
                            continue;
                        }
                        //如果不相等，则表示需要更新
                        string filePath = Util.DataPath + item.Value.mFileName;
                        // Example: web "a.unity3d|X|100|" against local "a.unity3d|Y|100|" does
                        // not match, so the file is queued. Its old copy is deleted and 100 is
                        // added to the total size.
                        if (!localDataDic.ContainsKey(item.Key) || !item.Value.Equals(localDataDic[item.Key]) || badFiles.Contains(item.Key))
                        {
                            downList.Add(item.Value);
                            downLoadTotalSize += item.Value.mSize;
                            FileTool.deleteFile(filePath);
                            
                        }
                    }

                    // Shows a starting count of 0 against two thirds of the total, scaled the same
                    // way as in Update.
                    UpdateView.Instance.UpdateDescribe(Main.Instance.GetLanguageString(13) + "0/" + Util.ConverToSizeUnit(downLoadTotalSize * 2 / 3));

                    needDownloadFiles.Clear();

                    OnStartDownLoadFiles(downList, fileData);
                }, Main.Instance.GetLanguageString(44), false, true, false);
            });
        }

        /// <summary>
        /// Appends one line only if the file already exists. It never creates the file.
        /// </summary>
        static void appendTextToFile(string path, string content)
        {
            if (!File.Exists(path)) {
                return;
            }
            StreamWriter sw = File.AppendText(path);
            sw.WriteLine(content);
            sw.Flush();
            sw.Close();
            sw.Dispose();
        }

        /// <summary>
        /// 开始下载那些被更新的文件
        /// </summary>
        void OnStartDownLoadFiles(List<ResourceData> downList, string fileData) {
            // Sets the downloading flag before the coroutine starts, so Update shows progress from
            // the first frame.
            isDownLoading = true;
            try {
                StartCoroutine(DoStartDownLoadFiles(downList, fileData));
            }
            catch {
                UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(45), Main.Instance.GetLanguageString(46), Main.Instance.GetLanguageString(31), delegate () {
                    Util.QuitGame();
                });
            }
        }

        /// <summary>
        /// Queues each listed file for download while keeping the number in flight below
        /// UpdateThreadNum. It waits until all of them are accepted, then writes the web manifest
        /// as the new local manifest.
        /// </summary>
        IEnumerator DoStartDownLoadFiles(List<ResourceData> downList, string fileData) {
            Debug.Log("====================开始下载资源=====================");
            SDKUtil.SendMsg2SDK(enSDKOperateType.enOperateType_InstallStart);

            // Any value other than "1" keeps MD5 checking on.
            isMatchMd5 = GetServerConfig("NoMatchMd5") != "1";
            bool hasDllFile = false;
            // The names are recorded before any download starts, so files of a batch that is cut
            // short are still checked on the next launch.
            RecordUpdateFile(downList);
            
            for (int i = 0; i < downList.Count; i++)
            {
                ResourceData rData = downList[i];
                // A name containing Assembly-CSharp.dll switches the end of the batch to a restart
                // prompt instead of initialization.
                if (rData.mFileName.Contains("Assembly-CSharp.dll")) {
                    hasDllFile = true;
                }
                string filePath = rData.mFileName;
                // 判断是否需要创建目录
                if(filePath.Contains("/")) {
                    string basePath = filePath.Substring(0, filePath.LastIndexOf("/"));
                    FileTool.createDirectory(Util.DataPath + basePath);
                }
                
                // URLs have the form base + version + "/" + file name. Example: base
                // ".../release/", version "12", file "lua/x" gives ".../release/12/lua/x".
                string url = webUrl + webVersion + "/" + rData.mFileName;

                string url_bak = string.Empty;
                if(webUrl_Bak != string.Empty) {
                    url_bak = webUrl_Bak + webVersion + "/" + rData.mFileName;
                }
                
                string ipurl = ipUrl + webVersion + "/" + rData.mFileName;

                string tofile = Util.DataPath + rData.mFileName;

                needDownloadFiles.Add(tofile, new DownLoadInfo(url, url_bak, ipurl, tofile, rData));
                
                BeginDownload(url, tofile, 0);
                // With UpdateThreadNum set to 4, the loop holds here while four downloads are
                // pending and moves on once one is accepted.
                while (needDownloadFiles.Count >= AppConst.UpdateThreadNum)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            while (needDownloadFiles.Count > 0)
            {
                yield return new WaitForEndOfFrame();
            }

            // The manifest is replaced only after every file has been accepted, so an interrupted
            // batch leaves the old manifest, and the next compare still sees the differences.
            yield return new WaitForEndOfFrame();

            //下载完成
            if (!WriteTextFiles(Util.DataPath + AppConst.FilesName, fileData)) {
                yield break;
            }

            // Shows full progress and asks for a restart. OnResourceInited is not called on this
            // path.
            if (hasDllFile)
            {
                isDownLoading = false;

                UpdateView.Instance.UpdateDescribe(Main.Instance.GetLanguageString(13) + Util.ConverToSizeUnit(downLoadTotalSize * 2 / 3) + "/" + Util.ConverToSizeUnit(downLoadTotalSize * 2 / 3));
                UpdateView.Instance.UpdateContentAndProgress(Main.Instance.GetLanguageString(11), 1);

                UpdateView.Instance.ShowTooltip(Main.Instance.GetLanguageString(53), Main.Instance.GetLanguageString(51), Main.Instance.GetLanguageString(52), delegate () {
                    Main.Instance.m_PlatformBridgeManager.DoGameRestart(3);
                });
                yield break;
            }

            OnResourceInited();
            Debug.Log("====================资源下载完成=====================");
            SDKUtil.SendMsg2SDK(enSDKOperateType.enOperateType_InstallFinish);

        }

        /// <summary>
        /// Queues a download job for the thread manager with its URL, target file and error count.
        /// Results come back to OnThreadCompleted.
        /// </summary>
        void BeginDownload(string url, string file, int errNum)
        {
            ThreadEvent ev = new ThreadEvent();
            ev.Key = "UpdateDownload";
            ev.evParams.AddRange(new object[] { url, file, errNum });
            ev.callBackFunc = OnThreadCompleted;
            LuaHelper.GetThreadManager().AddEvent(ev);
        }

        /// <summary>
        /// Handles progress and completion events by target file path. Events for files no longer
        /// in needDownloadFiles are ignored.
        /// </summary>
        void OnThreadCompleted(NotiData data)
        {
            switch (data.evName)
            {
                // Records the latest byte count and raises the maximum, which feeds the speed and
                // size display.
                case "UpdateProgress":
                    string file1 = data.evParam[0].ToString();
                    if (needDownloadFiles.ContainsKey(file1))
                    {
                        DownLoadInfo info = needDownloadFiles[file1];
                        info.BytesReceived = (long)data.evParam[1];
                        if(info.BytesReceived > info.MaxBytesReceived) {
                            info.MaxBytesReceived = info.BytesReceived;
                        }
                    }
                    break;
                case "UpdateDownload":
                    string file = data.evParam[0].ToString();
                    AsyncCompletedEventArgs e = (AsyncCompletedEventArgs)data.evParam[1];
                    if (needDownloadFiles.ContainsKey(file))
                    {
                        DownLoadInfo info = needDownloadFiles[file];

                        bool isSuccess = true;
						
						// An error, a cancel, or a byte count that differs from the manifest size
						// counts as a failure.
						if (e.Error != null || e.Cancelled ||info.RData.mSize != info.BytesReceived) {
                            Debug.Log(string.Format("文件{0}载失败Error={1},Cancelled={2},正确的文件大小={3},实际接收的大小={4}",
                                info.Url, e.Error == null ? ("null") : e.Error.Message, e.Cancelled, info.RData.mSize, info.BytesReceived));
                            isSuccess = false;
						}
                        else if(isMatchMd5 && info.Md5MatchCount == 0) {
                            string md5 = Util.md5file(info.FileName);
                            if (md5 != string.Empty &&  !string.Equals(md5, info.RData.mMD5)) {
                                isSuccess = false;
                                info.Md5MatchCount = info.Md5MatchCount + 1;
                            }
                        }

                        if (!isSuccess)
                        {
                            Debug.Log("文件下载失败:" + info.Url);
                            // A failed file is deleted and requested again. With a backup URL,
                            // ErrNum / 5 % 2 picks the source. Errors 1 to 4 use the primary, 5 to
                            // 9 the backup and 10 to 14 the primary again, and so on without
                            // limit.
                            info.ErrNum++;
                            // 如果文件下载失败则重新下载文件
                            FileTool.deleteFile(info.FileName);
                            //下载失败 在主备链接 切换
                            if (info.Url_bak == string.Empty || info.ErrNum / 5 % 2 == 0) {
                                BeginDownload(info.Url, info.FileName, info.ErrNum);
                            }
                            else
                            {
                                BeginDownload(info.Url_bak, info.FileName, info.ErrNum);
                            }
                        }
                        else {
                            // An accepted file adds its bytes to the finished total and leaves the
                            // pending set, which frees a slot for the throttle.
                            currentDownLoadSize += info.BytesReceived;
                            needDownloadFiles.Remove(file);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Appends to the update list each queued name it does not already hold. It does nothing
        /// when the list file does not exist.
        /// </summary>
        void RecordUpdateFile(List<ResourceData> downList)
        {
            string updateFilePath = Util.DataPath + updateFilesFileName;
            if (!File.Exists(updateFilePath)) {
                return;
            }

            string[] fileData = File.ReadAllLines(updateFilePath);
            StreamWriter sw = File.AppendText(updateFilePath);
            foreach (ResourceData rd in downList)
            {
                if (fileData.Contains(rd.mFileName)) {
                    continue;
                }

                sw.WriteLine(rd.mFileName);
            }
            sw.Flush();
            sw.Close();
            sw.Dispose();
        }

        /// <summary>
        /// Sums the highest byte count seen for each pending file.
        /// </summary>
        long GetDownLoadingSize()
        {
            long size = 0;
            foreach (KeyValuePair<string, DownLoadInfo> item in needDownloadFiles)
            {
                size += item.Value.MaxBytesReceived;
            }
            return size;
        }


        /// <summary>
        /// 资源初始化结束
        /// </summary>
        public void OnResourceInited() {
            // Writes the downloaded web version as the local version when it is set. It then stops
            // download tracking and initializes resources, using the resource manager in release
            // builds and directly in DebugMode.
            Util.PostOssWeb_StartProgress(70);
            UpdateView.Instance.SetProgressAndContentState(false);
            // Skipped when webVersion is empty or "0", which includes audit mode and the early
            // exits before ResUpdateVersion is read.
            if (webVersion!= string.Empty && webVersion != "0") {
                UpdateView.Instance.UpdateDescribe(Main.Instance.GetLanguageString(22));
                UpdateView.Instance.UpdateResVersionCode(webVersion);
                string outPath = Util.DataPath + AppConst.VersionFileName;
                if (!WriteTextFiles(outPath, webVersion)) {
                    return;
                }
            }

            // Stops Update's display and clears the speed window, so a later batch starts fresh.
            isDownLoading = false;
            downloadStep.Clear();

            UpdateView.Instance.UpdateDescribe(Main.Instance.GetLanguageString(23));
            if (!AppConst.DebugMode) {
                LuaHelper.GetResManager().Initialize("StreamingAssets", delegate () {
                    Debug.Log("Res Initialize OK!!!");
                    StartCoroutine(OnInitialize());
                });
            }
            else {
                Debug.Log("Initialize OK!!!");
                StartCoroutine(OnInitialize());
            }
        }

        /// <summary>
        /// Empty override. This manager does its startup work through CheckExtractResource.
        /// </summary>
        public override void LaunchInitialize() {

        }

        /// <summary>
        /// Waits a frame, clears memory, runs Main's launch initialization and sets portrait
        /// orientation. It then shows the notice, or finishes at once in audit mode.
        /// </summary>
        IEnumerator OnInitialize() {
            Util.PostOssWeb_StartProgress(80);
            UpdateView.Instance.UpdateDescribe(Main.Instance.GetLanguageString(2));
            
            UpdateView.Instance.SetProgressAndContentState(false);
            yield return new WaitForEndOfFrame();
            Util.ClearMemory();

            Main.Instance.OnLaunchInitialize();
            Screen.orientation = UnityEngine.ScreenOrientation.Portrait;

            if(GetServerConfig("IsAudit") != "1") {
                ShowNotice();
                yield break;
            }
                        
            OnInitOK();
        }

        /// <summary>
        /// Downloads the notice text in update mode and shows it unless it was already acknowledged
        /// today with the same content. It finishes with OnInitOK in every case.
        /// </summary>
        void ShowNotice() {
            Util.PostOssWeb_StartProgress(90);
            if (AppConst.UpdateMode) {
                // DebugMode has no config URLs, so both bases are built from AppConst.WebUrl with
                // fixed values.
                if(AppConst.DebugMode) { 
                    webUrl = string.Format(AppConst.WebUrl, "IOS", "release");
                    ipUrl = string.Format(AppConst.WebUrl, "IOS", "release");
                }
                // canFail is true, so a failed notice download returns an empty string and startup
                // continues without a notice.
                GetWebUrlFileData(webUrl, GetServerConfig("NoticeName"), delegate (string fileData) {
                    if (fileData != string.Empty) {
                        string day = Util.LoadStrInLocal("NoticeDay", string.Empty);
                        string md5 = Util.LoadStrInLocal("NoticeMd5", string.Empty);
                        string curMd5 = Util.md5(fileData);
                        string curDay = DateTime.Now.ToString("d");
                        // The notice appears if the date string or the content MD5 differs from
                        // the saved values. Ticking the box saves both values, which hides the
                        // notice for the rest of the day unless its content changes. Leaving it
                        // unticked clears both.
                        if (curDay != day || md5 != curMd5)
                        {
                            UpdateView.Instance.ShowNotice(fileData, delegate (bool bCheck) {
                                if (bCheck)
                                {
                                    Util.SaveStrInLocal("NoticeDay", curDay);
                                    Util.SaveStrInLocal("NoticeMd5", curMd5);
                                }
                                else
                                {
                                    Util.SaveStrInLocal("NoticeDay", string.Empty);
                                    Util.SaveStrInLocal("NoticeMd5", string.Empty);
                                }
                                OnInitOK();
                            });
                            return;
                        }
                    }
                    OnInitOK();

                }, string.Empty, false, true,true);
            }
            else {
                OnInitOK();
            }
        }

        /// <summary>
        /// Hands control to the Lua "Game" table. Any pre-update Lua text goes first and is cleared
        /// after one use, then OnInitOK is called with splashOnce true and restart false.
        /// </summary>
        public void OnInitOK() {
            Util.PostOssWeb_StartProgress(100);
            bool splashOnce = true;
            bool restart = false;

            if (CallLuaString != string.Empty)
            {
                Util.CallMethod("Game", "OnPreUpdateLua", new object[] { CallLuaString });
                CallLuaString = string.Empty;
            }

            Util.CallMethod("Game", "OnInitOK", new object[] { splashOnce, restart });
        }

        /// <summary>
        /// AppConst.WebUrl is a format string. Argument 0 is the fixed platform name and argument 1
        /// is "debug" or "release".
        /// </summary>
        public string GetWebUrl() {
            string outEnv = "Android";
            string changeWebUrl = Util.LoadStrInLocal("ChangeWebUrl", string.Empty);
            if(changeWebUrl != string.Empty) {
                // A saved override replaces AppConst.WebUrl for the rest of the session. This is
                // what lets CheckGameVersion detect that a change has already been applied.
                AppConst.WebUrl = changeWebUrl;
            }
            
            return string.Format(AppConst.WebUrl, outEnv, isDebug ? "debug" : "release");
        }

        public string GetIpUrl()
        {
            string outEnv = "Android";
            string changeIpUrl = Util.LoadStrInLocal("ChangeIpUrl", string.Empty);
            if (changeIpUrl != string.Empty)
            {
                AppConst.IpUrl = changeIpUrl;
            }

            return string.Format(AppConst.IpUrl, outEnv, isDebug ? "debug" : "release");
        }

        /// <summary>
        /// Returns an empty string when BakWebUrl is not configured. Otherwise it formats BakWebUrl
        /// with the same two arguments as the other bases.
        /// </summary>
        public string GetWebUrl_Bak() {
            string bakWebUrl = GetServerConfig("BakWebUrl");
            if (bakWebUrl == string.Empty) {
                return string.Empty;
            }
            string outEnv = "Android";

            return string.Format(bakWebUrl, outEnv, isDebug ? "debug" : "release");
        }

        /// <summary>
        /// Logs only when AppConst.TestLog is on. Test_LogWarning follows the same rule for
        /// warnings.
        /// </summary>
        void Test_LogError(object message) {
            if (!AppConst.TestLog)
            {
                return;
            }
            UnityEngine.Debug.LogError(message);
        }

        void Test_LogWarning(object message) {
            if (!AppConst.TestLog)
            {
                return;
            }
            UnityEngine.Debug.LogWarning(message);
        }
    }
}
