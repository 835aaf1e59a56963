/*
 * Forwards this object's physics contacts to the Lua game script, passing its own name and the
 * other object's name.
 */
using UnityEngine;

public class MonoActor : MonoBehaviour
{
    public string mSyncFsm = string.Empty;
    public int ToPathId;

    public int nowWayPoint;
    public int toWayPoint;

    void Start()
	{
	}
	
	void Update()
	{
        
    }

    private void OnTriggerEnter(Collider other)
    {
        // Nothing is sent until the Lua game and its callback exist.
        if(LuaFramework.Main.Instance.m_LuaGame != null)
        {
            if (LuaFramework.Main.Instance.m_LuaGame.OnTriggerEnter != null)
            {
                LuaFramework.Main.Instance.m_LuaGame.OnTriggerEnter.Call<string, string>(gameObject.name, other.gameObject.name);
            }
        }
    }

    /// <summary>
    /// Collisions use the same Lua OnTriggerEnter callback as triggers, so the script cannot tell
    /// the two apart.
    /// </summary>
    private void OnCollisionEnter(Collision collisionP)
    {
        if (LuaFramework.Main.Instance.m_LuaGame != null)
        {
            if (LuaFramework.Main.Instance.m_LuaGame.OnTriggerEnter != null)
            {
                LuaFramework.Main.Instance.m_LuaGame.OnTriggerEnter.Call<string, string>(gameObject.name, collisionP.gameObject.name);
            }
        }
    }
}
