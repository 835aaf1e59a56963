using System.IO;
using LuaInterface;
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// 持有Lua虚拟机：启动时绑定C#类型、运行Main.lua的Main()，销毁时关闭虚拟机
    /// </summary>
    public class LuaManager : Manager
    {
        private LuaState m_LuaState;

        public override void LaunchInitialize()
        {
            CloseLuaState();
            m_LuaState = new LuaState();
            m_LuaState.Start();
            LuaBinder.Bind(m_LuaState);
            DelegateFactory.Init();
            m_LuaState.AddSearchPath(Util.DataPath + "lua/");
            // 拷贝分支的Lua包：散文件（热更新写入的）找不到的脚本再从包里读
            string bundlePath = Util.DataPath + "lua/lua.unity3d";
            if (AppConst.LuaBundleMode && File.Exists(bundlePath))
            {
                LuaFileUtils.Instance.beZip = true;
                LuaFileUtils.Instance.AddSearchBundle("lua/lua.unity3d", AssetBundle.LoadFromFile(bundlePath));
            }
            m_LuaState.DoFile("Main.lua");
            CallFunction("Main");
        }

        /// <summary>
        /// 调用Lua函数（可带点号，如 "Game.OnInitOK"），返回它的返回值；函数不存在时返回null
        /// </summary>
        public object[] CallFunction(string funcName, params object[] args)
        {
            if (m_LuaState == null)
            {
                return null;
            }
            LuaFunction func = m_LuaState.GetFunction(funcName);
            if (func == null)
            {
                return null;
            }
            object[] result = func.Call(args);
            func.Dispose();
            return result;
        }

        void CloseLuaState()
        {
            if (m_LuaState != null)
            {
                m_LuaState.Dispose();
                m_LuaState = null;
            }
        }

        void OnDestroy()
        {
            CloseLuaState();
        }
    }
}
