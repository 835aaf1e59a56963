/*
 * Gathers the application's global settings in one place. Const members are fixed at compile time
 * and built into every caller. The public static fields can be reassigned at runtime by any code
 * before they are read. The two path properties are rebuilt from Unity's Application paths each
 * time they are read.
 */
using System.IO;
using UnityEngine;

namespace LuaFramework {
    //自己的设置
    public class AppConst_My {
        public static void SetMyAppConst() {
        }
    }

    public class AppConst {
        //调试模式
        public static bool DebugMode = false;
        public static bool LogNetMessage = false;
        public static bool IsShowLogger = false;

        public const string OssWebUrl = "http://log-test.example:6150/app_log";


        //使用framework识别的自动登陆
        public static bool AutoLogin = false;

        //框架分配资源存放根目录
        public static string FrameworkRoot {
            get {
                // Recomputed on every read from Application.dataPath, so it follows the data
                // folder of the running player.
                return Application.dataPath + "/LuaFramework";
            }
        }
        
        public static string logPath {
            // Path.Combine puts the platform's separator between the persistent data path and the
            // log folder name, and this path is writable at runtime.
            get { return Path.Combine(Application.persistentDataPath, "log"); }
        }

        public static bool ShowErrMsgBox = false;
        public static bool TranslateMode = false;

        public static string DomainAddress = "game.example";
        /// <summary>
        /// The {0} and {1} are string.Format slots that callers fill in; IpUrl below has the same
        /// two slots.
        /// </summary>
        public static string WebUrl = "http://res.example/zhengshi_xm/{0}/{1}/";
        public static bool LuaBundleMode = true;

        public static string IpUrl = "http://203.0.113.10/zhengshi_xm/{0}/{1}/";

        public static bool CheckLuaFileChange = true;

        public static bool UpdateMode = true;
        public static int Language = 1;
        public static int SocketPort = 6100;
        public static string SocketAddress = "192.168.1.252";
        public static string GameVersionCode = "1.0.0.2";

        public const float TimerInterval = 0.02f;
        public const int GameFrameRate = 30;   //游戏帧频

        public const string AppName = "zhouyou";
        /// <summary>
        /// Constant concatenation, done at compile time, so the prefix is AppName followed by an
        /// underscore.
        /// </summary>
        public const string AppPrefix = AppName + "_";      //应用程序前缀
        public const string ExtName = ".unity3d";   //unity ui相关ab包后缀

        public const string AssetDir = "StreamingAssets";   //素材目录 
        public const string Res1 = "res.data";
        public const string Res2 = "res2.data";
        public const string VersionFileName = "VersionCode.txt";      //版本文件
        public const string ServerConfigName = "ServerConfig_v1.json";
        public const string FilesName = "files.txt";   //定义文件列表

        //是否开启省电模式
        public static bool PowerSaveMode = false;
        public const string LuaTempDir = "lua/";
        public const string LuaBundleDir = "../Lua";
        public const int MaxZipNum = 1;                     //最多同时解压几个包
        public static int UpdateThreadNum = 5;//最大同时下载几个文件
        public static bool TestNoZip = false;//测试不解zip
        public static bool TestForceUpdate = false;//测试强行下载case
        public static bool TestLog = false;//测试打印日志
        public static string MultiDataDir = "/MultiData";
        public static string MultiAssetsDir = "/MultiAssets";

        public static string DllEncryptKey = "YOUR_DLL_ENCRYPT_KEY";
        public static string XORKey = string.Empty;

        public static string LanguageTxt = "Language.txt";

    }
}
