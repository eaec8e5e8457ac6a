/*
 * Builds a horizontal ScrollRect by hand and drives ScrollRectSnap over engine frames. The content
 * is 400 wide in a 100-wide view and holds four screens, so the scroll range is 300 and screen i
 * sits at normalized position i / 3. The test checks a requested glide, then a drag that ends
 * between screens and snaps to the nearest one, along with the events each step raises.
 */
using Questland;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameFramework.Tests
{
    [Collection("Framework engine frames")]
    public class ScrollSnapTests
    {
        private static GameObject UiObject(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            return go;
        }

        [Fact]
        public void AScrollViewGlidesToAScreenAndADragEndsOnTheNearestOne()
        {
            EngineLoop.FrameTime = 0.1f;
            var view = UiObject("view");
            ((RectTransform)view.transform).sizeDelta = new Vector2(100f, 100f);
            var content = UiObject("content");
            content.transform.SetParent(view.transform, false);
            ((RectTransform)content.transform).sizeDelta = new Vector2(400f, 100f);
            for (var i = 0; i < 4; i++)
                UiObject("screen " + i).transform.SetParent(content.transform, false);
            var scroll = view.AddComponent<ScrollRect>();
            scroll.content = (RectTransform)content.transform;
            scroll.viewport = (RectTransform)view.transform;
            scroll.vertical = false;
            var snap = view.AddComponent<ScrollRectSnap>();
            var snapEnds = 0;
            var dragEndIndex = -1;
            Transform dragEndScreen = null;
            snap.OnSnapEndEvent += () => snapEnds++;
            snap.OnDragEndIndexEvent += i => dragEndIndex = i;
            snap.OnDragEndEvent += t => dragEndScreen = t;

            snap.Snap(2);
            EngineLoop.Run(3);

            // Snap(2) glides to 2 / 3 within three frames and raises one snap-end event.
            Assert.Equal(2f / 3f, scroll.horizontalNormalizedPosition, 2);
            Assert.Equal("screen 2", snap.GetCenteredObject().name);
            Assert.Equal(1, snapEnds);

            // These tests call the drag handlers with null event data.
            snap.OnBeginDrag(null);
            // 0.3 × 3 = 0.9 lies nearest to screen 1. The drag end reports index 1 and screen 1,
            // and the glide settles at 1 / 3.
            scroll.horizontalNormalizedPosition = 0.3f;
            snap.OnEndDrag(null);
            EngineLoop.Run(3);

            Assert.Equal(1, dragEndIndex);
            Assert.Equal("screen 1", dragEndScreen.name);
            Assert.Equal(1f / 3f, scroll.horizontalNormalizedPosition, 2);
            Assert.Equal(2, snapEnds);
        }
    }
}
