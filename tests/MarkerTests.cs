/*
 * Checks the extremum search behind marker placement. FindIdxMaximum and FindIdxMinimum look
 * within a distance of a pointer index and return −1 when nothing lies there. FindPreviousMax
 * looks back from a start index.
 */
using System;
using System.Linq;
using Spectr.Functions;
using Spectr.Models;
using Xunit;

namespace Spectr.Tests
{
    /// <summary>
    /// A click on the signal places a marker on the nearest extremum around the pointer.
    /// </summary>
    public class MarkerTests
    {
        [Fact]
        public void NearestExtremaAroundThePointerAreFound()
        {
            var wave = new SignalPoints(Enumerable.Range(0, 100).Select(i => new Point3D(i * 0.1, Math.Sin(i / 5.0))));
            var flat = new SignalPoints(Enumerable.Range(0, 100).Select(i => new Point3D(i * 0.1, 1)));

            // sin(i / 5) peaks at i ≈ 7.85 and bottoms at i ≈ 23.56. The nearest maximum is
            // therefore 8 and the nearest minimum 24, both within 20 of 12.
            Assert.Equal(8, MathUtils.FindIdxMaximum(wave, 12, 20));
            Assert.Equal(24, MathUtils.FindIdxMinimum(wave, 12, 20));
            // Between 9 and 19 the sine only falls, so no maximum is in reach; the flat line has
            // no extremum at all.
            Assert.Equal(-1, MathUtils.FindIdxMaximum(wave, 14, 5));
            Assert.Equal(-1, MathUtils.FindIdxMinimum(flat, 50, 20));
            // A window reaching below index 0 still finds the peak at 8.
            Assert.Equal(8, MathUtils.FindIdxMaximum(wave, 0, 20));
        }

        [Fact]
        public void PreviousMaximumIsSoughtOnlyBeforeTheStart()
        {
            Assert.Equal(0, MathUtils.FindPreviousMax(new[] { 5.0 }, 0, false));
            Assert.Equal(0, MathUtils.FindPreviousMax(new[] { 1.0, 3, 2 }, 0, false));
            // From start 2 the search finds 3 at index 1; from start 0 it returns 0.
            Assert.Equal(1, MathUtils.FindPreviousMax(new[] { 1.0, 3, 2 }, 2, false));
        }
    }
}
