// Stand-in for ToLua (LuaInterface) over the KeraLua package: ToLua's push, check and conversion helpers for the generated wraps.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using KeraLua;

namespace LuaInterface
{
    public static class ToLua
    {
        public static void Push(IntPtr L, object o)
        {
            Lua l = Lua.FromIntPtr(L);
            LuaState.Of(l).Push(l, o);
        }

        public static void PushSealed<T>(IntPtr L, T o) { Push(L, o); }

        public static object ToObject(IntPtr L, int i)
        {
            Lua l = Lua.FromIntPtr(L);
            return LuaState.Of(l).ToObject(l, i);
        }

        public static object CheckObject(IntPtr L, int i, Type t)
        {
            Lua l = Lua.FromIntPtr(L);
            try { return ChangeType(LuaState.Of(l).ToObject(l, i), t); }
            catch (Exception) { throw LuaDLL.ArgError(l, i, t.Name); }
        }

        public static object CheckObject<T>(IntPtr L, int i) { return CheckObject(L, i, typeof(T)); }

        internal static object ChangeType(object o, Type t)
        {
            if (o == null || t.IsInstanceOfType(o)) return o;
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            if (u.IsEnum) return Enum.ToObject(u, Convert.ToInt64(o));
            if (o is LuaFunction f && typeof(Delegate).IsAssignableFrom(u)) return DelegateFactory.CreateDelegate(u, f);
            if (o is IConvertible && (u.IsPrimitive || u == typeof(decimal))) return Convert.ChangeType(o, u);
            throw new InvalidCastException();
        }

        internal static object[] Args(IntPtr L, int start, ParameterInfo[] ps)
        {
            object[] a = new object[ps.Length];
            for (int i = 0; i < a.Length; i++) a[i] = CheckObject(L, start + i, ps[i].ParameterType);
            return a;
        }

        public static string CheckString(IntPtr L, int i)
        {
            Lua l = Lua.FromIntPtr(L);
            if (l.IsNoneOrNil(i)) return null;
            if (!l.IsStringOrNumber(i)) throw LuaDLL.ArgError(l, i, "string");
            return l.ToString(i, false);
        }

        public static string ToString(IntPtr L, int i)
        {
            Lua l = Lua.FromIntPtr(L);
            return l.IsStringOrNumber(i) ? l.ToString(i, false) : null;
        }

        public static void CheckArgsCount(IntPtr L, int count)
        {
            int n = Lua.FromIntPtr(L).GetTop();
            if (n != count) throw new LuaException("no overload for method takes '" + n + "' arguments");
        }

        public static Delegate CheckDelegate(Type t, IntPtr L, int i)
        {
            Lua l = Lua.FromIntPtr(L);
            object o = LuaState.Of(l).ToObject(l, i);
            if (o == null || t.IsInstanceOfType(o)) return (Delegate)o;
            if (o is LuaFunction f) return DelegateFactory.CreateDelegate(t, f);
            throw LuaDLL.ArgError(l, i, t.Name);
        }

        // 释放索引1处userdata对应的C#对象
        public static void Destroy(IntPtr L)
        {
            Lua l = Lua.FromIntPtr(L);
            if (l.GetMetaField(1, ".cs") == LuaType.Nil) return;
            l.Pop(1);
            LuaState.Of(l).Release(Marshal.ReadInt32(l.ToUserData(1)));
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int op_ToString(IntPtr L)
        {
            object o = ToObject(L, 1);
            LuaDLL.lua_pushstring(L, o == null ? "null" : o.ToString());
            return 1;
        }
    }
}
