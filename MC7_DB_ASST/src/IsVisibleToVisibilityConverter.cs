/*
 * WPF value converter that maps a bool to Visibility for one-way bindings. ConvertBack throws
 * NotSupportedException, so a binding that writes back fails.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MC7_DB_ASST {
    public class IsVisibleToVisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is bool) {
                var isVisible = (bool)value;  // 値がtrueであれば表示
                if (isVisible) {
                    return Visibility.Visible;  // 表示する
                } else {
                    // Collapsed rather than Hidden, so the element also gives up its layout space.
                    return Visibility.Collapsed;  // 表示しない
                }
            }
            return Visibility.Visible;  // 値がbool型でない場合は表示する
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
