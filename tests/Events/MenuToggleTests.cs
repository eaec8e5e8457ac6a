/*
 * Drives ToggleAnimation with delegates that only record "show" or "hide" and return a null tween.
 * The test can then see which animations were started and which completion callbacks ran, and in
 * what order.
 */
using System.Collections.Generic;
using Questland;
using Tornelia.Stone;
using Xunit;

namespace Events.Tests
{
    /// <summary>
    /// The show/hide state of a menu such as the bottom "more" menu, with animations that finish at
    /// once (the delegates give no tween).
    /// </summary>
    public class MenuToggleTests
    {
        private readonly List<string> _played = new List<string>();
        private readonly List<string> _finished = new List<string>();

        private ToggleAnimation HiddenMenu()
        {
            // The false last argument starts the menu hidden, as the hide tests rely on.
            return new ToggleAnimation(
                () => { _played.Add("hide"); return (TweenBase)null; },
                () => { _played.Add("show"); return (TweenBase)null; },
                false);
        }

        [Fact]
        public void ShowingPlaysOnceThenOnlyReportsFinished()
        {
            var menu = HiddenMenu();

            menu.AnimateShow(() => _finished.Add("first"));
            // A second show on a menu already shown plays nothing but still runs its callback.
            menu.AnimateShow(() => _finished.Add("second"));
            menu.AnimateHide(() => _finished.Add("hidden"));

            Assert.Equal(new[] { "show", "hide" }, _played);
            Assert.Equal(new[] { "first", "second", "hidden" }, _finished);
        }

        [Fact]
        public void HidingAHiddenMenuPlaysOnlyWhenForced()
        {
            var menu = HiddenMenu();

            // Hiding a hidden menu plays nothing, and a null callback is accepted.
            menu.AnimateHide(null);
            // The true flag makes the hide animation play even though the menu is already hidden.
            menu.AnimateHide(() => _finished.Add("forced"), true);

            Assert.Equal(new[] { "hide" }, _played);
            Assert.Equal(new[] { "forced" }, _finished);
        }
    }
}
