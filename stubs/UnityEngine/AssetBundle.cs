// Stand-in for the Unity engine: AssetBundle and TextAsset. The stand-in's bundle is a plain zip archive whose entries
// are the assets, named by their path under lua/ (e.g. Main.lua); each loads as a TextAsset.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public byte[] bytes { get { return m_bytes; } }
        public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
    }

    public class AssetBundle : Object
    {
        ZipArchive m_zip;

        // 整个文件读进内存，包文件不被占用；不是zip时返回null
        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                return new AssetBundle { m_zip = new ZipArchive(new MemoryStream(File.ReadAllBytes(path))), name = Path.GetFileName(path) };
            }
            catch (System.Exception) { return null; }
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            ZipArchiveEntry e = m_zip == null ? null : m_zip.GetEntry(name);
            if (e == null) return null;
            MemoryStream data = new MemoryStream();
            using (Stream s = e.Open()) s.CopyTo(data);
            return new TextAsset(data.ToArray()) { name = Path.GetFileNameWithoutExtension(name) } as T;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_zip != null) m_zip.Dispose();
            m_zip = null;
        }
    }
}
