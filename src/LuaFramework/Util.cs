/*
 * Gives static helpers for a Lua-driven Unity client: folder paths, string and flag settings kept
 * in PlayerPrefs, lowercase-hex MD5 digests, readable byte sizes, logging, telemetry form posts
 * that are sent without waiting, and numeric comparison of dotted version strings. CallMethod,
 * LuaHelper and SDKUtil reach the managers only through Main.Instance, and they give null or drop
 * the call while it or the needed manager is null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace LuaFramework
{
    public static class Util
    {
        /// <summary>
        /// One client serves every post, and a request still running after 10 seconds is cancelled.
        /// PostOssWeb never reads the result, so that failure stays silent.
        /// </summary>
        private static HttpClient s_OssClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// 可写的资源根目录，以 "/" 结尾
        /// </summary>
        public static string DataPath
        {
            get { return Application.persistentDataPath + "/" + AppConst.AppName + "/"; }
        }

        /// <summary>
        /// 安装包自带资源（StreamingAssets）的 WWW 地址，以 "/" 结尾
        /// </summary>
        public static string AppContentPath()
        {
            return "file://" + Application.streamingAssetsPath + "/";
        }

        public static string LoadStrInLocal(string key, string defaultValue)
        {
            return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : defaultValue;
        }

        public static void SaveStrInLocal(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            // Save writes to disk at once, so the value is kept even if the app is killed right
            // after, and each call pays for that write.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// 以整数保存，非 0 为 true
        /// </summary>
        public static bool LoadBoolLocal(string key, bool defaultValue)
        {
            // Any nonzero stored int reads as true, e.g. 2 gives true and 0 gives false.
            return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) != 0 : defaultValue;
        }

        public static bool NetAvailable
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }

        public static void QuitGame()
        {
            Application.Quit();
        }

        public static string md5(string source)
        {
            return ToHex(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(source)));
        }

        /// <summary>
        /// 文件不存在时返回空串
        /// </summary>
        public static string md5file(string file)
        {
            if (!File.Exists(file))
            {
                return string.Empty;
            }
            using (FileStream fs = File.OpenRead(file))
            {
                // Hashes straight from the stream, so the file is not read into memory whole.
                return ToHex(MD5.Create().ComputeHash(fs));
            }
        }

        static string ToHex(byte[] hash)
        {
            // Each byte becomes two lowercase hex digits, e.g. 0x0A gives "0a", so a 16-byte MD5
            // yields 32 characters.
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 例：512 -> "512B"，1536 -> "1.5KB"，3145728 -> "3MB"
        /// </summary>
        public static string ConverToSizeUnit(long size)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double value = size;
            int unit = 0;
            // Divides by 1024 until the value is below 1024 or reaches GB. For example, 1536 gives
            // 1.5 KB, 5 TB stays as "5120GB", and -2048 never divides, so it gives "-2048B".
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            // "0.##" rounds to two decimals and drops trailing zeros, so 1100 bytes (1.07421875
            // KB) shows as "1.07KB". The invariant culture keeps "." as the separator.
            return value.ToString("0.##", CultureInfo.InvariantCulture) + units[unit];
        }

        public static void Log(string str)
        {
            Debug.Log(str);
        }

        public static void LogError(string str)
        {
            Debug.LogError(str);
        }

        /// <summary>
        /// 测试日志：只在 AppConst.TestLog 打开时输出
        /// </summary>
        public static void TLogWarning(string str)
        {
            if (AppConst.TestLog)
            {
                Debug.LogWarning(str);
            }
        }

        /// <summary>
        /// 向 AppConst.OssWebUrl 异步 POST 一条采集数据：type 加上成对的 key、value。
        /// 不等待结果，任何失败都忽略。
        /// </summary>
        public static void PostOssWeb(string type, string[] keyValues)
        {
            try
            {
                List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
                fields.Add(new KeyValuePair<string, string>("type", type));
                // Reads keyValues as key, value pairs, and an odd last element is dropped:
                // {"a","1","b"} posts type and a=1 only. A null array throws here and the catch
                // swallows it.
                for (int i = 0; i + 1 < keyValues.Length; i += 2)
                {
                    fields.Add(new KeyValuePair<string, string>(keyValues[i], keyValues[i + 1]));
                }
                // PostAsync returns at once, and reading t.Exception marks a failed task's
                // exception as observed. The response status is never checked, and the catch
                // covers only errors thrown while building the request.
                s_OssClient.PostAsync(AppConst.OssWebUrl, new FormUrlEncodedContent(fields))
                    .ContinueWith(t => t.Exception);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 启动进度采集（10 到 100 的步骤号）
        /// </summary>
        public static void PostOssWeb_StartProgress(int step)
        {
            PostOssWeb("StartProgress", new string[] { "Step", step.ToString() });
        }

        /// <summary>
        /// 调用 Lua 函数 module.func，返回其结果；没有 LuaManager 时返回 null
        /// </summary>
        public static object[] CallMethod(string module, string func, params object[] args)
        {
            // Gives null instead of throwing while Lua is not ready, so callers must null-check
            // the result.
            if (Main.Instance == null || Main.Instance.m_LuaManager == null)
            {
                return null;
            }
            // Joins the name as "module.func", e.g. ("Game", "Start") calls "Game.Start".
            return Main.Instance.m_LuaManager.CallFunction(module + "." + func, args);
        }

        public static void ClearMemory()
        {
            GC.Collect();
        }
    }

    /// <summary>
    /// Accessors for Lua: each gives null while Main.Instance is null, and otherwise the manager
    /// field as it stands, which may itself be null.
    /// </summary>
    public static class LuaHelper
    {
        public static GameManager GetGameManager()
        {
            return Main.Instance == null ? null : Main.Instance.m_GameManager;
        }

        public static ResourceManager GetResManager()
        {
            return Main.Instance == null ? null : Main.Instance.m_ResourceManager;
        }

        public static ThreadManager GetThreadManager()
        {
            return Main.Instance == null ? null : Main.Instance.m_ThreadManager;
        }

        public static ObjectPoolManager GetObjectPoolManager()
        {
            return Main.Instance == null ? null : Main.Instance.m_ObjectPoolManager;
        }
    }

    public static class SDKUtil
    {
        /// <summary>
        /// 交给平台桥接层；还没有桥接管理器时丢弃
        /// </summary>
        public static void SendMsg2SDK(enSDKOperateType type)
        {
            // Without a bridge manager the message is dropped, not queued.
            if (Main.Instance != null && Main.Instance.m_PlatformBridgeManager != null)
            {
                Main.Instance.m_PlatformBridgeManager.SendMsg2SDK(type);
            }
        }
    }
}

namespace LuaFramework.Common
{
    public static class DataHelper
    {
        /// <summary>
        /// a 的版本号是否高于 b：按 "." 分段逐段比较数字，缺少或非数字的段当 0。
        /// 例：1.0.0.10 高于 1.0.0.9；1.0 与 1.0.0 相同。
        /// </summary>
        public static bool IsVersionHigh(string a, string b)
        {
            // Null becomes "", whose single empty segment counts as 0. Segments compare as
            // numbers, so "1.2" is not higher than "1.10", and equal versions give false.
            string[] pa = (a ?? string.Empty).Trim().Split('.');
            string[] pb = (b ?? string.Empty).Trim().Split('.');
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                long va = VersionPart(pa, i);
                long vb = VersionPart(pb, i);
                if (va != vb)
                {
                    return va > vb;
                }
            }
            return false;
        }

        static long VersionPart(string[] parts, int i)
        {
            long v;
            // Missing segments, non-numeric ones such as "3beta", and values too large for a long
            // all count as 0, and surrounding spaces are trimmed.
            return i < parts.Length && long.TryParse(parts[i].Trim(), out v) ? v : 0;
        }
    }
}
