using System;
using System.Globalization;
using System.Windows.Data;
using Concept.Utils;

namespace OStudioFramework
{
	public class LimitationToRemainingDaysConverter : IValueConverter
	{
		#region IValueConverter Members

		/// <summary>
		/// value must be a boxed int, or the cast throws. int.MaxValue (unlimited) and 0 (expired)
		/// give null, so no text is shown.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// In case of parametization the license int(max value) refers the unlimited version
			// In case of evalutaion license only related
			return (int)value != int.MaxValue && (int)value != 0 ? Intl.Format("OStudioFramework.LimitationToRemainingDaysConverter.RemainingDays", "Remaining Days : {0}", (int)value) : null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way converter.
			throw new NotSupportedException();
		}
		#endregion
	}

}
