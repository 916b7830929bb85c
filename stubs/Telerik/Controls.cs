// Stand-in for the Telerik WPF controls, which no registry here serves: the context menu, menu item,
// theme holder and localization manager, built on WPF's own controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
	/// <summary>A context menu that remembers which element was under the pointer when it opened.</summary>
	public class RadContextMenu : ContextMenu
	{
		private DependencyObject _clicked;

		/// <summary>
		/// Attaches <paramref name="menu"/> to <paramref name="element"/>, so a right click (or the menu
		/// key) on the element opens it, and records the element under the pointer at that moment.
		/// </summary>
		public static void SetContextMenu(UIElement element, RadContextMenu menu)
		{
			ContextMenuService.SetContextMenu(element, menu);
			element.AddHandler(ContextMenuService.ContextMenuOpeningEvent, new ContextMenuEventHandler(OnOwnerOpening), true);
		}

		private static void OnOwnerOpening(object sender, ContextMenuEventArgs e)
		{
			if (ContextMenuService.GetContextMenu((DependencyObject)sender) is RadContextMenu menu)
				menu._clicked = e.OriginalSource as DependencyObject;
		}

		/// <summary>
		/// The nearest element of type <typeparamref name="T"/> at or above the element that was under
		/// the pointer when the menu last opened; null when there is none.
		/// </summary>
		public T GetClickedElement<T>() where T : DependencyObject
		{
			return FindAncestor<T>(_clicked);
		}

		/// <summary>The nearest <typeparamref name="T"/> at or above <paramref name="element"/> in the visual tree (logical tree for content elements).</summary>
		internal static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
		{
			while (element != null && !(element is T))
				element = element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
			return (T)element;
		}
	}

	/// <summary>An item of a <see cref="RadContextMenu"/>.</summary>
	public class RadMenuItem : MenuItem
	{
		/// <summary>An image source given as icon is shown as an image.</summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == IconProperty && e.NewValue is ImageSource source)
				Icon = new Image { Source = source, Width = 16, Height = 16 };
		}
	}

	/// <summary>Holds the name of the theme given to an element. The stand-in draws every theme the same way.</summary>
	public static class StyleManager
	{
		/// <summary>The theme name attached to an element (null when none was given).</summary>
		public static readonly DependencyProperty ThemeProperty =
			DependencyProperty.RegisterAttached("Theme", typeof(string), typeof(StyleManager));

		public static string GetTheme(DependencyObject element)
		{
			return (string)element.GetValue(ThemeProperty);
		}

		public static void SetTheme(DependencyObject element, string value)
		{
			element.SetValue(ThemeProperty, value);
		}
	}

	/// <summary>
	/// Supplies the texts the controls show. Replace <see cref="Manager"/> with a derived class to
	/// translate them.
	/// </summary>
	public class LocalizationManager
	{
		/// <summary>Key of the text shown in a grid cell whose value is null.</summary>
		internal const string NullValueKey = "GridViewFilterDistinctValueNull";

		private static LocalizationManager _manager;

		/// <summary>The manager the controls read their texts from; a default one when none was set.</summary>
		public static LocalizationManager Manager
		{
			get { return _manager ?? (_manager = new LocalizationManager()); }
			set { _manager = value; }
		}

		/// <summary>The text for <paramref name="key"/>: the built-in English text of a key the controls use, otherwise the key itself.</summary>
		public virtual string GetStringOverride(string key)
		{
			return key == NullValueKey ? "[null]" : key;
		}
	}
}
