/*
 * Drives the Lua bindings end to end. Each test boots a World with the Lua chunk below appended to
 * Game.lua, calls the Game functions through Util.CallMethod, and checks the returned values and
 * the C# objects those functions touched. The first test goes through the GameManager and Main
 * wrappers, including argument-count and argument-type errors caught by pcall. The second passes
 * an EventObject, reflection wrappers and Lua functions across and turns the functions into
 * delegates. Lua print output is checked through World.Logged, with a tab between printed
 * arguments.
 */
using System;
using System.Collections.Generic;
using LuaFramework;
using LuaInterface;
using Xunit;

namespace Tests
{
    public class LuaBindingTests
    {
        /// <summary>
        /// Extra Lua that World.Boot appends to Game.lua. Game.Gm returns the old webUrl and
        /// Progress before overwriting them, so the test can compare them with the values C# set
        /// first. The resource text has an empty line and a second entry with only three fields;
        /// the test expects two entries from it and an empty md5 for the short one. Game.Refl calls
        /// Destroy once with an argument inside pcall, then calls it for real, and then calls the
        /// method again inside pcall.
        /// </summary>
        const string Lua = @"
function Game.Gm(url, progress)
  local gm = LuaFramework.Main.Instance.m_GameManager
  local old, oldp = gm.webUrl, gm.Progress
  gm.webUrl = url
  gm.Progress = progress
  local ok1, e1 = pcall(function() return gm:GetServerConfig() end)
  local ok2, e2 = pcall(function() return gm:GetServerData('x', 'k') end)
  local d = LuaFramework.GameManager.GetResourceDataByFile('lua/a.lua|c1|12|m5\n\nb.unity3d|c2|7\n')
  return old, oldp, gm:GetServerConfig('SocketPort'), gm:IsUncompress(), ok1, e1, ok2, e2, d, gm.webUrl
end
function Game.Bad() return LuaFramework.Main.Instance.m_GameManager:GetServerConfig() end
function Game.MainWrap()
  local main = LuaFramework.Main.Instance
  local ok, e = pcall(function() return main:GetLanguageString() end)
  main:GameInitOK({ Name = 'T2' })
  return main, main.m_GameManager, main:GetLanguageString(29), ok, e
end
function Game.Ev(e)
  local r = e + function(b) print('ev add', b) end
  return r, pcall(function() return e - 5 end)
end
function Game.EvSub(e) return e - function(b) print('ev sub', b) end end
function Game.Refl(c, m, f, p)
  local box = c:Call(5)
  f:Set(box, 7)
  p:Set(box, 's')
  local bad = pcall(function() f:Set(box, 'x') end)
  local sum = m:Call(box, 3)
  local extra = pcall(function() m:Destroy(1) end)
  m:Destroy()
  local gone = pcall(function() return m:Call(box, 3) end)
  return box, sum, f:Get(box), p:Get(box), bad, extra, gone
end
function Game.Fns() return function() print('cb plain') end, function(b) print('cb bool', b) end end
";

        /// <summary>
        /// Target for the reflection wrappers: an int constructor, a public field, a property, and
        /// an instance method that reads the field.
        /// </summary>
        class Box
        {
            public int N;
            public string S { get; set; }
            public Box(int n) { N = n; }
            public int Add(int k) { return N + k; }
        }

        [Fact]
        public void GameManagerAndMainWraps()
        {
            using (World w = new World())
            {
                w.Boot(Lua);
                GameManager gm = w.Main.m_GameManager;
                string url = gm.webUrl;
                // Progress is set to 3 before the call so that r[1] shows the value Lua read;
                // numbers come back from Lua as double, hence 3.0, while Progress reads 42 after
                // Lua set it.
                gm.Progress = 3;
                object[] r = Util.CallMethod("Game", "Gm", "http://x/", 42);
                Assert.Equal(url, r[0]);
                Assert.Equal(3.0, r[1]);
                Assert.Equal("http://x/", gm.webUrl);
                Assert.Equal("http://x/", r[9]);
                Assert.Equal(42, gm.Progress);
                // GetServerConfig with one key returns a string. The zero-argument call and the
                // call with a string where a number is expected both fail inside pcall, so r[4]
                // and r[6] are false and r[5] and r[7] hold the error messages.
                Assert.Equal("6100", r[2]);
                Assert.Equal(true, r[3]);
                Assert.Equal(false, r[4]);
                Assert.Contains("takes '1' arguments", (string)r[5]);
                Assert.Equal(false, r[6]);
                Assert.Contains("number expected", (string)r[7]);
                var d = (Dictionary<string, GameManager.ResourceData>)r[8];
                Assert.Equal(2, d.Count);
                Assert.Equal(12, d["lua/a.lua"].mSize);
                Assert.Equal("m5", d["lua/a.lua"].mMD5);
                Assert.Equal("", d["b.unity3d"].mMD5);

                // The same zero-argument call without pcall reaches C# as a LuaException.
                LuaException ex = Assert.Throws<LuaException>(() => Util.CallMethod("Game", "Bad"));
                Assert.Contains("arguments", ex.Message);

                r = Util.CallMethod("Game", "MainWrap");
                // Assert.Same checks that the wrappers hand back the very objects, not equal
                // copies.
                Assert.Same(w.Main, r[0]);
                Assert.Same(gm, r[1]);
                Assert.NotEmpty(w.Lang(29));
                Assert.Equal(w.Lang(29), r[2]);
                Assert.Equal(false, r[3]);
                Assert.Contains("arguments", (string)r[4]);
                // The table passed to GameInitOK is what m_LuaGame.GameTable holds afterwards.
                Assert.Equal("T2", w.Main.m_LuaGame.GameTable["Name"]);
            }
        }

        [Fact]
        public void EventObjectReflectionAndDelegates()
        {
            // No package is needed here, because Boot runs in DebugMode from the stub scripts.
            using (World w = new World(false))
            {
                w.Boot(Lua);
                EventObject e = new EventObject(typeof(Callback<bool>));
                // In Lua, e + f records an Add and returns the same EventObject, while subtracting
                // a number fails inside pcall, so r[1] is false.
                object[] r = Util.CallMethod("Game", "Ev", e);
                Assert.Same(e, r[0]);
                Assert.Equal(false, r[1]);
                Assert.Equal(EventOp.Add, e.op);
                ((Callback<bool>)e.func)(true);
                // Invoking the stored func as Callback<bool> runs the Lua function, whose print
                // lands in Logs.
                Assert.True(w.Logged("ev add\ttrue"));
                Assert.Same(e, Util.CallMethod("Game", "EvSub", e)[0]);
                Assert.Equal(EventOp.Sub, e.op);
                ((Callback<bool>)e.func)(false);
                Assert.True(w.Logged("ev sub\tfalse"));

                Type t = typeof(Box);
                // Each wrapper is built from a member and the type that declares it.
                r = Util.CallMethod("Game", "Refl", new LuaConstructor(t.GetConstructor(new[] { typeof(int) }), t),
                    new LuaMethod(t.GetMethod("Add"), t), new LuaField(t.GetField("N"), t), new LuaProperty(t.GetProperty("S"), t));
                Box box = (Box)r[0];
                Assert.Equal(7, box.N);
                Assert.Equal("s", box.S);
                // r[1..] is an array slice. sum is 7 + 3 = 10.0 and f:Get reads 7.0, both as
                // doubles; bad, extra and gone are all false.
                Assert.Equal(new object[] { 10.0, 7.0, "s", false, false, false }, r[1..]);

                r = Util.CallMethod("Game", "Fns");
                ((Callback)DelegateFactory.CreateDelegate(typeof(Callback), (LuaFunction)r[0]))();
                ((Callback<bool>)DelegateFactory.CreateDelegate(typeof(Callback<bool>), (LuaFunction)r[1]))(true);
                Assert.True(w.Logged("cb plain"));
                Assert.True(w.Logged("cb bool\ttrue"));
                // A null function gives a null delegate, and a delegate type the factory does not
                // take, such as Action<int>, throws a LuaException.
                Assert.Null(DelegateFactory.CreateDelegate(typeof(Callback), null));
                Assert.Throws<LuaException>(() => DelegateFactory.CreateDelegate(typeof(Action<int>), (LuaFunction)r[0]));
            }
        }
    }
}
