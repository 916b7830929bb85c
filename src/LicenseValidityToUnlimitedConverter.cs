namespace OStudioFramework
{
    using System;
    using Concept.Utils;
    using Concept.Utils.Wpf;

    /// <summary>
    /// Converts license end date to [Unlimited] if it is far, far away.
    /// </summary>
    public class LicenseValidityToUnlimitedConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any end date within one day of DateTime.MaxValue shows as Unlimited. Other dates use
            // the short date pattern of the current culture, not the culture argument.
            return DateTime.MaxValue - (DateTime)value <= TimeSpan.FromDays(1) ? Intl.Text("OStudioFramework.LicenseValidityToUnlimitedConverter.Unlimited", "Unlimited") : ((DateTime)value).ToString("d");
        }
    }
}
