/*
 * Dialog content that shows a progress value and a cancel command. The constructor wraps the
 * caller's cancel callback in a RelayCommand and exposes it through a dependency property for
 * binding. Worker code reports progress through SetProgress.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IpFuncLib.Helpers;
using IpFuncLib.Misc;
using IpMaterialDesign.Misc;

namespace IpMaterialDesign
{
    /// <summary>
    /// Логика взаимодействия для ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : IDialog
    {
        public ProgressDialog(Action onCancelAction)
        {
            this.InitializeComponent();
            this.CmdCancel = new RelayCommand(onCancelAction);
            this.Resources.ReplaceLanguageResource("IpMaterialDesign");
        }

        #region Properties
        /// <summary>
        /// Starts at 0. The CLR wrapper is internal, but the registered dependency property still
        /// lets the dialog's XAML bind to it.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(int), typeof(ProgressDialog),
                new PropertyMetadata(0));

        internal int Progress
        {
            get => (int)this.GetValue(ProgressProperty);
            set => this.SetValue(ProgressProperty, value);
        }

        public static readonly DependencyProperty CmdCancelProperty =
            DependencyProperty.Register("CmdCancel", typeof(RelayCommand), typeof(ProgressDialog),
                new PropertyMetadata(null));

        public RelayCommand CmdCancel
        {
            get => (RelayCommand)this.GetValue(CmdCancelProperty);
            set => this.SetValue(CmdCancelProperty, value);
        }
        #endregion

        public void SetProgress(int progress)
        {
            // A dependency property can only be set from the thread that owns the object. The
            // update is therefore routed through the dispatcher helper instead of being set
            // directly, so worker threads can report progress.
            DispatcherHelper.CheckBeginInvokeOnUI(() => this.Progress = progress);
        }
    }
}
