using UnityEngine;
using UnityEngine.EventSystems;

namespace Stellogistics
{
    /// <summary>
    /// Component that tracks mouse-over hover state for the custom action/toggle buttons.
    /// </summary>
    public class PointerHoverTracker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool IsHovered { get; private set; }

        public void OnPointerEnter(PointerEventData eventData)
        {
            IsHovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IsHovered = false;
        }

        /// <summary>
        /// Clears the flag when the component is disabled, because a hidden object may never
        /// receive a pointer-exit event and would otherwise stay hovered.
        /// </summary>
        private void OnDisable()
        {
            IsHovered = false;
        }
    }

    /// <summary>
    /// Lightweight component attached to each combined item row cell to track mouse-over transitions.
    /// </summary>
    public class ItemCellHoverHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public System.Action OnHoverEnter;
        public System.Action OnHoverExit;

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnHoverEnter?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnHoverExit?.Invoke();
        }
    }
}
