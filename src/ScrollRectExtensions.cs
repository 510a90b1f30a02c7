/*
 * Computes the content position that brings a child into view, forcing a canvas update first so
 * that layout positions are current.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ScrollRectExtensions
{
    public static Vector2 GetSnapToPositionToBringChildIntoView(
            this ScrollRect instance,
            RectTransform child)
    {
        Canvas.ForceUpdateCanvases();
        Vector2 viewportLocalPosition = instance.viewport.localPosition;
        Vector2 childLocalPosition = child.localPosition;
        // The two local positions are summed and negated; a viewport at (0,0) and a child at
        // (0,-300) give (0,300).
        return new Vector2(
            -(viewportLocalPosition.x + childLocalPosition.x),
            -(viewportLocalPosition.y + childLocalPosition.y)
        );
    }
}
