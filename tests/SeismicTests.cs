/*
 * Checks the least-squares line fit, and how a seismic chart's span, reset command and menu title
 * follow from its range and source file.
 */
using System;
using System.Windows;
using Spectr.Functions;
using Spectr.Models;
using Xunit;

namespace Spectr.Tests
{
    /// <summary>
    /// The seismogram: ranges set on each chart and velocity and length by least squares.
    /// </summary>
    public class SeismicTests
    {
        [Fact]
        public void LeastSquaresGivesSlopeAndInterceptAndRefusesEqualX()
        {
            // The points give mean x 1 and mean y 3, so slope = 3.8 / 2 = 1.9 and intercept = 3 −
            // 1.9 = 1.1.
            MathUtils.LinearLeastSquares(new[] { new Point(0, 1), new Point(1, 3.2), new Point(2, 4.8) }, out var a, out var b);

            Assert.Equal(1.9, a, 10);
            Assert.Equal(1.1, b, 10);
            // Equal x values leave no slope to fit.
            Assert.Throws<ArgumentException>(() => MathUtils.LinearLeastSquares(new[] { new Point(2, 1), new Point(2, 3) }, out _, out _));
        }

        [Fact]
        public void SeismicSpanFollowsItsRange()
        {
            var chart = new SeismicChartItem(new TracingChartItem(4) { FilePath = "p_1.wav" });

            chart.Range.Max = 2;
            // Min lands above Max, yet the span still comes out as 3.
            chart.Range.Min = 5;
            Assert.Equal(3, chart.SeismicSpan);
            chart.CmdResetPoints.Execute(null);
            Assert.Equal(0, chart.SeismicSpan);
            // The title begins with the number given to the tracing chart, and the underscore in
            // the file name appears doubled.
            Assert.Equal("4. p__1.wav", chart.MenuTitle);
        }
    }
}
