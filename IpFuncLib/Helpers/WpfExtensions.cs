using System.Windows;
using System.Windows.Input;

namespace IpFuncLib.Helpers
{
    /// <summary>
    /// Extension methods that name WPF types (kept apart from the plain ones).
    /// </summary>
    public static class WpfExtensions
    {
        /// <summary>
        /// Visible for true, Collapsed for false.
        /// </summary>
        public static Visibility ToVisibility(this bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The same colour as a WPF colour.
        /// </summary>
        public static System.Windows.Media.Color ToMediaColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// True for the keys a numeric field accepts: digits, editing and moving keys, Enter and
        /// minus; the decimal separator keys only when <paramref name="allowSeparator"/> is true.
        /// </summary>
        public static bool IsNeedKey(this Key key, bool allowSeparator)
        {
            if (key >= Key.D0 && key <= Key.D9 || key >= Key.NumPad0 && key <= Key.NumPad9)
                return true;

            switch (key)
            {
                case Key.Back:
                case Key.Delete:
                case Key.Tab:
                case Key.Left:
                case Key.Right:
                case Key.Home:
                case Key.End:
                case Key.Enter:
                case Key.Subtract:
                case Key.OemMinus:
                    return true;
                case Key.Decimal:
                case Key.OemComma:
                case Key.OemPeriod:
                    return allowSeparator;
                default:
                    return false;
            }
        }
    }
}
