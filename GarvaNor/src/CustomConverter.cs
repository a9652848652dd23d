/*
 * WPF multi-value converter whose Convert and ConvertBack just forward to delegates supplied
 * through SetConverter, so the conversion can be written as code at the binding site. Until
 * SetConverter runs, or when a delegate is null, both methods return null.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;

namespace GarvaNor
{
    public class CustomConverter : IMultiValueConverter
    {
        public delegate object ConvertDG(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        public delegate object[] ConvertBackDG(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture);
        private ConvertDG _converter { get; set; }
        private ConvertBackDG _backConverter { get; set; }
        /// <summary>
        /// Either delegate may be null, and a later call replaces both.
        /// </summary>
        public void SetConverter(ConvertDG to, ConvertBackDG back)
        {
            _converter = to;
            _backConverter = back;
        }

        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return _converter?.Invoke(values, targetType, parameter, culture);
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return _backConverter?.Invoke(value, targetTypes, parameter, culture);
        }
    }
}
