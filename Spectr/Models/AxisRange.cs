/*
 * Replaces both ends of the range with values passed through
 * AxisScaleConvertor.ConvertToCurrentScale for the given view model.
 */
using Spectr.Functions;
using Spectr.ViewModels;

namespace Spectr.Models
{
    public class AxisRange : MinMax
    {
        public void ConvertToCurrentAxisScale(MainViewModel model)
        {
            SetRange(AxisScaleConvertor.ConvertToCurrentScale(model, Min)
                   , AxisScaleConvertor.ConvertToCurrentScale(model, Max));
        }
    }
}
