// Stand-in for the Unity engine: the player loop (EngineHost), Time and Input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly object s_lock = new object();
        static readonly List<KeyCode> s_keys = new List<KeyCode>();
        static Touch[] s_touches;
        static Vector2? s_click;

        public static bool QuitRequested { get; internal set; }

        public static void Step() { Step(1f / 30); }

        // 一帧: 日志, Start, FixedUpdate, Update, 协程, 相机, OnGUI, 帧末
        public static void Step(float deltaTime)
        {
            Debug.s_main = Thread.CurrentThread.ManagedThreadId;
            Coroutines.s_tick++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Vector2? click;
            lock (s_lock)
            {
                Input.s_down = new HashSet<KeyCode>(s_keys);
                s_keys.Clear();
                Input.s_touches = s_touches ?? new Touch[0];
                if (s_touches != null && s_touches.Length > 0) Input.mousePosition = s_touches[0].position;
                s_touches = null;
                click = s_click;
                s_click = null;
            }
            if (click != null) Input.mousePosition = click.Value;
            Debug.Flush();
            foreach (Behaviour b in Scene.s_behaviours.ToArray())
            {
                if (!b.m_on || b.m_started) continue;
                b.m_started = true;
                Scene.Call(b, Scene.START);
            }
            // FixedUpdate runs exactly once per step here, whatever deltaTime is, unlike Unity,
            // which runs it zero or more times per frame to keep pace with its fixed timestep.
            Scene.ForEach(Scene.FIXED, true);
            Scene.ForEach(Scene.UPDATE, false);
            Coroutines.Tick(false);
            foreach (Behaviour b in Scene.s_behaviours.ToArray())
            {
                if (!(b is Camera cam) || !cam.m_on) continue;
                RenderTexture src = RenderTexture.GetTemporary(Screen.width, Screen.height), dst = cam.targetTexture;
                foreach (Component c in cam.gameObject.m_comps.ToArray())
                    if (c is Behaviour x && x.m_on && x.m_started) Scene.Call(x, Scene.RENDER, src, dst);
            }
            GUI.s_click = click;
            // OnGUI gets one call per step here, unlike Unity, which calls it several times per
            // frame, once for layout and once for each event, repaint included.
            Scene.ForEach(Scene.GUI, true);
            GUI.s_click = null;
            Coroutines.Tick(true);
            Scene.FlushDestroyed();
            Time.frameCount++;
            Input.s_down.Clear();
            Input.s_touches = new Touch[0];
        }

        public static void PressKey(KeyCode key) { lock (s_lock) s_keys.Add(key); }

        public static void SetTouches(params Touch[] touches) { lock (s_lock) s_touches = touches; }

        public static void ClickGUI(Vector2 point) { lock (s_lock) s_click = point; }

        public static void Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return;
            PointerEventData e = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
            foreach (Component c in go.m_comps.ToArray())
                if (c is IPointerClickHandler h && (!(c is Behaviour b) || b.m_on))
                {
                    try { h.OnPointerClick(e); }
                    catch (Exception x) { Debug.LogException(x); }
                }
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (Behaviour b in Scene.s_behaviours.ToArray())
                if (!b.m_destroyed && b.m_go.activeInHierarchy) Scene.Call(b, Scene.PAUSE, paused);
        }

        // 测试用: 清空场景与全部引擎状态
        public static void Reset()
        {
            Debug.s_main = Thread.CurrentThread.ManagedThreadId;
            for (int n = 0; n < 3 && Scene.s_objects.Count > 0; n++)
                foreach (GameObject g in Scene.s_objects.ToArray())
                    if (!g.m_destroyed && g.transform.m_parent == null) Scene.Destroy(g, true);
            Scene.s_objects.Clear();
            Scene.s_behaviours.Clear();
            Scene.s_doomed.Clear();
            Coroutines.s_all.Clear();
            Coroutines.s_tick = 0;
            Debug.Clear();
            lock (s_lock)
            {
                s_keys.Clear();
                s_touches = null;
                s_click = null;
            }
            Input.s_down.Clear();
            Input.s_touches = new Touch[0];
            Input.mousePosition = Vector3.zero;
            GUI.s_click = null;
            QuitRequested = false;
            EventSystem.current = null;
            Graphics.LastBlitSource = null;
            Graphics.LastBlitDest = null;
            Graphics.LastBlitMaterial = null;
            Graphics.BlitCount = 0;
            RenderTexture.s_pool.Clear();
            Application.s_reach = null;
            Time.time = 0;
            Time.deltaTime = 0;
            Time.frameCount = 0;
        }
    }

    public static class Time
    {
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
        /// <summary>
        /// Advances only by the deltaTime given to EngineHost.Step, unlike Unity, where it follows
        /// elapsed frame time scaled by Time.timeScale.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        internal static Touch[] s_touches = new Touch[0];

        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static int touchCount { get { return s_touches.Length; } }
        public static Touch GetTouch(int index) { return s_touches[index]; }
        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        /// <summary>
        /// Changes only through SetTouches or ClickGUI, unlike Unity, where it follows the real
        /// pointer every frame.
        /// </summary>
        public static Vector3 mousePosition { get; internal set; }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Menu = 319, Mouse0 = 323, Mouse1, Mouse2
    }
}
