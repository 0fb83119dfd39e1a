/*
 * Two-way binding converter: a value turns into true only when its text reads "yes" in any letter
 * case, and a bool turns back into "Yes" or "No".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalriZa.Core.ValueConverters
{
	public class StringToBoolConverter : IValueConverter
	{
		public StringToBoolConverter()
		{
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
		    return (value.ToString().ToLower().Equals("yes")) ? true : false;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ((bool)value) ? "Yes" : "No";
		}
	}
}
