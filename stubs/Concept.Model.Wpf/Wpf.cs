// Stand-in for the maker's Concept.Model.Wpf helpers (editors, images, name validation, the
// solution tree's node model and the factory list control), which are not to be had.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
	/// <summary>An element that has an edit control.</summary>
	public interface IConceptEditorProvider
	{
		Control EditControl { get; }
	}

	/// <summary>WPF helpers over elements and factories: edit controls, views and images.</summary>
	public static class ConceptModelWpfUtils
	{
		/// <summary>The element's edit control, or null when it has none.</summary>
		public static Control EditControl(this ConceptElement element)
		{
			return (element as IConceptEditorProvider)?.EditControl;
		}

		/// <summary>
		/// A view editing the element: its edit control when it has one, else a box (headed by the title, or by the
		/// element's display name when the title is empty) with an editor bound to each public [ConceptSerialized] property.
		/// </summary>
		public static FrameworkElement GetView(this ConceptElement element, string title)
		{
			Control editControl = element.EditControl();
			if (editControl != null)
				return editControl;
			StackPanel panel = new StackPanel { Margin = new Thickness(4) };
			foreach (PropertyInfo property in element.GetType().GetProperties())
			{
				if (property.GetSetMethod() == null || !property.IsDefined(typeof(ConceptSerializedAttribute), true))
					continue;
				Binding binding = new Binding(property.Name) { Source = element, Mode = BindingMode.TwoWay };
				if (property.PropertyType == typeof(bool))
				{
					CheckBox checkBox = new CheckBox { Content = property.Name, Margin = new Thickness(0, 2, 0, 2) };
					checkBox.SetBinding(ToggleButton.IsCheckedProperty, binding);
					panel.Children.Add(checkBox);
				}
				else
				{
					TextBox textBox = new TextBox { Margin = new Thickness(0, 0, 0, 4) };
					textBox.SetBinding(TextBox.TextProperty, binding);
					panel.Children.Add(new TextBlock { Text = property.Name });
					panel.Children.Add(textBox);
				}
			}
			return new GroupBox { Header = string.IsNullOrEmpty(title) ? element.DisplayName?.ToString() : title, Content = panel };
		}

		/// <summary>The small image of the factory's class, or null.</summary>
		public static BitmapImage SmallImage(this ConceptFactory factory)
		{
			return factory.Type.GetAttributeImage(false);
		}

		/// <summary>The image named by the type's [ConceptLargeImage] or [ConceptSmallImage], or null when it has none.</summary>
		public static BitmapImage GetAttributeImage(this Type type, bool large)
		{
			ConceptImageAttribute attribute = large
				? type.GetCustomAttribute<ConceptLargeImageAttribute>(true)
				: (ConceptImageAttribute)type.GetCustomAttribute<ConceptSmallImageAttribute>(true);
			return attribute == null ? null : new BitmapImage(attribute.ResourceOwner.GetUri(attribute.Path, true));
		}
	}

	/// <summary>Accepts a name that is not empty and not used by another item of the element's container.</summary>
	public class ConceptElementNameValidationRule : ValidationRule
	{
		public ConceptElement ConceptElement { get; set; }

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			string name = value as string;
			if (string.IsNullOrWhiteSpace(name))
				return new ValidationResult(false, Intl.Text("Concept.Model.Wpf.ConceptElementNameValidationRule.Empty", "The name cannot be empty."));
			if (ConceptElement?.Container != null && !ConceptElement.Container.IsNameUnique(ConceptElement, name))
				return new ValidationResult(false, Intl.Format("Concept.Model.Wpf.ConceptElementNameValidationRule.NotUnique", "The name \"{0}\" is already used.", name));
			return ValidationResult.ValidResult;
		}
	}

	/// <summary>
	/// A node of an element tree: the element's <see cref="IChildrenView.Children"/> (hidden ones left out) as
	/// nodes, kept in step with the element's collection changes, its selection and expansion state, texts,
	/// image and context menu. A drop on the node goes to the element when it is an <see cref="IDropTarget"/>.
	/// </summary>
	public class TreeViewModelConceptElement : INotifyPropertyChanged, IDropTarget
	{
		// One child node for each element, so that a node moved to another container keeps its state.
		private static readonly ConditionalWeakTable<ConceptElement, TreeViewModelConceptElement> _childNodes = new ConditionalWeakTable<ConceptElement, TreeViewModelConceptElement>();

		private ObservableCollection<TreeViewModelConceptElement> _children;
		private bool _isSelected;
		private bool _isExpanded;

		public TreeViewModelConceptElement(ConceptElement conceptElement)
		{
			ConceptElement = conceptElement;
			conceptElement.PropertyChanged += ElementPropertyChanged;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ConceptElement ConceptElement { get; }

		/// <summary>The nodes of the element's children, made on first use.</summary>
		public ObservableCollection<TreeViewModelConceptElement> Children
		{
			get
			{
				if (_children == null)
				{
					_children = new ObservableCollection<TreeViewModelConceptElement>();
					if (ConceptElement is IChildrenView view)
					{
						if (view.Children is INotifyCollectionChanged notifier)
							notifier.CollectionChanged += (sender, e) => FillChildren(view);
						FillChildren(view);
					}
				}
				return _children;
			}
		}

		private void FillChildren(IChildrenView view)
		{
			_children.Clear();
			foreach (ConceptElement child in view.Children)
				if ((child.Options & ConceptOptions.Hidden) == 0)
					_children.Add(_childNodes.GetValue(child, element => new TreeViewModelConceptElement(element)));
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (_isSelected == value)
					return;
				_isSelected = value;
				DoPropertyChanged(nameof(IsSelected));
			}
		}

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				if (_isExpanded == value)
					return;
				_isExpanded = value;
				DoPropertyChanged(nameof(IsExpanded));
			}
		}

		public string DisplayName => ConceptElement.DisplayName?.ToString();

		/// <summary>The element's small image, or null.</summary>
		public ImageSource Image => ConceptElement.GetType().GetAttributeImage(false);

		/// <summary>The element's context menu, or null.</summary>
		public IEnumerable<ApplicationFunction> ContextMenu => (ConceptElement as IContextMenuProvider)?.ContextMenu;

		/// <summary>The element's details (a tooltip), or null.</summary>
		public string Details => (ConceptElement as IDetailsProvider)?.Details?.ToString();

		private void ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ConceptElement.Name) || e.PropertyName == nameof(ConceptElement.DisplayName))
				DoPropertyChanged(nameof(DisplayName));
			if (e.PropertyName == nameof(ConceptElement.Name) || e.PropertyName == nameof(Details))
				DoPropertyChanged(nameof(Details));
		}

		private void DoPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		public void DragOver(DropInfo dropInfo) => (ConceptElement as IDropTarget)?.DragOver(dropInfo);

		public void DragLeave(DropInfo dropInfo) => (ConceptElement as IDropTarget)?.DragLeave(dropInfo);

		public void Drop(DropInfo dropInfo) => (ConceptElement as IDropTarget)?.Drop(dropInfo);
	}

	/// <summary>A list of factories, each shown as its small image and display name; grouped by the namespace of their class when categorized.</summary>
	public class ConceptListDisplayer : ListBox
	{
		private bool _isCategorized;

		public ConceptListDisplayer()
		{
			FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
			image.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding { Converter = new SmallImageConverter() });
			image.SetValue(WidthProperty, 16d);
			image.SetValue(HeightProperty, 16d);
			image.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
			FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
			text.SetBinding(TextBlock.TextProperty, new Binding(nameof(ConceptFactory.DisplayName)));
			FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
			panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			panel.AppendChild(image);
			panel.AppendChild(text);
			ItemTemplate = new DataTemplate(typeof(ConceptFactory)) { VisualTree = panel };

			FrameworkElementFactory header = new FrameworkElementFactory(typeof(TextBlock));
			header.SetBinding(TextBlock.TextProperty, new Binding(nameof(CollectionViewGroup.Name)));
			header.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
			GroupStyle.Add(new GroupStyle { HeaderTemplate = new DataTemplate { VisualTree = header } });
		}

		/// <summary>When true, the factories are grouped by the namespace of their class.</summary>
		public bool IsCategorized
		{
			get { return _isCategorized; }
			set
			{
				_isCategorized = value;
				Items.GroupDescriptions.Clear();
				if (value)
					Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ConceptFactory.Type) + "." + nameof(Type.Namespace)));
			}
		}

		private sealed class SmallImageConverter : IValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as ConceptFactory)?.SmallImage();

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
		}
	}
}
