/*
 * Base class for managers: Main calls LaunchInitialize at engine start, which subclasses must
 * supply, and LuaInitialize after Lua reports ready.
 */
using UnityEngine;


public abstract class Manager : MonoBehaviour
{
    /// <summary>
    /// 引擎初始化
    /// </summary>
    public abstract void LaunchInitialize();

    /// <summary>
    /// 在lua登陆成功之后初始化
    /// </summary>
    public virtual void LuaInitialize() { }

    protected virtual void Awake()
    {

    }
    protected Manager() { }
}
