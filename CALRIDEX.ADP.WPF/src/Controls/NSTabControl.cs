using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using CALRIDEX.PRIRORIO.WPF.MVVM;

namespace CALRIDEX.PRIRORIO.WPF.Controls
{
    /// <summary>
    /// 可关闭的Tab控件. Its items are usually TabItemData (ItemsSource): each gets an NSTabItem whose
    /// Content is the TabItemData and whose Header is its Header, with a close button when
    /// AllowClose; the selected item's view is shown inside two nested ContentControls. Closing a
    /// tab raises TabItemClosing with the NSTabItem as sender; unless cancelled the item is then
    /// removed from ItemsSource (or Items).
    /// </summary>
    public class NSTabControl : TabControl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public NSTabControl()
        {
            FrameworkElementFactory host = new FrameworkElementFactory(typeof(TabContentHost));
            host.SetBinding(TabContentHost.ViewProperty, new Binding("Content"));
            ContentTemplate = new DataTemplate { VisualTree = host };
        }

        /// <summary>
        /// Tab页关闭前
        /// </summary>
        public event EventHandler<NSTabItemCancelEventArgs> TabItemClosing;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new NSTabItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TabItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            NSTabItem tabItem = element as NSTabItem;
            TabItemData data = item as TabItemData;
            if (tabItem != null && data != null)
            {
                tabItem.Header = data.Header;
                tabItem.AllowClose = data.AllowClose;
            }
        }

        /// <summary>
        /// Asks TabItemClosing and, unless cancelled, removes the tab.
        /// </summary>
        internal void CloseItem(NSTabItem tabItem)
        {
            NSTabItemCancelEventArgs e = new NSTabItemCancelEventArgs();
            EventHandler<NSTabItemCancelEventArgs> handler = TabItemClosing;
            if (handler != null)
            {
                handler(tabItem, e);
            }
            if (e.Cancel)
            {
                return;
            }

            object item = ItemContainerGenerator.ItemFromContainer(tabItem);
            if (item == DependencyProperty.UnsetValue)
            {
                item = tabItem;
            }
            IList source = ItemsSource as IList;
            if (source != null)
            {
                source.Remove(item);
            }
            else if (ItemsSource == null)
            {
                Items.Remove(item);
            }
        }
    }

    /// <summary>
    /// 可关闭的Tab页: the header shows a close button when AllowClose.
    /// </summary>
    public class NSTabItem : TabItem
    {
        /// <summary>
        /// 是否显示关闭按钮
        /// </summary>
        public static readonly DependencyProperty AllowCloseProperty =
            DependencyProperty.Register("AllowClose", typeof(bool), typeof(NSTabItem), new PropertyMetadata(false));

        private static readonly object CloseButtonTag = new object();

        /// <summary>
        /// 构造函数
        /// </summary>
        public NSTabItem()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding());
            text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(text);

            FrameworkElementFactory close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(ContentControl.ContentProperty, "×");
            close.SetValue(FrameworkElement.TagProperty, CloseButtonTag);
            close.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
            close.SetValue(Control.PaddingProperty, new Thickness(3, 0, 3, 0));
            close.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            close.SetValue(Control.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
            close.SetValue(FrameworkElement.ToolTipProperty, "关闭");
            close.SetBinding(UIElement.VisibilityProperty, new Binding("AllowClose")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(NSTabItem), 1),
                Converter = new BooleanToVisibilityConverter()
            });
            panel.AppendChild(close);

            HeaderTemplate = new DataTemplate { VisualTree = panel };
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
        }

        /// <summary>
        /// 是否显示关闭按钮
        /// </summary>
        public bool AllowClose
        {
            get { return (bool)GetValue(AllowCloseProperty); }
            set { SetValue(AllowCloseProperty, value); }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = e.OriginalSource as FrameworkElement;
            if (button == null || button.Tag != CloseButtonTag)
            {
                return;
            }
            e.Handled = true;
            NSTabControl tabControl = ItemsControl.ItemsControlFromItemContainer(this) as NSTabControl;
            if (tabControl != null)
            {
                tabControl.CloseItem(this);
            }
        }
    }

    /// <summary>
    /// Tab页关闭事件参数: set Cancel to keep the tab open.
    /// </summary>
    public class NSTabItemCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
    }

    /// <summary>
    /// Shows a view (TabItemData.Content) inside an inner ContentControl, so that the view's parent
    /// and grandparent are ContentControls and the grandparent has the size of the tab's content
    /// area. A view still held by another host is taken from it first.
    /// </summary>
    internal class TabContentHost : ContentControl
    {
        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register("View", typeof(object), typeof(TabContentHost), new PropertyMetadata(null, OnViewChanged));

        private readonly ContentControl inner = new ContentControl();

        public TabContentHost()
        {
            Content = inner;
        }

        private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TabContentHost host = (TabContentHost)d;
            FrameworkElement view = e.NewValue as FrameworkElement;
            if (view != null)
            {
                ContentControl oldParent = view.Parent as ContentControl;
                if (oldParent != null && oldParent != host.inner)
                {
                    oldParent.Content = null;
                }
            }
            host.inner.Content = e.NewValue;
        }
    }
}
