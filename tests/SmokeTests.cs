using UnityEngine;
using Xunit;

namespace Tests
{
    public class SmokeTests
    {
        [Fact]
        public void FullStartReachesLua()
        {
            using (World w = new World())
            {
                w.Start();
                Assert.True(w.StepUntil(() => w.Shown("xy_gonggao"), 60), string.Join("\n", w.Logs));
                w.Click("xy_gonggao/center/chuangkou/guanbi");
                Assert.True(w.StepUntil(() => w.Main.m_LuaGame != null));
            }
        }

        [Fact]
        public void BootIsQuick()
        {
            using (World w = new World(false))
            {
                w.Boot("function Game.Ping() print('pong') end");
                LuaFramework.Util.CallMethod("Game", "Ping");
                Assert.True(w.Logged("pong"));
            }
        }
    }
}
