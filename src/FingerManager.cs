/*
 * Passes touch input to Lua callbacks stored on Main.Instance.m_LuaGame. LuaInitialize attaches
 * the drag, finger-up and finger-down recognizer components to this GameObject, and the OnPinch,
 * OnDrag, OnFingerUp and OnFingerDown handlers pass the gesture or event object to the matching
 * Lua function. Every handler checks both m_LuaGame and the specific function for null, so nothing
 * is forwarded before Main.GameInitOK has filled them in. Pinch and drag keep a little state so
 * that update and end calls are only forwarded after a matching start. IsOverUI is a static query
 * that does not depend on that state.
 */
using UnityEngine;
using System.Collections.Generic;

public class FingerManager : Manager{
    /// <summary>
    /// True between a forwarded pinch start and the next pinch phase that is neither Started nor
    /// Updated; updates and ends are dropped while it is false.
    /// </summary>
    bool Pinching;
    /// <summary>
    /// Index of the finger that began the current drag, or -1 when no drag is active.
    /// </summary>
    int dragFingerIndex = -1;

    public override void LaunchInitialize()
    {
    }

    /// <summary>
    /// 增加手势操作
    /// </summary>
    public override void LuaInitialize()
    {
        // Each recognizer is added only when absent, so a second LuaInitialize, as happens when
        // Main.GameInitOK runs again, does not stack duplicate components.
        if (!gameObject.GetComponent<DragRecognizer>())
        {
            gameObject.AddComponent<DragRecognizer>();
        }

        if (!gameObject.GetComponent<FingerUpDetector>())
        {
            gameObject.AddComponent<FingerUpDetector>();
        }

        if (!gameObject.GetComponent<FingerDownDetector>())
        {
            gameObject.AddComponent<FingerDownDetector>();
        }
    }

    /// <summary>
    /// True when any current touch, or the mouse pointer when there are no touches, is over
    /// something that the EventSystem can hit.
    /// </summary>
    public static bool IsOverUI
    {
        get
        {
            // With touches, each touch gets its own raycast; for example, with two touches where
            // only the second lies over a button, the loop reaches i = 1 and returns true there.
            if (Input.touchCount > 0)
            {
                // When EventSystem.current is null, no touch can count, and the property falls
                // through to false.
                for (int i = 0; i < Input.touchCount; i++)
                {
                    //输入认证
                    if (UnityEngine.EventSystems.EventSystem.current != null)
                    {
                        //获得能响应事件的可点击点
                        UnityEngine.EventSystems.PointerEventData pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
                        pointer.position = Input.GetTouch(i).position;
                        // RaycastAll fills this list with hits from every registered raycaster, so
                        // any hit at all counts.
                        List<UnityEngine.EventSystems.RaycastResult> list = new List<UnityEngine.EventSystems.RaycastResult>();

                        //进行射线投射
                        UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointer, list);

                        //判断响应事件的结果
                        if (list.Count > 0)
                        {
                            return true;
                        }
                    }
                }
            }
            else if (UnityEngine.EventSystems.EventSystem.current != null && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                // This branch is reached only with zero touches, where IsPointerOverGameObject
                // checks the mouse pointer.
                return true;
            }

            return false;
        }
    }

    void OnPinch( PinchGesture gesture )
    {
        // Started always sets Pinching, even when the Lua start function is absent, so later
        // updates can still be forwarded.
        if (gesture.Phase == ContinuousGesturePhase.Started)
        {
            Pinching = true;
            if (LuaFramework.Main.Instance.m_LuaGame != null && LuaFramework.Main.Instance.m_LuaGame.OnPinchStart != null)
            {
                LuaFramework.Main.Instance.m_LuaGame.OnPinchStart.Call(gesture);
            }
        }
        else if (gesture.Phase == ContinuousGesturePhase.Updated)
        {
            if (Pinching && LuaFramework.Main.Instance.m_LuaGame != null && LuaFramework.Main.Instance.m_LuaGame.OnPinchUpdate != null)
            {
                LuaFramework.Main.Instance.m_LuaGame.OnPinchUpdate.Call(gesture);
            }
        }
        else
        {
            // Any phase other than Started or Updated ends the pinch, and only when one is in
            // progress, so the end callback fires at most once per start.
            if (Pinching)
            {
                Pinching = false;
                if (LuaFramework.Main.Instance.m_LuaGame != null && LuaFramework.Main.Instance.m_LuaGame.OnPinchEnd != null)
                {
                    LuaFramework.Main.Instance.m_LuaGame.OnPinchEnd.Call(gesture);
                }
            }
        }
    }

    void OnDrag( DragGesture gesture )
    {
        // Only the first finger of the gesture is used to identify the drag.
        FingerGestures.Finger finger = gesture.Fingers[0];
        if (gesture.Phase == ContinuousGesturePhase.Started)
        {
            // A new Started phase replaces the tracked finger even if an earlier drag never ended.
            dragFingerIndex = finger.Index;
            if (LuaFramework.Main.Instance.m_LuaGame != null && LuaFramework.Main.Instance.m_LuaGame.OnDragStart != null)
            {
                LuaFramework.Main.Instance.m_LuaGame.OnDragStart.Call(gesture);
            }
        }
        else
        {
            // Updates and ends from any finger other than the one that started the drag are
            // ignored; for example, after a drag started with finger 2, an update carrying finger
            // 0 is dropped.
            if (finger.Index == dragFingerIndex)
            {
                if (gesture.Phase == ContinuousGesturePhase.Updated)
                {
                    if (LuaFramework.Main.Instance.m_LuaGame != null && LuaFramework.Main.Instance.m_LuaGame.OnDragUpdate != null)
                    {
                        LuaFramework.Main.Instance.m_LuaGame.OnDragUpdate.Call(gesture);
                    }
                }
                else
                {
                // Reset before the Lua end call, so a new drag can start even if that call fails.
                dragFingerIndex = -1;
                    if (LuaFramework.Main.Instance.m_LuaGame != null && LuaFramework.Main.Instance.m_LuaGame.OnDragEnd != null)
                    {
                        LuaFramework.Main.Instance.m_LuaGame.OnDragEnd.Call(gesture);
                    }
                }
            }
        }
    }

    void OnFingerUp(FingerUpEvent e)
    {
        if (LuaFramework.Main.Instance.m_LuaGame != null && LuaFramework.Main.Instance.m_LuaGame.OnFingerUp != null)
        {
            LuaFramework.Main.Instance.m_LuaGame.OnFingerUp.Call(e);
        }
    }

    void OnFingerDown(FingerDownEvent e)
    {
        if (LuaFramework.Main.Instance.m_LuaGame != null && LuaFramework.Main.Instance.m_LuaGame.OnFingerDown != null)
        {
            LuaFramework.Main.Instance.m_LuaGame.OnFingerDown.Call(e);
        }
    }

}
