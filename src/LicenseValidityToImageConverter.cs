/*
 * Binding converter that maps a license's validity flag to a menu image path: false gives the
 * Delete image and true gives the Valid image.
 */
using System;
using Concept.Utils.Wpf;
using System.Globalization;

namespace OStudioFramework
{
    public class LicenseValidityToImageConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value == false)
                return "/OStudioFramework;component/Images/Menu/Delete.png";
            else
                return "/OStudioFramework;component/Images/Menu/Valid.png";
        }
    }
}
