/*
 * Maps a boolean binding value to Visibility and back; when the converter parameter is the string
 * "Collapsed", both directions are inverted. Convert and ConvertBack mirror each other, so a
 * two-way binding round-trips: with no parameter, true gives Visible, and Visible gives back true.
 */
namespace CameraEnhanced.ZenneRa.ValueConverters
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Boolean To Visibility converter.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="bool"/> to a <see cref="Visibility"/>.
        /// </summary>
        /// <param name="value">Value to convert to type <see cref="Visibility"/>.</param>
        /// <param name="targetType">A type defined as <see cref="Type" />.</param>
        /// <param name="parameter">Provides a pass through of type"Collapsed", otherwise this just provides support for "isChecked" semantics.</param>
        /// <param name="culture">Specific culture information, provides an override to the current thread's culture.</param>
        /// <returns>Either Visible or Collapsed dependant upon the original boolean value.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast requires the parameter to be a string or null; a null parameter gives the
            // plain true-to-Visible mapping.
            string flag = (string)parameter;
            // A null value counts as true, so an unset source shows the element unless the mapping
            // is inverted. Example: false with "Collapsed" gives returnValue false, which yields
            // Visible.
            var returnValue = value == null || (bool)value;
            
            if (returnValue)
            {
                return flag == "Collapsed" ? Visibility.Collapsed : Visibility.Visible;
            }

            return flag == "Collapsed" ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Converts a <see cref="bool"/> to a <see cref="Visibility"/>.
        /// </summary>
        /// <param name="value">Value to convert to type <see cref="Visibility"/>.</param>
        /// <param name="targetType">A type defined as <see cref="Type" />.</param>
        /// <param name="parameter">Provides a pass through of type"Collapsed", otherwise this just provides support for "isChecked" semantics.</param>
        /// <param name="culture">Specific culture information, provides an override to the current thread's culture.</param>
        /// <returns>True or False dependant upon the original <see cref="Visibility"/> value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string flag = (string)parameter;

            // Null is treated as Visible, matching Convert's null-as-true rule. Example: Collapsed
            // with parameter "Collapsed" reaches the second branch and returns true.
            if (value == null || (Visibility)value == Visibility.Visible)
            {
                return flag != "Collapsed";
            }

            var returnValue = flag == "Collapsed";

            return returnValue;
        }
    }
}
