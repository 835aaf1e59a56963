// Stand-in for the Unity engine: UnityEngine.EventSystems (current system, raycasts over UI graphics, click handlers).
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        void OnEnable() { current = this; }

        void OnDisable() { if (current == this) current = null; }

        // 激活且可被射线命中、screenRect 含该点的 Graphic, 后建的在前
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<Behaviour> all = Scene.s_behaviours;
            // Every active Graphic is tested, whatever its canvas or raycaster, unlike Unity,
            // which gathers hits through raycaster modules and sorts them by sorting order and
            // depth.
            for (int i = all.Count - 1; i >= 0; i--)
                if (all[i] is Graphic g && g.m_on && g.raycastTarget && g.screenRect.Contains(eventData.position))
                    raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
        }

        public bool IsPointerOverGameObject()
        {
            List<RaycastResult> l = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, l);
            return l.Count > 0;
        }
    }

    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}
