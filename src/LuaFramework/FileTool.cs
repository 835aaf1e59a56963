using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace LuaFramework
{
    public static class FileTool
    {
        public static bool isExistFile(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// 文件不存在时返回 null；encoding 为 null 时用 UTF8
        /// </summary>
        public static string readAllText(string path, Encoding encoding)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            return File.ReadAllText(path, encoding ?? Encoding.UTF8);
        }

        /// <summary>
        /// 写入整个文件，自动创建上级目录，失败返回 false。
        /// 已有的文件总是被新内容替换：GameManager 以 overwrite=false 写 files.txt、VersionCode.txt，
        /// 它们可能已存在且必须更新；overwrite=true 只是先删掉旧文件再写。
        /// </summary>
        public static bool writeBytesToFile(string path, byte[] bytes, bool overwrite)
        {
            try
            {
                PrepareWrite(path, overwrite);
                File.WriteAllBytes(path, bytes);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("writeBytesToFile " + path + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 同 writeBytesToFile，UTF8（无 BOM）文本
        /// </summary>
        public static bool WriteAllText(string path, string text, bool overwrite)
        {
            return writeBytesToFile(path, new UTF8Encoding(false).GetBytes(text), overwrite);
        }

        static void PrepareWrite(string path, bool overwrite)
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            if (overwrite && File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static void createDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static bool deleteDirectory(string path, bool recursive)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, recursive);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("deleteDirectory " + path + ": " + e.Message);
                return false;
            }
        }

        public static void deleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static void deleteFile(List<string> paths)
        {
            foreach (string path in paths)
            {
                deleteFile(path);
            }
        }

        /// <summary>
        /// 字节数；文件不存在时为 0
        /// </summary>
        public static long getFileSize(string path)
        {
            FileInfo info = new FileInfo(path);
            return info.Exists ? info.Length : 0;
        }
    }
}
