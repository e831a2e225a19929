using System;
using IpFuncLib.Helpers;

namespace IpFuncLib.Misc
{
    /// <summary>
    /// A localized text given by its resource key and the arguments to format into it.
    /// </summary>
    public class DynamicResource
    {
        private readonly string _key;
        private readonly object[] _args;

        public DynamicResource(string key, params object[] args)
        {
            _key = key;
            _args = args;
        }

        /// <summary>
        /// The current language's text for the key, formatted with the arguments when there are
        /// any; read each time, so it follows a language change.
        /// </summary>
        public string Value
        {
            get
            {
                var text = LocalizationHelper.ResourceText(_key);
                return _args == null || _args.Length == 0 ? text : string.Format(text, _args);
            }
        }
    }

    /// <summary>
    /// Names the resource key of an enum member's localized description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DynamicResourceAttribute : Attribute
    {
        public DynamicResourceAttribute(string key)
        {
            Key = key;
        }

        /// <summary>
        /// The resource key of the description.
        /// </summary>
        public string Key { get; }
    }
}
