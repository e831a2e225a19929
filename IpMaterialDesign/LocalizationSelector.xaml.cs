/*
 * Hosts a WPF control whose language selection starts at English and binds two-way by default.
 * Assigning a negative value through the property switches away from the current language instead
 * of storing that value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IpFuncLib.Misc;

namespace IpMaterialDesign
{
    /// <summary>
    /// LocalizationSelector.xaml
    /// </summary>
    public partial class LocalizationSelector : UserControl
    {
        public static readonly DependencyProperty SelectedLanguageProperty =
            DependencyProperty.Register(nameof(SelectedLanguage), typeof(LanguageEnum), typeof(LocalizationSelector),
                new FrameworkPropertyMetadata(LanguageEnum.English,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public LanguageEnum SelectedLanguage
        {
            get => (LanguageEnum)GetValue(SelectedLanguageProperty);

            set
            {
                // A negative value asks for a switch. English becomes Russian, and Russian or
                // Italian becomes English. Any other current language throws. Bindings write
                // through SetValue directly, so only code that assigns this property gets the
                // switch.
                if ((int)value < 0)
                {
                    switch ((LanguageEnum)GetValue(SelectedLanguageProperty))
                    {
                        case LanguageEnum.English:
                            value = LanguageEnum.Russian;
                            break;
                        case LanguageEnum.Russian:
                            value = LanguageEnum.English;
                            break;
                        case LanguageEnum.Italian:
                            value = LanguageEnum.English;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                SetValue(SelectedLanguageProperty, value);
            }
        }

        public LocalizationSelector()
        {
            InitializeComponent();
        }
    }
}
