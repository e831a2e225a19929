// A small stand-in for the MaterialDesignThemes package (MaterialDesignThemes.Wpf), which is not
// served here: only the members this solution calls. DialogHost shows DialogContent on a card over
// its own Content, behind a semi-transparent overlay, while IsOpen; its look is the default style
// in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    [TemplatePart(Name = OverlayPartName, Type = typeof(UIElement))]
    [TemplatePart(Name = CardPartName, Type = typeof(FrameworkElement))]
    public class DialogHost : ContentControl
    {
        private const string OverlayPartName = "PART_Overlay";
        private const string CardPartName = "PART_Card";

        /// <summary>
        /// Executed by a control inside the host (usually a button in the dialog) with a
        /// CommandParameter; the host closes with that parameter.
        /// </summary>
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand(nameof(CloseDialogCommand), typeof(DialogHost));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty DialogContentProperty =
            DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost),
                new PropertyMetadata(null, OnDialogContentChanged));

        public static readonly DependencyProperty DialogClosingCallbackProperty =
            DependencyProperty.Register(nameof(DialogClosingCallback), typeof(DialogClosingEventHandler), typeof(DialogHost),
                new PropertyMetadata(null));

        public static readonly DependencyProperty CloseOnClickAwayProperty =
            DependencyProperty.Register(nameof(CloseOnClickAway), typeof(bool), typeof(DialogHost),
                new PropertyMetadata(false));

        private UIElement _overlay;
        private FrameworkElement _card;
        private IInputElement _focusBeforeOpen;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            this.CommandBindings.Add(new CommandBinding(CloseDialogCommand, this.CloseDialogExecuted, this.CloseDialogCanExecute));
        }

        public bool IsOpen
        {
            get => (bool)this.GetValue(IsOpenProperty);
            set => this.SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => this.GetValue(DialogContentProperty);
            set => this.SetValue(DialogContentProperty, value);
        }

        /// <summary>
        /// Called before the host closes through CloseDialogCommand or a click away; the callee may
        /// cancel the close through the arguments.
        /// </summary>
        public DialogClosingEventHandler DialogClosingCallback
        {
            get => (DialogClosingEventHandler)this.GetValue(DialogClosingCallbackProperty);
            set => this.SetValue(DialogClosingCallbackProperty, value);
        }

        /// <summary>
        /// When true, a click on the overlay outside the dialog closes it with a null parameter.
        /// </summary>
        public bool CloseOnClickAway
        {
            get => (bool)this.GetValue(CloseOnClickAwayProperty);
            set => this.SetValue(CloseOnClickAwayProperty, value);
        }

        public override void OnApplyTemplate()
        {
            if (this._overlay != null)
                this._overlay.MouseLeftButtonDown -= this.Overlay_MouseLeftButtonDown;

            base.OnApplyTemplate();

            this._overlay = this.GetTemplateChild(OverlayPartName) as UIElement;
            this._card = this.GetTemplateChild(CardPartName) as FrameworkElement;
            if (this._overlay != null)
                this._overlay.MouseLeftButtonDown += this.Overlay_MouseLeftButtonDown;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            if ((bool)e.NewValue)
            {
                host._focusBeforeOpen = Keyboard.FocusedElement;
                host.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Action(host.FocusDialog));
            }
            else
            {
                host.RestoreFocus();
            }
            CommandManager.InvalidateRequerySuggested();
        }

        private static void OnDialogContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A dialog that replaces an open one takes the focus from the removed dialog.
            var host = (DialogHost)d;
            if (host.IsOpen)
                host.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Action(host.FocusDialog));
        }

        /// <summary>
        /// Moves the keyboard focus into the card, so keys and commands reach the dialog and not the
        /// content behind it.
        /// </summary>
        private void FocusDialog()
        {
            if (!this.IsOpen || this._card == null)
                return;
            if (this._card.IsKeyboardFocusWithin)
                return;
            this._card.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        /// <summary>
        /// Gives the keyboard focus back to the element that had it before the dialog opened, when
        /// the focus was inside the closed dialog.
        /// </summary>
        private void RestoreFocus()
        {
            var previous = this._focusBeforeOpen;
            this._focusBeforeOpen = null;
            if (this._card == null || !this._card.IsKeyboardFocusWithin)
                return;
            if (previous is UIElement element && element.IsVisible && !this._card.IsAncestorOf(element))
                Keyboard.Focus(element);
        }

        private void CloseDialogCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.IsOpen;
            e.Handled = true;
        }

        private void CloseDialogExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            this.Close(e.Parameter);
        }

        private void Overlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.CloseOnClickAway || !this.IsOpen)
                return;
            e.Handled = true;
            this.Close(null);
        }

        private void Close(object parameter)
        {
            if (!this.IsOpen)
                return;
            var args = new DialogClosingEventArgs(parameter);
            this.DialogClosingCallback?.Invoke(this, args);
            if (!args.IsCancelled)
                this.SetCurrentValue(IsOpenProperty, false);
        }
    }
}
