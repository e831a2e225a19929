/*
 * Immutable pair of an integer X and a double Y.
 */
namespace Spectr.Models
{
    public class Point2D
    {
        public Point2D(int x, double y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }
        public double Y { get; }
    }
}
