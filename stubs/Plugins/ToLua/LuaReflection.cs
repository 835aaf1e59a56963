// Stand-in for ToLua (LuaInterface) over the KeraLua package: EventObject and the reflected member handles LuaMethod, LuaField, LuaProperty, LuaConstructor.
using System;
using System.Reflection;

namespace LuaInterface
{
    public enum EventOp
    {
        None = 0,
        Add = 1,
        Sub = 2,
    }

    public class EventObject
    {
        public EventOp op = EventOp.None;
        public Delegate func = null;
        public Type type;

        public EventObject(Type t)
        {
            type = t;
        }
    }

    // Lua参数从索引2开始（索引1是句柄本身），实例成员的对象在最前面
    public class LuaMethod
    {
        MethodInfo method;
        Type kclass;

        public LuaMethod(MethodInfo md, Type t) { method = md; kclass = t; }

        public int Call(IntPtr L)
        {
            object obj = method.IsStatic ? null : ToLua.CheckObject(L, 2, kclass);
            object r = method.Invoke(obj, ToLua.Args(L, method.IsStatic ? 2 : 3, method.GetParameters()));
            if (method.ReturnType == typeof(void)) return 0;
            ToLua.Push(L, r);
            return 1;
        }

        public void Destroy() { method = null; kclass = null; }
    }

    public class LuaField
    {
        FieldInfo field;
        Type kclass;

        public LuaField(FieldInfo info, Type t) { field = info; kclass = t; }

        public int Get(IntPtr L)
        {
            ToLua.Push(L, field.GetValue(field.IsStatic ? null : ToLua.CheckObject(L, 2, kclass)));
            return 1;
        }

        public int Set(IntPtr L)
        {
            object obj = field.IsStatic ? null : ToLua.CheckObject(L, 2, kclass);
            field.SetValue(obj, ToLua.CheckObject(L, field.IsStatic ? 2 : 3, field.FieldType));
            return 0;
        }

        public void Destroy() { field = null; kclass = null; }
    }

    public class LuaProperty
    {
        PropertyInfo property;
        Type kclass;

        public LuaProperty(PropertyInfo prop, Type t) { property = prop; kclass = t; }

        bool IsStatic { get { return (property.GetGetMethod(true) ?? property.GetSetMethod(true)).IsStatic; } }

        public int Get(IntPtr L)
        {
            ToLua.Push(L, property.GetValue(IsStatic ? null : ToLua.CheckObject(L, 2, kclass)));
            return 1;
        }

        public int Set(IntPtr L)
        {
            object obj = IsStatic ? null : ToLua.CheckObject(L, 2, kclass);
            property.SetValue(obj, ToLua.CheckObject(L, IsStatic ? 2 : 3, property.PropertyType));
            return 0;
        }

        public void Destroy() { property = null; kclass = null; }
    }

    public class LuaConstructor
    {
        ConstructorInfo method;
        Type kclass;

        public LuaConstructor(ConstructorInfo func, Type t) { method = func; kclass = t; }

        public int Call(IntPtr L)
        {
            ToLua.Push(L, method.Invoke(ToLua.Args(L, 2, method.GetParameters())));
            return 1;
        }

        public void Destroy() { method = null; kclass = null; }
    }
}
