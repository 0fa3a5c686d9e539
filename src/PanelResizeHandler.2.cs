using UnityEngine;
using UnityEngine.EventSystems;

namespace Stellogistics
{
    /// <summary>
    /// Handles interactive click-and-drag resizing of the Stellogistics panel corner.
    /// </summary>
    public class PanelResizeHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform TargetRect;
        public System.Action OnResizeStarted;
        public System.Action<float, float> OnResizing;
        public System.Action<float, float> OnResizeFinished;

        private Vector2 _grabOffset;
        /// <summary>
        /// These starting values matter only if a drag ends without a begin event, for example when
        /// TargetRect was null at that time.
        /// </summary>
        private float _lastWidth = 310f;
        private float _lastTotalHeight = 300f;

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (TargetRect == null)
            {
                return;
            }

            // Record grab offset so dragging doesn't snap the corner abruptly to cursor center
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                TargetRect,
                eventData.position,
                eventData.pressEventCamera,
                out Vector2 localPoint))
            {
                // Offset from right-bottom corner
                float currentWidth = TargetRect.rect.width;
                float currentHeight = TargetRect.rect.height;
                // With a top-left pivot, local y is negative downward, so -localPoint.y is the
                // distance below the top. The offset then gives the distance from the cursor to
                // the bottom-right corner, for example width 310 with a grab at x 300 gives an
                // offset of 10.
                _grabOffset = new Vector2(
                    currentWidth - localPoint.x,
                    currentHeight - (-localPoint.y));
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
            if (TargetRect == null)
            {
                return;
            }

            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                TargetRect,
                eventData.position,
                eventData.pressEventCamera,
                out Vector2 localPoint))
            {
                // In a top-left anchored coordinate space, dragging right/down expands size
                float rawWidth = localPoint.x + _grabOffset.x;
                // Adding the offset back gives the size that keeps the corner where it was grabbed
                // rather than jumping to the cursor.
                float rawTotalHeight = -localPoint.y + _grabOffset.y;

                // The 240–700 width matches the PanelWidth config range.
                _lastWidth = Mathf.Clamp(rawWidth, 240f, 700f);
                // The height limit of 950 plus 70 allows the list maximum of 950 plus what appears
                // to be about 70 of header space. The 10 floor is below the config minimum of 56,
                // so callers must convert and clamp before saving.
                _lastTotalHeight = Mathf.Clamp(rawTotalHeight, 10f, 950f + 70f);

                OnResizing?.Invoke(_lastWidth, _lastTotalHeight);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Sends the last clamped size even when no drag update arrived, in which case it is
            // the size captured at the start of the drag.
            OnResizeFinished?.Invoke(_lastWidth, _lastTotalHeight);
        }
    }
}
