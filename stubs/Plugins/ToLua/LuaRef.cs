// Stand-in for ToLua (LuaInterface) over the KeraLua package: LuaTable and LuaFunction, registry references to Lua values.
using System;

namespace LuaInterface
{
    public abstract class LuaBaseRef : IDisposable
    {
        internal LuaState state;
        internal int reference;
        readonly int hash;

        internal LuaBaseRef(int r, LuaState s)
        {
            reference = r;
            state = s;
            s.L.RawGetInteger(KeraLua.LuaRegistry.Index, r);
            hash = s.L.ToPointer(-1).GetHashCode();
            s.L.Pop(1);
        }

        ~LuaBaseRef()
        {
            if (reference > 0) state.dead.Enqueue(reference);
        }

        public void Dispose()
        {
            if (reference > 0 && state.L != null) state.L.Unref(KeraLua.LuaRegistry.Index, reference);
            reference = 0;
            GC.SuppressFinalize(this);
        }

        // 指向同一个Lua值的两个引用相等
        public static bool operator ==(LuaBaseRef a, LuaBaseRef b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null || a.state != b.state || a.state.L == null || a.reference <= 0 || b.reference <= 0) return false;
            return a.state.RawEqual(a.reference, b.reference);
        }

        public static bool operator !=(LuaBaseRef a, LuaBaseRef b) { return !(a == b); }

        public override bool Equals(object o) { return o is LuaBaseRef r && this == r; }

        public override int GetHashCode() { return hash; }
    }

    public class LuaTable : LuaBaseRef
    {
        internal LuaTable(int r, LuaState s) : base(r, s) { }

        /// <summary>
        /// This indexer only reads, whereas ToLua's LuaTable indexer can also set a field.
        /// </summary>
        public object this[string key]
        {
            get { return state.Call(state.hGet, new object[] { this, key })[0]; }
        }

        public LuaFunction GetLuaFunction(string name)
        {
            return this[name] as LuaFunction;
        }
    }

    public class LuaFunction : LuaBaseRef
    {
        internal LuaFunction(int r, LuaState s) : base(r, s) { }

        public void Call() { state.Call(reference, null); }

        public void Call<T1>(T1 arg1) { state.Call(reference, new object[] { arg1 }); }

        public void Call<T1, T2>(T1 arg1, T2 arg2) { state.Call(reference, new object[] { arg1, arg2 }); }

        public object[] Call(params object[] args) { return state.Call(reference, args); }
    }
}
