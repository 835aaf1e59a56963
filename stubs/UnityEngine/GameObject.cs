// Stand-in for the Unity engine: GameObject and Transform (the scene hierarchy).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> m_comps = new List<Component>();
        internal bool m_active = true;
        readonly Transform m_tr;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_tr = new Transform();
            Attach(m_tr);
            Scene.s_objects.Add(this);
        }

        internal void Attach(Component c) { c.m_go = this; m_comps.Add(c); }

        public Transform transform { get { return m_tr; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted, unlike Unity, which throws when set to a tag that is not
        /// defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy { get { return m_active && (m_tr.m_parent == null || m_tr.m_parent.m_go.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            Scene.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (c is Behaviour b)
            {
                Scene.s_behaviours.Add(b);
                Scene.Refresh(b);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_comps) if (c is T x) return x;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_comps) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> l = new List<T>();
            foreach (Component c in m_comps) if (c is T x) l.Add(x);
            return l.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> l = new List<T>();
            Collect(l, includeInactive);
            return l.ToArray();
        }

        void Collect<T>(List<T> l, bool inactive)
        {
            if (!inactive && !activeInHierarchy) return;
            foreach (Component c in m_comps) if (c is T x) l.Add(x);
            foreach (Transform t in m_tr.m_children) t.m_go.Collect(l, inactive);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }

        /// <summary>
        /// The options argument is ignored and a missing receiver is never reported, unlike Unity,
        /// which logs an error under RequireReceiver when no component has the method.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            foreach (Component c in m_comps.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_destroyed) continue;
                MethodInfo m = Scene.FindMethod(c.GetType(), methodName, 1) ?? Scene.FindMethod(c.GetType(), methodName, 0);
                if (m != null) Scene.Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
        }

        // "a/b/c" 从根对象起按路径找, 否则按名字找激活的对象
        public static GameObject Find(string name)
        {
            string p = name.TrimStart('/');
            int i = p.IndexOf('/');
            foreach (GameObject g in Scene.s_objects.ToArray())
            {
                if (g.m_destroyed) continue;
                if (i < 0)
                {
                    if (g.name == p && g.activeInHierarchy) return g;
                }
                else if (g.m_tr.m_parent == null && g.name == p.Substring(0, i))
                {
                    Transform t = g.m_tr.Find(p.Substring(i + 1));
                    if (t != null && t.m_go.activeInHierarchy) return t.m_go;
                }
            }
            return null;
        }
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get; set; }

        public Transform parent { get { return m_parent; } set { SetParent(value); } }
        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }

        /// <summary>
        /// worldPositionStays is ignored and local position, rotation and scale are kept as they
        /// are, unlike Unity, which with true adjusts them so the world pose stays the same.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            Scene.RefreshTree(m_go);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string s in n.Split('/'))
            {
                t = t.m_children.Find(c => c.name == s);
                if (t == null) return null;
            }
            return t;
        }

        internal string Path() { return m_parent == null ? name : m_parent.Path() + "/" + name; }
    }

    public class RectTransform : Transform
    {
        public delegate void ReapplyDrivenProperties(RectTransform driven);
    }
}
