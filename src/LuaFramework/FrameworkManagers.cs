using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// 一种类型的对象池：Get 取出（池空时新建），Release 放回
    /// </summary>
    public class ObjectPool<T> where T : class, new()
    {
        private Stack<T> m_Stack = new Stack<T>();
        private Action<T> m_OnGet;
        private Action<T> m_OnRelease;
        private bool m_CollectionCheck;

        public ObjectPool(Action<T> onGet, Action<T> onRelease, bool collectionCheck)
        {
            m_OnGet = onGet;
            m_OnRelease = onRelease;
            m_CollectionCheck = collectionCheck;
        }

        public T Get()
        {
            T element = m_Stack.Count == 0 ? new T() : m_Stack.Pop();
            if (m_OnGet != null)
            {
                m_OnGet(element);
            }
            return element;
        }

        /// <summary>
        /// collectionCheck 时，已在池中的对象再次放回会被拒绝并记错误
        /// </summary>
        public void Release(T element)
        {
            if (element == null)
            {
                return;
            }
            if (m_CollectionCheck && m_Stack.Contains(element))
            {
                Debug.LogError("ObjectPool<" + typeof(T).Name + ">: element already released");
                return;
            }
            if (m_OnRelease != null)
            {
                m_OnRelease(element);
            }
            m_Stack.Push(element);
        }
    }

    public class ObjectPoolManager : Manager
    {
        private Dictionary<Type, object> m_Pools = new Dictionary<Type, object>();

        public override void LaunchInitialize()
        {
        }

        /// <summary>
        /// 同一类型再次创建时替换原来的池
        /// </summary>
        public ObjectPool<T> CreatePool<T>(Action<T> onGet, Action<T> onRelease, bool collectionCheck) where T : class, new()
        {
            ObjectPool<T> pool = new ObjectPool<T>(onGet, onRelease, collectionCheck);
            m_Pools[typeof(T)] = pool;
            return pool;
        }

        public ObjectPool<T> GetPool<T>() where T : class, new()
        {
            object pool;
            return m_Pools.TryGetValue(typeof(T), out pool) ? (ObjectPool<T>)pool : null;
        }

        /// <summary>
        /// 还没有 T 的池时返回 null
        /// </summary>
        public T Get<T>() where T : class, new()
        {
            ObjectPool<T> pool = GetPool<T>();
            return pool == null ? null : pool.Get();
        }

        public void Release<T>(T obj) where T : class, new()
        {
            ObjectPool<T> pool = GetPool<T>();
            if (pool != null)
            {
                pool.Release(obj);
            }
        }
    }

    /// <summary>
    /// 资源都是散文件（只有Lua包是 AssetBundle，由 LuaManager 读），没有清单要加载，初始化立即完成
    /// </summary>
    public class ResourceManager : Manager
    {
        public override void LaunchInitialize()
        {
        }

        public void Initialize(string manifestName, Action initOK)
        {
            if (initOK != null)
            {
                initOK();
            }
        }
    }

    public class NetworkManager : Manager
    {
        public override void LaunchInitialize()
        {
        }
    }

    public class SoundManager : Manager
    {
        public override void LaunchInitialize()
        {
        }
    }

    public class ShareManager : Manager
    {
        public override void LaunchInitialize()
        {
        }
    }

    /// <summary>
    /// 与原生平台（Android/iOS）的通信。这里没有原生平台：SDK 消息只记日志，重启即退出。
    /// </summary>
    public class PlatformBridgeManager : Manager
    {
        public override void LaunchInitialize()
        {
        }

        public void InitPlatform()
        {
        }

        public void SendMsg2SDK(enSDKOperateType type)
        {
            Debug.Log("PlatformBridge: no native SDK, operation " + type);
        }

        /// <summary>
        /// seconds 秒（真实时间）后重启游戏；没有原生平台时退出
        /// </summary>
        public void DoGameRestart(int seconds)
        {
            StartCoroutine(QuitAfter(seconds));
        }

        IEnumerator QuitAfter(int seconds)
        {
            Debug.Log("PlatformBridge: no native platform to restart the game, quitting in " + seconds + "s");
            yield return new WaitForSecondsRealtime(seconds);
            Util.QuitGame();
        }
    }

    /// <summary>
    /// 每真实秒统计一次帧数，在屏幕上显示 "FPS: n"
    /// </summary>
    public class ShowFPS : MonoBehaviour
    {
        private float m_StartTime;
        private int m_Frames;
        private int m_Fps;
        private GUIStyle m_Style = new GUIStyle();
        private Rect m_Rect = new Rect(70, 2, 120, 40);

        void Start()
        {
            m_StartTime = Time.realtimeSinceStartup;
            m_Style.fontSize = 16;
            m_Style.normal.textColor = new Color(0, 1, 0, 1);
        }

        void Update()
        {
            m_Frames++;
            float now = Time.realtimeSinceStartup;
            if (now - m_StartTime >= 1)
            {
                m_Fps = (int)Math.Round(m_Frames / (now - m_StartTime));
                m_Frames = 0;
                m_StartTime = now;
            }
        }

        void OnGUI()
        {
            GUI.Label(m_Rect, "FPS: " + m_Fps, m_Style);
        }
    }

    /// <summary>
    /// WebClient，每个请求 30 秒超时
    /// </summary>
    public class WebDownload : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = 30000;
            }
            return request;
        }
    }
}
