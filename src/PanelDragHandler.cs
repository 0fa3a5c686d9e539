/*
 * Moves a target rect by the pointer's drag movement and reports the start and end of the drag
 * through callbacks. The canvas is looked up on the first begin-drag and reused afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Stellogistics;

public class PanelDragHandler : MonoBehaviour,
    IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public RectTransform TargetRect;
    public System.Action OnDragStarted;
    public System.Action<Vector2> OnDragFinished;

    private Canvas _canvas;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (TargetRect == null) return;
        if (_canvas == null)
            _canvas = TargetRect.GetComponentInParent<Canvas>();
        OnDragStarted?.Invoke();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (TargetRect == null) return;
        // Screen-pixel deltas are divided by the canvas scale so the rect follows the pointer;
        // e.g. scale 2 and delta 10 moves it 5 units.
        float scale = (_canvas != null && _canvas.scaleFactor > 0.01f) ? _canvas.scaleFactor : 1f;
        TargetRect.anchoredPosition += eventData.delta / scale;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (TargetRect != null)
            OnDragFinished?.Invoke(TargetRect.anchoredPosition);
    }
}
