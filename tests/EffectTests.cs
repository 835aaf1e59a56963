/*
 * Checks the shielded-word filter, floating HUD numbers, camera shake, a move that notifies Lua,
 * the glow image effect, UI depth handling, and the file and on-screen logger. Most tests build
 * objects inside a World, advance frames with Step or StepUntil, and observe the results through
 * transforms, the Graphics blit record, log files under AppConst.logPath or the captured log.
 * StepUntil runs frames until its condition holds or the given seconds pass, so timing assertions
 * are bounded by those limits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using LuaFramework;
using LuaInterface;
using MYGame.Effect;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Debug = UnityEngine.Debug;

namespace Tests
{
    public class EffectTests
    {
        [Fact]
        public void WordFilterMasksLongerWordsFirstAndKeepsSpacesInLanguage3()
        {
            // AppConst.Language is static, so it is saved here and restored in finally so that
            // other tests are not affected.
            int lang = AppConst.Language;
            try
            {
                MCShieldedWordManager f = MCShieldedWordManager.GetInstance();
                AppConst.Language = 3;
                // The list holds a duplicate ab, a blank and an empty entry, and none of these
                // masks the spaces in the sample.
                f.LoadShieldedWord(new[] { "ab", " ", "", "x", "xyz", "abcdefg", "ab" });
                Assert.True(f.HasLoad());
                // 1, 2, 3 and capped 3 asterisks; "ab" and "x" inside longer words are masked last.
                Assert.Equal("* *** ** ***", f.CheckShieldedWord("x abcdefg ab xyz"));
                // Text without listed words and empty input come back unchanged.
                Assert.Equal("hello", f.CheckShieldedWord("hello"));
                Assert.Equal("", f.CheckShieldedWord(""));
            }
            finally
            {
                AppConst.Language = lang;
            }
        }

        [Fact]
        public void HudNumbersShowEachTypeClearOnCampChangeSeparateAndExpire()
        {
            using (World w = new World(false))
            {
                GameObject prefab = new GameObject("Num");
                prefab.AddComponent<Text>();
                prefab.SetActive(false);
                HUDText hud = new GameObject("Hud").AddComponent<HUDText>();
                hud.SetTextPrefab(prefab);
                Transform tr = hud.transform;
                // Adds one number of the given type and returns the text of the newest child,
                // which is where that number appears.
                string Show(float v, emHUDValueType type, int buff = 0)
                {
                    hud.HUDValueEdit(v, 0, 1, (int)type, buff);
                    return tr.GetChild(tr.childCount - 1).GetComponent<Text>().text;
                }
                // The expected strings are pinned exactly. -12.4 shows as -12, buff values carry
                // one decimal and a percent sign, buff 21 shows a single character without a
                // value, and buff 25 and the None type give empty text.
                Assert.Equal("+BD", Show(12.6f, emHUDValueType.emHUDValueType_Restore));
                Assert.Equal("-12", Show(-12.4f, emHUDValueType.emHUDValueType_NormalDamage));
                Assert.Equal("御BC.F%", Show(-12.5f, emHUDValueType.emHUDValueType_BuffValue, 3));
                Assert.Equal("攻12.5%", Show(12.5f, emHUDValueType.emHUDValueType_BuffValue, 4));
                Assert.Equal("毒-12.5%", Show(12.5f, emHUDValueType.emHUDValueType_BuffValue, 18));
                Assert.Equal("眩", Show(1, emHUDValueType.emHUDValueType_BuffValue, 21));
                Assert.Equal("", Show(1, emHUDValueType.emHUDValueType_BuffValue, 25));
                Assert.Equal("爆+H", Show(7, emHUDValueType.emHUDValueType_Crit));
                Assert.Equal("爆-0", Show(0, emHUDValueType.emHUDValueType_Crit));
                Assert.Equal("xL.P", Show(1.5f, emHUDValueType.emHUDValueType_Others));
                Assert.Equal("", Show(5, emHUDValueType.emHUDValueType_None));

                // A separate time of 0.5 s keeps numbers added together apart. Changing the third
                // argument from 1 to 2 clears the earlier numbers, leaving only the three new
                // ones.
                hud.SetSeparateTime(0.5f);
                for (int i = 0; i < 3; i++)
                {
                    hud.HUDValueEdit(5, 0, 2, 2, 0);
                }
                Stopwatch clock = Stopwatch.StartNew();
                w.Step();
                Assert.Equal(3, tr.childCount);
                // The new children are named 11, 12 and 13, and each later number sits lower than
                // the one before it.
                float y0 = tr.Find("11").localPosition.y, y1 = tr.Find("12").localPosition.y, y2 = tr.Find("13").localPosition.y;
                Assert.True(y0 > y1 && y1 > y2, y0 + " " + y1 + " " + y2);
                Assert.True(hud.isVisible);
                // A number with no stay expires between 1.4 and 4 seconds after it was added, and
                // the next step removes the objects.
                Assert.True(w.StepUntil(() => !hud.isVisible, 4));
                Assert.InRange(clock.Elapsed.TotalSeconds, 1.4, 4);
                w.Step();
                Assert.Equal(0, tr.childCount);

                // With a stay of 0.8 s the number holds its height (the y path starts at 50 and
                // rises from 0.3 s on) until 1.1 s, then rises before it expires at 1.5 s.
                clock.Restart();
                hud.HUDValueEdit(5, 0.8f, 2, 2, 0);
                Transform num = tr.GetChild(0);
                float top = 0;
                w.Step();
                Assert.True(w.StepUntil(() =>
                {
                    if (tr.childCount == 0) return true;
                    if (clock.Elapsed.TotalSeconds < 1.0) Assert.Equal(50f, num.localPosition.y);
                    top = Math.Max(top, num.localPosition.y);
                    return false;
                }, 4));
                Assert.True(top > 60, top.ToString());

                // Disabling clears; a disabled HUD adds nothing.
                hud.HUDValueEdit(5, 0, 2, 2, 0);
                hud.enabled = false;
                hud.HUDValueEdit(5, 0, 2, 2, 0);
                w.Step();
                Assert.Equal(0, tr.childCount);
            }
        }

        [Fact]
        public void CameraShakeMovesThenRestores()
        {
            using (World w = new World(false))
            {
                GameObject cam = new GameObject("Cam");
                cam.AddComponent<Camera>();
                cam.transform.localPosition = new Vector3(1, 2, 3);
                ShakeCamera s = new GameObject("Shaker").AddComponent<ShakeCamera>();
                // SetCamera chooses the object whose position is shaken.
                s.SetCamera(cam);
                s.Shake(3, 2);
                // A Shake call made while a shake is running is ignored.
                s.Shake(50, 5);
                List<Vector3> seen = new List<Vector3> { cam.transform.localPosition };
                Assert.True(w.StepUntil(() =>
                {
                    // Only changed positions are recorded, so the list holds one entry per
                    // distinct offset.
                    if (seen[seen.Count - 1] != cam.transform.localPosition) seen.Add(cam.transform.localPosition);
                    return !s.isshakeCamera;
                }, 3));
                // Rest, three steps of ±0.2 on each axis (the second Shake was ignored), rest.
                float[] xs = seen.ConvertAll(p => (float)Math.Round(p.x, 3)).ToArray();
                Assert.Equal(new[] { 1f, 0.8f, 1.2f, 0.8f, 1f }, xs);
                Assert.Equal(new Vector3(1, 2, 3), cam.transform.localPosition);
                // The second offset, with x at 1.2, has y at 2.2.
                Assert.Equal(2.2f, seen[2].y, 3);
            }
        }

        [Fact]
        public void MoveByReachesTheEndRestoresInertiaAndCallsLuaOnce()
        {
            using (World w = new World(false))
            {
                // Game.Fn returns Game.Moved, which gives MoveBy a LuaFunction, and Moved prints
                // the line the test waits for.
                w.Boot("function Game.Moved() print('Moved') end function Game.Fn() return Game.Moved end");
                ScrollRect sr = new GameObject("Scroll").AddComponent<ScrollRect>();
                GameObject content = new GameObject("Content"), item = new GameObject("Item");
                content.transform.SetParent(sr.transform);
                item.transform.SetParent(content.transform);
                item.transform.localPosition = new Vector3(1, 0, 0);
                TransMove m = item.AddComponent<TransMove>();
                // MoveBy moves relative to the start over 0.2 s, from x 1 to 11, and switches off
                // the enclosing ScrollRect's inertia immediately.
                m.MoveBy(new Vector3(10, 0, 0), 0.2f, (LuaFunction)Util.CallMethod("Game", "Fn")[0]);
                Assert.False(sr.inertia);
                bool between = false;
                // Records whether a position strictly between start and end was seen, which shows
                // the move is spread over frames.
                Assert.True(w.StepUntil(() =>
                {
                    float x = item.transform.localPosition.x;
                    between |= x > 1 && x < 11;
                    return w.Logged("Moved");
                }, 2));
                Assert.True(between);
                // At the end the item sits exactly on the target, inertia is back on, and further
                // steps do not call Lua again.
                Assert.Equal(new Vector3(11, 0, 0), item.transform.localPosition);
                Assert.True(sr.inertia);
                w.Step(3);
                Assert.Single(w.Logs.FindAll(l => l == "Moved"));
            }
        }

        [Fact]
        public void GlowBindsQuarterTextureAndBlitsEachFrame()
        {
            using (World w = new World(false))
            {
                GameObject camGo = new GameObject("MainCam") { tag = "MainCamera" };
                camGo.AddComponent<Camera>();
                camGo.AddComponent<GlowEffect>();
                w.Step(3);
                // The effect blits once per step.
                Assert.Equal(3, Graphics.BlitCount);
                Material mat = Graphics.LastBlitMaterial;
                Assert.Equal("ElsaFen/GlowBlend", mat.shader.name);
                // The glow texture is 270 by 480 and is also the target of the child camera named
                // You should never see me, haha, which clears to a solid color.
                RenderTexture glow = (RenderTexture)mat.GetTexture("_GlowTex");
                Assert.Equal(new[] { 270, 480 }, new[] { glow.width, glow.height });
                Camera glowCam = camGo.transform.Find("You should never see me, haha").GetComponent<Camera>();
                Assert.Same(glow, glowCam.targetTexture);
                Assert.Equal(CameraClearFlags.SolidColor, glowCam.clearFlags);
                Assert.NotNull(Graphics.LastBlitSource);
                // A null destination in Graphics.Blit draws to the screen.
                Assert.Null(Graphics.LastBlitDest);
                // destroying the camera frees the glow texture and the blend material
                UnityEngine.Object.Destroy(camGo);
                w.Step(1);
                Assert.True(mat == null);
                // GetTemporary returning the same texture shows it was released back to the
                // temporary pool.
                Assert.Same(glow, RenderTexture.GetTemporary(270, 480));
            }
        }

        [Fact]
        public void UIDepthAddsCanvasOnceAndSetsParticleDepthOnInactiveChildren()
        {
            using (World w = new World(false))
            {
                GameObject go = new GameObject("Panel");
                UIDepthManager d = go.AddComponent<UIDepthManager>();
                // Depth reads 0 before any SetUIDepth call.
                Assert.Equal(0, d.GetUIDepth());
                // Repeated calls reuse the Canvas and GraphicRaycaster added by the first call,
                // turn on overrideSorting and keep the last depth.
                d.SetUIDepth(7);
                d.SetUIDepth(9);
                Assert.Single(go.GetComponents<Canvas>());
                Assert.Single(go.GetComponents<GraphicRaycaster>());
                Assert.True(go.GetComponent<Canvas>().overrideSorting);
                Assert.Equal(9, d.GetUIDepth());

                GameObject fx = new GameObject("Fx"), off = new GameObject("Off");
                off.transform.SetParent(fx.transform);
                off.SetActive(false);
                Renderer r1 = fx.AddComponent<Renderer>(), r2 = off.AddComponent<Renderer>();
                // SetParticleDepth sets the sorting order on every renderer below fx, inactive
                // children included.
                d.SetParticleDepth(fx, 12);
                Assert.Equal(new[] { 12, 12 }, new[] { r1.sortingOrder, r2.sortingOrder });
            }
        }

        /// <summary>
        /// Reads the log file for one type (Error, Warning or Log) under AppConst.logPath.
        /// </summary>
        static string LogFile(string type)
        {
            return File.ReadAllText(Path.Combine(AppConst.logPath, type + ".txt"));
        }

        [Fact]
        public void LoggerWritesFilesForwardsFirstErrorAndListsOnScreen()
        {
            using (World w = new World(false))
            {
                // Turning IsShowLogger on before Boot also adds ShowFPS to Main; the next test
                // shows it is absent otherwise.
                AppConst.IsShowLogger = true;
                w.Boot();
                Assert.NotNull(w.Main.GetComponent<ShowFPS>());
                Debug.LogError("boom-1");
                Debug.LogError("boom-1");
                Debug.LogWarning("warn-1");
                Debug.Log("info-1");
                // After 31 steps the queued entries are in the files. Both copies of the error are
                // written, but only one line for it reaches Lua through ErrLogPart.OnHandleLog,
                // and warnings are not forwarded at all. The on-screen list keeps entries that
                // start with the message.
                w.Step(31);
                Assert.Equal(2, Regex.Matches(LogFile("Error"), "boom-1").Count);
                Assert.Contains("warn-1", LogFile("Warning"));
                Assert.Contains("info-1", LogFile("Log"));
                Assert.Single(w.Logs.FindAll(l => l.StartsWith("ErrLogPart.OnHandleLog") && l.Contains("boom-1")));
                Assert.DoesNotContain(w.Logs, l => l.StartsWith("ErrLogPart.OnHandleLog") && l.Contains("warn-1"));
                Assert.Contains(GameLogger.LogList, l => l.StartsWith("warn-1"));

                GameLogger logger = w.Main.m_LoggerManager;
                // The button at (10,10) switches the on-screen list. Its label reads Show after a
                // click with the flag off and Close after a click with it on.
                Vector2 toggle = new Vector2(10, 10);
                AppConst.IsShowLogger = false;
                EngineHost.ClickGUI(toggle);
                w.Step();
                Assert.Equal("Show", logger.btnString);
                AppConst.IsShowLogger = true;
                EngineHost.ClickGUI(toggle);
                w.Step();
                Assert.Equal("Close", logger.btnString);
                // The top row is the newest entry; clicking it removes it.
                Debug.Log("last-1");
                int n = GameLogger.LogList.Count;
                EngineHost.ClickGUI(new Vector2(100, 100));
                w.Step();
                Assert.Equal(n - 1, GameLogger.LogList.Count);
                Assert.DoesNotContain(GameLogger.LogList, l => l.StartsWith("last-1"));
                // A further click on the same button brings the label back to Show.
                EngineHost.ClickGUI(toggle);
                w.Step();
                Assert.Equal("Show", logger.btnString);
            }
        }

        [Fact]
        public void LoggerBudgetSkipsBeyond180AndHistoryKeeps200()
        {
            using (World w = new World(false))
            {
                w.Boot();
                // With IsShowLogger left off, Boot adds no ShowFPS.
                Assert.Null(w.Main.GetComponent<ShowFPS>());
                w.Step(31);
                // 250 entries are logged within one frame.
                for (int i = 0; i < 250; i++)
                {
                    Debug.Log("spam-" + i);
                }
                // The history queue holds more than 200 entries until the logger runs, and is then
                // trimmed to 200.
                Assert.True(GameLogger.m_AllLogQueue.Count > 200);
                w.Step(31);
                Assert.Equal(200, GameLogger.m_AllLogQueue.Count);
                // The file gets between 100 and 182 of the entries plus one line counting the
                // skipped rest, and the written and skipped entries add up to 250.
                string text = LogFile("Log");
                int written = Regex.Matches(text, @" spam-\d+\n").Count;
                Match skipped = Regex.Match(text, @"(\d+) log entries skipped");
                Assert.True(skipped.Success);
                Assert.Equal(250, written + int.Parse(skipped.Groups[1].Value));
                Assert.InRange(written, 100, 182);
            }
        }
    }
}
