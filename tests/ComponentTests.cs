/*
 * Drives the update screen, the update panel, touch gestures, physics callbacks, Lua timers and
 * localized labels inside a World test host, and checks what reaches the UI or the captured log.
 * Each test opens its own World in a using block. Most call Boot so the Lua side is ready, then
 * push input through EngineHost or direct calls and advance frames with Step or StepUntil. Calls
 * forwarded to Lua show up in w.Logs as tab-separated lines that start with the Lua function name,
 * so the Count helper can count them by prefix.
 */
using System.Collections.Generic;
using LuaFramework;
using LuaInterface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ComponentTests
    {
        [Fact]
        public void UpdateViewShowsProgressTextsAndPrompts()
        {
            using (World w = new World(false))
            {
                w.Boot();
                // UpdateView is reached through its singleton once Boot has run, and its widgets
                // are looked up by path under w.View.
                UpdateView v = UpdateView.Instance;
                Slider bar = w.View.Find("gengxinneirong/FillArea").GetComponent<Slider>();
                // The percentage is the fraction times 100 with one decimal, so 0.4567 shows as
                // 45.7% while the slider keeps the raw 0.4567.
                v.UpdateContentAndProgress("下载", 0.4567f);
                Assert.Equal("下载45.7%", w.Text("gengxinneirong/daxiao"));
                Assert.Equal(0.4567f, bar.value, 4);
                Assert.True(bar.gameObject.activeSelf && w.View.Find("gengxinneirong/Image").gameObject.activeSelf);
                // A fraction above 1 is capped: 2 shows as 100.0%.
                v.UpdateContentAndProgress("x", 2);
                Assert.Equal("x100.0%", w.Text("gengxinneirong/daxiao"));
                // UpdateProgress takes the current count, then the total: 30 of 120 sets the
                // slider to 0.25.
                v.UpdateProgress(30, 120);
                Assert.Equal(0.25f, bar.value);
                // Mode 1 appends a count out of 2089; 0.25 of it is 522.25, which is shown as 522.
                // Mode 2 uses 324, and 0.25 of 324 is 81.
                v.UpdateContentAndProgressTwo("a", 0.25f, 1);
                Assert.Equal("a25.0%, 解压文件 （522/2089)", w.Text("gengxinneirong/daxiao"));
                v.UpdateContentAndProgressTwo("a", 0.25f, 2);
                Assert.Equal("a25.0%, 读取文件个数 （81/324)", w.Text("gengxinneirong/daxiao"));
                v.UpdateDescribe("d");
                v.UpdateGameVersionCode("1.2");
                // Setting the resource version also stores it on w.Main.ResVer, as checked below.
                v.UpdateResVersionCode("34");
                Assert.Equal("d", w.Text("gengxinneirong/miaoshu"));
                Assert.Equal("1.2", w.Text("benbenhao/Text"));
                Assert.Equal("34", w.Text("ziyuanhao/Text"));
                Assert.Equal("34", w.Main.ResVer);

                int one = 0, ok = 0, cancel = 0;
                // The single-button prompt uses Button_queding and keeps the ok/cancel pair
                // hidden. Its message is readable through w.Prompt, and the click both runs the
                // callback and clears the prompt.
                v.ShowTooltip("T", "C", "B", () => one++);
                Assert.Equal("C", w.Prompt);
                Assert.Equal("T", w.Text("TiShiKuangView/center/Text_biaoti"));
                Assert.Equal("B", w.Text("TiShiKuangView/center/Button_queding/Text"));
                Assert.False(w.Shown("TiShiKuangView/center/Button_ok") || w.Shown("TiShiKuangView/center/Button_cancel"));
                w.Click("TiShiKuangView/center/Button_queding");
                Assert.Equal(1, one);
                Assert.Null(w.Prompt);
                // The panel hides before the callback, so a prompt opened from it stays shown.
                v.ShowTooltip("T", "C", "B", () => v.ShowTooltip("T", "again", "B", null));
                w.Click("TiShiKuangView/center/Button_queding");
                Assert.Equal("again", w.Prompt);

                // The two-button form hides Button_queding and shows Button_ok and Button_cancel.
                // Either click closes the whole TiShiKuangView and runs only its own callback.
                v.ShowTooltiptwo("T", "Q", "Y", "N", () => ok++, () => cancel++);
                Assert.False(w.Shown("TiShiKuangView/center/Button_queding"));
                Assert.Equal("Y", w.Text("TiShiKuangView/center/Button_ok/Text"));
                Assert.Equal("N", w.Text("TiShiKuangView/center/Button_cancel/Text"));
                w.Click("TiShiKuangView/center/Button_ok");
                Assert.Equal(new[] { 1, 0 }, new[] { ok, cancel });
                Assert.False(w.Shown("TiShiKuangView"));
                v.ShowTooltiptwo("T", "Q", "Y", "N", () => ok++, () => cancel++);
                w.Click("TiShiKuangView/center/Button_cancel");
                // Final tally: one ok, one cancel, and the single-button callback still at one, so
                // the earlier handler is not run again.
                Assert.Equal(new[] { 1, 1, 1 }, new[] { ok, cancel, one });

                bool? agreed = null;
                // ShowNotice passes the Toggle state to its callback when the close button is
                // clicked, then hides xy_gonggao.
                v.ShowNotice("N", b => agreed = b);
                Assert.Equal("N", w.Text("xy_gonggao/center/chuangkou/scroll/grid/Text"));
                w.View.Find("xy_gonggao/center/chuangkou/Toggle").GetComponent<Toggle>().isOn = true;
                w.Click("xy_gonggao/center/chuangkou/guanbi");
                Assert.True(agreed);
                Assert.False(w.Shown("xy_gonggao"));
            }
        }

        /// <summary>
        /// Adds a component to the node that Player.Scene.Node returns for path under root. The
        /// panel test builds every node this way before UpdateUI is added at the end.
        /// </summary>
        static T Add<T>(GameObject root, string path) where T : Component
        {
            return Player.Scene.Node(root, path).AddComponent<T>();
        }

        [Fact]
        public void UpdateUIPanelSetsProgressAndRunsPopupButtons()
        {
            using (World w = new World(false))
            {
                GameObject root = new GameObject("UpdateUI");
                Text tips = Add<Text>(root, "TipsText");
                Image bar = Add<Image>(root, "Progress");
                Image bg = Add<Image>(root, "ProgressBg");
                Add<Text>(root, "Popup/Title");
                Text content = Add<Text>(root, "Popup/Content");
                Button left = Add<Button>(root, "Popup/BtnLeft");
                Button right = Add<Button>(root, "Popup/BtnRight");
                Text leftText = Add<Text>(root, "Popup/BtnLeft/Text");
                Text rightText = Add<Text>(root, "Popup/BtnRight/Text");
                // The popup object is kept to check its visibility before, during and after the
                // button callbacks.
                GameObject popup = root.transform.Find("Popup").gameObject;
                UpdateUI ui = root.AddComponent<UpdateUI>();

                ui.SetTitle("t");
                // SetProgress takes the total first: 30 of 120 fills the bar to 0.25.
                ui.SetProgress(120, 30);
                Assert.Equal("t", tips.text);
                Assert.Equal(0.25f, bar.fillAmount);
                // Hiding the progress also hides its background image.
                ui.SetProgressActive(false);
                Assert.False(bar.gameObject.activeSelf || bg.gameObject.activeSelf);

                int clicks = 0;
                bool openDuring = false;
                // Title and content end up together in the Content text as T\nC. The left callback
                // records whether the popup is still open when it runs, and the right callback is
                // null.
                ui.ShowPopup("T", "C", () => { clicks++; openDuring = popup.activeSelf; }, null, "L", "R");
                Assert.Equal("T\nC", content.text);
                Assert.Equal("L", leftText.text);
                Assert.Equal("R", rightText.text);
                // No handler: the popup stays open.
                EngineHost.Click(right.gameObject);
                Assert.True(popup.activeSelf);
                // Unlike the update view prompt, the left handler runs while the popup is still
                // active, and the popup closes only afterwards.
                EngineHost.Click(left.gameObject);
                Assert.Equal(1, clicks);
                Assert.True(openDuring);
                Assert.False(popup.activeSelf);
            }
        }

        /// <summary>
        /// Builds a touch at height 100, so only the finger id, the phase and x vary between
        /// frames.
        /// </summary>
        static Touch Touch(int id, TouchPhase phase, float x)
        {
            return new Touch { fingerId = id, position = new Vector2(x, 100), phase = phase };
        }

        /// <summary>
        /// Sends an OnDrag message carrying a one-finger DragGesture straight to the finger
        /// manager's object, without touch input, so a test can choose which finger index drives
        /// each phase.
        /// </summary>
        static void Drag(GameObject fm, int finger, ContinuousGesturePhase phase)
        {
            DragGesture g = new DragGesture { Phase = phase };
            g.Fingers.Add(new FingerGestures.Finger { Index = finger });
            fm.SendMessage("OnDrag", g);
        }

        /// <summary>
        /// Counts captured log lines that start with prefix, which is how the Lua calls forwarded
        /// by the game are counted.
        /// </summary>
        static int Count(World w, string prefix)
        {
            return w.Logs.FindAll(l => l.StartsWith(prefix)).Count;
        }

        [Fact]
        public void GesturesReachLuaAndDragFollowsTheFirstFinger()
        {
            using (World w = new World(false))
            {
                w.Boot();
                // One finger goes down, moves twice by 20 and lifts, with one touch per step.
                foreach (Touch t in new[] { Touch(0, TouchPhase.Began, 100), Touch(0, TouchPhase.Moved, 120),
                    Touch(0, TouchPhase.Moved, 140), Touch(0, TouchPhase.Ended, 140) })
                {
                    EngineHost.SetTouches(t);
                    w.Step();
                }
                // Each event reaches Lua exactly once, so the two moves yield one drag start
                // followed by one drag update.
                string[] order = { "Game.OnFingerDown", "Game.OnDragStart", "Game.OnDragUpdate", "Game.OnDragEnd", "Game.OnFingerUp" };
                foreach (string e in order)
                {
                    Assert.Equal(1, Count(w, e));
                }
                Assert.True(w.Logs.FindIndex(l => l.StartsWith("Game.OnDragStart")) < w.Logs.FindIndex(l => l.StartsWith("Game.OnDragUpdate")));

                // The drag follows finger 3, which started it. Updates and the end sent from
                // finger 4 are ignored, so both counts stay at 1.
                GameObject fm = w.Main.m_FingerManager.gameObject;
                Drag(fm, 3, ContinuousGesturePhase.Started);
                Drag(fm, 4, ContinuousGesturePhase.Updated);
                Drag(fm, 4, ContinuousGesturePhase.Ended);
                Assert.Equal(1, Count(w, "Game.OnDragUpdate"));
                Assert.Equal(1, Count(w, "Game.OnDragEnd"));
                // Finger 3 updates and ends the drag. An update after the end is ignored, so both
                // counts stop at 2.
                Drag(fm, 3, ContinuousGesturePhase.Updated);
                Drag(fm, 3, ContinuousGesturePhase.Ended);
                Drag(fm, 3, ContinuousGesturePhase.Updated);
                Assert.Equal(2, Count(w, "Game.OnDragUpdate"));
                Assert.Equal(2, Count(w, "Game.OnDragEnd"));
            }
        }

        /// <summary>
        /// Samples FingerManager.IsOverUI once per frame, so the test can read the value as it
        /// stood during the last Step.
        /// </summary>
        sealed class Probe : MonoBehaviour
        {
            public bool Over;

            void Update()
            {
                Over = FingerManager.IsOverUI;
            }
        }

        [Fact]
        public void IsOverUIWhenAGraphicIsUnderTheTouch()
        {
            using (World w = new World(false))
            {
                w.Boot();
                // An Image whose screen rect spans 0 to 100 on both axes gives the touch something
                // to hit.
                new GameObject("Button").AddComponent<Image>().screenRect = new Rect(0, 0, 100, 100);
                Probe p = new GameObject("Probe").AddComponent<Probe>();
                // A touch at x 500, y 100 lies outside that rect, so IsOverUI is false.
                EngineHost.SetTouches(Touch(0, TouchPhase.Began, 500));
                w.Step();
                Assert.False(p.Over);
                EngineHost.SetTouches(new Touch { position = new Vector2(50, 50) });
                w.Step();
                Assert.True(p.Over);
                // No touches: the pointer, left at the last touch, decides.
                w.Step();
                Assert.True(p.Over);
                // With the EventSystem under Main switched off, the same touch no longer counts as
                // over the UI.
                GameObject.Find("Main/EventSystem").SetActive(false);
                EngineHost.SetTouches(new Touch { position = new Vector2(50, 50) });
                w.Step();
                Assert.False(p.Over);
            }
        }

        [Fact]
        public void TriggerAndCollisionReachLuaAsOwnAndOtherName()
        {
            using (World w = new World(false))
            {
                // Game.Empty is added to the boot script so that a game table without handlers can
                // be swapped in later.
                w.Boot("function Game.Empty() return {} end");
                GameObject hero = new GameObject("Hero");
                hero.AddComponent<MonoActor>();
                GameObject wall = new GameObject("Wall");
                Collider col = wall.AddComponent<Collider>();
                // Trigger and collision both arrive in Lua as Game.OnTriggerEnter with the actor's
                // name and then the other object's name, which is why two identical lines are
                // expected.
                hero.SendMessage("OnTriggerEnter", col);
                hero.SendMessage("OnCollisionEnter", new Collision(wall));
                Assert.Equal(2, w.Logs.FindAll(l => l == "Game.OnTriggerEnter\tHero\tWall").Count);
                // A game table without the handler: nothing is sent, nothing fails.
                w.Main.GameInitOK((LuaTable)Util.CallMethod("Game", "Empty")[0]);
                hero.SendMessage("OnTriggerEnter", col);
                hero.SendMessage("OnCollisionEnter", new Collision(wall));
                Assert.Equal(2, Count(w, "Game.OnTriggerEnter"));
                Assert.DoesNotContain(LogType.Exception, w.LogTypes);
            }
        }

        /// <summary>
        /// Lua helper for the timer test. For key k it creates one table in Game.Tab[k] and one
        /// function in Game[k] on the first call, reuses them on later calls, and returns them with
        /// a fresh {n = 7}. The function prints Tick plus k, whether its first argument is that
        /// same table, and the n field of its second argument.
        /// </summary>
        const string TimerLua = @"
Game.Tab = {}
function Game.T(k)
  Game.Tab[k] = Game.Tab[k] or {}
  Game[k] = Game[k] or function(t, d) print('Tick' .. k, t == Game.Tab[k], d and d.n) end
  return Game.Tab[k], Game[k], {n = 7}
end";

        [Fact]
        public void LuaTimersFireOnceNTimesOrLoopUntilRemoved()
        {
            using (World w = new World(false))
            {
                w.Boot(TimerLua);
                // Six keys give six independent table and function pairs.
                WaitingTimeToCallbak t = WaitingTimeToCallbak.Instance;
                Dictionary<string, object[]> r = new Dictionary<string, object[]>();
                foreach (string k in new[] { "A", "B", "C", "D", "E", "F" })
                {
                    r[k] = Util.CallMethod("Game", "T", k);
                }
                LuaTable Tab(string k) { return (LuaTable)r[k][0]; }
                LuaFunction Fn(string k) { return (LuaFunction)r[k][1]; }
                // A fires once with a data table, which prints as 7. B fires three times. C
                // repeats until removed. D's two timers are removed together below. E has a count
                // of 0 yet still fires once. F has two identical timers, of which only one is
                // removed.
                int once = t.AddTimerEvent(0.01f, Tab("A"), Fn("A"), (LuaTable)r["A"][2]);
                int three = t.AddTimerEvent(0.01f, Tab("B"), Fn("B"), 3);
                int loop = t.AddTimerEvent(0.01f, Tab("C"), Fn("C"), true);
                t.AddTimerEvent(0.01f, Tab("D"), Fn("D"));
                t.AddTimerEvent(0.01f, Tab("D"), Fn("D"), 2);
                int zero = t.AddTimerEvent(0.01f, Tab("E"), Fn("E"), 0);
                int f1 = t.AddTimerEvent(0.01f, Tab("F"), Fn("F"));
                int f2 = t.AddTimerEvent(0.01f, Tab("F"), Fn("F"));
                // Tables and functions handed over on another call still match.
                object[] d = Util.CallMethod("Game", "T", "D"), f = Util.CallMethod("Game", "T", "F");
                // Removing by table alone drops both D timers. Removing by table and function
                // drops only the first of the two F timers, f1.
                t.RemoveTimerEvent((LuaTable)d[0]);
                t.RemoveTimerEvent((LuaTable)f[0], (LuaFunction)f[1]);
                Assert.True(t.IsEventexist(once));
                Assert.False(t.IsEventexist(f1));
                Assert.True(t.IsEventexist(f2));

                // Steps for up to 5 seconds until every finite timer has run its course and the
                // loop has fired at least three times.
                Assert.True(w.StepUntil(() => Count(w, "TickA") == 1 && Count(w, "TickB") == 3 && Count(w, "TickC") >= 3
                    && Count(w, "TickE") == 1 && Count(w, "TickF") == 1, 5));
                // A received its data table, hence the 7. B was added with a count, gets no data
                // and prints nil.
                Assert.True(w.Logged("TickA\ttrue\t7"));
                Assert.True(w.Logged("TickB\ttrue\tnil"));
                // Finished timers no longer exist, while the loop stays registered until it is
                // removed.
                Assert.False(t.IsEventexist(once) || t.IsEventexist(three) || t.IsEventexist(zero) || t.IsEventexist(f2));
                Assert.True(t.IsEventexist(loop));
                t.RemoveTimerEvent(loop);
                // After the removal, 0.08 seconds of further steps add no ticks anywhere, and D
                // never ran at all.
                int loops = Count(w, "TickC");
                w.StepUntil(() => false, 0.08);
                Assert.Equal(new[] { 1, 3, loops, 0, 1, 1 },
                    new[] { Count(w, "TickA"), Count(w, "TickB"), Count(w, "TickC"), Count(w, "TickD"), Count(w, "TickE"), Count(w, "TickF") });
                Assert.False(t.IsEventexist(loop));
            }
        }

        [Fact]
        public void LocalizedLabelsFromMainTableOrFromLuaOnceReady()
        {
            using (World w = new World())
            {
                // Made before the start: the labels wait until Lua is bound, then ask the sample game table once.
                GameObject label = new GameObject("Label");
                label.AddComponent<Text>();
                // The label left at its default table type is routed to Game.SetStringByCH. The
                // one set to Conf_LanguageByCX is routed to Game.SetStringByCX.
                label.AddComponent<LanguageSetting>().langueID = 12;
                GameObject cx = new GameObject("Cx");
                cx.AddComponent<Text>();
                LanguageSetting lcx = cx.AddComponent<LanguageSetting>();
                lcx.tableType = TableType.Conf_LanguageByCX;
                lcx.langueID = 7;
                w.Boot();
                // Each label calls its Lua setter exactly once across the three steps, passing the
                // Text, the id and the string w.Lang gives for that id.
                w.Step(3);
                Assert.Equal(new[] { "Game.SetStringByCH\tLabel (UnityEngine.UI.Text)\t12\t" + w.Lang(12) }, w.Logs.FindAll(l => l.StartsWith("Game.SetStringByCH")));
                Assert.Equal(new[] { "Game.SetStringByCX\tCx (UnityEngine.UI.Text)\t7\t" + w.Lang(7) }, w.Logs.FindAll(l => l.StartsWith("Game.SetStringByCX")));

                // A Conf_LanguageBeforeInit label set up while inactive fills its text from the
                // main table the moment it is activated, without any Lua call, so the
                // SetStringByCH count stays at one.
                GameObject before = new GameObject("Before");
                before.SetActive(false);
                Text text = before.AddComponent<Text>();
                LanguageSetting ls = before.AddComponent<LanguageSetting>();
                ls.tableType = TableType.Conf_LanguageBeforeInit;
                ls.langueID = 7;
                before.SetActive(true);
                Assert.Equal("确定", text.text);
                Assert.Equal(w.Lang(7), text.text);
                w.Step();
                Assert.Single(w.Logs.FindAll(l => l.StartsWith("Game.SetStringByCH")));
            }
        }
    }
}
