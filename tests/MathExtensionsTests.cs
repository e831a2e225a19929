/*
 * Checks the rounding helpers that chart axis bounds rest on: rounding to a count of significant
 * digits, ceiling and floor at the leading digit, and MinMax, which widens its range to take in
 * zero.
 */
using System.Collections.Generic;
using IpMathCharts;
using Xunit;

namespace Spectr.Tests
{
    /// <summary>
    /// The rounding rules the charts' axis bounds rest on.
    /// </summary>
    public class MathExtensionsTests
    {
        [Theory]
        [InlineData(1234, 2, 1200)]
        [InlineData(-0.04567, 2, -0.046)]
        [InlineData(0, 3, 0)]
        public void RoundToSignificantDigits(double value, int digits, double expected)
        {
            Assert.Equal(expected, value.RoundToSignificantDigits(digits), 10);
        }

        [Theory]
        [InlineData(234, 300, 200)]
        [InlineData(-234, -200, -300)]
        [InlineData(0.0234, 0.03, 0.02)]
        [InlineData(0, 0, 0)]
        public void CeilingAndFloorAtTheLeadingDigit(double value, double ceiling, double floor)
        {
            // Ceiling and floor move toward plus and minus infinity, so for −234 the ceiling is
            // −200 and the floor −300.
            Assert.Equal(ceiling, value.CeilingToSignificantDigits(), 10);
            Assert.Equal(floor, value.FloorToSignificantDigits(), 10);
        }

        [Fact]
        public void MinMaxAlwaysIncludesZero()
        {
            new List<double> { 3, 7 }.MinMax(out var min, out var max);
            Assert.Equal((0d, 7d), (min, max));
            // The selector doubles −5 and −1 to −10 and −2, and the maximum is then raised to 0;
            // an empty input gives 0 and 0.
            new[] { -5.0, -1.0 }.MinMax(a => a * 2, out min, out max);
            Assert.Equal((-10d, 0d), (min, max));
            new double[0].MinMax(out min, out max);
            Assert.Equal((0d, 0d), (min, max));
        }
    }
}
