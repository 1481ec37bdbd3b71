/*
 * Maps a parser type value to a WPF Visibility, so one set of controls shows for the
 * fixed-position parser and the other set for any other type. The bool converter parameter picks
 * which set a binding belongs to. ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SmdrParserPlugin.Data;

namespace ParserConfigurator.Helpers
{
    internal class ParseTypeVisConverter : IValueConverter
    {
        /// <summary>
        /// Проверка тип парсера
        /// </summary>
        /// <param name="value">Тип парсера. Если null, то считается что задан стандартный парсер</param>
        /// <param name="parameter">Тип отображения. True - показать стандартный, false - показать инвертированный</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A non-bool parameter yields the bool false rather than a Visibility value.
                if (!(parameter is bool)) return false;

                // Unboxing throws when value is not a ParserTypeEnum, and the catch below then
                // leads to the false return.
                var parserType = (value == null) ? ParserTypeEnum.FixedPosition : (ParserTypeEnum)value;

                // For example, Delimited with parameter true gives Collapsed, and with false gives
                // Visible.
                switch (parserType)
                {
                    //Стандартный парсер
                    case ParserTypeEnum.FixedPosition:
                        return ((bool)parameter) ? Visibility.Visible : Visibility.Collapsed;
                    //Инвертированный
                    case ParserTypeEnum.Delimited:
                        return ((bool)parameter) ? Visibility.Collapsed : Visibility.Visible;
                    // Any other enum value is treated the same as Delimited.
                    default:
                        return ((bool)parameter) ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            catch (Exception)
            {
                /*nothing to do*/
            }

            // Reached only after an exception, so the result is false, not a Visibility.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
