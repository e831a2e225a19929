/*
 * Choices offered after an export. Browse and Open take their labels from resource keys, and OK
 * uses a fixed description.
 */
using System.ComponentModel;
using IpFuncLib.Misc;

namespace IpMaterialDesign.Misc
{
    public enum ExportMessageOptions
    {
        [DynamicResource("button_browse_file")]
        Browse,
        [DynamicResource("button_open_file")]
        Open,
        [Description("OK")]
        OK
    }
}
