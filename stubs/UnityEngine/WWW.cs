// Stand-in for the Unity engine: WWW (file:// and http(s):// loads on a background thread).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_http = new HttpClient();
        readonly string m_url;
        byte[] m_bytes;
        string m_error;
        volatile bool m_done;

        public WWW(string url)
        {
            m_url = url;
            Task.Run(Load);
        }

        void Load()
        {
            try
            {
                if (m_url.StartsWith("file://"))
                {
                    string p = m_url.Substring(7);
                    if (File.Exists(p)) m_bytes = File.ReadAllBytes(p);
                    else m_error = "Couldn't open file " + p;
                }
                else
                {
                    using (HttpResponseMessage r = s_http.GetAsync(m_url).GetAwaiter().GetResult())
                    {
                        m_bytes = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        if (!r.IsSuccessStatusCode) m_error = (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            m_done = true;
        }

        public string url { get { return m_url; } }
        public bool isDone { get { return m_done; } }
        /// <summary>
        /// Jumps from 0 to 1, unlike Unity's WWW, which reports download progress in between.
        /// </summary>
        public float progress { get { return m_done ? 1 : 0; } }
        public string error { get { return m_done ? m_error : null; } }
        public byte[] bytes { get { return m_done && m_bytes != null ? m_bytes : new byte[0]; } }

        public string text
        {
            get
            {
                byte[] b = bytes;
                int bom = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, bom, b.Length - bom);
            }
        }

        public override bool keepWaiting { get { return !m_done; } }

        /// <summary>
        /// Does nothing, so a running load is not stopped, whereas Unity's Dispose aborts it.
        /// </summary>
        public void Dispose() { }

        // %xx (UTF-8) 与 '+' 解码
        public static string UnEscapeURL(string s) { return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' ')); }
    }
}
