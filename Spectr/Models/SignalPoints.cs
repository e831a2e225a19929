/*
 * Observable collection of Point3D that the chart-filling code appends to with AddRange; the
 * second constructor starts it from an existing sequence.
 */
using IpFuncLib.Misc;
using System.Collections.Generic;

namespace Spectr.Models
{
    public class SignalPoints : ObservableCollectionEx<Point3D>
    {
        public SignalPoints()
        {
        }

        public SignalPoints(IEnumerable<Point3D> source) : base(source)
        {

        }
    }
}
