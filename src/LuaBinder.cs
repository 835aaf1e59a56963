using LuaInterface;

/// <summary>
/// Registers every wrapped C# class with the Lua state, in the modules LuaFramework and LuaInterface.
/// </summary>
public static class LuaBinder
{
    public static void Bind(LuaState L)
    {
        L.BeginModule(null);
        L.BeginModule("LuaFramework");
        LuaFramework_GameManagerWrap.Register(L);
        LuaFramework_MainWrap.Register(L);
        L.EndModule();
        L.BeginModule("LuaInterface");
        LuaInterface_EventObjectWrap.Register(L);
        LuaInterface_LuaConstructorWrap.Register(L);
        LuaInterface_LuaFieldWrap.Register(L);
        LuaInterface_LuaMethodWrap.Register(L);
        LuaInterface_LuaPropertyWrap.Register(L);
        L.EndModule();
        L.EndModule();
    }
}
