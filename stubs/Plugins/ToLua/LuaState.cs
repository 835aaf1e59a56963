// Stand-in for ToLua (LuaInterface) over the KeraLua package: the Lua state, module and class registration, and the thunks that call C# from Lua.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using KeraLua;

namespace LuaInterface
{
    public class LuaState : IDisposable
    {
        // C#函数交给Lua时都经过chk：thunk返回(E, msg)表示出错，由Lua这一侧用error抛出（C#回调里不能longjmp）
        const string Boot = @"
local log, bundle = ...
local E, cache = {}, setmetatable({}, {__mode = 'v'})
function print(...)
  local t = table.pack(...)
  for i = 1, t.n do t[i] = tostring(t[i]) end
  log(table.concat(t, '\t', 1, t.n))
end
local rawget, rawequal, error = rawget, rawequal, error
local function chk(a, ...) if rawequal(a, E) then error((...), 2) end return a, ... end
local function wrap(f) return function(...) return chk(f(...)) end end
bundle = wrap(bundle)
local function find(m, o, k)
  while m do
    local v = rawget(m['.c'], k) if v ~= nil then return v end
    v = m['.g'][k] if v then return v(o) end
    m = m['.b']
  end
end
local function setv(m, o, k, v)
  while m do local s = m['.s'][k] if s then return s(o, v) end m = m['.b'] end
  error('field or property ' .. tostring(k) .. ' does not exist', 2)
end
local function def(mod, name, spec, base, gc)
  local c, g, s = {}, {}, {}
  local mt = {['.c'] = c, ['.g'] = g, ['.s'] = s, ['.b'] = base, ['.cs'] = true, __gc = gc, __name = name}
  for k, f in pairs(spec) do
    local t, n = k:sub(1, 1), k:sub(3)
    f = wrap(f)
    if t == 'g' then g[n] = f elseif t == 's' then s[n] = f elseif n:sub(1, 2) == '__' then mt[n] = f else c[n] = f end
  end
  mt.__index = function(o, k) return find(mt, o, k) end
  mt.__newindex = function(o, k, v) return setv(mt, o, k, v) end
  rawset(mod, name, setmetatable(c, {__index = mt.__index, __newindex = mt.__newindex}))
  return mt
end
local function plain(gc, ts) return {['.cs'] = true, __gc = gc, __tostring = wrap(ts)} end
local function tb(m) return debug.traceback(tostring(m), 2) end
local function getp(n) local v = _G for p in n:gmatch('[^.]+') do if type(v) ~= 'table' then return nil end v = v[p] end return v end
local function get(t, k) return t[k] end
-- 模块名 a.b 对应包里的 a/b.lua：返回编译好的块（包里没有时为nil）和条目名
local function bundled(n)
  local f = n:gsub('%.', '/') .. '.lua'
  local s = bundle(f)
  return s and assert(load(s, '@' .. f)), f
end
table.insert(package.searchers, 3, function(n)
  local c, f = bundled(n)
  if c then return c, f end
  return 'no bundle entry ' .. f
end)
local function dof(n)
  n = n:gsub('%.lua$', '')
  local p, e = package.searchpath(n, package.path)
  if p then return dofile(p) end
  local c = bundled(n)
  if not c then error(e, 0) end
  return c()
end
local function addp(p) package.path = p .. '?.lua;' .. package.path end
return E, cache, tb, def, plain, getp, get, dof, addp";

        static readonly Dictionary<IntPtr, LuaState> states = new Dictionary<IntPtr, LuaState>();
        // 交给原生代码的委托都留在这里，免得被GC回收
        static readonly Dictionary<LuaCSFunction, KeraLua.LuaFunction> thunks = new Dictionary<LuaCSFunction, KeraLua.LuaFunction>();
        static readonly KeraLua.LuaFunction gcFn = Gc;
        [ThreadStatic] internal static string pending;
        [ThreadStatic] static bool closing;

        internal Lua L;
        readonly Dictionary<int, object> objs = new Dictionary<int, object>();
        readonly Dictionary<object, int> ids = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
        readonly Dictionary<Type, int> classes = new Dictionary<Type, int>();
        internal readonly ConcurrentQueue<int> dead = new ConcurrentQueue<int>();
        int next = 1, rErr, rCache, hTb, hDef, rPlain;
        internal int hGetP, hGet, hDoFile, hAddPath;
        Type cls, clsBase;
        string clsName;

        public LuaState()
        {
            L = new Lua(true);
            L.Encoding = System.Text.Encoding.UTF8;
            states[L.Handle] = this;
            if (L.LoadString(Boot, "tolua") != LuaStatus.OK) throw new LuaException(L.ToString(-1, false));
            L.PushCFunction(Thunk(Print));
            L.PushCFunction(Thunk(ReadBundle));
            if (L.PCall(2, 9, 0) != LuaStatus.OK)
                throw new LuaException(L.ToString(-1, false));
            hAddPath = Ref(); hDoFile = Ref(); hGet = Ref(); hGetP = Ref();
            int plain = Ref();
            hDef = Ref(); hTb = Ref(); rCache = Ref(); rErr = Ref();
            L.RawGetInteger(LuaRegistry.Index, plain);
            L.PushCFunction(gcFn);
            L.PushCFunction(Thunk(ToLua.op_ToString));
            L.PCall(2, 1, 0);
            rPlain = Ref();
        }

        int Ref() { return L.Ref(LuaRegistry.Index); }

        // Lua的print走Debug.Log，与引擎日志同序
        static int Print(IntPtr p)
        {
            UnityEngine.Debug.Log(ToLua.ToString(p, 1));
            return 0;
        }

        // 散文件之后，到LuaFileUtils的包里读脚本：字符串，没有时nil
        static int ReadBundle(IntPtr p)
        {
            Lua l = Lua.FromIntPtr(p);
            byte[] b = LuaFileUtils.Instance.ReadZipFile(ToLua.ToString(p, 1));
            if (b == null) l.PushNil(); else l.PushBuffer(b);
            return 1;
        }

        /// <summary>
        /// Start has an empty body in this stub because the constructor already runs the boot chunk
        /// and leaves the state ready to use. In ToLua, Start does setup work of its own, such as
        /// opening the base Lua libraries.
        /// </summary>
        public void Start() { }

        public void Dispose()
        {
            if (L == null) return;
            IntPtr h = L.Handle;
            closing = true;
            try { L.Close(); }
            finally { closing = false; }
            states.Remove(h);
            LuaFileUtils.Close();
            L = null;
            objs.Clear();
            ids.Clear();
        }

        internal static LuaState Of(Lua l)
        {
            return states[l.MainThread.Handle];
        }

        internal static KeraLua.LuaFunction Thunk(LuaCSFunction f)
        {
            lock (thunks)
            {
                KeraLua.LuaFunction t;
                if (!thunks.TryGetValue(f, out t)) thunks[f] = t = p => Run(f, p);
                return t;
            }
        }

        static int Run(LuaCSFunction f, IntPtr p)
        {
            int n;
            pending = null;
            try { n = f(p); }
            catch (Exception e) { LuaDLL.toluaL_exception(p, e); n = 0; }
            string err = pending;
            if (err == null) return n;
            pending = null;
            try
            {
                Lua l = Lua.FromIntPtr(p);
                l.RawGetInteger(LuaRegistry.Index, Of(l).rErr);
                l.PushString(err);
                return 2;
            }
            catch { return 0; }
        }

        static int Gc(IntPtr p)
        {
            if (closing) return 0;
            try { Lua l = Lua.FromIntPtr(p); Of(l).Release(Marshal.ReadInt32(l.ToUserData(1))); }
            catch { }
            return 0;
        }

        internal void Release(int id)
        {
            object o;
            int cur;
            if (!objs.TryGetValue(id, out o)) return;
            objs.Remove(id);
            if (ids.TryGetValue(o, out cur) && cur == id) ids.Remove(o);
        }

        internal void Push(Lua l, object o)
        {
            switch (o)
            {
                case null: l.PushNil(); return;
                case string s: l.PushString(s); return;
                case bool b: l.PushBoolean(b); return;
                case Enum _: l.PushInteger(Convert.ToInt64(o)); return;
                case float _: case double _: case decimal _: l.PushNumber(Convert.ToDouble(o)); return;
                case int _: case long _: case short _: case byte _: case sbyte _: case ushort _: case uint _: case ulong _:
                    l.PushInteger(Convert.ToInt64(o)); return;
                case LuaBaseRef r:
                    if (r.state == this) l.RawGetInteger(LuaRegistry.Index, r.reference); else l.PushNil();
                    return;
            }
            int id;
            if (ids.TryGetValue(o, out id))
            {
                l.RawGetInteger(LuaRegistry.Index, rCache);
                if (l.RawGetInteger(-1, id) != LuaType.Nil) { l.Remove(-2); return; }
                l.Pop(2);
            }
            id = next++;
            objs[id] = o;
            ids[o] = id;
            Marshal.WriteInt32(l.NewUserData(4), id);
            int mt = rPlain;
            for (Type t = o.GetType(); t != null && mt == rPlain; t = t.BaseType)
                if (classes.TryGetValue(t, out int c)) mt = c;
            l.RawGetInteger(LuaRegistry.Index, mt);
            l.SetMetaTable(-2);
            l.RawGetInteger(LuaRegistry.Index, rCache);
            l.PushCopy(-2);
            l.RawSetInteger(-2, id);
            l.Pop(1);
        }

        internal object ToObject(Lua l, int i)
        {
            switch (l.Type(i))
            {
                case LuaType.Boolean: return l.ToBoolean(i);
                case LuaType.Number: return l.ToNumber(i);
                case LuaType.String: return l.ToString(i, false);
                case LuaType.Table: l.PushCopy(i); return new LuaTable(l.Ref(LuaRegistry.Index), this);
                case LuaType.Function: l.PushCopy(i); return new LuaFunction(l.Ref(LuaRegistry.Index), this);
                case LuaType.UserData:
                    if (l.GetMetaField(i, ".cs") == LuaType.Nil) return null;
                    l.Pop(1);
                    objs.TryGetValue(Marshal.ReadInt32(l.ToUserData(i)), out object o);
                    return o;
            }
            return null;
        }

        internal bool RawEqual(int a, int b)
        {
            L.RawGetInteger(LuaRegistry.Index, a);
            L.RawGetInteger(LuaRegistry.Index, b);
            bool e = L.RawEqual(-1, -2);
            L.Pop(2);
            return e;
        }

        // 在保护模式下调用注册表里的函数，Lua错误变成LuaException（带traceback）
        internal object[] Call(int fref, object[] args)
        {
            if (L == null) throw new LuaException("LuaState has been disposed");
            while (dead.TryDequeue(out int r)) L.Unref(LuaRegistry.Index, r);
            int top = L.GetTop();
            L.RawGetInteger(LuaRegistry.Index, fref);
            return Run(top, args);
        }

        object[] Run(int top, object[] args)
        {
            L.RawGetInteger(LuaRegistry.Index, hTb);
            L.Insert(top + 1);
            int n = args == null ? 0 : args.Length;
            L.CheckStack(n + 4);
            for (int i = 0; i < n; i++) Push(L, args[i]);
            if (L.PCall(n, -1, top + 1) != LuaStatus.OK)
            {
                string m = L.ToString(-1, false);
                L.SetTop(top);
                throw new LuaException(m);
            }
            object[] res = new object[L.GetTop() - top - 1];
            for (int i = 0; i < res.Length; i++) res[i] = ToObject(L, top + 2 + i);
            L.SetTop(top);
            return res;
        }

        public void AddSearchPath(string path)
        {
            path = path.Replace('\\', '/');
            Call(hAddPath, new object[] { path.EndsWith("/") ? path : path + "/" });
        }

        public void DoFile(string fileName)
        {
            Call(hDoFile, new object[] { fileName });
        }

        public void DoString(string chunk, string chunkName = "LuaState.DoString")
        {
            if (L == null) throw new LuaException("LuaState has been disposed");
            int top = L.GetTop();
            if (L.LoadString(chunk, chunkName) != LuaStatus.OK)
            {
                string m = L.ToString(-1, false);
                L.SetTop(top);
                throw new LuaException(m);
            }
            Run(top, null);
        }

        public LuaFunction GetFunction(string name)
        {
            return Call(hGetP, new object[] { name })[0] as LuaFunction;
        }

        // 模块表留在栈顶，null表示全局表
        public void BeginModule(string name)
        {
            if (name == null) { L.PushGlobalTable(); return; }
            L.PushString(name);
            if (L.RawGet(-2) == LuaType.Table) return;
            L.Pop(1);
            L.NewTable();
            L.PushString(name);
            L.PushCopy(-2);
            L.RawSet(-4);
        }

        public void EndModule()
        {
            L.Pop(1);
        }

        public void BeginClass(Type t, Type baseType, string name = null)
        {
            cls = t;
            clsBase = baseType;
            clsName = name ?? t.Name;
            L.NewTable();
        }

        public void RegFunction(string name, LuaCSFunction func) { Reg("f:" + name, func); }

        public void RegVar(string name, LuaCSFunction get, LuaCSFunction set)
        {
            if (get != null) Reg("g:" + name, get);
            if (set != null) Reg("s:" + name, set);
        }

        void Reg(string key, LuaCSFunction f)
        {
            L.PushString(key);
            L.PushCFunction(Thunk(f));
            L.RawSet(-3);
        }

        public void EndClass()
        {
            int spec = L.GetTop(), b = 0;
            L.RawGetInteger(LuaRegistry.Index, hDef);
            L.PushCopy(spec - 1);
            L.PushString(clsName);
            L.PushCopy(spec);
            for (Type t = clsBase; t != null && b == 0; t = t.BaseType) classes.TryGetValue(t, out b);
            if (b != 0) L.RawGetInteger(LuaRegistry.Index, b); else L.PushNil();
            L.PushCFunction(gcFn);
            if (L.PCall(5, 1, 0) != LuaStatus.OK) throw new LuaException(L.ToString(-1, false));
            classes[cls] = Ref();
            L.Pop(1);
        }
    }
}
