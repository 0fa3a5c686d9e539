/*
 * Forwards pointer enter and exit events to two optional callbacks, and does nothing when a
 * callback is unset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Stellogistics;

public class ItemCellHoverHandler : MonoBehaviour,
    IPointerEnterHandler, IPointerExitHandler
{
    public System.Action OnHoverEnter;
    public System.Action OnHoverExit;

    public void OnPointerEnter(PointerEventData eventData) => OnHoverEnter?.Invoke();
    public void OnPointerExit(PointerEventData eventData)  => OnHoverExit?.Invoke();
}
