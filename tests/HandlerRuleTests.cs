/*
 * Drives PanelDragHandler and PanelResizeHandler with hand-built pointer events on a panel under a
 * scaled canvas, and the real panel's resize grip through HostedTest. The handlers are called in
 * order: begin, drag, end. Results are read from the rect and from the callbacks fired at the end.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Stellogistics.Tests
{
    /// <summary>The drag and resize handlers' arithmetic, and the panel's resize thresholds.</summary>
    public class HandlerRuleTests : HostedTest
    {
        private static RectTransform PanelRect(float canvasScale)
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            canvas.GetComponent<Canvas>().scaleFactor = canvasScale;
            var panel = new GameObject("Panel", typeof(RectTransform));
            panel.transform.SetParent(canvas.transform, false);
            var rect = (RectTransform)panel.transform;
            // The top-left pivot and the 310 by 300 size are the starting point the resize rows
            // measure from.
            rect.pivot = new Vector2(0f, 1f);
            rect.sizeDelta = new Vector2(310f, 300f);
            return rect;
        }

        /// <summary>
        /// The pointer moves (20, -10) screen pixels. At scale 2 the panel moves (10, -5), while at
        /// 0.005 it moves the raw (20, -10), so so small a scale is not divided by.
        /// </summary>
        [Theory]
        [InlineData(2f, 10f, -5f)]
        [InlineData(0.005f, 20f, -10f)]
        public void Drag_MovesByThePointerDeltaInCanvasUnits(float canvasScale, float x, float y)
        {
            RectTransform rect = PanelRect(canvasScale);
            var drag = rect.gameObject.AddComponent<PanelDragHandler>();
            drag.TargetRect = rect;
            Vector2 reported = Vector2.zero;
            drag.OnDragFinished = position => reported = position;

            drag.OnBeginDrag(new PointerEventData());
            drag.OnDrag(new PointerEventData { delta = new Vector2(20f, -10f) });
            drag.OnEndDrag(new PointerEventData());

            Assert.Equal(new Vector2(x, y), rect.anchoredPosition);
            Assert.Equal(rect.anchoredPosition, reported);
        }

        /// <summary>
        /// Starting from 310 by 300, moving right widens the panel and moving down (negative dy)
        /// makes it taller: (+100, -50) gives 410 by 350. +500 stops at 700 wide and -200 at 240,
        /// while +400 stops at 10 high and -900 at 1020. With no drag, the size is reported
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData(true, 100f, -50f, 410f, 350f)]
        [InlineData(true, 500f, 0f, 700f, 300f)]
        [InlineData(true, -200f, 0f, 240f, 300f)]
        [InlineData(true, 0f, 400f, 310f, 10f)]
        [InlineData(true, 0f, -900f, 310f, 1020f)]
        [InlineData(false, 0f, 0f, 310f, 300f)]
        public void Resize_KeepsTheGrabOffsetAndClampsTheSize(bool dragged, float dx, float dy, float width, float height)
        {
            RectTransform rect = PanelRect(1f);
            var resize = rect.gameObject.AddComponent<PanelResizeHandler>();
            resize.TargetRect = rect;
            (float w, float h) finished = default;
            resize.OnResizeFinished = (w, h) => finished = (w, h);

            var grab = new Vector2(300f, -200f);
            resize.OnBeginDrag(new PointerEventData { position = grab });
            if (dragged) resize.OnDrag(new PointerEventData { position = grab + new Vector2(dx, dy) });
            resize.OnEndDrag(new PointerEventData());

            Assert.Equal((width, height), finished);
        }

        [Theory]
        [InlineData(40f, "▶ EXPORTS (2)", 460f)]
        [InlineData(75f, "▼ EXPORTS (2)", 82f)]
        public void PanelResize_CompactCollapsesBothSections_DeadBandKeepsThem_SavedHeightNeverBelow82(float scrollHeight, string exportsHeader, float saved)
        {
            OpenOnPlanet(0, 0);
            var grip = Find("ResizeGrip").GetComponent<PanelResizeHandler>();
            var origin = new Vector2(82f, -470f);
            grip.OnBeginDrag(new PointerEventData { position = origin + new Vector2(300f, -500f) });
            // Moves the grip so the scroll area ends at the given height. At 40 both sections
            // collapse and 460 is saved; at 75 they stay open and 82 is saved.
            grip.OnDrag(new PointerEventData { position = origin + new Vector2(300f, -(76f + scrollHeight - 36f)) });
            grip.OnEndDrag(new PointerEventData());
            Starmap._OnUpdate();

            Assert.Contains(exportsHeader, Text);
            Assert.Equal(saved, Config.PanelMaxHeight.Value);
        }
    }
}
