/*
 * WPF converter that colours a background by whether a string is filled: a non-empty string gives
 * gray, while empty, null or any non-string gives white. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace MC7_DB_ASST {
    public class TemplateIdToBrushConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A null value fails the pattern match and falls through to the white default; each
            // call creates a new brush.
            if (value is string strValue) {
                // 値が空の場合は白、値が入っていればグレー
                if (string.IsNullOrEmpty(strValue)) {
                    return new SolidColorBrush(Colors.White);
                } else {
                    return new SolidColorBrush(Colors.Gray);
                }
            }

            // それ以外の場合は白を返す
            return new SolidColorBrush(Colors.White);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new System.NotSupportedException();
        }
    }

}
