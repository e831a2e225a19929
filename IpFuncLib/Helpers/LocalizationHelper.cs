using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using IpFuncLib.Misc;

namespace IpFuncLib.Helpers
{
    /// <summary>
    /// Switches the language dictionaries ("Localization/&lt;culture&gt;/Strings.xaml") and reads
    /// localized texts.
    /// </summary>
    /// <remarks>
    /// ResourceText, ResourceTextCommaSeparator and LocalizedDescription name no WPF type, so they
    /// also run where WPF is missing (tests under Mono); there they give the keys.
    /// </remarks>
    public static class LocalizationHelper
    {
        private const string LanguageFolder = "Localization/";
        private const string LanguageFile = "/Strings.xaml";

        /// <summary>
        /// The language last set; English at start, as the application merges en-US first.
        /// </summary>
        public static LanguageEnum CurrentLanguage { get; private set; } = LanguageEnum.English;

        /// <summary>
        /// Where <see cref="ResourceText"/> looks texts up; SetLanguage points it at the
        /// application's resources. Null until then.
        /// </summary>
        public static IDictionary Resources { get; set; }

        #region Texts

        /// <summary>
        /// The current language's text for the key, or the key itself when there is none.
        /// </summary>
        public static string ResourceText(string key)
        {
            return Resources?[key] as string ?? key;
        }

        /// <summary>
        /// The texts of the keys joined by ", ".
        /// </summary>
        public static string ResourceTextCommaSeparator(string[] keys)
        {
            return string.Join(", ", keys.Select(ResourceText));
        }

        /// <summary>
        /// The localized text named by the member's DynamicResourceAttribute, else its
        /// DescriptionAttribute's text, else the member's name.
        /// </summary>
        public static string LocalizedDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var resource = field?.GetCustomAttribute<DynamicResourceAttribute>();
            if (resource != null)
                return ResourceText(resource.Key);

            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        #endregion

        #region Dictionaries

        /// <summary>
        /// Replaces the application's merged language dictionary with the one for the language
        /// (a negative value toggles: English to Russian, any other to English). Returns true when
        /// the language changed, false when it already was that language.
        /// </summary>
        public static bool SetLanguage(Application application, LanguageEnum language)
        {
            if ((int)language < 0)
                language = CurrentLanguage == LanguageEnum.English ? LanguageEnum.Russian : LanguageEnum.English;

            Resources = application.Resources;
            if (language == CurrentLanguage)
                return false;

            var source = new Uri(LanguageFolder + CultureName(language) + LanguageFile, UriKind.Relative);
            ReplaceDictionary(application.Resources.MergedDictionaries, LanguageFolder, source);
            CurrentLanguage = language;
            return true;
        }

        /// <summary>
        /// Puts the assembly's Localization/&lt;culture&gt;/Strings.xaml for the current language
        /// into the dictionary, replacing an earlier language dictionary of that assembly.
        /// </summary>
        public static void ReplaceLanguageResource(this ResourceDictionary resources, string assemblyName)
        {
            var prefix = $"/{assemblyName};component/{LanguageFolder}";
            var source = new Uri($"pack://application:,,,{prefix}{CultureName(CurrentLanguage)}{LanguageFile}");
            ReplaceDictionary(resources.MergedDictionaries, prefix, source);
        }

        /// <summary>
        /// Puts a dictionary loaded from the source in place of the first one whose Source
        /// contains the prefix, or appends it when there is none.
        /// </summary>
        private static void ReplaceDictionary(Collection<ResourceDictionary> dictionaries, string prefix, Uri source)
        {
            var dictionary = new ResourceDictionary { Source = source };
            var old = dictionaries.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Contains(prefix));
            if (old == null)
                dictionaries.Add(dictionary);
            else
                dictionaries[dictionaries.IndexOf(old)] = dictionary;
        }

        #endregion

        private static string CultureName(LanguageEnum language)
        {
            switch (language)
            {
                case LanguageEnum.Russian:
                    return "ru-RU";
                case LanguageEnum.Italian:
                    return "it-IT";
                default:
                    return "en-US";
            }
        }
    }
}
