// Stand-in for the Unity player: steps the start scene at 30 frames per second and applies typed commands.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        const string Usage = "commands: click <path> | key <KeyCode> | touch <finger> <began|moved|stationary|ended|canceled> <x> <y> | pause | resume | offline | online | quit";

        static readonly ConcurrentQueue<string> s_Commands = new ConcurrentQueue<string>();
        static bool s_Quit;

        public static int Main(string[] args)
        {
            string data = "run/data", streaming = "run/app/StreamingAssets", server = "http://127.0.0.1:8000/";
            bool offline = false;
            for (int i = 0; i < args.Length; i++)
            {
                string next = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--offline") offline = true;
                else if (args[i] == "--data" && next != null) data = args[++i];
                else if (args[i] == "--streaming" && next != null) streaming = args[++i];
                else if (args[i] == "--server" && next != null) server = args[++i];
                else
                {
                    Console.WriteLine("usage: Player [--data DIR] [--streaming DIR] [--server URL] [--offline]");
                    return 2;
                }
            }
            Host.Setup(streaming, data, server);
            if (offline)
            {
                Application.internetReachability = NetworkReachability.NotReachable;
            }
            Scene.Build();
            new Thread(ReadCommands) { IsBackground = true }.Start();

            Stopwatch clock = new Stopwatch();
            while (!s_Quit && !EngineHost.QuitRequested)
            {
                clock.Restart();
                while (!s_Quit && s_Commands.TryDequeue(out string line))
                {
                    Apply(line);
                }
                if (s_Quit)
                {
                    break;
                }
                EngineHost.Step();
                int rest = 1000 / 30 - (int)clock.ElapsedMilliseconds;
                if (rest > 0)
                {
                    Thread.Sleep(rest);
                }
            }
            PlayerPrefs.Save();
            return 0;
        }

        static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                s_Commands.Enqueue(line);
            }
        }

        static void Apply(string line)
        {
            string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0)
            {
                return;
            }
            Console.WriteLine("> " + line.Trim());
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (a[0])
            {
                case "click":
                    if (a.Length != 2) break;
                    GameObject go = GameObject.Find("UpdateView/" + a[1]);
                    if (go == null) go = GameObject.Find(a[1]);
                    if (go != null) EngineHost.Click(go);
                    else Console.WriteLine("click: no active object " + a[1]);
                    return;
                case "key":
                    if (a.Length != 2 || !Enum.TryParse(a[1], true, out KeyCode key)) break;
                    EngineHost.PressKey(key);
                    return;
                case "touch":
                    if (a.Length != 5 || !int.TryParse(a[1], out int finger) || !Enum.TryParse(a[2], true, out TouchPhase phase)
                        || !float.TryParse(a[3], NumberStyles.Float, inv, out float x) || !float.TryParse(a[4], NumberStyles.Float, inv, out float y)) break;
                    Touch touch = new Touch();
                    touch.fingerId = finger;
                    touch.position = new Vector2(x, y);
                    touch.phase = phase;
                    EngineHost.SetTouches(touch);
                    return;
                case "pause":
                case "resume":
                    EngineHost.SendApplicationPause(a[0] == "pause");
                    return;
                case "offline":
                    Application.internetReachability = NetworkReachability.NotReachable;
                    return;
                case "online":
                    Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                    return;
                case "quit":
                    s_Quit = true;
                    return;
            }
            Console.WriteLine(Usage);
        }
    }
}
