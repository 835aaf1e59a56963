// Stand-in for the Unity engine: UnityEngine.Events, UnityEngine.UI and TMPro.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction m_calls;
        public void AddListener(UnityAction call) { m_calls += call; }
        public void Invoke() { if (m_calls != null) m_calls(); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    // screenRect: 屏幕上的矩形, 供 EventSystem.RaycastAll 判断命中
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Rect screenRect;
    }

    public class Text : Graphic
    {
        string m_Text = "";

        // 激活时内容改变则在控制台打印一行 "层级路径: 文本"
        public virtual string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                if (m_go != null && m_go.activeInHierarchy) Console.WriteLine(transform.Path() + ": " + value.Replace("\n", "\\n"));
            }
        }
    }

    public class Image : Graphic
    {
        public float fillAmount { get; set; } = 1;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Slider : Selectable
    {
        public float value { get; set; }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public bool isOn { get; set; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Only flips isOn; Unity's Toggle also raises its onValueChanged event, which this
            // stub lacks.
            if (isActiveAndEnabled && interactable) isOn = !isOn;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // eventData is ignored, so any pointer button triggers onClick, whereas Unity's Button
            // reacts only to the left one.
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public bool inertia { get; set; } = true;
    }

    public class GraphicRaycaster : MonoBehaviour { }

    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.MonoBehaviour
    {
        public string text { get; set; }
    }
}
