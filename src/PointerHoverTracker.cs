/*
 * Keeps a hover flag set between pointer enter and exit, and clears it on disable so it cannot
 * stay set while the component is inactive.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Stellogistics;

public class PointerHoverTracker : MonoBehaviour,
    IPointerEnterHandler, IPointerExitHandler
{
    public bool IsHovered { get; private set; }

    public void OnPointerEnter(PointerEventData eventData) => IsHovered = true;
    public void OnPointerExit(PointerEventData eventData)  => IsHovered = false;

    private void OnDisable() => IsHovered = false;
}
