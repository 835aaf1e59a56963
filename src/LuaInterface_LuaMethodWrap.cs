/*
 * Registers LuaMethod for Lua with Destroy and Call. Call forwards the Lua stack to the method
 * object and returns its result count. Destroy takes exactly one argument, destroys the object and
 * returns nothing. Exceptions become Lua errors.
 */
using System;
using UnityEngine;
using LuaInterface;

public class LuaInterface_LuaMethodWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(LuaInterface.LuaMethod), typeof(System.Object), null);
		L.RegFunction("Destroy", new LuaCSFunction(Destroy));
		L.RegFunction("Call", new LuaCSFunction(Call));
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Destroy(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaInterface.LuaMethod obj = (LuaInterface.LuaMethod)ToLua.CheckObject(L, 1, typeof(LuaInterface.LuaMethod));
			obj.Destroy();
			// Called after obj.Destroy and applied to the same stack.
			ToLua.Destroy(L);
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Call(IntPtr L)
	{
		try
		{
			LuaInterface.LuaMethod obj = (LuaInterface.LuaMethod)ToLua.CheckObject(L, 1, typeof(LuaInterface.LuaMethod));
			// The remaining stack slots after argument 1 are read by LuaMethod.Call as the call's
			// arguments.
			return obj.Call(L);
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
