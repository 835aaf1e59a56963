using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

/// <summary>
/// 交给 ThreadManager 的任务：Key 选择任务，evParams 是它的参数，callBackFunc 在主线程收到结果
/// </summary>
public class ThreadEvent
{
    public string Key;
    public List<object> evParams = new List<object>();
    public Action<NotiData> callBackFunc;
}

public class NotiData
{
    public string evName;
    public object[] evParam;

    public NotiData(string name, object[] param)
    {
        evName = name;
        evParam = param;
    }
}

namespace LuaFramework
{
    /// <summary>
    /// 在工作线程执行任务，结果排队，在主线程的 Update 里按顺序交给回调。
    /// "UpdateDownload"（url, file, errNum）：把 url 下载到 file，过程中回报
    /// NotiData("UpdateProgress", {file, 已写入字节数 long})，最后一条为实际写入的字节数，
    /// 然后 NotiData("UpdateDownload", {file, AsyncCompletedEventArgs})，错误或取消在其中。
    /// </summary>
    public class ThreadManager : Manager
    {
        private Queue<KeyValuePair<ThreadEvent, NotiData>> m_Results = new Queue<KeyValuePair<ThreadEvent, NotiData>>();
        private volatile bool m_Stopped;

        public override void LaunchInitialize()
        {
        }

        public void AddEvent(ThreadEvent ev)
        {
            if (ev.Key == "UpdateDownload")
            {
                Thread t = new Thread(() => Download(ev));
                t.IsBackground = true;
                t.Start();
            }
        }

        void Download(ThreadEvent ev)
        {
            string url = ev.evParams[0].ToString();
            string file = ev.evParams[1].ToString();
            long written = 0;
            Exception error = null;
            bool cancelled = false;
            try
            {
                using (WebDownload client = new WebDownload())
                using (Stream input = client.OpenRead(url))
                using (FileStream output = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[65536];
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (m_Stopped)
                        {
                            cancelled = true;
                            break;
                        }
                        output.Write(buffer, 0, n);
                        written += n;
                        Post(ev, new NotiData("UpdateProgress", new object[] { file, written }));
                    }
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            Post(ev, new NotiData("UpdateProgress", new object[] { file, written }));
            Post(ev, new NotiData("UpdateDownload", new object[] { file, new AsyncCompletedEventArgs(error, cancelled, null) }));
        }

        void Post(ThreadEvent ev, NotiData data)
        {
            lock (m_Results)
            {
                m_Results.Enqueue(new KeyValuePair<ThreadEvent, NotiData>(ev, data));
            }
        }

        void Update()
        {
            while (true)
            {
                KeyValuePair<ThreadEvent, NotiData> item;
                lock (m_Results)
                {
                    if (m_Results.Count == 0)
                    {
                        return;
                    }
                    item = m_Results.Dequeue();
                }
                if (item.Key.callBackFunc != null)
                {
                    item.Key.callBackFunc(item.Value);
                }
            }
        }

        void OnDestroy()
        {
            m_Stopped = true;
        }
    }
}
