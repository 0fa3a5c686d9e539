/*
 * Invokes a click callback only for left-button clicks, and ignores null events and clicks that
 * arrive while a drag is in progress.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Stellogistics;

public class PointerClickHandler : MonoBehaviour,
    IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    public System.Action OnClick;

    public void OnPointerDown(PointerEventData eventData) { }
    public void OnPointerUp(PointerEventData eventData)   { }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData == null || eventData.dragging) return;
        if (eventData.button != PointerEventData.InputButton.Left) return;
        OnClick?.Invoke();
    }
}
