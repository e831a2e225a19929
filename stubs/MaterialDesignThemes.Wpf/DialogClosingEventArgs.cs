// A small stand-in for the MaterialDesignThemes package (MaterialDesignThemes.Wpf), which is not
// served here: only the members this solution calls. The arguments a DialogHost hands to its
// DialogClosingCallback when it is asked to close.
using System;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    public class DialogClosingEventArgs : EventArgs
    {
        public DialogClosingEventArgs(object parameter)
        {
            this.Parameter = parameter;
        }

        /// <summary>
        /// The CommandParameter of the close command; null when the dialog was clicked away.
        /// </summary>
        public object Parameter { get; }

        /// <summary>
        /// True once Cancel has been called: the host then stays open.
        /// </summary>
        public bool IsCancelled { get; private set; }

        public void Cancel()
        {
            this.IsCancelled = true;
        }
    }
}
