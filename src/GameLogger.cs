/*
 * Captures every Unity log message through Application.logMessageReceived, keeps its text for an
 * on-screen list drawn in OnGUI, and queues pooled WriteLogData records that a coroutine appends
 * once per second to one text file per LogType. InitLog must run first: it prepares the files,
 * creates the WriteLogData pool that the handler draws from and starts the coroutine. The queues
 * and the set of seen messages are static, so every instance shares them. The first occurrence of
 * an error or exception is also forwarded to Lua, and writes to the files are rate-limited.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LuaFramework;
using System;
//日志库
public class GameLogger : MonoBehaviour
{
    //日志队列
    public static System.Collections.Generic.Queue<WriteLogData> m_LogQueue = new Queue<WriteLogData>();
    //所有日志队列
    public static System.Collections.Generic.Queue<WriteLogData> m_AllLogQueue = new Queue<WriteLogData>();
    //已打印日志
    static HashSet<string> mHaveLog = new HashSet<string>();
   
    
    //关注log类型
    private static List<LogType> enableLogs = new List<LogType> { LogType.Warning, LogType.Error, LogType.Exception, LogType.Assert, LogType.Log };
    private Rect backButtonRect = new Rect(5, 2, 60, 40);
    private Rect kejinButtonRect = new Rect(680, 2, 60, 40);
    private Rect backGroundRect = new Rect(5, 2, 500, 500);
    private static bool isShow = false;
    public static List<string> LogList = new List<string>();
    
    
    public string btnString
    {
        get
        {
            return isShow ? "Close" : "Show";
        }
        
    }
        
    public void InitLog()
    {
        string dataPath = Application.dataPath;
            for (int i = 0; i < enableLogs.Count; i++)
            {
                LogType item = enableLogs[i];
                if (!Directory.Exists(AppConst.logPath))
                {
                    Directory.CreateDirectory(AppConst.logPath);
                }
                string fullPath = Path.Combine(AppConst.logPath, item.ToString()+".txt");
                // A file larger than 500 * 1024 = 512000 bytes is deleted and then recreated empty
                // below, so each file starts over instead of growing without limit.
                if (File.Exists(fullPath) && FileTool.getFileSize(fullPath) > 500 * 1024)
                {
                    FileTool.deleteFile(fullPath);
                }
                if (!File.Exists(fullPath))
                {
                    try
                    {
                       File.Create(fullPath).Dispose();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("e: " + ex);
                    }
                }
            }
            // The pool is created before the coroutine starts. HandleLog takes records from this
            // pool, and the coroutine returns them to it.
            LuaHelper.GetObjectPoolManager().CreatePool<WriteLogData>(null, null, true);
            this.StartCoroutine(WriteLogToFiles());
    }
    
    /// <summary>
    /// Returns a snapshot of the retained records. Trimming happens only once a second, so between
    /// ticks the snapshot can hold more than 200 records.
    /// </summary>
    public WriteLogData[] GetAllLogList()
    {
       return m_AllLogQueue.ToArray();
    }

    void Start()
    {

    }
    void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }
   
    void OnGUI()
    {
        if(!AppConst.IsShowLogger)
            return;
        if (GUI.Button(backButtonRect, btnString))
        {
            isShow = !isShow;
        }
        
       
        if (isShow)
        {
            int startSize = LogList.Count;
            GUIStyle labelStyle=new GUIStyle();
            labelStyle.normal.textColor=new Color(0,255,0,255);
            labelStyle.fontSize = 16;
            // Walks from the newest entry down and draws entry i at y = 300 * (Count - i - 1).
            // With 3 entries, index 2 is drawn at 0, index 1 at 300 and index 0 at 600. Counting
            // down also stops RemoveAt(i) from shifting entries that are still to be drawn.
            for (int i = startSize - 1; i >= 0; i--)
            {
                GUI.Label(new Rect(5, 300 * (startSize - i - 1), 800, 295),i+":"+ LogList[i],labelStyle);
                // An unlabeled button covers the same rect as the label, so clicking an entry
                // removes it.
                if (GUI.Button(new Rect(5, (startSize - i-1) * 300 , 800, 295), string.Empty))
                {
                    LogList.RemoveAt(i);
                }
            }
        }        
    }

    private IEnumerator WriteLogToFiles()
    {
        int WriteNumMin = 0;
        while (true)
        {
            yield return new WaitForSeconds(1);

            int ignoreNum = 0;
            var mPool = LuaHelper.GetObjectPoolManager().GetPool<WriteLogData>();
            while (m_LogQueue.Count > 0)
            {
                WriteLogData mLogData = m_LogQueue.Dequeue();
                if (mLogData.firstLog)
                {
                    if (mLogData.logType == (int) LogType.Exception || mLogData.logType == (int) LogType.Error)
                        Util.CallMethod("ErrLogPart", "OnHandleLog", mLogData.msg, mLogData.stackTrace,
                            mLogData.logType);
                }

                // Write budget: no more than 180 writes are allowed until the counter drops, and
                // it drops by 3 after each tick. A burst of 200 entries writes 180, skips 20 and
                // leaves the counter at 177, so the next tick allows only 3 more writes.
                if (WriteNumMin < 180)
                {
                    WriteNumMin++;
                    AppendToLogFile(mLogData.logType, mLogData.time + " " + mLogData.msg + "\n" + mLogData.stackTrace);
                }
                else
                    ignoreNum++;
            }

            // This runs after m_LogQueue has been drained in the same tick, so a record is always
            // written before it can be cleared and released. It keeps the 200 newest records for
            // GetAllLogList.
            while (m_AllLogQueue.Count > 200)
            {
                WriteLogData mLogData = m_AllLogQueue.Dequeue();
                mLogData.Clear();
                mPool.Release(mLogData);
            }

            // 超出预算跳过的条数记在 Log 文件里
            if (ignoreNum > 0)
            {
                AppendToLogFile((int)LogType.Log, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ignoreNum + " log entries skipped");
            }


            if (WriteNumMin > 0)
                WriteNumMin -= 3;
        }
    }
    /// <summary>
    /// A pooled record. Clear resets it before it goes back to the pool.
    /// </summary>
    public class WriteLogData
    {
        public int logType;
        public string msg;
        public string stackTrace;
        public string time;
        public bool firstLog;

        public void Clear()
        {
            time = msg = stackTrace = null;
            firstLog = false;
        }
    }

    static void HandleLog(string logString, string stackTrace, LogType logType) {
        InstLogText(logString + stackTrace);
        // enableLogs lists all five LogType values, so no message is filtered out here, but every
        // message has already been added to LogList.
        if (!enableLogs.Contains(logType)) return;
        // If the pool returns null, the message is left out of the files but stays in LogList.
        WriteLogData logData = LuaHelper.GetObjectPoolManager().Get<WriteLogData>();
        if(logData==null)
            return;
        logData.logType = (int)logType;
        logData.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        logData.msg = logString;
        // HashSet.Add returns false for a text it has already seen, so only the first occurrence
        // of a message keeps its stack trace and firstLog. A repeat keeps whatever the pooled
        // record holds, which is null and false for a fresh or cleared record.
        if (mHaveLog.Add(logString))
        {
            logData.stackTrace = stackTrace;
            logData.firstLog = true;
        }
        // The same record goes into both queues. Only m_AllLogQueue returns records to the pool.
        m_LogQueue.Enqueue(logData);
        m_AllLogQueue.Enqueue(logData);
    }

    // 追加到 InitLog 建的该类型文件；写失败就丢弃（再记日志只会多一条）
    private static void AppendToLogFile(int logType, string text)
    {
        try
        {
            File.AppendAllText(Path.Combine(AppConst.logPath, ((LogType)logType).ToString() + ".txt"), text + "\n");
        }
        catch (Exception)
        {
        }
    }

    private static void InstLogText(string str)
    {
        LogList.Add(str);
    }

    private void ClearPool()
    {
        
    }

}
