/*
 * Registers LuaField for Lua with Get and Set. Each checks argument 1 and then hands the whole Lua
 * stack to the field object, which returns the count of values it pushed. Exceptions become Lua
 * errors.
 */
using System;
using UnityEngine;
using LuaInterface;

public class LuaInterface_LuaFieldWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(LuaInterface.LuaField), typeof(System.Object), null);
		L.RegFunction("Get", new LuaCSFunction(Get));
		L.RegFunction("Set", new LuaCSFunction(Set));
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Get(IntPtr L)
	{
		try
		{
			LuaInterface.LuaField obj = (LuaInterface.LuaField)ToLua.CheckObject(L, 1, typeof(LuaInterface.LuaField));
			// Reading and pushing the value is left to LuaField.Get; its return value is the Lua
			// result count.
			return obj.Get(L);
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Set(IntPtr L)
	{
		try
		{
			LuaInterface.LuaField obj = (LuaInterface.LuaField)ToLua.CheckObject(L, 1, typeof(LuaInterface.LuaField));
			return obj.Set(L);
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
