using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ElmeZa.UI.ControlGraphicEffect
{
    /// <summary>
    /// A ScrollViewer whose mouse wheel scrolls with a short animation.
    /// </summary>
    public class ScrollViewerAnimation : ScrollViewer
    {
        /// <summary>
        /// Animated in place of VerticalOffset, which cannot be animated; each step scrolls to it.
        /// </summary>
        private static readonly DependencyProperty AnimatedVerticalOffsetProperty =
            DependencyProperty.Register("AnimatedVerticalOffset", typeof(double), typeof(ScrollViewerAnimation),
                new PropertyMetadata(0.0, (d, e) => ((ScrollViewer)d).ScrollToVerticalOffset((double)e.NewValue)));

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            double target = Math.Max(0, Math.Min(ScrollableHeight, VerticalOffset - e.Delta));
            BeginAnimation(AnimatedVerticalOffsetProperty, new DoubleAnimation(VerticalOffset, target, TimeSpan.FromMilliseconds(200)));
            e.Handled = true;
        }
    }
}
