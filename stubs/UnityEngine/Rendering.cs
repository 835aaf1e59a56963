// Stand-in for the Unity engine: cameras, materials, render textures, canvas, assets, physics and IMGUI as plain objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, Default = 7 }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
        public RenderTexture targetTexture { get; set; }

        // 第一个激活且启用、tag 为 MainCamera 的相机
        public static Camera main
        {
            get
            {
                foreach (Behaviour b in Scene.s_behaviours)
                    if (b is Camera c && c.m_on && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        /// <summary>
        /// Copies just these four settings, while Unity's CopyFrom copies all camera settings and
        /// also moves this camera's transform to match the other.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            if (other is null) return;
            cullingMask = other.cullingMask;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            targetTexture = other.targetTexture;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, where Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        // 释放的临时纹理进池, 同尺寸同格式的下一次 GetTemporary 取回
        internal static readonly List<RenderTexture> s_pool = new List<RenderTexture>();

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            RenderTexture rt = s_pool.Find(t => t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
            if (rt is null) return new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
            s_pool.Remove(rt);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp) { s_pool.Add(temp); }

    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
        public void SetTexture(string name, Texture value) { m_textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return m_textures.TryGetValue(name, out t) ? t : null; }
    }

    // 只记录最近一次 Blit, 供测试读取
    public static class Graphics
    {
        public static Texture LastBlitSource;
        public static RenderTexture LastBlitDest;
        public static Material LastBlitMaterial;
        public static int BlitCount;

        public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null); }

        /// <summary>
        /// Only records the arguments and counts calls, and pass is ignored; Unity's Blit actually
        /// draws source into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            LastBlitSource = source;
            LastBlitDest = dest;
            LastBlitMaterial = mat;
            BlitCount++;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
    }

    public class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    public class Sprite : Object { }

    public class Font : Object
    {
        public delegate void FontTextureRebuildCallback();
    }

    public class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always finished here, unlike Unity, where an operation completes over later frames.
        /// </summary>
        public bool isDone { get { return true; } }
        public float progress { get { return 1; } }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Collision
    {
        public Collision(GameObject gameObject) { this.gameObject = gameObject; }
        public GameObject gameObject { get; private set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
    }

    public static class GUI
    {
        internal static Vector2? s_click;

        // 宿主点击落在矩形内的那一帧为 true; 一次点击只给第一个按钮
        public static bool Button(Rect position, string text)
        {
            if (s_click == null || !position.Contains(s_click.Value)) return false;
            s_click = null;
            return true;
        }

        /// <summary>
        /// Both Label overloads draw nothing, unlike Unity's GUI.Label.
        /// </summary>
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }
}
