// Stand-in for the Telerik WPF grid, which no registry here serves: a ListView with a GridView
// whose rows and cells are the grid's own row and cell controls.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
	/// <summary>
	/// A grid showing its ItemsSource, one <see cref="GridViewRow"/> an item and one column per entry
	/// of <see cref="Columns"/>. Every cell's content sits in a <see cref="GridViewCell"/>; a null value
	/// shows the manager's "GridViewFilterDistinctValueNull" text.
	/// </summary>
	public class RadGridView : ListView
	{
		private readonly System.Windows.Controls.GridView _view = new System.Windows.Controls.GridView();

		public RadGridView()
		{
			View = _view;
			_view.Columns.CollectionChanged += OnColumnsChanged;
		}

		/// <summary>The columns (WPF GridViewColumns), with DisplayMemberBinding or CellTemplate.</summary>
		public GridViewColumnCollection Columns => _view.Columns;

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new GridViewRow();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is GridViewRow;
		}

		private static void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
				foreach (GridViewColumn column in e.NewItems)
					WrapInCell(column);
		}

		/// <summary>Replaces the column's binding or template by a cell template showing the same inside a GridViewCell.</summary>
		private static void WrapInCell(GridViewColumn column)
		{
			if (column.DisplayMemberBinding == null && column.CellTemplate?.VisualTree?.Type == typeof(GridViewCell))
				return;
			var cell = new FrameworkElementFactory(typeof(GridViewCell));
			if (column.DisplayMemberBinding != null)
			{
				if (column.DisplayMemberBinding.TargetNullValue == DependencyProperty.UnsetValue)
					column.DisplayMemberBinding.TargetNullValue = LocalizationManager.Manager.GetStringOverride(LocalizationManager.NullValueKey);
				cell.SetBinding(ContentControl.ContentProperty, column.DisplayMemberBinding);
				column.DisplayMemberBinding = null;
			}
			else
			{
				// No binding: the row's item itself, through the column's template if it has one.
				cell.SetBinding(ContentControl.ContentProperty, new Binding());
				if (column.CellTemplate != null)
					cell.SetValue(ContentControl.ContentTemplateProperty, column.CellTemplate);
			}
			column.CellTemplate = new DataTemplate { VisualTree = cell };
		}
	}
}

namespace Telerik.Windows.Controls.GridView
{
	/// <summary>The row container of a <see cref="RadGridView"/>.</summary>
	public class GridViewRow : ListViewItem
	{
	}

	/// <summary>A cell of a <see cref="RadGridView"/>: holds the cell's content and fills its column's width.</summary>
	public class GridViewCell : ContentControl
	{
		private static readonly ControlTemplate Chrome = CreateChrome();

		public GridViewCell()
		{
			Template = Chrome;
		}

		/// <summary>The row the cell sits in (its DataContext is the row's item); null outside a grid.</summary>
		public GridViewRow ParentRow => RadContextMenu.FindAncestor<GridViewRow>(this);

		/// <summary>A transparent border around the content, so a click anywhere in the cell lands on it.</summary>
		private static ControlTemplate CreateChrome()
		{
			var border = new FrameworkElementFactory(typeof(Border));
			border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
			border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
			var template = new ControlTemplate(typeof(GridViewCell)) { VisualTree = border };
			template.Seal();
			return template;
		}
	}
}
