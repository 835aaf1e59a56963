/*
 * Covers data-side helpers: reading zip entries through ZipReader and the WWWZip wrapper, the
 * prefab and sprite caches, a folder watcher that reports new asset bundles, parsing of web
 * mediator URLs, the JSON node tree in its text and binary forms, the message facade, and 7z
 * extraction. Tests that touch files or the engine run inside a World and keep their files under
 * w.Dir or w.Res, while the URL and JSON tests need no World. The cache types are created and
 * called by name through the New and Call reflection helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using LitJson;
using LuaFramework;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DataTests
    {
        [Fact]
        public void ZipReaderAndWWWZip()
        {
            using (World w = new World(false))
            {
                // The zip is built with System.IO.Compression and holds a 5000-byte random entry
                // inside a folder plus a short text entry.
                string zip = Path.Combine(w.Dir, "t.zip");
                byte[] big = new byte[5000];
                new System.Random(1).NextBytes(big);
                using (ZipArchive a = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    using (Stream s = a.CreateEntry("Dir/Long.bin").Open()) s.Write(big, 0, big.Length);
                    using (StreamWriter s = new StreamWriter(a.CreateEntry("short.txt").Open())) s.Write("hi");
                }
                ZipReader r = new ZipReader(zip);
                // Entry lookup ignores case: dir/LONG.bin finds Dir/Long.bin.
                Assert.True(r.Exists("dir/LONG.bin"));
                Assert.False(r.Exists("nope"));
                Assert.Equal(big, r.ReadFileToByteArray("Dir/Long.bin"));
                Assert.Equal("hi", r.ReadFileToString("short.txt"));
                // A missing entry yields null and a logged error rather than an exception.
                Assert.Null(r.ReadFileToString("nope"));
                Assert.True(w.Logged("--->ReadFileToByteArray error entry not found"));

                // WWWZip finishes during construction, so keepWaiting is already false and bytes,
                // text or error can be read at once.
                WWWZip ok = new WWWZip(r, "Dir/Long.bin");
                Assert.False(ok.keepWaiting);
                Assert.Null(ok.error);
                Assert.Equal(big, ok.bytes);
                Assert.Equal("hi", new WWWZip(r, "short.txt").text);
                WWWZip missing = new WWWZip(r, "nope");
                Assert.Equal("entry not found", missing.error);
                Assert.False(missing.keepWaiting);
                Assert.Null(missing.bytes);
                // A null reader produces the same error as the closed reader below.
                Assert.Equal("zipfile not loaded", new WWWZip(null, "short.txt").error);

                // After Close every lookup fails quietly: Exists is false, reads return null, and
                // WWWZip reports the reader as not loaded.
                r.Close();
                Assert.False(r.Opened());
                Assert.False(r.Exists("short.txt"));
                Assert.Null(r.ReadFileToByteArray("short.txt"));
                WWWZip closed = new WWWZip(r, "short.txt");
                Assert.Equal("zipfile not loaded", closed.error);
                Assert.False(closed.keepWaiting);
            }
        }

        /// <summary>
        /// Invokes a public instance method by name through reflection, for the cache types the
        /// tests reach only by name.
        /// </summary>
        static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method).Invoke(o, args);
        }

        /// <summary>
        /// Creates LuaFramework.ResBuff or ResSpriteBuff by name from the assembly that holds Main,
        /// passing size to the constructor.
        /// </summary>
        static object New(string type, int size)
        {
            return Activator.CreateInstance(typeof(Main).Assembly.GetType("LuaFramework." + type), size);
        }

        [Fact]
        public void PrefabAndSpriteCache()
        {
            using (World w = new World(false))
            {
                // A prefab cache sized 2.
                object buff = New("ResBuff", 2);
                GameObject first = new GameObject("first"), second = new GameObject("second");
                GameObject gone = new GameObject("gone"), b = new GameObject("b"), c = new GameObject("c");
                Sprite asset = new Sprite();
                // Adding under a new key deactivates the stored object. The second add under the
                // existing key a is ignored, which leaves second active.
                Call(buff, "AddRes", "a", first, asset, "bundle");
                Call(buff, "AddRes", "a", second, null, "");
                Assert.False(first.activeSelf);
                Assert.True(second.activeSelf);
                // GetRes hands out an active clone of the stored prefab, while the stored original
                // stays inactive.
                GameObject clone = (GameObject)Call(buff, "GetRes", "a");
                Assert.Equal("first(Clone)", clone.name);
                Assert.True(clone.activeSelf);
                Assert.False(first.activeSelf);
                Assert.Null(Call(buff, "GetRes", "x"));

                // An entry whose object has been destroyed no longer counts as present.
                Call(buff, "AddRes", "gone", gone, null, "");
                UnityEngine.Object.DestroyImmediate(gone);
                Assert.False((bool)Call(buff, "HaveRes", "gone"));
                Call(buff, "AddRes", "b", b, null, "");
                Call(buff, "AddRes", "c", c, null, "");
                // Check trims the cache to its size of 2. The oldest live entry, a, is dropped,
                // and both its prefab and the asset given with it are destroyed. The clone handed
                // out earlier survives, and b and c stay cached.
                Call(buff, "Check");
                Assert.True(first == null);
                Assert.True(asset == null);
                Assert.False(clone == null);
                Assert.False((bool)Call(buff, "HaveRes", "a"));
                Assert.True((bool)Call(buff, "HaveRes", "b"));
                Assert.True((bool)Call(buff, "HaveRes", "c"));
                Assert.False(b == null);

                // A sprite cache sized 1.
                object sprites = New("ResSpriteBuff", 1);
                Sprite s = new Sprite(), t = new Sprite();
                Call(sprites, "AddRes", "s", s);
                Call(sprites, "AddRes", "t", t);
                // Each GetRes builds a new Sprite, so two calls never return the same object and
                // neither returns the stored one.
                Sprite copy = (Sprite)Call(sprites, "GetRes", "s");
                Assert.NotNull(copy);
                Assert.NotSame(s, copy);
                Assert.NotSame(copy, Call(sprites, "GetRes", "s"));
                // Check keeps one entry. The older s is dropped but its sprite is not destroyed,
                // and t stays.
                Call(sprites, "Check");
                Assert.False((bool)Call(sprites, "HaveRes", "s"));
                Assert.Null(Call(sprites, "GetRes", "s"));
                Assert.False(s == null);
                Assert.True((bool)Call(sprites, "HaveRes", "t"));
            }
        }

        [Fact]
        public void BundleFolderWatcher()
        {
            using (World w = new World(false))
            {
                w.Boot();
                string dir = w.Res + "scenes/";
                // A watcher started before its folder exists reports nothing, even after the
                // folder and a bundle appear.
                AssetBundleWatcher watcher = new AssetBundleWatcher("scenes/");
                watcher.Start();
                Directory.CreateDirectory(dir);
                File.WriteAllText(dir + "early.unity3d", "x");
                w.Step(5);
                Assert.False(w.Logged("early.unity3d"));

                // Once started again with the folder present, the watcher logs only .unity3d
                // files, tagged with the game manager's current Progress.
                w.Main.m_GameManager.Progress = 37;
                watcher.Start();
                File.WriteAllText(dir + "b.txt", "x");
                File.WriteAllText(dir + "a.unity3d", "x");
                Assert.True(w.StepUntil(() => w.Logged("file Created:a.unity3d Progress: 37"), 5));
                Assert.False(w.Logged("b.txt"));

                // After Stop, new files go unreported until Start is called again.
                watcher.Stop();
                File.WriteAllText(dir + "c.unity3d", "x");
                w.StepUntil(() => false, 0.5);
                Assert.False(w.Logged("c.unity3d"));
                watcher.Start(); // watches again after a stop
                File.WriteAllText(dir + "d.unity3d", "x");
                Assert.True(w.StepUntil(() => w.Logged("file Created:d.unity3d Progress: 37"), 5));
                watcher.Stop();

                // Pointing the watcher at a file instead of a folder fails to open and logs the
                // error.
                new AssetBundleWatcher("scenes/a.unity3d").Start();
                Assert.True(w.Logged("open fileWatcher faild"));
            }
        }

        [Fact]
        public void WebMessageParsing()
        {
            // The path is split off at the first ? and later pairs overwrite earlier ones, so id
            // is 13. Values are URL-decoded with + as a space, while keys are kept as written. A
            // key without = maps to an empty string, and the text from a second ? onward is
            // dropped.
            WebMediatorMessage m = new WebMediatorMessage("shop/buy?id=12&name=a%20b+c&flag&k%20x=1&id=13&eq=%3D?skip=1");
            Assert.Equal("shop/buy", m.path);
            Assert.Equal("13", m.args["id"]);
            Assert.Equal("a b c", m.args["name"]);
            Assert.Equal("", m.args["flag"]);
            Assert.Equal("1", m.args["k%20x"]);
            Assert.Equal("=", m.args["eq"]);
            Assert.False(m.args.ContainsKey("skip"));
            // Without a query there are no arguments.
            Assert.Empty(new WebMediatorMessage("plain").args);
        }

        /// <summary>
        /// Returns the bytes JSONNode.Serialize writes through a BinaryWriter.
        /// </summary>
        static byte[] Ser(JSONNode n)
        {
            MemoryStream ms = new MemoryStream();
            n.Serialize(new BinaryWriter(ms));
            return ms.ToArray();
        }

        [Fact]
        public void JsonParseLazyToStringSerialize()
        {
            JSONNode root = JSON.Parse(" {\"i\": -12, \"f\":1.5e2, \"t\":true, \"n\":null, \"s\":\"q\\\"b\\\\n\\n\\u0041\", \"a\":[1, [], {}], \"o\":{\"k\":\"v\"}} ");
            Assert.Equal(-12, root["i"].AsInt);
            Assert.Equal(150.0, root["f"].AsDouble);
            Assert.True(root["t"].AsBool);
            // A JSON null reads back as the string null, not as a missing node.
            Assert.Equal("null", root["n"].Value);
            Assert.Equal("q\"b\\n\nA", root["s"].Value);
            Assert.Equal(3, root["a"].Count);
            Assert.Equal(0, root["a"][1].Count);
            Assert.Equal("v", (string)root["o"]["k"]);

            // A missing key gives a placeholder that compares equal to null, reads as an empty
            // string and can be indexed further. An out-of-range array index behaves the same way,
            // while an integer index on an object returns a real null.
            Assert.True(root["missing"] == null);
            Assert.Equal("", root["missing"].Value);
            Assert.Equal("", (string)root["missing"]["deeper"]);
            Assert.True(root["a"][7] == null);
            Assert.Null(root["o"][5]);
            Assert.False(root["i"] == null);
            // Assigning through placeholders creates the missing nodes. x becomes an object, arr
            // becomes an array whose first slot takes the value despite index 3, and val is added
            // as a string. The 7 parsed keys plus these 3 make 10.
            root["x"]["y"] = "z";
            root["arr"][3] = "w";
            root["val"].Value = "v2";
            Assert.Equal("z", root["x"]["y"].Value);
            Assert.Equal("w", root["arr"][0].Value);
            Assert.Equal("v2", root["val"].Value);
            Assert.Equal(10, root.Count);

            // ToString writes every value as a quoted string, so the number 1 becomes "1", in a
            // compact form with spaces inside brackets. ToString("") puts each member on its own
            // line, indented three spaces per level.
            JSONNode small = JSON.Parse("{\"a\":[1,\"b\\\"\"],\"c\":{}}");
            Assert.Equal("{\"a\":[ \"1\", \"b\\\"\" ], \"c\":{}}", small.ToString());
            Assert.Equal("{ \n   \"a\" : [ \n      \"1\", \n      \"b\\\"\"\n   ], \n   \"c\" : { \n   }\n}", small.ToString(""));
            // Both forms must parse back with the quote, comma and newline in s intact.
            small["s"] = "he said \"hi\", then\nleft";
            foreach (string text in new[] { small.ToString(), small.ToString("") })
            {
                JSONNode back = JSON.Parse(text);
                Assert.Equal("he said \"hi\", then\nleft", back["s"].Value);
                Assert.Equal("b\"", back["a"][1].Value);
                Assert.Equal(2, back["a"].Count);
                Assert.Equal(3, back.Count);
            }

            // Each node starts with a type byte. The whole number 5 is byte 4 followed by a 4-byte
            // little-endian int. 2.5 is byte 7, 0.123456789012 is byte 5, and true is byte 6 then
            // 1. 1e3 stays a string: byte 3 with length-prefixed text.
            Assert.Equal(new byte[] { 4, 5, 0, 0, 0 }, Ser(new JSONData("5")));
            Assert.Equal(7, Ser(new JSONData("2.5"))[0]);
            Assert.Equal(5, Ser(new JSONData("0.123456789012"))[0]);
            Assert.Equal(new byte[] { 6, 1 }, Ser(new JSONData("true")));
            Assert.Equal(new byte[] { 3, 3, (byte)'1', (byte)'e', (byte)'3' }, Ser(new JSONData("1e3")));
            // Arrays (byte 1) and objects (byte 2) write a 4-byte count and then their items, and
            // each object item is its key string followed by its value.
            Assert.Equal(new byte[] { 1, 2, 0, 0, 0, 4, 1, 0, 0, 0, 2, 0, 0, 0, 0 }, Ser(JSON.Parse("[1,{}]")));
            Assert.Equal(new byte[] { 2, 1, 0, 0, 0, 1, (byte)'k', 6, 0 }, Ser(JSON.Parse("{\"k\":false}")));

            // Empty input, a missing value, an unclosed bracket or string, a missing separator,
            // trailing text and an unquoted key each throw FormatException.
            foreach (string bad in new[] { "", "{\"a\":}", "[1,2", "{\"a\" 1}", "tru", "\"open", "{} x", "{a:1}", "[1 2]" })
            {
                Assert.Throws<FormatException>(() => JSON.Parse(bad));
            }
        }

        /// <summary>
        /// Records each message it executes in a static list, which the test clears first.
        /// </summary>
        class StartUpCommand : ControllerCommand
        {
            public static List<IMessage> Got = new List<IMessage>();

            public override void Execute(IMessage message)
            {
                Got.Add(message);
            }
        }

        /// <summary>
        /// A view that records every message it receives.
        /// </summary>
        class Listener : View
        {
            public List<IMessage> Got = new List<IMessage>();

            public override void OnMessage(IMessage message)
            {
                Got.Add(message);
            }
        }

        [Fact]
        public void CommandFacade()
        {
            using (World w = new World(false))
            {
                StartUpCommand.Got.Clear();
                Listener view = new GameObject("view").AddComponent<Listener>();
                // StartUp is registered as a command, and the view subscribes to Hello and
                // StartUp.
                AppFacade.Instance.RegisterCommand("StartUp", typeof(StartUpCommand));
                AppFacade.Instance.RegisterViewCommand(view, "Hello", "StartUp");
                // A second StartUp does not run the command again. The single message has the name
                // StartUp and no body.
                AppFacade.Instance.StartUp();
                AppFacade.Instance.StartUp();
                Assert.Single(StartUpCommand.Got);
                Assert.Equal("StartUp", StartUpCommand.Got[0].Name);
                Assert.Null(StartUpCommand.Got[0].Body);
                // Hello reaches the view with body 42 but runs no command, and Other reaches
                // neither. The view's list ends with two bodyless entries before the Hello one.
                AppFacade.Instance.SendMessageCommand("Hello", 42);
                AppFacade.Instance.SendMessageCommand("Other", 1);
                Assert.Equal(new object[] { null, null, 42 }, view.Got.Select(m => m.Body));
                Assert.Equal("Hello", view.Got[2].Name);
                Assert.Single(StartUpCommand.Got);

                // ToString prints null for a missing body or type.
                Assert.Equal("Notification Name: n\nBody:null\nType:null", new Message("n").ToString());
                Assert.Equal("Notification Name: n\nBody:3\nType:t", new Message("n", 3, "t").ToString());
            }
        }

        [Fact]
        public void SevenZipExtraction()
        {
            using (World w = new World(false))
            {
                string src = Path.Combine(w.Dir, "src"), out1 = Path.Combine(w.Dir, "out"), arc = Path.Combine(w.Dir, "a.7z");
                Directory.CreateDirectory(Path.Combine(src, "sub/deep"));
                File.WriteAllText(Path.Combine(src, "a.txt"), "alpha");
                File.WriteAllText(Path.Combine(src, "sub/deep/b.txt"), new string('b', 3000));
                Directory.CreateDirectory(Path.Combine(src, "资源"));
                File.WriteAllText(Path.Combine(src, "资源/说明.txt"), "说明");
                // bsdtar builds the 7z archive from a.txt, sub and the non-ASCII folder, run
                // through env with a UTF-8 locale.
                World.Run("env", "LC_ALL=C.UTF-8 bsdtar --format 7zip -cf \"" + arc + "\" -C \"" + src + "\" a.txt sub 资源");
                // Single-element arrays act as out slots: total receives the entry count and
                // progress the number done. The six entries are a.txt, sub, sub/deep,
                // sub/deep/b.txt, the non-ASCII folder and the file in it.
                int[] progress = new int[1], total = new int[1];
                // Return code 0 means success; 1 is expected for a missing archive and 2 for one
                // cut to half its length.
                Assert.Equal(0, Un7zip.doExtract7z(arc, out1, progress, total));
                Assert.Equal(6, total[0]);
                Assert.Equal(total[0], progress[0]);
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(out1, "a.txt")));
                Assert.Equal("说明", File.ReadAllText(Path.Combine(out1, "资源/说明.txt")));
                Assert.Equal(3000, File.ReadAllText(Path.Combine(out1, "sub/deep/b.txt")).Length);

                Assert.Equal(1, Un7zip.doExtract7z(Path.Combine(w.Dir, "none.7z"), out1, new int[1], new int[1]));
                byte[] bytes = File.ReadAllBytes(arc);
                File.WriteAllBytes(arc, bytes.Take(bytes.Length / 2).ToArray());
                Assert.Equal(2, Un7zip.doExtract7z(arc, Path.Combine(w.Dir, "out2"), new int[1], new int[1]));
            }
        }
    }
}
