// Stand-in for the FingerGestures plug-in: behaviours that read Input touches and SendMessage gesture events to their object.
using System.Collections.Generic;
using UnityEngine;

public enum ContinuousGesturePhase
{
    None, Started, Updated, Ended
}

public class FingerGestures
{
    public class Finger
    {
        public int Index { get; set; }
        public Vector2 Position { get; set; }
    }
}

public class Gesture
{
    public delegate void EventHandler(Gesture gesture);
    public List<FingerGestures.Finger> Fingers { get; } = new List<FingerGestures.Finger>();
    public Vector2 Position { get; set; }
}

public class ContinuousGesture : Gesture
{
    public ContinuousGesturePhase Phase { get; set; }
}

public class DragGesture : ContinuousGesture
{
    public Vector2 DeltaMove { get; set; }
}

public class PinchGesture : ContinuousGesture
{
}

public class FingerEvent
{
    public FingerGestures.Finger Finger { get; set; }
    public Vector2 Position { get; set; }
}

public class FingerDownEvent : FingerEvent
{
}

public class FingerUpEvent : FingerEvent
{
}

public class FingerDownDetector : MonoBehaviour
{
    void Update()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);
            if (t.phase == TouchPhase.Began)
            {
                gameObject.SendMessage("OnFingerDown", new FingerDownEvent { Finger = new FingerGestures.Finger { Index = t.fingerId, Position = t.position }, Position = t.position });
            }
        }
    }
}

public class FingerUpDetector : MonoBehaviour
{
    void Update()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
            {
                gameObject.SendMessage("OnFingerUp", new FingerUpEvent { Finger = new FingerGestures.Finger { Index = t.fingerId, Position = t.position }, Position = t.position });
            }
        }
    }
}

/// <summary>
/// 手指离按下处超过 5 像素时开始拖动（Started），移动时 Updated，抬起时 Ended。
/// </summary>
public class DragRecognizer : MonoBehaviour
{
    Dictionary<int, Vector2> m_Down = new Dictionary<int, Vector2>();
    int m_Finger = -1;
    Vector2 m_Last;

    void Update()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);
            Vector2 p = t.position;
            bool up = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
            Vector2 s;
            if (!m_Down.TryGetValue(t.fingerId, out s))
            {
                m_Down[t.fingerId] = s = p;
            }
            if (up)
            {
                m_Down.Remove(t.fingerId);
            }
            if (m_Finger < 0 && !up && (p.x - s.x) * (p.x - s.x) + (p.y - s.y) * (p.y - s.y) > 25)
            {
                m_Finger = t.fingerId;
                m_Last = s;
                Send(ContinuousGesturePhase.Started, t);
            }
            else if (m_Finger == t.fingerId && (up || t.phase == TouchPhase.Moved))
            {
                if (up)
                {
                    m_Finger = -1;
                }
                Send(up ? ContinuousGesturePhase.Ended : ContinuousGesturePhase.Updated, t);
            }
        }
    }

    void Send(ContinuousGesturePhase phase, Touch t)
    {
        DragGesture g = new DragGesture { Phase = phase, Position = t.position, DeltaMove = new Vector2(t.position.x - m_Last.x, t.position.y - m_Last.y) };
        g.Fingers.Add(new FingerGestures.Finger { Index = t.fingerId, Position = t.position });
        m_Last = t.position;
        gameObject.SendMessage("OnDrag", g);
    }
}
