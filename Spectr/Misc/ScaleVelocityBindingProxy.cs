/*
 * Extends BoolBindingProxy with a double Velocity dependency property, default 0.0, so a velocity
 * value can be bound through the same proxy.
 */
using System.Windows;
using IpFuncLib.Misc;

namespace Spectr.Misc
{
    public class ScaleVelocityBindingProxy : BoolBindingProxy
    {
        /// <summary>
        /// Freezable copies are created through this override, so they keep this type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new ScaleVelocityBindingProxy();
        }

        public static readonly DependencyProperty VelocityProperty =
            DependencyProperty.Register(
            "Velocity",
            typeof(double),
            typeof(ScaleVelocityBindingProxy),
            new UIPropertyMetadata(0.0));
        public double Velocity
        {
            get { return (double)GetValue(VelocityProperty); }
            set { SetValue(VelocityProperty, value); }
        }
    }
}
