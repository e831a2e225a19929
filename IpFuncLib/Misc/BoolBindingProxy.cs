using System.Windows;

namespace IpFuncLib.Misc
{
    /// <summary>
    /// Freezable resource carrying a bool into bindings outside the visual tree.
    /// </summary>
    public class BoolBindingProxy : Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BoolBindingProxy();
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(
                nameof(Data),
                typeof(bool),
                typeof(BoolBindingProxy),
                new UIPropertyMetadata(false));

        /// <summary>
        /// The carried value; false by default.
        /// </summary>
        public bool Data
        {
            get { return (bool)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
    }
}
