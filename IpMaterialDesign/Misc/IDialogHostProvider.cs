/*
 * Defines bindable state for a Material Design dialog host and drawer, with change notification
 * inherited from INotifyPropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;

namespace IpMaterialDesign.Misc
{
    public interface IDialogHostProvider : System.ComponentModel.INotifyPropertyChanged
    {

        object DialogHostContent { get; set; }

        bool IsDialogOpen { get; set; }

        bool IsDrawerOpen { get; set; }

        /// <summary>
        /// Settable, so the handler for a closing dialog can be replaced at runtime.
        /// </summary>
        DialogClosingEventHandler DialogClosingEvent { get; set; }

        DialogClosingEventArgs DialogResultArgs { get; set; }
    }
}
