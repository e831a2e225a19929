using IpFuncLib.Misc;

namespace Spectr.Misc
{
    /// <summary>
    /// What to do with a device folder whose name already exists in the target folder; the
    /// option texts come from localized resources.
    /// </summary>
    public enum DirectoryCopyOptions
    {
        /// <summary>
        /// The existing folder is deleted before the copy.
        /// </summary>
        [DynamicResource("copy_option_replace")]
        Replace,

        /// <summary>
        /// The copy goes to the first free name with a "(n)" suffix.
        /// </summary>
        [DynamicResource("copy_option_rename")]
        Rename,

        /// <summary>
        /// The folder is not copied.
        /// </summary>
        [DynamicResource("copy_option_skip")]
        Skip
    }
}
