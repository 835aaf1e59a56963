/*
 * Sets draw order for UI and effects: SetUIDepth gives this object its own Canvas with an
 * overridden sorting order, and SetParticleDepth sets the order of every renderer under another
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDepthManager : MonoBehaviour
{
    public int order;

    // Use this for initialization
    void Start()
    {
    }

    public void SetUIDepth(int depth)
    {
        Canvas canvas = GetComponent<Canvas>();
        if (canvas == null)
        {
            // A raycaster goes in with a new canvas so its UI can still receive clicks.
            canvas = gameObject.AddComponent<Canvas>();
            gameObject.AddComponent<GraphicRaycaster>();
        }
        // Without overrideSorting the canvas would ignore sortingOrder and follow its parent.
        canvas.overrideSorting = true;
        canvas.sortingOrder = depth;
    }

    public void SetParticleDepth(GameObject go, int depth)
    {
        Renderer[] rs = go.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in rs)
        {
            r.sortingOrder = depth;
        }
    }

    public int GetUIDepth()
    {
        int depth = 0;
        Canvas canvas = GetComponent<Canvas>();
        if (canvas != null)
        {
            depth = canvas.sortingOrder;
        }
        return depth;
    }
}
