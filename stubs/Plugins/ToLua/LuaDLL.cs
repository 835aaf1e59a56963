// Stand-in for ToLua (LuaInterface) over the KeraLua package: LuaDLL's stack calls, the callback delegate and attribute, LuaException, TypeChecker.
using System;
using System.Reflection;
using KeraLua;

namespace LuaInterface
{
    public delegate int LuaCSFunction(IntPtr L);

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type t) { }
    }

    public class LuaException : Exception
    {
        public LuaException(string msg, Exception e = null) : base(msg, e) { }
    }

    public static class LuaDLL
    {
        public static void lua_pushboolean(IntPtr L, bool b) { Lua.FromIntPtr(L).PushBoolean(b); }

        public static void lua_pushstring(IntPtr L, string s)
        {
            Lua l = Lua.FromIntPtr(L);
            if (s == null) l.PushNil(); else l.PushString(s);
        }

        public static void lua_pushinteger(IntPtr L, long n) { Lua.FromIntPtr(L).PushInteger(n); }

        public static int lua_gettop(IntPtr L) { return Lua.FromIntPtr(L).GetTop(); }

        public static bool lua_toboolean(IntPtr L, int i) { return Lua.FromIntPtr(L).ToBoolean(i); }

        /// <summary>
        /// Throws a C# LuaException, which the callbacks' catch passes to toluaL_exception.
        /// Standard Lua's luaL_checknumber raises a Lua error instead, and that message also names
        /// the function.
        /// </summary>
        public static double luaL_checknumber(IntPtr L, int i)
        {
            Lua l = Lua.FromIntPtr(L);
            if (!l.IsNumber(i)) throw ArgError(l, i, "number");
            return l.ToNumber(i);
        }

        public static bool luaL_checkboolean(IntPtr L, int i)
        {
            Lua l = Lua.FromIntPtr(L);
            if (!l.IsBoolean(i)) throw ArgError(l, i, "boolean");
            return l.ToBoolean(i);
        }

        internal static LuaException ArgError(Lua l, int i, string expected)
        {
            return new LuaException("bad argument #" + i + " (" + expected + " expected, got " + l.TypeName(i) + ")");
        }

        // 不在C#回调里抛Lua错误：只记下这次调用的错误，由thunk交给Lua一侧用error抛出
        public static int luaL_throw(IntPtr L, string msg)
        {
            LuaState.pending = msg;
            return 0;
        }

        public static int toluaL_exception(IntPtr L, Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            return luaL_throw(L, e.Message);
        }

        public static int toluaL_exception(IntPtr L, Exception e, object obj, string msg)
        {
            return obj == null ? luaL_throw(L, msg) : toluaL_exception(L, e);
        }
    }

    public static class TypeChecker
    {
        public static bool CheckTypes<T1, T2, T3>(IntPtr L, int pos)
        {
            Lua l = Lua.FromIntPtr(L);
            return CheckType(l, typeof(T1), pos) && CheckType(l, typeof(T2), pos + 1) && CheckType(l, typeof(T3), pos + 2);
        }

        internal static bool CheckType(Lua l, Type t, int i)
        {
            if (t == typeof(object)) return true;
            switch (l.Type(i))
            {
                case LuaType.None:
                case LuaType.Nil: return !t.IsValueType || Nullable.GetUnderlyingType(t) != null;
                case LuaType.Number: return t.IsPrimitive && t != typeof(bool) || t.IsEnum;
                case LuaType.String: return t == typeof(string);
                case LuaType.Boolean: return t == typeof(bool);
                case LuaType.Table: return t == typeof(LuaTable);
                case LuaType.Function: return t == typeof(LuaFunction) || typeof(Delegate).IsAssignableFrom(t);
                case LuaType.UserData: return t.IsInstanceOfType(LuaState.Of(l).ToObject(l, i));
            }
            return false;
        }
    }
}
