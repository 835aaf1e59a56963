/*
 * Checks start-up end to end through a World harness: each test builds a fresh World, arranges
 * package or data-path files, player prefs, reachability or the CDN's server config, calls Start,
 * then steps frames with StepUntil until a manager or prompt appears. Prompts are read by the
 * hierarchy paths in the constants and answered with Click(Ok), and EngineHost.QuitRequested shows
 * whether an answer ended the app. Expected texts come from w.Lang by id, so the checks hold
 * whichever language column is active. EditConfig edits the CDN's ServerConfig_v1.json before
 * Start, and Exact counts requests of one full path, where Cdn.Count also takes partial paths.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LuaFramework;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Start of the game: text table, network check, server config, first-run resources, quit prompt.</summary>
    public class BootstrapTests
    {
        /// <summary>
        /// Paths in the prompt dialog: the title text, the confirm button's label and the confirm
        /// button itself; w.Text reads the first two and w.Click presses the third.
        /// </summary>
        internal const string Title = "TiShiKuangView/center/Text_biaoti";
        internal const string Button = "TiShiKuangView/center/Button_queding/Text";
        internal const string Ok = "TiShiKuangView/center/Button_queding";
        internal const string GameLua = "/Android/release/1.0.0.2/lua/Game.lua";

        [Fact]
        public void TextTableFromPackageOrDataPath()
        {
            using (World w = new World())
            {
                // CRLF, and an empty line that leaves only '\r'
                File.AppendAllText(Path.Combine(w.App, "Language.txt"), "\r\n900\tch\ttw\ten\tjp\txm\r\n");
                w.Start();
                Assert.Null(w.Main.m_GameManager); // the package copy is read in a later frame
                Assert.True(w.StepUntil(() => w.Main.m_GameManager != null));
                Assert.Equal("xm", w.Lang(900)); // seeded 5 = XM, no stored setting
                // Row 47 of the shipped table: column 5 holds its XM text, the same column the
                // seeded index picks for row 900.
                string[] row = Array.Find(File.ReadAllLines(Path.Combine(w.App, "Language.txt")), l => l.StartsWith("47\t")).Split('\t');
                Assert.Equal(row[5], w.Lang(47));
                // An id with no row gives an empty string, not an exception.
                Assert.Equal("", w.Lang(12345));
                AppConst.Language = 9; // no such column: CH
                Assert.Equal("ch", w.Lang(900));
            }
            using (World w = new World())
            {
                Directory.CreateDirectory(w.Res);
                // A table in the data path replaces the package one: a header line, LF endings, an
                // empty line and a spaces-only line to skip, and column 3 (EN) holding c, c8 and
                // c0 for rows 47, 48 and 50.
                File.WriteAllText(w.Res + "Language.txt", "id\tCH\tTW\tEN\tJP\tXM\n47\ta\tb\tc\td\te\n\n  \n48\ta8\tb8\tc8\td8\te8\n50\ta0\tb0\tc0\td0\te0\n");
                PlayerPrefs.SetString("Language", "EN");
                // Going offline brings up the network prompt, whose texts 47, 48 and 50 show which
                // column was read.
                Application.internetReachability = NetworkReachability.NotReachable;
                w.Start();
                Assert.NotNull(w.Main.m_GameManager); // read at once in Awake
                Assert.Equal(3, AppConst.Language);
                // the first prompt already comes in the stored language
                Assert.True(w.StepUntil(() => w.Prompt != null));
                Assert.Equal("c", w.Prompt);
                Assert.Equal("c0", w.Text(Title));
                Assert.Equal("c8", w.Text(Button));
                Assert.Equal("", w.Lang(900)); // the package table is not read
            }
        }

        [Fact]
        public void NetworkCheckRetriesThenQuits()
        {
            using (World w = new World())
            {
                Application.internetReachability = NetworkReachability.NotReachable;
                w.Start();
                Assert.True(w.StepUntil(() => w.Prompt != null));
                // Traced: prompts 1 to 3 show retry text 47 with button 48, prompt 4 shows 49 with
                // button 31, and only the fourth click quits; nothing reaches the CDN while
                // offline.
                for (int i = 1; i <= 4; i++)
                {
                    Assert.Equal(w.Lang(50), w.Text(Title));
                    Assert.Equal(w.Lang(i < 4 ? 47 : 49), w.Prompt);
                    Assert.Equal(w.Lang(i < 4 ? 48 : 31), w.Text(Button));
                    Assert.False(EngineHost.QuitRequested);
                    w.Click(Ok);
                }
                Assert.True(EngineHost.QuitRequested);
                Assert.Empty(w.Cdn.Requests);
            }
            using (World w = new World())
            {
                Application.internetReachability = NetworkReachability.NotReachable;
                w.Start();
                Assert.True(w.StepUntil(() => w.Prompt != null));
                w.Click(Ok);
                w.Click(Ok);
                // While the prompt waits, five frames bring no config request: a new check starts
                // only from a click.
                w.Step(5);
                Assert.Equal(0, w.Cdn.Count("ServerConfig_v1.json"));
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                w.Click(Ok);
                Assert.Null(w.Prompt);
                Assert.True(w.StepUntil(() => w.Cdn.Count("ServerConfig_v1.json") == 1));
                // after three failures and a success, a later failure still offers a retry
                Application.internetReachability = NetworkReachability.NotReachable;
                Assert.True(w.StepUntil(() => w.Prompt != null));
                Assert.Equal(w.Lang(47), w.Prompt);
            }
        }

        [Fact]
        public void ServerConfigEntriesByPriority()
        {
            using (World w = new World())
            {
                File.WriteAllText(w.Cdn.Release("ServerConfig_v1.json"), @"{""VersionList"":[
 {""VersionID"":"""",""PackageName"":"""",""A"":""3"",""B"":""3"",""C"":""3"",""D"":""3""},
 {""VersionID"":"""",""PackageName"":""com.example"",""IsMatchBroad"":""1"",""A"":""2"",""B"":""2"",""C"":""2""},
 {""VersionID"":""1.0.0.2"",""PackageName"":"""",""A"":""1"",""B"":""1""},
 {""VersionID"":""1.0.0.2"",""PackageName"":""com.example.zhouyou"",""A"":""0""},
 {""VersionID"":""9.9"",""PackageName"":"""",""B"":""x"",""D"":""x""},
 {""VersionID"":"""",""PackageName"":""com.example"",""C"":""x""}],
 ""ServerList"":[{""Name"":""s1""},{""Name"":""s2""}]}");
                w.Start();
                Assert.True(w.StepUntil(() => w.Main.m_GameManager != null && w.Main.m_GameManager.GetServerConfig("A") != ""));
                GameManager gm = w.Main.m_GameManager;
                // Traced: A comes from the entry with both version and package (0), B from the
                // version-only entry (1), C from the broad package-prefix entry (2) and D from the
                // entry with both empty (3); the 9.9 entry and the prefix entry without
                // IsMatchBroad add nothing.
                Assert.Equal("0123", gm.GetServerConfig("A") + gm.GetServerConfig("B") + gm.GetServerConfig("C") + gm.GetServerConfig("D"));
                // A key that no matching entry defines gives an empty string.
                Assert.Equal("", gm.GetServerConfig("E"));
                // GetServerData indexes ServerList from zero.
                Assert.Equal("s2", gm.GetServerData(1, "Name"));
                Assert.Null(w.Prompt);
            }
        }

        [Fact]
        public void ServerConfigFaultsPrompt()
        {
            // Each case gives text to find in the config, its replacement, and the language id the
            // fatal prompt must show; a null find replaces the whole file, here with a truncated
            // JSON start.
            string[][] cases =
            {
                new[] { "\"VersionID\": \"1.0.0.2\", \"PackageName\": \"\"", "\"VersionID\": \"7\", \"PackageName\": \"\"", "32" },
                new[] { "\"PackageName\": \"com.example.zhouyou\", \"NoticeName\"", "\"PackageName\": \"other.app\", \"NoticeName\"", "33" },
                new[] { "\"VersionID\": \"\", \"PackageName\": \"\"", "\"VersionID\": \"7\", \"PackageName\": \"\"", "34" },
                new[] { null, "{ \"VersionList\": [", "35" },
            };
            foreach (string[] c in cases)
            {
                using (World w = new World())
                {
                    EditConfig(w, s => c[0] == null ? c[1] : s.Replace(c[0], c[1]));
                    w.Start();
                    Assert.True(w.StepUntil(() => w.Prompt != null));
                    Assert.Equal(w.Lang(int.Parse(c[2])), w.Prompt);
                    Assert.Equal(w.Lang(29), w.Text(Title));
                    Assert.Equal(w.Lang(31), w.Text(Button));
                    w.Click(Ok);
                    Assert.True(EngineHost.QuitRequested);
                }
            }
            using (World w = new World())
            {
                // 13 tries, then a retry prompt
                w.Cdn.Fail["/Android/release/ServerConfig_v1.json"] = 13;
                w.Start();
                Assert.True(w.StepUntil(() => w.Prompt != null));
                Assert.Equal(w.Lang(26), w.Prompt);
                Assert.Equal(w.Lang(27), w.Text(Button));
                Assert.Equal(13, w.Cdn.Count("ServerConfig_v1.json"));
                // Fail covers only the first 13 requests, so the request after the click is the
                // 14th and succeeds, and start-up goes on to that version's files.txt.
                w.Click(Ok);
                Assert.True(w.StepUntil(() => w.Cdn.Count("1.0.0.2/files.txt") > 0));
                Assert.Equal(14, w.Cdn.Count("ServerConfig_v1.json"));
            }
        }

        [Fact]
        public void ServerConfigChangeWebUrlAndNeedUpdateApp()
        {
            using (World w = new World())
            {
                // A base URL with two placeholders, pointing at an alt/ folder on the same CDN.
                string alt = w.Cdn.Url + "alt/{0}/{1}/";
                // The CDN tree is mirrored under alt/ so every file fetched from the new base
                // exists.
                World.CopyDir(Path.Combine(w.Cdn.Root, "Android"), Path.Combine(w.Cdn.Root, "alt/Android"));
                EditConfig(w, s => s.Replace("\"IsAudit\"", "\"ChangeWebUrl\": \"" + alt + "\", \"IsAudit\""));
                w.Start();
                Assert.True(w.StepUntil(() => w.Cdn.Count("/alt/Android/release/1.0.0.2/lua/Game.lua") > 0));
                Assert.Equal(alt, PlayerPrefs.GetString("ChangeWebUrl"));
                Assert.Equal(1, w.Cdn.Count("/alt/Android/release/ServerConfig_v1.json"));
                Assert.Equal(2, w.Cdn.Count("ServerConfig_v1.json"));
                Assert.Equal(0, Exact(w, GameLua));
            }
            using (World w = new World())
            {
                EditConfig(w, s => s.Replace("\"PackageName\": \"\", \"NeedUpdateApp\": \"0\"",
                    "\"PackageName\": \"\", \"NeedUpdateApp\": \"1\", \"AppDownLoadUrl\": \"http://app.example/get\""));
                w.Start();
                Assert.True(w.StepUntil(() => w.Prompt != null));
                Assert.Equal(w.Lang(29), w.Text(Title));
                Assert.Equal(w.Lang(30), w.Prompt);
                Assert.Equal(w.Lang(7), w.Text(Button));
                // The app-update prompt comes before any VersionCode.txt is written.
                Assert.False(File.Exists(w.Res + "VersionCode.txt"));
                w.Click(Ok);
                Assert.True(w.Logged("Application.OpenURL: http://app.example/get"));
                Assert.True(EngineHost.QuitRequested);
            }
        }

        [Fact]
        public void FirstRunUnpacksPackage()
        {
            using (World w = new World())
            {
                // With UpdateMode off, start-up uses only the package, and the CDN gets no
                // request, as the end of this block checks.
                AppConst.UpdateMode = false;
                Directory.CreateDirectory(w.Res);
                File.WriteAllText(w.Res + "junk.txt", "x");
                w.Start();
                Assert.True(w.StepUntil(() => w.Main.m_LuaGame != null), string.Join("\n", w.Logs));
                string res = Path.Combine(World.Repo, "stubs/package/res/");
                foreach (string f in new[] { "files.txt", "lua/Main.lua", "lua/Game.lua", "lua/ErrLogPart.lua" })
                {
                    Assert.Equal(File.ReadAllText(res + f), File.ReadAllText(w.Res + f));
                }
                // The archive itself is not copied, and junk.txt, present before the first run, is
                // gone.
                Assert.False(File.Exists(w.Res + "res1.data"));
                Assert.False(File.Exists(w.Res + "junk.txt"));
                Assert.Equal("1.0.0.1", File.ReadAllText(w.Res + "VersionCode.txt"));
                Assert.Equal("1.0.0.1", w.Text("ziyuanhao/Text"));
                Assert.True(w.Logged("Game.OnInitOK\t1.0.0.1\ttrue\tfalse"));
                Assert.Empty(w.Cdn.Requests);
            }
            using (World w = new World())
            {
                // a broken archive stops the start with 37/43
                AppConst.UpdateMode = false;
                File.WriteAllText(Path.Combine(w.App, "res1.data"), "not an archive");
                w.Start();
                Assert.True(w.StepUntil(() => w.Prompt != null));
                Assert.Equal(w.Lang(37), w.Text(Title));
                Assert.Contains("res1.data", w.Prompt);
                // Ten more frames with the prompt up still leave no VersionCode.txt, so a failed
                // unpack records no installed version.
                w.Step(10);
                Assert.False(File.Exists(w.Res + "VersionCode.txt"));
                w.Click(Ok);
                Assert.True(EngineHost.QuitRequested);
            }
        }

        [Fact]
        public void NoUncompressCopiesPackageFiles()
        {
            using (World w = new World())
            {
                // NoUncompress set in the server config switches the first run from unpacking to
                // copying package files.
                EditConfig(w, s => s.Replace("\"IsAudit\"", "\"NoUncompress\": \"1\", \"IsAudit\""));
                File.Copy(Path.Combine(World.Repo, "stubs/package/res/files.txt"), Path.Combine(w.App, "files.txt"));
                string bundle = Path.Combine(w.App, Util.md5("lua/lua.unity3d")); // the Lua bundle: a zip of lua/
                ZipFile.CreateFromDirectory(Path.Combine(World.Repo, "stubs/package/res/lua"), bundle);
                // App file names are the MD5 of each relative path, which the copy turns back into
                // lua/ names; the bytes 7, 8 make the manifest copy checkable byte for byte.
                File.WriteAllBytes(Path.Combine(w.App, Util.md5("lua/lua.unity3d.manifest")), new byte[] { 7, 8 });
                w.Start();
                Assert.True(w.StepUntil(() => w.Shown("xy_gonggao")), string.Join("\n", w.Logs));
                Assert.Equal(File.ReadAllBytes(bundle), File.ReadAllBytes(w.Res + "lua/lua.unity3d")); // empty XORKey: copied as is
                Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(w.Res + "lua/lua.unity3d.manifest"));
                Assert.Equal("1.0.0.2", File.ReadAllText(w.Res + "VersionCode.txt"));
                // No loose Main.lua or ErrLogPart.lua appears: the bundle is copied whole, not
                // extracted.
                Assert.Equal(new[] { "Game.lua", "lua.unity3d", "lua.unity3d.manifest" }, Array.ConvertAll(Directory.GetFiles(w.Res + "lua"), Path.GetFileName).OrderBy(f => f));
                Assert.Null(w.Prompt);
                w.Click("xy_gonggao/center/chuangkou/guanbi");
                // Main.lua and ErrLogPart.lua from the bundle, Game.lua from the hot update
                Assert.True(w.StepUntil(() => w.Main.m_LuaGame != null), string.Join("\n", w.Logs));
                Assert.True(w.Logged("Main.lua: Main()"));
                Assert.True(w.Logged("Game.OnInitOK\t1.0.0.2 (hot update)\ttrue\tfalse"));
                // Calls the Lua function in the bundled module; its log line puts the number
                // first.
                Util.CallMethod("ErrLogPart", "OnHandleLog", "m", "s", 3);
                Assert.True(w.Logged("ErrLogPart.OnHandleLog\t3\tm\ts"));

                // With the source bundle gone, a second copy could not succeed, so a working
                // Restart reuses the files copied before.
                File.Delete(bundle);
                w.Restart(); // neither copies nor downloads
                Assert.True(w.StepUntil(() => w.Shown("xy_gonggao")), string.Join("\n", w.Logs));
                // Still one Game.lua request over both runs: the hot-updated file already in the
                // data path is reused.
                Assert.Equal(1, w.Cdn.Count(GameLua));
                w.Click("xy_gonggao/center/chuangkou/guanbi");
                Assert.True(w.StepUntil(() => w.Main.m_LuaGame != null), string.Join("\n", w.Logs));
                // One init line per run.
                Assert.Equal(2, w.Logs.FindAll(l => l.StartsWith("Game.OnInitOK\t1.0.0.2 (hot update)")).Count);
            }
        }

        [Fact]
        public void QuitPromptQuitsOnConfirm()
        {
            using (World w = new World())
            {
                w.Boot();
                // Title 25 and button 7 frame a caller-given message, and three idle frames show
                // that the prompt does not quit on its own.
                w.Main.MessageBoxToQuitApplication("bye");
                Assert.Equal(w.Lang(25), w.Text(Title));
                Assert.Equal("bye", w.Prompt);
                Assert.Equal(w.Lang(7), w.Text(Button));
                w.Step(3);
                Assert.False(EngineHost.QuitRequested);
                w.Click(Ok);
                Assert.True(EngineHost.QuitRequested);
            }
        }

        internal static void EditConfig(World w, Func<string, string> edit)
        {
            string f = w.Cdn.Release("ServerConfig_v1.json");
            File.WriteAllText(f, edit(File.ReadAllText(f)));
        }

        /// <summary>Requests of exactly this path.</summary>
        internal static int Exact(World w, string path)
        {
            // Equality on the full string, so requests under alt/ or other paths ending the same
            // way are left out; the lock guards the shared list while it is scanned.
            lock (w.Cdn.Requests) return w.Cdn.Requests.FindAll(r => r == path).Count;
        }
    }
}
