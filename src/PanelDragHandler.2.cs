using UnityEngine;
using UnityEngine.EventSystems;

namespace Stellogistics
{
    /// <summary>
    /// Handles interactive click-and-drag relocation of the Stellogistics panel.
    /// </summary>
    public class PanelDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform TargetRect;
        public System.Action OnDragStarted;
        public System.Action<Vector2> OnDragFinished;

        /// <summary>
        /// Fetched lazily at the first drag and then cached; if the panel moves under another
        /// canvas, the cache goes stale.
        /// </summary>
        private Canvas _canvas;

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (TargetRect == null)
            {
                return;
            }

            if (_canvas == null)
            {
                _canvas = TargetRect.GetComponentInParent<Canvas>();
            }

            OnDragStarted?.Invoke();
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (TargetRect == null)
            {
                return;
            }

            // Pointer delta is in screen pixels, while anchoredPosition is in canvas units.
            // Dividing by the scale factor keeps the panel under the cursor, and the 0.01 floor
            // avoids dividing by zero or a tiny number.
            float scale = _canvas != null && _canvas.scaleFactor > 0.01f ? _canvas.scaleFactor : 1f;
            TargetRect.anchoredPosition += eventData.delta / scale;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (TargetRect != null)
            {
                // Reports the final anchored position, which the caller can pass to
                // SaveCustomPanelPosition.
                OnDragFinished?.Invoke(TargetRect.anchoredPosition);
            }
        }
    }
}
