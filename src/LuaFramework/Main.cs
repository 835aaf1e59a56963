/*
 * Main is the scene's root component and boots the framework. Awake keeps only the first instance,
 * makes it survive scene loads, resolves the language and loads the multi-language text table;
 * once that table has been filled, from the data path directly or from the app content via a
 * coroutine, AddGameManagers adds the managers and starts resource extraction. When Lua reports it
 * is ready, GameInitOK caches named Lua functions in a LuaGame, and input, pause and back-key
 * events are then forwarded to them. GetString resolves text by id and language, and the network
 * and quit tooltips take their text from it.
 */
using System.IO;
using UnityEngine;
using System.Collections;
using LuaInterface;
using System.Collections.Generic;
using System;

//运行用的Main文件，在Scene中必须包含一个此文件的挂载
namespace LuaFramework
{
    /// <summary>
    /// Holds Lua function handles fetched by name from the game table in GameInitOK; callers
    /// null-check each one before calling it.
    /// </summary>
    public class LuaGame
    {
        public LuaTable GameTable;
        public LuaFunction OnPinchStart;
        public LuaFunction OnPinchUpdate;
        public LuaFunction OnPinchEnd;
        public LuaFunction OnDragStart;
        public LuaFunction OnDragUpdate;
        public LuaFunction OnDragEnd;
        public LuaFunction OnFingerUp;
        public LuaFunction OnFingerDown;
        public LuaFunction OnPointClick;
        public LuaFunction OnPressBack;
        public LuaFunction OnPressEnd;
        public LuaFunction OnApplicationPause;
        public LuaFunction OnLuaFileChange;
        public LuaFunction OnTriggerEnter;
        public LuaFunction SetStringByCH;
        public LuaFunction SetStringByCX;
        public LuaFunction OnHandleLog;
    }


    public class Main : MonoBehaviour
    {

        /// <summary>
        /// Maps a text id (first column of the language file) to a map from LanguageType name to
        /// text. For example, a row "47\tA\tB" becomes 47 -&gt; { first enum name: "A", second enum
        /// name: "B" }.
        /// </summary>
        private Dictionary<int, Dictionary<string, string>> m_MultiLanguageList = new Dictionary<int, Dictionary<string, string>>();

        [HideInInspector]
        public string ResVer;

        [HideInInspector]
        public string Account;
        [HideInInspector]
        public string PassWord;

        [HideInInspector]
        public string Sessionid;

        [HideInInspector]
        public string SDKResult;

        public EnSDKType SDKType;

        /// <summary>
        /// Counts failed connectivity checks since the last success. CheckNetWork compares it with
        /// m_NetCheckMaxTime.
        /// </summary>
        private int m_NetCheckTime;

        //联网检测时的最高重试数
        private int m_NetCheckMaxTime = 3;

        /// <summary>
        /// 获取唯一的Main类实例
        /// </summary>
        public static Main Instance { get; private set; }

        /// <summary>
        /// 获取GUI摄像机
        /// </summary>
        public static Camera m_GuiCamera { get; private set; }

        /// <summary>
        /// 获取Lua游戏实例数据
        /// </summary>
        public LuaGame m_LuaGame { get; private set; }

        /// <summary>
        /// 获取对象池管理器
        /// </summary>
        public ObjectPoolManager m_ObjectPoolManager { get; private set; }

        /// <summary>
        /// 获取游戏管理器
        /// </summary>
        public GameManager m_GameManager { get; private set; }

        /// <summary>
        /// 获取日志管理器
        /// </summary>
        public GameLogger m_LoggerManager { get; private set; }

        /// <summary>
        /// 获取Lua管理器
        /// </summary>
        public LuaManager m_LuaManager { get; private set; }

        /// <summary>
        /// 获取网络管理器
        /// </summary>
        public NetworkManager m_NetworkManager { get; private set; }

        /// <summary>
        /// 获取通信桥接管理器
        /// </summary>
        public PlatformBridgeManager m_PlatformBridgeManager { get; private set; }

        /// <summary>
        /// 获取资源管理器
        /// </summary>
        public ResourceManager m_ResourceManager { get; private set; }

        /// <summary>
        /// 获取音频管理器
        /// </summary>
        public SoundManager m_SoundManager { get; private set; }

        /// <summary>
        /// 获取线程管理器
        /// </summary>
        public ThreadManager m_ThreadManager { get; private set; }

        /// <summary>
        /// 获取手指管理
        /// </summary>
        public FingerManager m_FingerManager { get; private set; }

        /// <summary>
        /// 获取分享管理
        /// </summary>
        public ShareManager m_ShareManager { get; private set; }

        void Awake()
        {
            // Runs before the duplicate check, so it also runs for a Main that is about to be
            // destroyed.
            AppConst_My.SetMyAppConst();

            // A second Main, for example one in a scene loaded later, destroys its own GameObject
            // and leaves the first one in place.
            if (Instance != null)
            {
                //保证只有一个主实例
                GameObject.Destroy(gameObject);
                return;
            }
            transform.localRotation = Quaternion.identity;
            Instance = this;

            //允许游戏框架后台运行
            Application.runInBackground = true;
            // Called after Instance is assigned, so the kept instance persists across scene loads.
            DontDestroyOnLoad(gameObject);

            #region 多语言设置
            // XM only seeds the default language string. A stored "Language" setting replaces it on
            // the next line.
            AppConst.Language = (int)LanguageType.XM;
            string defaultLang = LanguageSetting.GetLanguageTypeStr((LanguageType)AppConst.Language);
            AppConst.Language = (int)LanguageSetting.GetLanguageTypeByStr(Util.LoadStrInLocal("Language", defaultLang));
            //解析多语言文件
            ParseMultiLanguageList();
            #endregion
        }

        /// <summary>
        /// Only reports a missing child named "EventSystem"; it does not create one.
        /// </summary>
        void Start()
        {
            Transform eventSystemTra = transform.Find("EventSystem");
            if (eventSystemTra == null)
            {
                Debug.LogError("EventSystem is null");
            }
        }

        /// <summary>
        /// Runs once the language table is filled: inside Awake when the file already exists,
        /// otherwise at the end of CopyLanguageTxt on a later frame. The order matters: the logger
        /// and platform bridge are initialised before the launch message goes to the SDK, and
        /// GameManager is added only after all other managers. FingerManager goes on the child
        /// named "FingerManager", so GetComponents on this object does not find it. A missing
        /// "GuiCamera" or "FingerManager" child makes Find return null and throws here.
        /// </summary>
        void AddGameManagers()
        {
            Screen.orientation = ScreenOrientation.Portrait;
            Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
            Application.targetFrameRate = AppConst.GameFrameRate;

            #region 添加资源管理器

            //延时回调控制器
            m_GuiCamera = transform.Find("GuiCamera").GetComponent<Camera>();
            gameObject.AddComponent<WaitingTimeToCallbak>();

            //对象管理器
            m_ObjectPoolManager = gameObject.AddComponent<ObjectPoolManager>();

            //日志管理器
            m_LoggerManager = gameObject.AddComponent<GameLogger>();
            m_LoggerManager.InitLog();

            //平台通信管理器
            m_PlatformBridgeManager = gameObject.AddComponent<PlatformBridgeManager>();
            m_PlatformBridgeManager.InitPlatform();


            //启动时发送一个采集数据
            SDKUtil.SendMsg2SDK(enSDKOperateType.enOperateType_Launch);

            //lua管理器
            m_LuaManager = gameObject.AddComponent<LuaManager>();

            //网络管理控制
            m_NetworkManager = gameObject.AddComponent<NetworkManager>();

            //资源管理控制
            m_ResourceManager = gameObject.AddComponent<ResourceManager>();

            //声音管理控制
            m_SoundManager = gameObject.AddComponent<SoundManager>();

            //线程管理控制
            m_ThreadManager = gameObject.AddComponent<ThreadManager>();

            //手势管理器
            m_FingerManager = transform.Find("FingerManager").gameObject.AddComponent<FingerManager>();

            //分享管理器
            m_ShareManager = gameObject.AddComponent<ShareManager>();
            #endregion

            //游戏管理器
            m_GameManager = gameObject.AddComponent<GameManager>();

            m_GameManager.CheckExtractResource();
            //可能会在资源释放时重新设置方向，所以这里重新设置下
            Screen.orientation = ScreenOrientation.Portrait;

            if (AppConst.IsShowLogger)
            {
                gameObject.AddComponent<ShowFPS>();
            }
            // CheckEnvironment currently has an empty body.
            CheckEnvironment();
        }

        /// <summary>
        /// 检查运行环境
        /// </summary>
        void CheckEnvironment()
        {
        }

        void Update()
        {
            // Escape is also the key Unity reports for the Android back button.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (m_LuaGame != null && m_LuaGame.OnPressBack != null)
                {
                    m_LuaGame.OnPressBack.Call();
                }
            }
        }

        #region 成员函数DOStandard

        public void AddManagerToList(Manager manager)
        {
        }

        /// <summary>
        /// 检测联网是否管用
        /// </summary>
        public void CheckNetWork(Callback callback)
        {
            // With m_NetCheckMaxTime at 3, failures 1 to 3 in a row show texts 47/48 and retry on
            // confirm. From the 4th failure (count 4 > 3), texts 49/31 are shown and confirming quits.
            if (!Util.NetAvailable)
            {
                m_NetCheckTime++;

                string tt = Instance.GetLanguageString(47);// "网络异常";
                string ss = Instance.GetLanguageString(48);// "请确认您的设备已连接网络!";
                if (m_NetCheckTime > m_NetCheckMaxTime)
                {
                    tt = Instance.GetLanguageString(49);
                    ss = Instance.GetLanguageString(31);
                }

                // Text 50 is the tooltip's first argument. A retry happens only when the user
                // confirms, and the failure count is shared by every caller until a check
                // succeeds.
                UpdateView.Instance.ShowTooltip(Instance.GetLanguageString(50), tt, ss,
                    delegate ()
                    {
                        if (m_NetCheckTime > m_NetCheckMaxTime)
                        {
                            Util.QuitGame();
                        }
                        else
                        {
                            CheckNetWork(callback);
                        }
                    });
            }
            else
            {
                // Success resets the failure count, so the next failure starts again from the
                // retry texts.
                m_NetCheckTime = 0;
                UpdateView.Instance.HideTooltip();
                callback();
            }
        }

        /// <summary>
        /// 弹出文本框并退出应用程序
        /// </summary>
        public void MessageBoxToQuitApplication(string content)
        {
            // Confirming the box is the only path shown here, and it always quits.
            UpdateView.Instance.ShowTooltip(Instance.GetLanguageString(25)/*"提示文字"*/, content, Instance.GetLanguageString(7)/*"确定"*/,
                delegate ()
                {
                    Util.QuitGame();
                }
            );
        }




        /// <summary>
        /// 在引擎产生Main.cs时的初始化
        /// </summary>
        public void OnLaunchInitialize()
        {
            // Only managers on this GameObject are found, so FingerManager on its child needs the
            // separate call below.
            Manager[] managers = gameObject.GetComponents<Manager>();
            foreach (Manager manager in managers)
            {
                manager.LaunchInitialize();
            }
            //启动Finger
            if (m_FingerManager != null)
            {
                m_FingerManager.LaunchInitialize();
            }
        }


        /// <summary>
        /// lua初始化完毕回调
        /// </summary>
        public void GameInitOK(LuaTable table)
        {
            // Replaces any earlier LuaGame as a whole; until this line runs, every forwarding
            // handler sees m_LuaGame as null and does nothing.
            m_LuaGame = new LuaGame();
            m_LuaGame.GameTable = table;
            m_LuaGame.OnDragEnd = table.GetLuaFunction("OnDragEnd");
            m_LuaGame.OnTriggerEnter = table.GetLuaFunction("OnTriggerEnter");
            m_LuaGame.OnDragStart = table.GetLuaFunction("OnDragStart");
            m_LuaGame.OnDragUpdate = table.GetLuaFunction("OnDragUpdate");
            m_LuaGame.OnFingerDown = table.GetLuaFunction("OnFingerDown");
            m_LuaGame.OnFingerUp = table.GetLuaFunction("OnFingerUp");
            m_LuaGame.OnPinchStart = table.GetLuaFunction("OnPinchStart");
            m_LuaGame.OnPinchUpdate = table.GetLuaFunction("OnPinchUpdate");
            m_LuaGame.OnPinchEnd = table.GetLuaFunction("OnPinchEnd");
            m_LuaGame.OnPointClick = table.GetLuaFunction("OnPointClick");
            m_LuaGame.OnPressBack = table.GetLuaFunction("OnPressBack");
            m_LuaGame.OnPressEnd = table.GetLuaFunction("OnPressEnd");
            m_LuaGame.OnApplicationPause = table.GetLuaFunction("OnApplicationPause");
            m_LuaGame.OnLuaFileChange = table.GetLuaFunction("OnLuaFileChange");
            m_LuaGame.SetStringByCH = table.GetLuaFunction("SetStringByCH");
            m_LuaGame.SetStringByCX = table.GetLuaFunction("SetStringByCX");
            m_LuaGame.OnHandleLog = table.GetLuaFunction("OnHandleLog");
            // The managers run their Lua setup only after every function field above is set, so
            // they can rely on m_LuaGame being complete.
            Manager[] managers = gameObject.GetComponents<Manager>();
            foreach (Manager manager in managers)
            {
                manager.LuaInitialize();
            }
            //启动Finger
            if (m_FingerManager != null)
            {
                // This is also where FingerManager attaches its recognizers, so gestures reach Lua
                // only after this point.
                m_FingerManager.LuaInitialize();
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the LuaManager component. The new one gets LaunchInitialize here; its
        /// LuaInitialize runs only when GameInitOK next loops over the managers.
        /// </summary>
        public void RedoLuaFile()
        {
            if (m_LuaManager != null)
            {
                // Unity's Destroy is deferred to the end of the frame, so the old and new
                // LuaManager both exist for the rest of this frame.
                GameObject.Destroy(m_LuaManager);
                m_LuaManager = null;
            }

            //lua管理器
            m_LuaManager = gameObject.AddComponent<LuaManager>();
            m_LuaManager.LaunchInitialize();
        }

        /// <summary>
        /// Unity message; the paused flag is passed to Lua unchanged.
        /// </summary>
        void OnApplicationPause(bool paused)
        {
            if (m_LuaGame != null && m_LuaGame.OnApplicationPause != null)
            {
                m_LuaGame.OnApplicationPause.Call(paused);
            }
        }
        /// <summary>
        /// Reads the language file from the data path when it exists, otherwise parses the copy in
        /// the app content through CopyLanguageTxt. Either way, AddGameManagers runs only after the
        /// table is filled.
        /// </summary>
        void ParseMultiLanguageList()
        {
            string configFile = Util.DataPath + AppConst.LanguageTxt;
            if (FileTool.isExistFile(configFile) == false)
            {
                StartCoroutine(CopyLanguageTxt());
            }
            else
            {
                string[] lines = System.IO.File.ReadAllLines(configFile);
                bool isFirstLine = true;
                System.Array langTypes = Enum.GetValues(typeof(LanguageType));
                foreach (string line in lines)
                {
                    // The first line is a header and is never parsed.
                    if (isFirstLine)
                    {
                        isFirstLine = false;
                        continue;
                    }
                    // Like CopyLanguageTxt, this loop skips blank lines.
                    string sLine = line.Trim();
                    if (String.IsNullOrEmpty(sLine))
                    {
                        continue;
                    }
                    // Trim has already removed leading and trailing tabs, so a row needs its id in
                    // the first column and a nonempty last language column to keep the column
                    // count.
                    string[] subStr = sLine.Split(new string[] { "\t" }, StringSplitOptions.None);
                    Dictionary<string, string> langDic = new Dictionary<string, string>();
                    // Column i + 1 holds the text for the i-th LanguageType value, because column
                    // 0 holds the id. A row with fewer columns throws IndexOutOfRangeException.
                    for (int i = 0; i < langTypes.Length; i++)
                    {
                        //注意languageType[0]值为“CH" 所以加1
                        langDic.Add(langTypes.GetValue(i).ToString(), subStr[i + 1]);
                    }
                    // A duplicate id throws in Dictionary.Add, and an id that is not a number
                    // throws in Convert.ToInt32.
                    m_MultiLanguageList.Add(Convert.ToInt32(subStr[0]), langDic);
                }
                AddGameManagers();
            }
        }

        /// <summary>
        /// 获取多语言内容
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetLanguageString(int id)
        {
            return GetString(id);
        }

        /// <summary>
        /// Loads the bundled language file through WWW, which can read from inside an Android APK,
        /// and parses it with the same rules as ParseMultiLanguageList before calling
        /// AddGameManagers.
        /// </summary>
        System.Collections.IEnumerator CopyLanguageTxt()
        {
            //www方式加载安卓APK包里面资源路径它会自动识别
            WWW www = new WWW(Util.AppContentPath() + AppConst.LanguageTxt);
            // Polls once per frame until the download is done, so AddGameManagers is delayed by at
            // least one frame.
            while (!www.isDone)
            {
                yield return new WaitForEndOfFrame();
            }

            string txt = System.Text.Encoding.UTF8.GetString(www.bytes);
            www.Dispose();
            // Split only on '\n'; a trailing '\r' on a line is removed by the Trim below.
            string[] lines = txt.Split(new char[] { '\n' });
            System.Array langTypes = Enum.GetValues(typeof(LanguageType));
            // Starting at index 1 skips the header line.
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                if (String.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                string sLine = line.Trim();
                string[] subStr = sLine.Split(new string[] { "\t" }, StringSplitOptions.None);
                Dictionary<string, string> langDic = new Dictionary<string, string>();
                for (int k = 0; k < langTypes.Length; k++)
                {
                    Debug.Log("langTypes   " + langTypes.GetValue(k) + "  subStr[k + 1] " + subStr[k + 1]);
                    langDic.Add(langTypes.GetValue(k).ToString(), subStr[k + 1]);
                }
                // Same column layout and the same failure cases as the parse in
                // ParseMultiLanguageList.
                m_MultiLanguageList.Add(Convert.ToInt32(subStr[0]), langDic);
            }
            AddGameManagers();
        }

        /// <summary>
        /// Returns an empty string for an unknown id, including every id requested before the table
        /// has loaded.
        /// </summary>
        public string GetString(int id)
        {
            if (!m_MultiLanguageList.ContainsKey(id))
            {
                return string.Empty;
            }
            Dictionary<string, string> langDic = m_MultiLanguageList[id];

            // Parsing adds every LanguageType name to each row, so this lookup can only miss when
            // AppConst.Language is not a defined LanguageType value; then ToString yields digits
            // that no row has as a key.
            string curLang = ((LanguageType)AppConst.Language).ToString();
            if (langDic.ContainsKey(curLang))
            {
                return langDic[curLang];
            }
            else
            {
                // Falls back to the CH text for this id.
                return langDic[LanguageType.CH.ToString()];
            }
        }
    }
}
