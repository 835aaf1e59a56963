/*
 * Schedules Lua callbacks after real-time delays, with Awake publishing this object as Instance.
 * Each AddTimerEvent overload takes a pooled TimerData, fills it, files it in mEventDict under a
 * new id and starts a coroutine for that id. The coroutine waits, then calls the Lua function only
 * if the id is still registered, so removing an entry is how a timer is cancelled. After a call,
 * the loop flag and remaining call count decide whether the entry goes back to the pool or runs
 * again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LuaInterface;

public class WaitingTimeToCallbak : MonoBehaviour
{
    private int callBackId = 1000;

    public static WaitingTimeToCallbak Instance { get; private set; }

    private int GetCallbackId
    {
        get
        {
            // The id is incremented before it is returned, so the first id is 1001. Reaching
            // Int32.MaxValue wraps back to 1000, and an id still registered then makes
            // Dictionary.Add throw.
            callBackId++;
            if (callBackId >= Int32.MaxValue)
            {
                callBackId = 1000;
            }
            return callBackId;
        }
    }

    private Dictionary<int, TimerData> mEventDict = new Dictionary<int, TimerData>();

    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        LuaFramework.LuaHelper.GetObjectPoolManager().CreatePool<TimerData>(null, null, true);
    }

    /// <summary>
    /// Only this overload sets m_LuaData; the others leave it as the pooled TimerData has it.
    /// </summary>
    public int AddTimerEvent(float time, LuaTable luaObj, LuaFunction luafunc, LuaTable data)
    {
        TimerData _event = LuaFramework.LuaHelper.GetObjectPoolManager().Get<TimerData>();
        _event.m_LuaTable = luaObj;
        _event.m_LuaData = data;
        _event.m_WaitTime = time;
        _event.m_LuaFunc = luafunc;
        int callBackId = this.GetCallbackId;
        _event.m_EventId = callBackId;
        mEventDict.Add(callBackId, _event);
        StartCoroutine(TimeCoroutine(callBackId));
        return callBackId;
    }

    public int AddTimerEvent(float time, LuaTable luaObj, LuaFunction luafunc)
    {
        TimerData _event = LuaFramework.LuaHelper.GetObjectPoolManager().Get<TimerData>();
        _event.m_LuaTable = luaObj;
        _event.m_WaitTime = time;
        _event.m_LuaFunc = luafunc;
        int callBackId = this.GetCallbackId;
        _event.m_EventId = callBackId;
        mEventDict.Add(callBackId, _event);
        StartCoroutine(TimeCoroutine(callBackId));
        return callBackId;
    }

    /// <summary>
    /// callTimes sets how many calls are made, each after a fresh wait of time seconds: 3 gives
    /// three calls, while 0 or less still gives one, because the count is checked only after a
    /// call.
    /// </summary>
    public int AddTimerEvent(float time, LuaTable luaObj, LuaFunction luafunc, int callTimes)
    {
        TimerData _event = LuaFramework.LuaHelper.GetObjectPoolManager().Get<TimerData>();
        _event.m_LuaTable = luaObj;
        _event.m_WaitTime = time;
        _event.m_LuaFunc = luafunc;
        _event.m_CallTimes = callTimes;
        int callBackId = this.GetCallbackId;
        mEventDict.Add(callBackId, _event);
        _event.m_EventId = callBackId;
        StartCoroutine(TimeCoroutine(callBackId));
        return callBackId;
    }

    /// <summary>
    /// With isLoop true the callback repeats every time seconds until the entry is removed.
    /// </summary>
    public int AddTimerEvent(float time, LuaTable luaObj, LuaFunction luafunc, bool isLoop)
    {
        TimerData _event = LuaFramework.LuaHelper.GetObjectPoolManager().Get<TimerData>();
        _event.m_LuaTable = luaObj;
        _event.m_WaitTime = time;
        _event.m_LuaFunc = luafunc;
        _event.m_Loop = isLoop;
        int callBackId = this.GetCallbackId;
        mEventDict.Add(callBackId, _event);
        _event.m_EventId = callBackId;
        StartCoroutine(TimeCoroutine(callBackId));
        return callBackId;
    }

    public void RemoveTimerEvent(LuaTable luaObj)
    {
        if (luaObj == null)
        {
            return;
        }
        // Keys are collected first because removing from a Dictionary while enumerating it throws;
        // removal only drops entries, and each pending coroutine then ends after its wait without
        // calling.
        List<int> removeId = new List<int>();
        foreach(var item in mEventDict)
        {
            if(item.Value.m_LuaTable == luaObj)
            {
                removeId.Add(item.Key);
            }
        }
        foreach(var item in removeId)
        {
            mEventDict.Remove(item);
        }
    }

    public void RemoveTimerEvent(LuaTable table, LuaFunction func)
    {
        List<int> removeId = new List<int>();
        foreach (var item in mEventDict)
        {
            if (item.Value.m_LuaTable == table && item.Value.m_LuaFunc == func)
            {
                removeId.Add(item.Key);
                // Stops at the first entry matching both table and function, so only one timer is
                // removed even when several match.
                break;
            }
        }
        foreach (var item in removeId)
        {
            mEventDict.Remove(item);
        }
    }

    public void RemoveTimerEvent(int eventId)
    {
        if (mEventDict.ContainsKey(eventId))
        {
            mEventDict.Remove(eventId);
        }
    }

    public bool IsEventexist(int eventId)
    {
        return mEventDict.ContainsKey(eventId);
    }

    private IEnumerator TimeCoroutine(int eventId)
    {
        if (!mEventDict.ContainsKey(eventId))
        {
            yield break;
        }
        TimerData timerData = mEventDict[eventId];
        // WaitForSecondsRealtime ignores Time.timeScale, so timers keep running when the time
        // scale is zero.
        yield return new WaitForSecondsRealtime(timerData.m_WaitTime);
        // Checked again after the wait, so a timer removed meanwhile is never called.
        if (!mEventDict.ContainsKey(eventId))
        {
            yield break;
        }
        if (timerData.m_LuaFunc != null)
        {
            // The table goes first, so a Lua method receives it as self, followed by the data
            // table.
            timerData.m_LuaFunc.Call(timerData.m_LuaTable, timerData.m_LuaData);
            timerData.m_CallTimes--;
            // The count drops after every call, so a default count of 1 finishes here: the data is
            // cleared, returned to the pool and unregistered.
            if (!timerData.m_Loop && timerData.m_CallTimes <= 0)
            {
                timerData.Clear();
                LuaFramework.LuaHelper.GetObjectPoolManager().Release<TimerData>(timerData);
                mEventDict.Remove(eventId);
            }
            else if (timerData.m_Loop || timerData.m_CallTimes > 0)
            {
                // A new coroutine with the same id and TimerData waits the full time again and
                // checks registration again before the next call.
                StartCoroutine(TimeCoroutine(timerData.m_EventId));
            }
        }
        yield return 0;
    }

    public class TimerData : IDisposable
    {
        public bool m_Loop = false;
        public int m_EventId;
        public int m_CallTimes = 1;
        public float m_WaitTime;
        public LuaTable m_LuaTable;
        public LuaFunction m_LuaFunc;
        public LuaTable m_LuaData;
        public bool m_NeedRemove = false;

        private bool IsAlive = true;
        public TimerData()
        {

        }
        ~TimerData()
        {
            IsAlive = false;
            Dispose();
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Resets every public field to its initial value, so a pooled object behaves like a new
        /// one.
        /// </summary>
        public void Clear()
        {
            m_Loop = false;
            m_LuaTable = null;
            m_LuaFunc = null;
            m_LuaData = null;
            m_WaitTime = 0;
            m_CallTimes = 1;
            m_EventId = 0;
            m_NeedRemove = false;
        }
    }
}
