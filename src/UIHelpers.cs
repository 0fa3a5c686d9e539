/*
 * Extension and factory helpers for building uGUI layouts in code. The rect setters assign
 * anchors, pivot and offsets and return the same RectTransform, so calls can be chained, and the
 * corner and stretch methods are presets over them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Stellogistics;

public static class UIHelpers
{
    public static RectTransform SetRect(this RectTransform rt,
        Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot,
        Vector2 anchoredPosition, Vector2 sizeDelta)
    {
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.pivot = pivot;
        rt.anchoredPosition = anchoredPosition;
        rt.sizeDelta = sizeDelta;
        return rt;
    }

    /// <summary>
    /// Anchors and pivot all sit at the top-left corner, so pos is the offset from that corner and
    /// size is the absolute size.
    /// </summary>
    public static RectTransform SetTopLeft(this RectTransform rt, Vector2 pos, Vector2 size)
    {
        return rt.SetRect(
            new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f),
            pos, size);
    }

    /// <summary>
    /// Anchored across the top edge, so size.x is added to the parent's width; e.g. -20 makes the
    /// rect 20 narrower.
    /// </summary>
    public static RectTransform SetTopStretch(this RectTransform rt, Vector2 pos, Vector2 size, float pivotX = 0.5f)
    {
        return rt.SetRect(
            new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(pivotX, 1f),
            pos, size);
    }

    public static RectTransform Stretch(this RectTransform rt, Vector2 offsetMin, Vector2 offsetMax)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = offsetMin;
        rt.offsetMax = offsetMax;
        return rt;
    }

    public static RectTransform StretchFull(this RectTransform rt)
    {
        return rt.Stretch(Vector2.zero, Vector2.zero);
    }

    public static Image CreateImage(string name, Transform parent, Color color, bool raycastTarget, out RectTransform rect)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        // Passing false keeps the local layout values instead of adjusting them to preserve world
        // position.
        go.transform.SetParent(parent, false);
        rect = go.GetComponent<RectTransform>();

        var img = go.GetComponent<Image>();
        img.color = color;
        img.raycastTarget = raycastTarget;
        return img;
    }

    public static void ApplyButtonTint(Button btn, Color highlightedColor, Color pressedColor)
    {
        var colors = btn.colors;
        // Normal is white so the button shows its image color unchanged until it is hovered or
        // pressed.
        colors.normalColor = Color.white;
        colors.highlightedColor = highlightedColor;
        colors.pressedColor = pressedColor;
        btn.colors = colors;
    }
}
