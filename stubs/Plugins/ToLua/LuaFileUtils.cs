// Stand-in for ToLua's LuaFileUtils: the bundles the Lua state also reads scripts from, after its search paths.
using System.Collections.Generic;
using UnityEngine;

namespace LuaInterface
{
    public class LuaFileUtils
    {
        static LuaFileUtils s_instance;

        public static LuaFileUtils Instance
        {
            get { return s_instance ?? (s_instance = new LuaFileUtils()); }
        }

        // 为true时，搜索路径下找不到的脚本再到AddSearchBundle加入的包里找
        public bool beZip = false;
        readonly Dictionary<string, AssetBundle> zipMap = new Dictionary<string, AssetBundle>();

        public void AddSearchBundle(string name, AssetBundle bundle)
        {
            zipMap[name] = bundle;
        }

        // 包里名为fileName（lua/下的路径，如"Main.lua"）的脚本，找不到时为null
        internal byte[] ReadZipFile(string fileName)
        {
            if (!beZip) return null;
            foreach (AssetBundle bundle in zipMap.Values)
            {
                TextAsset asset = bundle == null ? null : bundle.LoadAsset<TextAsset>(fileName);
                if (asset != null) return asset.bytes;
            }
            return null;
        }

        // LuaState关闭时卸载所有包
        internal static void Close()
        {
            if (s_instance == null) return;
            foreach (AssetBundle bundle in s_instance.zipMap.Values)
            {
                if (bundle != null) bundle.Unload(true);
            }
            s_instance = null;
        }
    }
}
