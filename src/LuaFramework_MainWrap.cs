/*
 * Binds LuaFramework.Main into Lua for ToLua. Register declares the class with MonoBehaviour as
 * its base and attaches two methods, equality, tostring, and the read-only Instance and
 * m_GameManager. Each callback reads its arguments off the Lua stack, calls the C# member, pushes
 * any result and returns how many values it pushed. Exceptions go to LuaDLL.toluaL_exception
 * instead of escaping.
 */
using System;
using LuaInterface;

public class LuaFramework_MainWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(LuaFramework.Main), typeof(UnityEngine.MonoBehaviour), null);
		L.RegFunction("GameInitOK", GameInitOK);
		L.RegFunction("GetLanguageString", GetLanguageString);
		L.RegFunction("__eq", op_Equality);
		L.RegFunction("__tostring", ToLua.op_ToString);
		// A null setter leaves the field read-only from Lua.
		L.RegVar("Instance", get_Instance, null);
		L.RegVar("m_GameManager", get_m_GameManager, null);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int GameInitOK(IntPtr L)
	{
		try
		{
			// Called as main:GameInitOK(t), so self is argument 1 and the count is 2.
			ToLua.CheckArgsCount(L, 2);
			LuaFramework.Main main = (LuaFramework.Main)ToLua.CheckObject<LuaFramework.Main>(L, 1);
			LuaTable table = (LuaTable)ToLua.CheckObject(L, 2, typeof(LuaTable));
			main.GameInitOK(table);
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int GetLanguageString(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			LuaFramework.Main main = (LuaFramework.Main)ToLua.CheckObject<LuaFramework.Main>(L, 1);
			// The cast truncates, e.g. 3.7 becomes id 3.
			int id = (int)LuaDLL.luaL_checknumber(L, 2);
			string s = main.GetLanguageString(id);
			LuaDLL.lua_pushstring(L, s);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int op_Equality(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			UnityEngine.Object obj = (UnityEngine.Object)ToLua.ToObject(L, 1);
			UnityEngine.Object obj2 = (UnityEngine.Object)ToLua.ToObject(L, 2);
			// Uses UnityEngine.Object equality, so a destroyed Main compares equal to a null
			// reference.
			bool flag = obj == obj2;
			LuaDLL.lua_pushboolean(L, flag);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int get_Instance(IntPtr L)
	{
		try
		{
			ToLua.Push(L, LuaFramework.Main.Instance);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int get_m_GameManager(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.Main main = (LuaFramework.Main)obj;
			LuaFramework.GameManager gameManager = main.m_GameManager;
			ToLua.Push(L, gameManager);
			return 1;
		}
		catch (Exception e)
		{
			// If self was nil, obj is null and Lua gets this index message. Otherwise, for example
			// when self is not a Main, Lua gets the exception's own message.
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index m_GameManager on a nil value");
		}
	}
}
