// Stand-in for the maker's Concept.Utils.Wpf helpers (main window, file dialogs, resource URIs,
// dispatcher, converters, assembly information), which are not to be had.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Concept.Utils.Wpf
{
	/// <summary>Helpers for the WPF application.</summary>
	public static class ConceptUtilsWpfUtils
	{
		/// <summary>The application's main window.</summary>
		public static Window MainWindow => Application.Current?.MainWindow;

		/// <summary>A file open dialog that must name an existing file and comes back to the current folder.</summary>
		public static OpenFileDialog GetNewOpenFileDialog()
		{
			return new OpenFileDialog { CheckFileExists = true, RestoreDirectory = true };
		}

		/// <summary>A file save dialog that adds the extension and asks before overwriting.</summary>
		public static SaveFileDialog GetNewSaveFileDialog()
		{
			return new SaveFileDialog { AddExtension = true, OverwritePrompt = true, RestoreDirectory = true };
		}

		/// <summary>
		/// The pack URI of a resource of the type's assembly; the path may use "\" and start with one.
		/// Absolute: pack://application:,,,/Assembly;component/path, else the relative /Assembly;component/path.
		/// </summary>
		public static Uri GetUri(this Type type, string path, bool absolute)
		{
			string relative = string.Format("/{0};component/{1}", type.Assembly.GetName().Name, path.Replace('\\', '/').TrimStart('/'));
			return absolute ? new Uri("pack://application:,,," + relative, UriKind.Absolute) : new Uri(relative, UriKind.Relative);
		}

		/// <summary>Runs the action later on the application's dispatcher.</summary>
		public static void BeginInvoke(Action action)
		{
			(Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher).BeginInvoke(action);
		}
	}

	/// <summary>A value converter that can be written in XAML as a markup extension; it converts one way.</summary>
	public abstract class BaseConverterMarkupExtension : MarkupExtension, IValueConverter
	{
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}

		public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

		/// <summary>There is no way back: the source is left unchanged.</summary>
		public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}

	/// <summary>Reads the information attributes of an assembly.</summary>
	public class AssemblyInfoReader
	{
		private readonly Assembly _assembly;

		public AssemblyInfoReader(Assembly assembly)
		{
			_assembly = assembly;
		}

		/// <summary>The copyright notice, or an empty text when the assembly has none.</summary>
		public string AssemblyCopyright => _assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;
	}
}
