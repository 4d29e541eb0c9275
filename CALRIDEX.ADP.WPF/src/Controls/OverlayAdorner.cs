using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CALRIDEX.PRIRORIO.WPF.Controls
{
    /// <summary>
    /// 遮罩层: a half-dark layer over an element that takes its mouse input, with an optional busy
    /// indicator.
    /// </summary>
    internal class OverlayAdorner : Adorner
    {
        private readonly Border layer;

        public OverlayAdorner(UIElement adornedElement, bool showProgress)
            : base(adornedElement)
        {
            layer = new Border { Background = new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0)) };
            if (showProgress)
            {
                StackPanel panel = new StackPanel
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 200, Height = 16 });
                panel.Children.Add(new TextBlock
                {
                    Text = "正在处理，请稍候...",
                    Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 6, 0, 0)
                });
                layer.Child = panel;
            }
            AddVisualChild(layer);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return layer;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            layer.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            layer.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }

    /// <summary>
    /// Shows and hides one overlay on an element. A Show before the element is in a window takes
    /// effect when it is loaded; Hide when nothing is shown does nothing.
    /// </summary>
    internal class Overlay
    {
        private readonly FrameworkElement host;
        private readonly bool showProgress;
        private OverlayAdorner adorner;
        private AdornerLayer adornerLayer;
        private bool wanted;

        /// <param name="host">the view whose Loaded and Unloaded events drive the overlay</param>
        /// <param name="showProgress">whether to show the busy indicator</param>
        public Overlay(FrameworkElement host, bool showProgress)
        {
            this.host = host;
            this.showProgress = showProgress;
            host.Loaded += (sender, e) => Update();
            host.Unloaded += (sender, e) => Remove();
        }

        public void Show()
        {
            wanted = true;
            Update();
        }

        public void Hide()
        {
            wanted = false;
            Update();
        }

        private UIElement Target
        {
            get
            {
                Window window = host as Window;
                return window != null ? window.Content as UIElement : host;
            }
        }

        private void Update()
        {
            if (!wanted)
            {
                Remove();
                return;
            }
            if (adorner != null)
            {
                return;
            }
            UIElement target = Target;
            AdornerLayer layer = target == null ? null : AdornerLayer.GetAdornerLayer(target);
            if (layer != null)
            {
                adorner = new OverlayAdorner(target, showProgress);
                adornerLayer = layer;
                layer.Add(adorner);
            }
        }

        private void Remove()
        {
            if (adorner != null)
            {
                adornerLayer.Remove(adorner);
                adorner = null;
                adornerLayer = null;
            }
        }
    }
}
