// Stand-in for the Extended.Wpf.Toolkit package (namespace Xceed.Wpf.Toolkit), which is not
// served here: a DropDownButton whose Content is the button face and whose DropDownContent is
// shown in a popup under it while IsOpen. Only what Spectr uses.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit
{
    public class DropDownButton : ContentControl
    {
        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register(nameof(DropDownContent), typeof(object), typeof(DropDownButton),
                                        new PropertyMetadata(null, OnDropDownContentChanged));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DropDownButton),
                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        /// <summary>Raised when the button face is clicked, after IsOpen has been toggled.</summary>
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        private ToggleButton _toggle;

        static DropDownButton()
        {
            TemplateProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(CreateTemplate()));
            FocusableProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(false));
        }

        public object DropDownContent
        {
            get => GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        /// <summary>The drop-down content belongs to the button's logical tree, so names, bindings and resources reach it while closed too.</summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>();
                var baseChildren = base.LogicalChildren;
                while (baseChildren != null && baseChildren.MoveNext())
                    children.Add(baseChildren.Current);
                if (DropDownContent != null)
                    children.Add(DropDownContent);
                return children.GetEnumerator();
            }
        }

        public override void OnApplyTemplate()
        {
            if (_toggle != null)
                _toggle.Click -= Toggle_Click;
            base.OnApplyTemplate();
            _toggle = GetTemplateChild("PART_Toggle") as ToggleButton;
            if (_toggle != null)
            {
                _toggle.Click += Toggle_Click;
                _toggle.IsHitTestVisible = !IsOpen;
            }
        }

        private void Toggle_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }

        /// <summary>
        /// While open, the face ignores the mouse: a click on it then only closes the popup (a
        /// click outside closes it) instead of closing and reopening it at once.
        /// </summary>
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (DropDownButton)d;
            if (button._toggle != null)
                button._toggle.IsHitTestVisible = !(bool)e.NewValue;
        }

        private static void OnDropDownContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (DropDownButton)d;
            if (e.OldValue != null)
                button.RemoveLogicalChild(e.OldValue);
            if (e.NewValue != null)
                button.AddLogicalChild(e.NewValue);
        }

        /// <summary>
        /// A toggle button showing Content, its IsChecked bound both ways to IsOpen, and a popup
        /// under it showing DropDownContent while IsOpen; a click elsewhere closes the popup.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            Binding FromButton(string path, BindingMode mode = BindingMode.OneWay) =>
                new Binding(path) { RelativeSource = RelativeSource.TemplatedParent, Mode = mode };

            var toggle = new FrameworkElementFactory(typeof(ToggleButton), "PART_Toggle");
            toggle.SetBinding(ContentControl.ContentProperty, FromButton(nameof(Content)));
            toggle.SetBinding(ContentControl.ContentTemplateProperty, FromButton(nameof(ContentTemplate)));
            toggle.SetBinding(Control.PaddingProperty, FromButton(nameof(Padding)));
            toggle.SetBinding(Control.HorizontalContentAlignmentProperty, FromButton(nameof(HorizontalContentAlignment)));
            toggle.SetBinding(Control.VerticalContentAlignmentProperty, FromButton(nameof(VerticalContentAlignment)));
            toggle.SetBinding(UIElement.IsEnabledProperty, FromButton(nameof(IsEnabled)));
            toggle.SetBinding(ToggleButton.IsCheckedProperty, FromButton(nameof(IsOpen), BindingMode.TwoWay));

            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetBinding(ContentPresenter.ContentProperty, FromButton(nameof(DropDownContent)));

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            border.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.AppendChild(presenter);

            var popup = new FrameworkElementFactory(typeof(Popup));
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetBinding(Popup.IsOpenProperty, FromButton(nameof(IsOpen), BindingMode.TwoWay));
            popup.AppendChild(border);

            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(toggle);
            grid.AppendChild(popup);
            return new ControlTemplate(typeof(DropDownButton)) { VisualTree = grid };
        }
    }
}
