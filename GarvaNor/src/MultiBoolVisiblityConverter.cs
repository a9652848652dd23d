using System;
using System.Windows;
using System.Windows.Data;

namespace GarvaNor
{
    public class MultiBoolVisiblityConverter : IMultiValueConverter
    {
        public Visibility TrueVisibility { get; set; }
        /// <summary>
        /// TrueVisibility has no initializer, so it defaults to Visible, the first value of the
        /// enum.
        /// </summary>
        public Visibility FalseVisibility { get; set; } = Visibility.Collapsed;
        public MultiBoolVisiblityConverter() { }
        public MultiBoolVisiblityConverter(Visibility trueVisibility, Visibility falseVisibility)
        {
            TrueVisibility = trueVisibility;
            FalseVisibility = falseVisibility;
        }
        /// <summary>
        /// Returns TrueVisibility only if every value is true, and also when there are no values. A
        /// value that is not a bool, such as UnsetValue or null, counts as false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool result = true;
            foreach (object value in values)
            {
                result &= value is bool && (bool)value;
            }
            return result ? TrueVisibility : FalseVisibility;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows the element when every input is true and hides it otherwise, still keeping its layout
    /// space.
    /// </summary>
    public class MultiBoolVisibleHiddenConverter : MultiBoolVisiblityConverter
    {
        public MultiBoolVisibleHiddenConverter() : base(Visibility.Visible, Visibility.Hidden) { }
    }
}
