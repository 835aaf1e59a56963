/*
 * Exposes LuaFramework.GameManager to Lua through the ToLua binding. Register builds a Lua class,
 * with Manager as its base, that maps each Lua-visible name to one of the static callbacks here.
 * Each callback takes its arguments from the Lua stack, calls the matching C# member and pushes
 * zero or one result. Instance methods take the GameManager from stack slot 1. Property accessors
 * take the instance from slot 1 and, for setters, the new value from slot 2. Each callback catches
 * managed exceptions and returns through LuaDLL.toluaL_exception, so a failure reaches Lua as a
 * Lua error.
 */
using System;
using LuaInterface;

public class LuaFramework_GameManagerWrap
{
	/// <summary>
	/// BeginClass opens the class table, and EndClass must follow every RegFunction and RegVar,
	/// since names added after it would not land in this class. __eq and __tostring are Lua
	/// metamethod names, so == and tostring on a GameManager userdata route to op_Equality and
	/// ToLua.op_ToString. Each RegVar pairs a getter with a setter, so reading or assigning a field
	/// in Lua becomes a call to the get_ or set_ callback below.
	/// </summary>
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(LuaFramework.GameManager), typeof(Manager), null);
		L.RegFunction("StopAssetBundlesWatch", StopAssetBundlesWatch);
		L.RegFunction("CheckExtractResource", CheckExtractResource);
		L.RegFunction("IsUncompress", IsUncompress);
		L.RegFunction("GetServerConfig", GetServerConfig);
		L.RegFunction("GetServerData", GetServerData);
		L.RegFunction("UnzipWithPath", UnzipWithPath);
		L.RegFunction("GetResourceDataByFile", GetResourceDataByFile);
		L.RegFunction("OnResourceInited", OnResourceInited);
		L.RegFunction("LaunchInitialize", LaunchInitialize);
		L.RegFunction("OnInitOK", OnInitOK);
		L.RegFunction("GetWebUrl", GetWebUrl);
		L.RegFunction("GetIpUrl", GetIpUrl);
		L.RegFunction("GetWebUrl_Bak", GetWebUrl_Bak);
		L.RegFunction("__eq", op_Equality);
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.RegVar("isDebug", get_isDebug, set_isDebug);
		L.RegVar("webUrl", get_webUrl, set_webUrl);
		L.RegVar("ipUrl", get_ipUrl, set_ipUrl);
		L.RegVar("webUrl_Bak", get_webUrl_Bak, set_webUrl_Bak);
		L.RegVar("GameVersion", get_GameVersion, set_GameVersion);
		L.RegVar("CallLuaString", get_CallLuaString, set_CallLuaString);
		L.RegVar("isMatchMd5", get_isMatchMd5, set_isMatchMd5);
		L.RegVar("Progress", get_Progress, set_Progress);
		L.RegVar("m_ServerInfoList", get_m_ServerInfoList, set_m_ServerInfoList);
		L.EndClass();
	}

	/// <summary>
	/// The attribute marks the method as a native callback target, which ahead-of-time compiled
	/// runtimes need for static methods handed to the Lua C library. The int returned is the number
	/// of values left for Lua: zero here, because the C# call returns nothing.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int StopAssetBundlesWatch(IntPtr L)
	{
		try
		{
			// Exactly one argument, the instance, is required, so Lua must call this with a colon.
			// Calling it with a dot and no object fails at this check rather than later in the
			// cast.
			ToLua.CheckArgsCount(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
			gameManager.StopAssetBundlesWatch();
			return 0;
		}
		catch (Exception e)
		{
			// The result of toluaL_exception is returned as-is, so the callback leaves through
			// Lua's error path instead of returning a normal result count.
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int CheckExtractResource(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
			gameManager.CheckExtractResource();
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int IsUncompress(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
			// The C# bool is pushed as a Lua boolean, and returning 1 tells Lua to take exactly
			// that one value.
			bool b = gameManager.IsUncompress();
			LuaDLL.lua_pushboolean(L, b);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int GetServerConfig(IntPtr L)
	{
		try
		{
			// Takes two arguments, the instance and then a key. CheckString raises a Lua error if
			// slot 2 is not a string.
			ToLua.CheckArgsCount(L, 2);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
			string key = ToLua.CheckString(L, 2);
			string s = gameManager.GetServerConfig(key);
			LuaDLL.lua_pushstring(L, s);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int GetServerData(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 3);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
			// luaL_checknumber yields a double, and the cast truncates toward zero. For example, a
			// Lua value of 2.9 reaches GetServerData as page 2, and -1.5 arrives as -1.
			int page = (int)LuaDLL.luaL_checknumber(L, 2);
			string key = ToLua.CheckString(L, 3);
			string s = gameManager.GetServerData(page, key);
			LuaDLL.lua_pushstring(L, s);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int UnzipWithPath(IntPtr L)
	{
		try
		{
			// Overloads are chosen at run time. lua_gettop counts every argument including the
			// instance, so 4 means three real arguments. CheckTypes then tests slots 2 to 4
			// against one C# overload's parameter types. If slot 2 is not a List<string>, the
			// single-zip string overload is tried next.
			int num = LuaDLL.lua_gettop(L);
			if (num == 4 && TypeChecker.CheckTypes<System.Collections.Generic.List<string>, string, bool>(L, 2))
			{
				LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
				System.Collections.Generic.List<string> zipfiles = (System.Collections.Generic.List<string>)ToLua.ToObject(L, 2);
				string path = ToLua.ToString(L, 3);
				// CheckTypes has already verified the slot types, so the unchecked To readers are
				// enough here.
				bool p = LuaDLL.lua_toboolean(L, 4);
				// The wrapper only hands the returned IEnumerator to Lua. It never advances it, so
				// driving the enumeration, for instance as a coroutine, is left to the Lua caller.
				System.Collections.IEnumerator o = gameManager.UnzipWithPath(zipfiles, path, p);
				ToLua.Push(L, o);
				return 1;
			}
			if (num == 4 && TypeChecker.CheckTypes<string, string, bool>(L, 2))
			{
				LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
				string zip = ToLua.ToString(L, 2);
				string path = ToLua.ToString(L, 3);
				bool p = LuaDLL.lua_toboolean(L, 4);
				System.Collections.IEnumerator o = gameManager.UnzipWithPath(zip, path, p);
				ToLua.Push(L, o);
				return 1;
			}
			// Reached when the argument count is not 4 or slots 2 to 4 match neither overload.
			// Raises a Lua error that names the method.
			return LuaDLL.luaL_throw(L, "invalid arguments to method: LuaFramework.GameManager.UnzipWithPath");
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int GetResourceDataByFile(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			// This member is static, so there is no self argument. Lua must call it with a dot,
			// not a colon, passing only the text of a files list.
			string filesText = ToLua.CheckString(L, 1);
			System.Collections.Generic.Dictionary<string, LuaFramework.GameManager.ResourceData> resourceDataByFile = LuaFramework.GameManager.GetResourceDataByFile(filesText);
			// PushSealed pushes the dictionary as an object of its exact generic type, not as a
			// Lua table, so Lua code indexes it through that type's own binding.
			ToLua.PushSealed<System.Collections.Generic.Dictionary<string, LuaFramework.GameManager.ResourceData>>(L, resourceDataByFile);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int OnResourceInited(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
			gameManager.OnResourceInited();
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int LaunchInitialize(IntPtr L)
	{
		try
		{
			// Like OnResourceInited and OnInitOK, this callback only forwards the call. This
			// wrapper enforces no order among these startup steps.
			ToLua.CheckArgsCount(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
			gameManager.LaunchInitialize();
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int OnInitOK(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
			gameManager.OnInitOK();
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int GetWebUrl(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
			// GetWebUrl, GetIpUrl and GetWebUrl_Bak share one shape: they check a single instance
			// argument and push the returned string.
			string s = gameManager.GetWebUrl();
			LuaDLL.lua_pushstring(L, s);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int GetIpUrl(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
			string s = gameManager.GetIpUrl();
			LuaDLL.lua_pushstring(L, s);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int GetWebUrl_Bak(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)ToLua.CheckObject<LuaFramework.GameManager>(L, 1);
			string s = gameManager.GetWebUrl_Bak();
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
			// Both operands are cast to UnityEngine.Object, so the comparison uses Unity's
			// overloaded ==, under which a destroyed object compares equal to null. If either
			// operand is not a Unity object, the cast throws and the exception becomes a Lua
			// error.
			UnityEngine.Object obj = (UnityEngine.Object)ToLua.ToObject(L, 1);
			UnityEngine.Object obj2 = (UnityEngine.Object)ToLua.ToObject(L, 2);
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
	private static int get_isDebug(IntPtr L)
	{
		// obj is declared outside the try so the catch can pass it to toluaL_exception, along with
		// the nil-index message, when building the error it raises.
		object obj = null;
		try
		{
			// Unlike the method callbacks, accessors do not check the argument count and read the
			// instance with the unchecked ToObject. A wrong type in slot 1 throws at the cast, and
			// a nil instance throws when the field is read.
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			bool isDebug = gameManager.isDebug;
			LuaDLL.lua_pushboolean(L, isDebug);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index isDebug on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int get_webUrl(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			string webUrl = gameManager.webUrl;
			LuaDLL.lua_pushstring(L, webUrl);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index webUrl on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int get_ipUrl(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			string ipUrl = gameManager.ipUrl;
			LuaDLL.lua_pushstring(L, ipUrl);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index ipUrl on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int get_webUrl_Bak(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			string webUrl_Bak = gameManager.webUrl_Bak;
			LuaDLL.lua_pushstring(L, webUrl_Bak);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index webUrl_Bak on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int get_GameVersion(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			string gameVersion = gameManager.GameVersion;
			LuaDLL.lua_pushstring(L, gameVersion);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index GameVersion on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int get_CallLuaString(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			string callLuaString = gameManager.CallLuaString;
			LuaDLL.lua_pushstring(L, callLuaString);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index CallLuaString on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int get_isMatchMd5(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			bool isMatchMd = gameManager.isMatchMd5;
			LuaDLL.lua_pushboolean(L, isMatchMd);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index isMatchMd5 on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int get_Progress(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			int progress = gameManager.Progress;
			// Progress is an int, so it is pushed as a Lua integer rather than a float.
			LuaDLL.lua_pushinteger(L, progress);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index Progress on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int get_m_ServerInfoList(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			System.Collections.Generic.List<LitJson.JSONNode> _ServerInfoList = gameManager.m_ServerInfoList;
			// Lua gets the same list instance that the manager holds. Adding or removing entries
			// through it from Lua changes the manager's list.
			ToLua.PushSealed<System.Collections.Generic.List<LitJson.JSONNode>>(L, _ServerInfoList);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index m_ServerInfoList on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int set_isDebug(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			// luaL_checkboolean raises a Lua error unless slot 2 is a boolean. Unlike
			// lua_toboolean, it does not treat nil or other values as true or false.
			bool isDebug = LuaDLL.luaL_checkboolean(L, 2);
			gameManager.isDebug = isDebug;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index isDebug on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int set_webUrl(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			// The string setters (webUrl, ipUrl, webUrl_Bak, GameVersion and CallLuaString) all
			// use CheckString, so assigning a non-string value raises an error before the field is
			// touched.
			string webUrl = ToLua.CheckString(L, 2);
			gameManager.webUrl = webUrl;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index webUrl on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int set_ipUrl(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			string ipUrl = ToLua.CheckString(L, 2);
			gameManager.ipUrl = ipUrl;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index ipUrl on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int set_webUrl_Bak(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			string webUrl_Bak = ToLua.CheckString(L, 2);
			gameManager.webUrl_Bak = webUrl_Bak;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index webUrl_Bak on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int set_GameVersion(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			string gameVersion = ToLua.CheckString(L, 2);
			gameManager.GameVersion = gameVersion;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index GameVersion on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int set_CallLuaString(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			string callLuaString = ToLua.CheckString(L, 2);
			gameManager.CallLuaString = callLuaString;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index CallLuaString on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int set_isMatchMd5(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			// The Lua field is spelled isMatchMd5, but the local drops the digit. Only the Lua
			// name registered in Register matters to callers.
			bool isMatchMd = LuaDLL.luaL_checkboolean(L, 2);
			gameManager.isMatchMd5 = isMatchMd;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index isMatchMd5 on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int set_Progress(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			// The Lua number is truncated toward zero before it is stored. For example, assigning
			// 45.7 stores 45, and -0.5 stores 0.
			int progress = (int)LuaDLL.luaL_checknumber(L, 2);
			gameManager.Progress = progress;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index Progress on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	private static int set_m_ServerInfoList(IntPtr L)
	{
		object obj = null;
		try
		{
			obj = ToLua.ToObject(L, 1);
			LuaFramework.GameManager gameManager = (LuaFramework.GameManager)obj;
			// CheckObject raises a Lua error unless slot 2 holds a List<JSONNode>. The list is
			// then stored by reference, so later changes made from Lua to that same list show up
			// in the manager.
			System.Collections.Generic.List<LitJson.JSONNode> _ServerInfoList = (System.Collections.Generic.List<LitJson.JSONNode>)ToLua.CheckObject(L, 2, typeof(System.Collections.Generic.List<LitJson.JSONNode>));
			gameManager.m_ServerInfoList = _ServerInfoList;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index m_ServerInfoList on a nil value");
		}
	}
}
