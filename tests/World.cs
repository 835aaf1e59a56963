/*
 * Gives each test an isolated game world. It resets the engine host and the game's statics,
 * creates fresh app and data folders under a temp directory, packs res1.data with bsdtar from the
 * stub package, starts a Cdn, and points Player.Host at all three. Tests call Start or Boot after
 * construction, then drive frames with Step or StepUntil and read the scene through View. Restart
 * repeats the resets on the same folders and server, so the request counts on Cdn accumulate
 * across restarts. Cdn is an HttpListener on a free loopback port that records every request path
 * and answers 404 while Fail holds a count for that path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine, Main and the managers are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One test's world: a clean engine, fresh data and app-package folders, a local resource server
    /// over a copy of stubs/cdn, and the start scene as the player builds it.
    /// </summary>
    public sealed class World : IDisposable
    {
        /// <summary>
        /// The repository root: two directory levels up from the compile-time path of this source
        /// file.
        /// </summary>
        public static readonly string Repo = FindRepo();
        /// <summary>
        /// AppConst's settable static values, captured on the first reset and written back on every
        /// reset, so a change such as DebugMode = true does not carry into the next world.
        /// </summary>
        static Dictionary<FieldInfo, object> s_AppConst;

        public readonly string Dir, App, Data;
        public readonly Cdn Cdn;
        /// <summary>
        /// OnLog fills Logs and LogTypes together, so the same index refers to the same message in
        /// both.
        /// </summary>
        public readonly List<string> Logs = new List<string>();
        public readonly List<LogType> LogTypes = new List<LogType>();

        public World(bool package = true)
        {
            EngineHost.Reset();
            ResetStatics();
            // A GUID in the name gives every World its own folder.
            Dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
            App = Path.Combine(Dir, "app");
            Data = Path.Combine(Dir, "data");
            Directory.CreateDirectory(App);
            if (package)
            {
                File.Copy(Path.Combine(Repo, "src/StreamingAssets/Language.txt"), Path.Combine(App, "Language.txt"));
                File.Copy(Path.Combine(Repo, "stubs/package/VersionCode.txt"), Path.Combine(App, "VersionCode.txt"));
                // Packs files.txt and the lua folder into a 7zip archive; Run asserts exit code 0,
                // so bsdtar must be on PATH.
                Run("bsdtar", "--format 7zip -cf \"" + Path.Combine(App, "res1.data") + "\" -C \"" + Path.Combine(Repo, "stubs/package/res") + "\" files.txt lua");
            }
            Cdn = new Cdn(Path.Combine(Dir, "cdn"));
            Player.Host.Setup(App, Data, Cdn.Url);
            // Unhooked in Dispose; until then this World keeps collecting every log message.
            Application.logMessageReceived += OnLog;
        }

        /// <summary>Util.DataPath: where the game keeps its resources.</summary>
        public string Res { get { return Util.DataPath; } }
        public Main Main { get { return Main.Instance; } }
        public Transform View { get { return UpdateView.Instance.transform; } }

        /// <summary>Builds the start scene; Main.Awake starts the bootstrap.</summary>
        public void Start()
        {
            Player.Scene.Build();
        }

        /// <summary>
        /// Starts straight into Lua (AppConst.DebugMode skips the resource bootstrap) with the sample
        /// scripts, plus extra Lua appended to Game.lua; returns once the game table is bound.
        /// </summary>
        public void Boot(string extraLua = "")
        {
            // Restored to its captured value by the next reset.
            AppConst.DebugMode = true;
            string lua = Path.Combine(Res, "lua");
            Directory.CreateDirectory(lua);
            foreach (string f in Directory.GetFiles(Path.Combine(Repo, "stubs/package/res/lua")))
            {
                File.Copy(f, Path.Combine(lua, Path.GetFileName(f)), true);
            }
            // The newlines before and after keep the extra chunk off the last line of Game.lua.
            File.AppendAllText(Path.Combine(lua, "Game.lua"), "\n" + extraLua + "\n");
            Start();
            Assert.True(StepUntil(() => Main != null && Main.m_LuaGame != null), "Lua never called GameInitOK");
        }

        /// <summary>A second start of the game on the same data folder and settings.</summary>
        public void Restart()
        {
            // The folders, the Cdn and its request list are kept.
            EngineHost.Reset();
            ResetStatics();
            Start();
        }

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                EngineHost.Step();
            }
        }

        /// <summary>Steps frames until the condition holds; false after the time limit.</summary>
        public bool StepUntil(Func<bool> done, double seconds = 20)
        {
            // The condition is checked before every step, so a condition that is already true
            // returns at once. The limit is wall-clock time, checked between frames only.
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                EngineHost.Step();
                // Yields a little each frame to the server thread and other threads.
                Thread.Sleep(1);
            }
            return true;
        }

        public bool Logged(string part)
        {
            // Substring match: "Game.OnPressBack" also matches longer lines that contain it.
            return Logs.Exists(l => l.Contains(part));
        }

        public string Text(string path)
        {
            // A path that does not exist makes Find return null, and the call then throws.
            return View.Find(path).GetComponent<Text>().text;
        }

        public bool Shown(string path)
        {
            return View.Find(path).gameObject.activeInHierarchy;
        }

        public void Click(string path)
        {
            EngineHost.Click(View.Find(path).gameObject);
        }

        /// <summary>The one-button prompt, if it is shown: its content.</summary>
        public string Prompt
        {
            // Null when the prompt is hidden.
            get { return Shown("TiShiKuangView") ? Text("TiShiKuangView/center/Text_tishineirong") : null; }
        }

        public string Lang(int id)
        {
            return Main.GetLanguageString(id);
        }

        void OnLog(string message, string stack, LogType type)
        {
            Logs.Add(message);
            LogTypes.Add(type);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            EngineHost.Reset();
            Cdn.Dispose();
            // Errors deleting the folder are ignored so that they do not fail the test.
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }

        /// <summary>Clears what the game keeps in statics between two starts in one process.</summary>
        static void ResetStatics()
        {
            // Takes every static field, public or not.
            BindingFlags all = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            if (s_AppConst == null)
            {
                s_AppConst = new Dictionary<FieldInfo, object>();
                foreach (FieldInfo f in typeof(AppConst).GetFields(all))
                {
                    // Const and readonly fields are skipped because they cannot be written back.
                    if (!f.IsLiteral && !f.IsInitOnly) s_AppConst[f] = f.GetValue(null);
                }
            }
            foreach (var kv in s_AppConst)
            {
                kv.Key.SetValue(null, kv.Value);
            }
            // Clears Main.Instance so that no Main from an earlier start is seen.
            typeof(Main).GetProperty("Instance").SetValue(null, null);
            GameLogger.m_LogQueue.Clear();
            GameLogger.m_AllLogQueue.Clear();
            GameLogger.LogList.Clear();
            ((HashSet<string>)typeof(GameLogger).GetField("mHaveLog", all).GetValue(null)).Clear();
            // Clears the private mHaveLog set, then the AppFacade instance.
            typeof(AppFacade).GetField("_instance", all).SetValue(null, null);
        }

        static string FindRepo([CallerFilePath] string file = "")
        {
            // CallerFilePath fills in this file's path at compile time; its grandparent is the
            // repo root.
            return Path.GetDirectoryName(Path.GetDirectoryName(file));
        }

        public static void CopyDir(string from, string to)
        {
            // Copies all files recursively, creating folders as needed; File.Copy does not
            // overwrite, so an existing target throws.
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string t = Path.Combine(to, Path.GetRelativePath(from, f));
                Directory.CreateDirectory(Path.GetDirectoryName(t));
                File.Copy(f, t);
            }
        }

        public static void Run(string file, string args)
        {
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }
    }

    /// <summary>
    /// The resource server on 127.0.0.1 over a copy of stubs/cdn. Fail[path] = n answers the next n
    /// requests for that path with 404.
    /// </summary>
    public sealed class Cdn : IDisposable
    {
        public readonly string Root, Url;
        public readonly List<string> Requests = new List<string>();
        public readonly Dictionary<string, int> Fail = new Dictionary<string, int>();
        readonly HttpListener m_Listener = new HttpListener();

        public Cdn(string root)
        {
            Root = root;
            World.CopyDir(Path.Combine(World.Repo, "stubs/cdn"), root);
            // Port 0 lets the OS pick a free port; the probe is stopped so that HttpListener can
            // bind to it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            m_Listener.Prefixes.Add(Url);
            m_Listener.Start();
            // A background thread, so it does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>The release folder the game reads: Android/release/.</summary>
        public string Release(string file = "")
        {
            // With no file given, this returns the release folder itself.
            return Path.Combine(Root, "Android/release", file);
        }

        void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once the listener is closed, which ends this thread.
                try { ctx = m_Listener.GetContext(); } catch (Exception) { return; }
                // The unescaped path is both the key for Requests and Fail and the file path under
                // Root.
                string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
                string file = Path.Combine(Root, path.TrimStart('/'));
                int fail;
                lock (Requests)
                {
                    Requests.Add(path);
                    Fail.TryGetValue(path, out fail);
                    // With Fail at 2, the first request stores 1, the second stores 0, and the
                    // third sees 0 and is served.
                    if (fail > 0) Fail[path] = fail - 1;
                }
                try
                {
                    // A file that is missing also gets a 404.
                    if (fail == 0 && File.Exists(file))
                    {
                        byte[] body = File.ReadAllBytes(file);
                        ctx.Response.ContentLength64 = body.Length;
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        ctx.Response.StatusCode = 404;
                    }
                    ctx.Response.Close();
                }
                catch (Exception) { }
            }
        }

        public int Count(string path)
        {
            // Suffix match, so "lua/Main.lua" counts requests from any release folder.
            lock (Requests) return Requests.FindAll(r => r.EndsWith(path)).Count;
        }

        public void Dispose()
        {
            // Closing stops the listener, which makes GetContext throw in Serve.
            m_Listener.Close();
        }
    }
}
