using System;
using System.Globalization;
using System.Windows.Data;

namespace Ixtelin.Evnelia.Toolkit.Converters
{
	/// <summary>
	/// Gives the window's least width or height ("width" or "height" as parameter) for a screen size: 1024 x 640, or the screen where it is smaller.
	/// </summary>
	public class WindowMinSizeConverter : IValueConverter
	{
		private const double MinWidth = 1024;
		private const double MinHeight = 640;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Math.Min((double)value, "height".Equals(parameter) ? MinHeight : MinWidth);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
