/*
 * Exposes EventObject to Lua with __add and __sub metamethods. Each takes the EventObject as
 * argument 1 and a function as argument 2. It converts that function to a delegate of the event's
 * own type, records the operation on the object and returns the same object. Exceptions are turned
 * into Lua errors.
 */
using System;
using UnityEngine;
using LuaInterface;

public class LuaInterface_EventObjectWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(LuaInterface.EventObject), typeof(System.Object), null);
		L.RegFunction("__add", new LuaCSFunction(op_Addition));
		L.RegFunction("__sub", new LuaCSFunction(op_Subtraction));
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int op_Subtraction(IntPtr L)
	{
		try
		{
			LuaInterface.EventObject self = (LuaInterface.EventObject)ToLua.CheckObject(L, 1, typeof(LuaInterface.EventObject));
			// The delegate type comes from self.type, so the Lua function is checked against the
			// event's handler signature.
			self.func = (Delegate)ToLua.CheckDelegate(self.type, L, 2);
			self.op = LuaInterface.EventOp.Sub;
			// Returns the mutated object itself rather than a new one.
			ToLua.Push(L, self);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int op_Addition(IntPtr L)
	{
		try
		{
			LuaInterface.EventObject self = (LuaInterface.EventObject)ToLua.CheckObject(L, 1, typeof(LuaInterface.EventObject));
			self.func = (Delegate)ToLua.CheckDelegate(self.type, L, 2);
			self.op = LuaInterface.EventOp.Add;
			ToLua.Push(L, self);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
