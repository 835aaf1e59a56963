/*
 * Moves an object by a relative offset over a set time, interpolating linearly by wall-clock time
 * instead of Unity's scaled frame time. MoveBy records the start position, offset, start time and
 * duration. It also turns off inertia on a ScrollRect found on the parent or grandparent. Update
 * places the object each frame. Once the time is up, it snaps to the end, restores the saved
 * inertia and calls the Lua callback.
 */
using UnityEngine;
using LuaInterface;
using System;
using UnityEngine.UI;

public class TransMove : MonoBehaviour {

    private bool _isRunning;
    private bool _inertia;
    private ScrollRect _parentSR;
    private Vector3 _posBegin;
    private Vector3 _posDelta;
    private DateTime _timeBegin;
    private double _timeAll;
    private LuaFunction _func;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (_isRunning)
        {
            DateTime now = DateTime.Now;
            double ds = (now - _timeBegin).TotalMilliseconds;
            // A duration of zero or less ends the move on the first Update.
            if (ds >= _timeAll)
            {
                Transform transform = GetComponent<Transform>();
                transform.localPosition = _posBegin + _posDelta;
                if (_parentSR != null)
                {
                    _parentSR.inertia = _inertia;
                }
                _isRunning = false;
                if (_func != null)
                    _func.Call();
            }
            else
            {
                // t is the elapsed fraction: a time of 0.5 gives 500 ms, so 250 ms in gives t =
                // 0.5 and the object sits halfway along the offset.
                float t = (float)(ds / _timeAll);
                Vector3 add = new Vector3(_posDelta.x * t, _posDelta.y * t, _posDelta.z * t);
                Vector3 pos = _posBegin + add;
                Transform transform = GetComponent<Transform>();
                transform.localPosition = pos;
            }
        }
	}

    private void InitData()
    {
        _isRunning = false;
        _posBegin = Vector3.zero;
        _posDelta = Vector3.zero;
        _timeAll = 0.0f;
        _func = null;
    }

    /// <summary>
    /// vec is relative to the current local position; a call during a running move starts from
    /// where the object is now and replaces the earlier callback, which is then never called.
    /// </summary>
    public void MoveBy(Vector3 vec, float time, LuaFunction func)
    {
        Transform trans = GetComponent<Transform>();
        _posBegin = trans.localPosition;
        _posDelta = vec;
        _timeBegin = DateTime.Now;
        _timeAll = time * 1000;
        _func = func;
        Transform parentTs = trans.parent;
        if (parentTs != null)
        {
            _parentSR = parentTs.GetComponent<ScrollRect>();
            if (_parentSR == null)
            {
                parentTs = parentTs.parent;
                if (parentTs != null)
                    _parentSR = parentTs.GetComponent<ScrollRect>();
            }
            if (_parentSR != null)
            {
                // A move still running has already turned inertia off, so its saved value stays.
                if (!_isRunning)
                    _inertia = _parentSR.inertia;
                _parentSR.inertia = false;
            }
        }
        _isRunning = true;
    }
}
