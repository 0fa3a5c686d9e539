/*
 * Resizes a panel while its grab handle is dragged, deriving width and height from the pointer's
 * position in the target's local space. Begin-drag records the offset between the grab point and
 * the current size so the panel does not jump. Drag clamps and reports each new size, and end-drag
 * reports the last clamped size.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Stellogistics;

public class PanelResizeHandler : MonoBehaviour,
    IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public RectTransform TargetRect;
    public System.Action OnResizeStarted;
    public System.Action<float, float> OnResizing;
    public System.Action<float, float> OnResizeFinished;

    private Vector2 _grabOffset;
    private float _lastWidth = StellogisticsConfig.DefaultWidth;
    private float _lastTotalHeight = 300f;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (TargetRect == null) return;

        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                TargetRect, eventData.position, eventData.pressEventCamera, out Vector2 localPos))
        {
            float currentWidth = TargetRect.rect.width;
            float currentHeight = TargetRect.rect.height;

            // Height grows downward, so local y is negated; e.g. width 400 grabbed at x 390 gives
            // an x offset of 10.
            _grabOffset = new Vector2(currentWidth - localPos.x, currentHeight - (-localPos.y));
        }
        else
        {
            _grabOffset = Vector2.zero;
        }

        _lastWidth = TargetRect.rect.width;
        _lastTotalHeight = TargetRect.rect.height;

        OnResizeStarted?.Invoke();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (TargetRect == null) return;

        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                TargetRect, eventData.position, eventData.pressEventCamera, out Vector2 localPos))
        {
            float rawWidth = localPos.x + _grabOffset.x;
            float rawHeight = (-localPos.y) + _grabOffset.y;

            // Width stays within 240 to 700 and height within 10 to 1020.
            _lastWidth = Mathf.Clamp(rawWidth, 240f, 700f);
            _lastTotalHeight = Mathf.Clamp(rawHeight, 10f, 1020f);

            OnResizing?.Invoke(_lastWidth, _lastTotalHeight);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        OnResizeFinished?.Invoke(_lastWidth, _lastTotalHeight);
    }
}
