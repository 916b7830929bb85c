// Stand-in for the maker's Concept.Utils.Wpf controls and option views (text editor, plugin list,
// skins, languages), which are not to be had.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Win32;

namespace Concept.Utils.Wpf
{
	/// <summary>A one-line text editor whose text is the Value property.</summary>
	public class StringEditor : UserControl
	{
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(string), typeof(StringEditor),
			new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		private readonly TextBox _textBox = new TextBox();

		public StringEditor()
		{
			_textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Value)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			Content = _textBox;
		}

		public string Value
		{
			get { return (string)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public void SelectText()
		{
			_textBox.SelectAll();
		}

		public void FocusText()
		{
			_textBox.Focus();
		}
	}

	/// <summary>A warning banner about plugins.</summary>
	public class PluginWarningMessage : UserControl
	{
		private readonly TextBlock _text = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = Brushes.DarkRed };

		public PluginWarningMessage()
		{
			Content = new Border { Child = _text, Background = Brushes.LightYellow, BorderBrush = Brushes.DarkOrange, BorderThickness = new Thickness(1), Padding = new Thickness(6), Margin = new Thickness(0, 0, 0, 6) };
		}

		public string Message
		{
			get { return _text.Text; }
			set { _text.Text = value; }
		}
	}

	/// <summary>
	/// The skin and the skin colour of the application. A skin is a resource dictionary file
	/// Skins\&lt;name&gt;.xaml beside the program, a colour one Skins\Colors\&lt;name&gt;.xaml; the one
	/// applied is merged into the application resources. "Default" (or a missing file) is the plain look.
	/// </summary>
	public static class ConceptStyle
	{
		private const string DefaultName = "Default";
		private static ResourceDictionary _skin;
		private static ResourceDictionary _skinColor;

		public static string SelectedSkinName { get; private set; } = DefaultName;
		public static string SelectedSkinColorName { get; private set; } = DefaultName;

		private static string SkinsFolder => Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Skins");
		private static string ColorsFolder => Path.Combine(SkinsFolder, "Colors");

		internal static IEnumerable<string> SkinNames => Names(SkinsFolder);
		internal static IEnumerable<string> SkinColorNames => Names(ColorsFolder);

		public static void ApplySkin(string name)
		{
			_skin = Swap(_skin, Path.Combine(SkinsFolder, name + ".xaml"));
			// The colour stays last so that it overrides the skin's brushes.
			_skinColor = Swap(_skinColor, Path.Combine(ColorsFolder, SelectedSkinColorName + ".xaml"));
			SelectedSkinName = name;
		}

		public static void ApplySkinColor(string name)
		{
			_skinColor = Swap(_skinColor, Path.Combine(ColorsFolder, name + ".xaml"));
			SelectedSkinColorName = name;
		}

		private static IEnumerable<string> Names(string folder)
		{
			IEnumerable<string> files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xaml").Select(Path.GetFileNameWithoutExtension) : Enumerable.Empty<string>();
			return new[] { DefaultName }.Concat(files).Distinct().ToList();
		}

		/// <summary>Takes the old dictionary out of the application resources and merges the file's, if it exists.</summary>
		private static ResourceDictionary Swap(ResourceDictionary old, string file)
		{
			Collection<ResourceDictionary> merged = Application.Current?.Resources.MergedDictionaries;
			if (merged == null)
				return null;
			if (old != null)
				merged.Remove(old);
			if (!File.Exists(file))
				return null;
			ResourceDictionary dictionary;
			using (FileStream stream = File.OpenRead(file))
				dictionary = (ResourceDictionary)XamlReader.Load(stream);
			merged.Add(dictionary);
			return dictionary;
		}
	}

	/// <summary>An options view to pick the skin and its colour; a choice is applied at once.</summary>
	public class ConceptSkinsView : GroupBox
	{
		public ConceptSkinsView()
		{
			Header = Intl.Text("Concept.Utils.Wpf.ConceptSkinsView.Title", "Appearance");
			Grid grid = new Grid { Margin = new Thickness(3) };
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			AddRow(grid, Intl.Text("Concept.Utils.Wpf.ConceptSkinsView.Skin", "Skin"), ConceptStyle.SkinNames, ConceptStyle.SelectedSkinName, ConceptStyle.ApplySkin);
			AddRow(grid, Intl.Text("Concept.Utils.Wpf.ConceptSkinsView.Color", "Colour"), ConceptStyle.SkinColorNames, ConceptStyle.SelectedSkinColorName, ConceptStyle.ApplySkinColor);
			Content = grid;
		}

		private static void AddRow(Grid grid, string label, IEnumerable<string> names, string selected, System.Action<string> apply)
		{
			int row = grid.RowDefinitions.Count;
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			Label text = new Label { Content = label };
			ComboBox combo = new ComboBox { ItemsSource = names, SelectedItem = selected, Margin = new Thickness(3) };
			combo.SelectionChanged += (sender, e) =>
			{
				if (combo.SelectedItem is string name)
					apply(name);
			};
			Grid.SetRow(text, row);
			Grid.SetRow(combo, row);
			Grid.SetColumn(combo, 1);
			grid.Children.Add(text);
			grid.Children.Add(combo);
		}
	}

	/// <summary>An options view to pick the language; a choice is applied at once.</summary>
	public class ConceptLanguagesView : GroupBox
	{
		private readonly TextBlock _folder = new TextBlock { Margin = new Thickness(3), TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };

		public ConceptLanguagesView()
		{
			Header = Intl.Text("Concept.Utils.Wpf.ConceptLanguagesView.Title", "Language");
			ComboBox combo = new ComboBox { Margin = new Thickness(3) };
			foreach (string code in Intl.Dictionnary.LanguageCodes)
			{
				ComboBoxItem item = new ComboBoxItem { Content = LanguageName(code), Tag = code };
				combo.Items.Add(item);
				if (code == Intl.Dictionnary.SelectedLanguageCode)
					combo.SelectedItem = item;
			}
			combo.SelectionChanged += (sender, e) =>
			{
				if (combo.SelectedItem is ComboBoxItem item)
					Intl.Dictionnary.SelectedLanguageCode = (string)item.Tag;
			};
			_folder.Text = Intl.Format("Concept.Utils.Wpf.ConceptLanguagesView.Folder", "Dictionary files: {0}", LanguageDictionary.LanguagesFolder);
			StackPanel panel = new StackPanel();
			panel.Children.Add(combo);
			panel.Children.Add(_folder);
			Content = panel;
		}

		/// <summary>In admin mode the view also shows the folder of the dictionary files, where translations are added.</summary>
		public bool IsAdminMode
		{
			get { return _folder.Visibility == Visibility.Visible; }
			set { _folder.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}

		private static string LanguageName(string code)
		{
			try { return CultureInfo.GetCultureInfo(code).NativeName; }
			catch (CultureNotFoundException) { return code; }
		}
	}

	/// <summary>Edits a list of plugin files: add, remove and, when allowed, restore the default user options.</summary>
	public class ConceptPluginsView : UserControl
	{
		public static readonly DependencyProperty PluginsSourceProperty = DependencyProperty.Register(nameof(PluginsSource), typeof(ObservableCollection<string>), typeof(ConceptPluginsView),
			new PropertyMetadata(null, (d, e) => ((ConceptPluginsView)d)._list.ItemsSource = (ObservableCollection<string>)e.NewValue));

		private readonly ListBox _list = new ListBox { Margin = new Thickness(3) };
		private readonly Button _restore;
		private readonly TextBlock _title = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(3), Visibility = Visibility.Collapsed };

		public ConceptPluginsView()
		{
			StackPanel buttons = new StackPanel();
			buttons.Children.Add(NewButton(Intl.Text("Concept.Utils.Wpf.ConceptPluginsView.Add", "Add..."), AddFiles));
			buttons.Children.Add(NewButton(Intl.Text("Concept.Utils.Wpf.ConceptPluginsView.Remove", "Remove"), RemoveSelected));
			_restore = NewButton(Intl.Text("Concept.Utils.Wpf.ConceptPluginsView.Restore", "Restore defaults"), RestoreDefaults);
			_restore.Visibility = Visibility.Collapsed;
			buttons.Children.Add(_restore);
			_title.Text = Intl.Text("Concept.Utils.Wpf.ConceptPluginsView.Title", "Plugins");
			DockPanel root = new DockPanel();
			DockPanel.SetDock(_title, Dock.Top);
			DockPanel.SetDock(buttons, Dock.Right);
			root.Children.Add(_title);
			root.Children.Add(buttons);
			root.Children.Add(_list);
			Content = root;
		}

		/// <summary>Raised before the user options are reset to their defaults.</summary>
		public event RoutedEventHandler BeforePuoRestoration;

		/// <summary>Raised after the user options were reset to their defaults.</summary>
		public event RoutedEventHandler AfterPuoRestoration;

		/// <summary>The plugin file paths that the view edits.</summary>
		public ObservableCollection<string> PluginsSource
		{
			get { return (ObservableCollection<string>)GetValue(PluginsSourceProperty); }
			set { SetValue(PluginsSourceProperty, value); }
		}

		/// <summary>Shows the button that resets the user options to their defaults.</summary>
		public bool CanRestore
		{
			get { return _restore.Visibility == Visibility.Visible; }
			set { _restore.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}

		/// <summary>Shown on its own rather than in a titled dialog: the view then shows its own title.</summary>
		public bool IsStandalone
		{
			get { return _title.Visibility == Visibility.Visible; }
			set { _title.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}

		private static Button NewButton(string text, RoutedEventHandler click)
		{
			Button button = new Button { Content = text, MinWidth = 110, Margin = new Thickness(3) };
			button.Click += click;
			return button;
		}

		private void AddFiles(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dialog = ConceptUtilsWpfUtils.GetNewOpenFileDialog();
			dialog.Filter = Intl.Text("Concept.Utils.Wpf.ConceptPluginsView.Filter", "Plugins (*.dll)|*.dll");
			dialog.Multiselect = true;
			if (PluginsSource == null || dialog.ShowDialog() != true)
				return;
			foreach (string file in dialog.FileNames)
				if (!PluginsSource.Any(path => StringUtils.SameText(path, file)))
					PluginsSource.Add(file);
		}

		private void RemoveSelected(object sender, RoutedEventArgs e)
		{
			if (PluginsSource != null && _list.SelectedItem is string file)
				PluginsSource.Remove(file);
		}

		private void RestoreDefaults(object sender, RoutedEventArgs e)
		{
			if (ConceptMessage.ShowWarning(Intl.Text("Concept.Utils.Wpf.ConceptPluginsView.RestoreQuestion", "All user options will be reset to their defaults. Continue?"), MessageBoxButton.OKCancel) != MessageBoxResult.OK)
				return;
			BeforePuoRestoration?.Invoke(this, new RoutedEventArgs());
			ConceptUtilsUtils.InitializePuoFile(true);
			AfterPuoRestoration?.Invoke(this, new RoutedEventArgs());
		}
	}
}
