/*
 * Binding helpers for WPF: GDI images become frozen bitmaps, files load as scaled bitmaps, a
 * binding can call a named method on its value, and booleans map to visibility. Each converter's
 * ConvertBack returns null, returns the value unchanged or throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace WPFUtils
{
	[ValueConversion(typeof(System.Drawing.Image), typeof(System.Windows.Media.ImageSource))]
	public class ImageConverter : IValueConverter
	{
		/// <summary>
		/// A null value yields UnsetValue, so the binding falls back to its default.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return DependencyProperty.UnsetValue;

			System.Drawing.Image image = (System.Drawing.Image)value;
			BitmapImage bitmap = new BitmapImage();
			bitmap.BeginInit();
			MemoryStream memory = new MemoryStream();
			// The image is encoded as BMP into memory. The stream is rewound because Save leaves
			// its position at the end, where the decoder would find no data.
			image.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
			memory.Seek(0, SeekOrigin.Begin);
			WrappingStream wrapper = new WrappingStream(memory);
			bitmap.StreamSource = wrapper;
			bitmap.EndInit();
			// Freezing makes the bitmap read-only, so threads other than the one that made it can
			// use it.
			bitmap.Freeze();
			return bitmap;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}

	public class ImageLoader
	{
		/// <summary>
		/// A null path, an invalid or relative URI, or any load error returns null. OnLoad reads
		/// the whole file during EndInit, and DecodePixelWidth decodes straight to the given width.
		/// </summary>
		public static BitmapImage LoadBitmap(string path, int width)
		{
			if (path == null)
				return null;

			BitmapImage bitmap = new BitmapImage();
			try
			{
				bitmap.BeginInit();
				bitmap.UriSource = new Uri(path);
				bitmap.CacheOption = BitmapCacheOption.OnLoad;
				bitmap.DecodePixelWidth = width;
				bitmap.EndInit();
				bitmap.Freeze();
			}
			catch
			{
				return null;
			}
			return bitmap;
		}
	}

	public sealed class MethodToValueConverter : IValueConverter
	{
		/// <summary>
		/// The parameter has the form "Method,a,b". The public method of that name on the value's
		/// type is called with arguments built from a and b for its parameter types. A missing
		/// value, parameter or method returns the value unchanged.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string parameterText = parameter as string;
			if (value == null || parameterText == null)
				return value;

			string[] parts = parameterText.Split(',');
			string methodName = parts[0];

			MethodInfo method = value.GetType().GetMethod(methodName);
			if (method == null)
				return value;

			ParameterInfo[] methodParams = method.GetParameters();
			object[] args = new object[parts.Length - 1];
			for (int i = 0; i < args.Length; i++)
				args[i] = Utils.WinUtils.ObjectFromString(parts[i + 1], methodParams[i].ParameterType);
			return method.Invoke(value, args);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException("MethodToValueConverter can only be used for one way conversion.");
		}
	}

	public class BooleanToHiddenVisibility : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Visibility visibility = Visibility.Collapsed;
			try
			{
				// The value's text is parsed as a boolean. Only true gives Visible; false, null
				// and text that will not parse all give Collapsed.
				if (bool.Parse(value.ToString()))
					visibility = Visibility.Visible;
				else
					visibility = Visibility.Collapsed;
			}
			catch (Exception)
			{
			}
			return visibility;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
	}
}
