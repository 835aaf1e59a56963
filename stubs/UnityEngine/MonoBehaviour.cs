// Stand-in for the Unity engine: MonoBehaviour and the scene core (life cycle, Instantiate, Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (m_go == null || !m_go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
    }

    internal static class Scene
    {
        /// <summary>
        /// There is no LateUpdate slot, so a LateUpdate method is never called here, unlike Unity,
        /// which calls it after every Update.
        /// </summary>
        internal const int AWAKE = 0, START = 1, UPDATE = 2, FIXED = 3, ENABLE = 4, DISABLE = 5, DESTROY = 6, GUI = 7, PAUSE = 8, RENDER = 9;
        static readonly string[] s_names = { "Awake", "Start", "Update", "FixedUpdate", "OnEnable", "OnDisable", "OnDestroy", "OnGUI", "OnApplicationPause", "OnRenderImage" };
        static readonly int[] s_argc = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 2 };
        static readonly Dictionary<Type, MethodInfo[]> s_methods = new Dictionary<Type, MethodInfo[]>();

        internal static List<GameObject> s_objects = new List<GameObject>();
        internal static List<Behaviour> s_behaviours = new List<Behaviour>();
        internal static List<Object> s_doomed = new List<Object>();

        // 任意访问级别, 从派生类向上找
        internal static MethodInfo FindMethod(Type t, string name, int argc)
        {
            for (; t != null && t != typeof(Component); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argc) return m;
            return null;
        }

        internal static void Invoke(object target, MethodInfo m, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
        }

        internal static void Call(Behaviour b, int which, params object[] args)
        {
            MethodInfo[] ms;
            Type t = b.GetType();
            if (!s_methods.TryGetValue(t, out ms))
            {
                ms = new MethodInfo[s_names.Length];
                for (int i = 0; i < ms.Length; i++) ms[i] = FindMethod(t, s_names[i], s_argc[i]);
                s_methods[t] = ms;
            }
            // A Start that returns IEnumerator is invoked and its enumerator dropped, so none of
            // its body runs, unlike Unity, which runs such a Start as a coroutine.
            if (ms[which] != null) Invoke(b, ms[which], s_argc[which] == 0 ? null : args);
        }

        // 按当前激活状态补调 Awake / OnEnable / OnDisable
        internal static void Refresh(Behaviour b)
        {
            if (b.m_go == null || b.m_destroyed) return;
            bool act = b.m_go.activeInHierarchy;
            if (act && !b.m_awake)
            {
                b.m_awake = true;
                Call(b, AWAKE);
                act = b.m_go.activeInHierarchy && !b.m_destroyed;
            }
            if (!act) Coroutines.StopAll(b);
            bool on = act && b.m_enabled;
            if (on == b.m_on) return;
            b.m_on = on;
            Call(b, on ? ENABLE : DISABLE);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.m_comps.ToArray()) if (c is Behaviour b) Refresh(b);
            foreach (Transform t in go.transform.m_children.ToArray()) RefreshTree(t.m_go);
        }

        internal static Object Clone(Object o)
        {
            // Returns the first component of that type on the copy, unlike Unity, which returns
            // the copy of the very component passed in; the two differ when a GameObject holds
            // several of one type.
            if (o is Component oc) return ((GameObject)Clone(oc.gameObject)).GetComponent(oc.GetType());
            if (!(o is GameObject g))
            {
                Object r = o.RawCopy();
                r.name = o.name + "(Clone)";
                return r;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CopyTree(g, null, map);
            root.name = g.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> kv in map)
                if (kv.Key is Component src && !(src is Transform)) CopyFields(src, kv.Value, map);
            RefreshTree(root);
            return root;
        }

        static GameObject CopyTree(GameObject g, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject n = new GameObject(g.name) { layer = g.layer, tag = g.tag, m_active = g.m_active };
            Transform s = g.transform, d = n.transform;
            d.localPosition = s.localPosition;
            d.localRotation = s.localRotation;
            d.localScale = s.localScale;
            d.localEulerAngles = s.localEulerAngles;
            d.m_parent = parent;
            if (parent != null) parent.m_children.Add(d);
            map[g] = n;
            map[s] = d;
            foreach (Component c in g.m_comps)
            {
                if (c is Transform) continue;
                Component k = (Component)Activator.CreateInstance(c.GetType(), true);
                n.Attach(k);
                map[c] = k;
                if (k is Behaviour b)
                {
                    b.m_enabled = ((Behaviour)c).m_enabled;
                    s_behaviours.Add(b);
                }
            }
            foreach (Transform t in s.m_children) CopyTree(t.m_go, d, map);
            return n;
        }

        // 字段逐个复制; 指向被复制层级内部的引用改指向副本
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            // Copies every instance field, private and unserialized ones included, and gives each
            // UnityEvent a fresh instance with no listeners, unlike Unity, which copies only
            // serialized fields, persistent listeners among them.
            for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(src);
                    Object r;
                    if (v is Object ov && map.TryGetValue(ov, out r)) v = r;
                    else if (v is Events.UnityEvent) v = Activator.CreateInstance(v.GetType());
                    f.SetValue(dst, v);
                }
        }

        internal static void Destroy(Object o, bool now)
        {
            if (o is null || o.m_destroyed) return;
            if (!now)
            {
                // Queued objects are destroyed at the end of Step, after OnGUI and end-of-frame
                // coroutines, unlike Unity, which destroys them after the current Update loop and
                // before rendering.
                if (!s_doomed.Contains(o)) s_doomed.Add(o);
                return;
            }
            if (o is GameObject g)
            {
                List<GameObject> all = new List<GameObject>();
                CollectTree(g, all);
                foreach (GameObject x in all) foreach (Component c in x.m_comps.ToArray()) if (c is Behaviour b) Off(b);
                foreach (GameObject x in all)
                {
                    foreach (Component c in x.m_comps.ToArray()) Kill(c);
                    x.m_destroyed = true;
                    s_objects.Remove(x);
                }
                Transform t = g.transform;
                if (t.m_parent != null) t.m_parent.m_children.Remove(t);
            }
            else if (o is Component c)
            {
                // Destroying a Transform is silently ignored here, unlike Unity, which logs an
                // error and refuses.
                if (!(c is Transform)) Kill(c);
            }
            else o.m_destroyed = true;
        }

        static void CollectTree(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (Transform t in g.transform.m_children) CollectTree(t.m_go, all);
        }

        static void Off(Behaviour b)
        {
            Coroutines.StopAll(b);
            if (!b.m_on) return;
            b.m_on = false;
            Call(b, DISABLE);
        }

        static void Kill(Component c)
        {
            if (c.m_destroyed) return;
            if (c is Behaviour b)
            {
                Off(b);
                s_behaviours.Remove(b);
                if (b.m_awake) Call(b, DESTROY);
            }
            c.m_destroyed = true;
            c.m_go.m_comps.Remove(c);
        }

        internal static void FlushDestroyed()
        {
            while (s_doomed.Count > 0)
            {
                Object o = s_doomed[0];
                s_doomed.RemoveAt(0);
                Destroy(o, true);
            }
        }

        internal static void ForEach(int which, bool started, params object[] args)
        {
            foreach (Behaviour b in s_behaviours.ToArray())
            {
                if (!b.m_on) continue;
                if (!b.m_started)
                {
                    if (started) continue;
                    b.m_started = true;
                    Call(b, START);
                    if (!b.m_on) continue;
                }
                Call(b, which, args);
            }
        }
    }
}
