/*
 * Runs the whole start flow against the local Cdn: a hot update of changed files, recovery from
 * bad local files and failed downloads, the backup URL, a changed Assembly-CSharp.dll that ends in
 * a restart prompt, the once-a-day notice, and the hand-over to Lua. Each test arranges files or
 * failures on the server, calls Start and steps frames until a visible result appears. It then
 * checks the files written under Res, the request counts seen by the server, and the log lines
 * printed by the Lua side. In these tests m_LuaGame only appears after the notice panel is closed,
 * so most of them click NoticeClose.
 */
using System;
using System.IO;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Hot update, the daily notice and the hand-over to Lua.</summary>
    public class UpdateTests
    {
        /// <summary>
        /// Used both as a Fail key, which must equal the requested path exactly, and with
        /// Cdn.Count, which matches by suffix.
        /// </summary>
        const string GameLua = BootstrapTests.GameLua;
        const string Notice = "xy_gonggao";
        const string NoticeClose = "xy_gonggao/center/chuangkou/guanbi";

        [Fact]
        public void HotUpdateDownloadsChangedFiles()
        {
            using (World w = new World())
            {
                // With Fail at 2, the first two requests get 404 and the third succeeds, which is
                // why Count is 3 below.
                w.Cdn.Fail[GameLua] = 2;
                w.Start();
                Assert.True(w.StepUntil(() => w.Shown(Notice)), string.Join("\n", w.Logs));
                Assert.Equal(File.ReadAllText(w.Cdn.Release("1.0.0.2/lua/Game.lua")), File.ReadAllText(w.Res + "lua/Game.lua"));
                Assert.Equal(File.ReadAllText(w.Cdn.Release("1.0.0.2/files.txt")), File.ReadAllText(w.Res + "files.txt"));
                Assert.Equal("1.0.0.2", File.ReadAllText(w.Res + "VersionCode.txt"));
                Assert.Equal("1.0.0.2", w.Text("ziyuanhao/Text"));
                Assert.Equal(3, w.Cdn.Count(GameLua)); // two failures retried on the main URL
                Assert.Equal(0, w.Cdn.Count("lua/Main.lua")); // same md5 as the package: kept
                w.Click(NoticeClose);
                Assert.True(w.StepUntil(() => w.Main.m_LuaGame != null));
                // The Lua side reports the version text marked as a hot update, with the two flags
                // printed after it.
                Assert.True(w.Logged("Game.OnInitOK\t1.0.0.2 (hot update)\ttrue\tfalse"));
            }
        }

        [Fact]
        public void BadLocalFilesAndFailedChecksAreDownloadedAgain()
        {
            using (World w = new World())
            {
                // 1.0.0.2 is installed, but Main.lua is missing and ErrLogPart.lua is empty
                string pkg = Path.Combine(World.Repo, "stubs/package/res/lua/"), rel = w.Cdn.Release("1.0.0.2/");
                Directory.CreateDirectory(w.Res + "lua");
                File.Copy(rel + "files.txt", w.Res + "files.txt");
                File.Copy(rel + "lua/Game.lua", w.Res + "lua/Game.lua");
                File.WriteAllText(w.Res + "lua/ErrLogPart.lua", "");
                File.WriteAllText(w.Res + "VersionCode.txt", "1.0.0.2");
                // served Main.lua: right size, wrong md5; served ErrLogPart.lua: wrong size
                File.WriteAllText(rel + "lua/Main.lua", File.ReadAllText(pkg + "Main.lua").Replace("入口:", "入口;"));
                string err = File.ReadAllText(pkg + "ErrLogPart.lua");
                // Appending "--" changes the size, so every download of this file fails the check
                // until the file is replaced.
                File.WriteAllText(rel + "lua/ErrLogPart.lua", err + "--");
                w.Start();
                // Three or more requests show the bad file is retried, and the notice stays hidden
                // as long as it keeps failing.
                Assert.True(w.StepUntil(() => w.Cdn.Count("lua/ErrLogPart.lua") >= 3));
                Assert.False(w.Shown(Notice));
                // The correct content is written to a side file and moved over, so the served file
                // changes in one step while the game keeps requesting it.
                File.WriteAllText(rel + "new", err);
                File.Move(rel + "new", rel + "lua/ErrLogPart.lua", true);
                Assert.True(w.StepUntil(() => w.Shown(Notice)), string.Join("\n", w.Logs));
                Assert.Equal(err, File.ReadAllText(w.Res + "lua/ErrLogPart.lua"));
                Assert.Equal(2, w.Cdn.Count("lua/Main.lua")); // the md5 is checked on the first download only
                // The local Game.lua already matches files.txt, so it is never requested.
                Assert.Equal(0, w.Cdn.Count("lua/Game.lua"));
                Assert.Equal("1.0.0.2", File.ReadAllText(w.Res + "VersionCode.txt"));
            }
        }

        [Fact]
        public void FailedDownloadsTurnToBackupUrl()
        {
            using (World w = new World())
            {
                // The Android tree is copied under bak/ so that the backup URL serves the same
                // files. BakWebUrl, with its {0} and {1} placeholders, is inserted into the config
                // just before the IsAudit key.
                World.CopyDir(Path.Combine(w.Cdn.Root, "Android"), Path.Combine(w.Cdn.Root, "bak/Android"));
                BootstrapTests.EditConfig(w, s => s.Replace("\"IsAudit\"", "\"BakWebUrl\": \"" + w.Cdn.Url + "bak/{0}/{1}/\", \"IsAudit\""));
                // 100 failures is more than the main URL is tried, so only the backup can deliver
                // Game.lua.
                w.Cdn.Fail[GameLua] = 100;
                w.Start();
                Assert.True(w.StepUntil(() => w.Shown(Notice)), string.Join("\n", w.Logs));
                // Five requests on the main URL come before the single one on the backup.
                Assert.Equal(5, BootstrapTests.Exact(w, GameLua));
                Assert.Equal(1, BootstrapTests.Exact(w, "/bak" + GameLua));
                Assert.Equal(File.ReadAllText(w.Cdn.Release("1.0.0.2/lua/Game.lua")), File.ReadAllText(w.Res + "lua/Game.lua"));
            }
        }

        [Fact]
        public void UpdatedDllAsksForRestart()
        {
            using (World w = new World())
            {
                // Any bytes will do; their count of 5 matches the size written into the files.txt
                // entry.
                byte[] dll = { 77, 90, 1, 2, 3 };
                string f = w.Cdn.Release("1.0.0.2/Assembly-CSharp.dll");
                File.WriteAllBytes(f, dll);
                // The entry has an empty second field, a size of 5 and the file's real md5, so the
                // download passes both checks.
                File.AppendAllText(w.Cdn.Release("1.0.0.2/files.txt"), "Assembly-CSharp.dll||5|" + Util.md5file(f) + "\n");
                w.Start();
                Assert.True(w.StepUntil(() => w.Prompt != null), string.Join("\n", w.Logs));
                Assert.Equal(w.Lang(53), w.Text(BootstrapTests.Title));
                Assert.Equal(w.Lang(51), w.Prompt);
                Assert.Equal(w.Lang(52), w.Text(BootstrapTests.Button));
                Assert.Equal(dll, File.ReadAllBytes(w.Res + "Assembly-CSharp.dll"));
                Assert.Contains("Assembly-CSharp.dll", File.ReadAllText(w.Res + "files.txt"));
                Assert.Equal("1.0.0.1", File.ReadAllText(w.Res + "VersionCode.txt")); // not finished: no Lua, no new version
                w.Click(BootstrapTests.Ok);
                // No quit happens in the first ten frames after OK; it only follows within the
                // next five seconds.
                w.Step(10);
                Assert.False(EngineHost.QuitRequested);
                Assert.True(w.StepUntil(() => EngineHost.QuitRequested, 5));
                Assert.Null(w.Main.m_LuaGame);
            }
        }

        [Fact]
        public void NoticeOncePerDayWhenTicked()
        {
            using (World w = new World())
            {
                // The served notice text, compared below with what the panel shows.
                string notice = File.ReadAllText(w.Cdn.Release("Notice.txt"));
                w.Start();
                Assert.True(w.StepUntil(() => w.Shown(Notice)));
                Assert.Equal(notice, w.Text("xy_gonggao/center/chuangkou/scroll/grid/Text"));
                // not handed to Lua yet: back key and pause are dropped
                EngineHost.PressKey(KeyCode.Escape);
                // Escape is pressed and a pause is sent while the notice still blocks the
                // hand-over.
                EngineHost.SendApplicationPause(true);
                w.Step(2);
                Assert.False(w.Logged("Game.OnPressBack") || w.Logged("Game.OnApplicationPause"));
                Close(w, true);
                // Ticking stores today's date, in short local format, and the md5 of the notice
                // text in PlayerPrefs; the next start compares against both.
                Assert.Equal(DateTime.Now.ToString("d"), PlayerPrefs.GetString("NoticeDay"));
                Assert.Equal(Util.md5(notice), PlayerPrefs.GetString("NoticeMd5"));

                w.Restart(); // same day, same notice, ticked: not shown
                Assert.True(w.StepUntil(() => w.Main.m_LuaGame != null));
                Assert.False(w.Shown(Notice));
                // Notice.txt is fetched on every start even when it is not shown, so the count is
                // 2 after one restart, because the server's request list carries over.
                Assert.Equal(2, w.Cdn.Count("Notice.txt"));

                File.AppendAllText(w.Cdn.Release("Notice.txt"), "!"); // a new notice is shown
                w.Restart();
                Assert.True(w.StepUntil(() => w.Shown(Notice)));
                Close(w, false);
                // Closing without the tick leaves NoticeDay empty, so the next start shows the
                // notice again.
                Assert.Equal("", PlayerPrefs.GetString("NoticeDay"));

                w.Restart(); // not ticked: shown again
                Assert.True(w.StepUntil(() => w.Shown(Notice)));
            }
        }

        [Fact]
        public void HandOverToLua()
        {
            using (World w = new World())
            {
                // Mark is a Lua global, so it lasts between calls within one state and reads nil
                // after RedoLuaFile.
                w.Boot("function Game.SetMark() Mark = 'set' end function Game.ShowMark() print('mark=' .. tostring(Mark)) end");
                Assert.True(w.Logged("Game.OnInitOK\t1.0.0.1\ttrue\tfalse"));
                LuaGame g = w.Main.m_LuaGame;
                Assert.NotNull(g.GameTable);
                Assert.NotNull(g.OnPressBack);
                Assert.Null(g.OnPinchStart); // not in the table
                EngineHost.PressKey(KeyCode.Escape);
                w.Step();
                Assert.True(w.Logged("Game.OnPressBack"));
                // Both pause events are checked without stepping a frame, so they reach Lua during
                // the send calls.
                EngineHost.SendApplicationPause(true);
                EngineHost.SendApplicationPause(false);
                Assert.True(w.Logged("Game.OnApplicationPause\ttrue") && w.Logged("Game.OnApplicationPause\tfalse"));

                Util.CallMethod("Game", "SetMark");
                Util.CallMethod("Game", "ShowMark");
                Assert.True(w.Logged("mark=set"));
                w.Main.RedoLuaFile();
                w.Step();
                // RedoLuaFile runs Main.lua again, which gives a second "Main()" log line.
                Assert.Equal(2, w.Logs.FindAll(l => l == "Main.lua: Main()").Count);
                Util.CallMethod("Game", "ShowMark");
                Assert.True(w.Logged("mark=nil")); // a fresh state
            }
        }

        /// <summary>
        /// Optionally ticks the box, checks the toggle matches the tick argument, closes the
        /// notice, waits for the hand-over, and checks the panel is hidden.
        /// </summary>
        static void Close(World w, bool tick)
        {
            if (tick) w.Click("xy_gonggao/center/chuangkou/Toggle");
            Assert.Equal(tick, w.View.Find("xy_gonggao/center/chuangkou/Toggle").GetComponent<Toggle>().isOn);
            w.Click(NoticeClose);
            Assert.True(w.StepUntil(() => w.Main.m_LuaGame != null));
            Assert.False(w.Shown(Notice));
        }
    }
}
