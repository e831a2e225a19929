/*
 * Freezable that holds a bindable collection of TracingChartItem in its Charts dependency
 * property, whose default is null.
 */
using System.Windows;
using IpFuncLib.Misc;
using Spectr.Models;

namespace Spectr.Misc
{
    public class TracingChartsBindingProxy : Freezable
    {
        /// <summary>
        /// Returning this type lets WPF clone or freeze copies of the proxy as the same class.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new TracingChartsBindingProxy();
        }

        public static readonly DependencyProperty ChartsProperty =
            DependencyProperty.Register(
                "Charts",
                typeof(ObservableCollectionEx<TracingChartItem>),
                typeof(TracingChartsBindingProxy),
                new UIPropertyMetadata(null));

        /// <summary>
        /// CLR wrapper over ChartsProperty, so values set here and values set through bindings
        /// share one store.
        /// </summary>
        public ObservableCollectionEx<TracingChartItem> Charts
        {
            get { return (ObservableCollectionEx<TracingChartItem>)GetValue(ChartsProperty); }
            set { SetValue(ChartsProperty, value); }
        }
    }
}
