/*
 * Builds one-second WPF double animations that move a value between zero and a given number,
 * easing out on a cubic curve. FillBehavior.Stop means that once an animation ends, the property
 * drops back to its base value unless the caller sets that value itself.
 */
using System;
using System.Linq;
using System.Windows.Media.Animation;
using System.Windows;

namespace Rain
{
    public static class AnimationStorage
    {
        public static DoubleAnimation AnimateSlideInFromTop(double to) {
            return new DoubleAnimation()
            {
                From = 0,
                To = to,
                Duration = TimeSpan.FromSeconds(1),
                FillBehavior = FillBehavior.Stop,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
        }
        /// <summary>
        /// This is the reverse of the slide-in. It starts at the given value and ends at zero, with
        /// the same easing and duration.
        /// </summary>
        public static DoubleAnimation AnimateSlideOutFromTop(double from) {
            return new DoubleAnimation()
            {
                From = from,
                To = 0,
                Duration = TimeSpan.FromSeconds(1),
                FillBehavior = FillBehavior.Stop,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
        }
    }
}
