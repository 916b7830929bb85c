// Stand-in for the maker's Concept.Utils.Wpf drag and drop between items of ItemsControls, which is
// not to be had: attached properties start a drag from an item and hand drag-over and drop to handlers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Concept.Utils.Wpf
{
	/// <summary>Gives the data of a drag that starts.</summary>
	public interface IDragSource
	{
		/// <summary>Called when a drag starts; may change Data and Effects (no Data, no drag).</summary>
		void StartDrag(DragInfo dragInfo);

		/// <summary>Called after the data was dropped on a target.</summary>
		void Dropped(DropInfo dropInfo);
	}

	/// <summary>Accepts dragged data.</summary>
	public interface IDropTarget
	{
		/// <summary>Called while data is dragged over; sets Effects (and DropTargetAdorner) to accept it.</summary>
		void DragOver(DropInfo dropInfo);
		void DragLeave(DropInfo dropInfo);
		void Drop(DropInfo dropInfo);
	}

	/// <summary>How the item under the pointer is marked while data is dragged over it.</summary>
	public enum DropTargetAdorners
	{
		None,
		/// <summary>The item is highlighted: the data goes into it.</summary>
		Highlight,
	}

	/// <summary>A drag that starts from an item.</summary>
	public class DragInfo
	{
		public DragInfo(object sourceItem)
		{
			SourceItem = sourceItem;
			Data = sourceItem;
			Effects = DragDropEffects.Move;
		}

		/// <summary>The dragged item (the data context of its container).</summary>
		public object SourceItem { get; }

		/// <summary>The data that is dragged; the source item unless the drag source changes it.</summary>
		public object Data { get; set; }

		public DragDropEffects Effects { get; set; }
	}

	/// <summary>Data dragged over, or dropped on, an item of a drop target.</summary>
	public class DropInfo
	{
		public DropInfo(object data, DragInfo dragInfo, int insertIndex)
		{
			Data = data;
			DragInfo = dragInfo;
			InsertIndex = insertIndex;
		}

		/// <summary>The dragged data: the drag's Data, or the IDataObject of a drag from elsewhere.</summary>
		public object Data { get; }

		/// <summary>The drag, when it started in this application; else null.</summary>
		public DragInfo DragInfo { get; }

		/// <summary>What the target does with the data; None refuses it.</summary>
		public DragDropEffects Effects { get; set; }

		/// <summary>The index of the item under the pointer in its parent items, or the number of items past the end.</summary>
		public int InsertIndex { get; }

		public DropTargetAdorners DropTargetAdorner { get; set; }
	}

	/// <summary>Attached properties that make the items of an ItemsControl draggable and let it take drops.</summary>
	public static class DragAndDrop
	{
		public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragAndDrop), new PropertyMetadata(false, IsDragSourceChanged));
		public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragAndDrop), new PropertyMetadata(false, IsDropTargetChanged));
		public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragAndDrop));
		public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragAndDrop));

		public static void SetIsDragSource(DependencyObject d, bool value) => d.SetValue(IsDragSourceProperty, value);
		public static void SetIsDropTarget(DependencyObject d, bool value) => d.SetValue(IsDropTargetProperty, value);

		/// <summary>Told when a drag starts from the control and when it was dropped.</summary>
		public static IDragSource GetDragHandler(DependencyObject d) => (IDragSource)d.GetValue(DragHandlerProperty);
		public static void SetDragHandler(DependencyObject d, IDragSource value) => d.SetValue(DragHandlerProperty, value);

		/// <summary>Takes the drags over the control; when not set, the item under the pointer does if it is an IDropTarget.</summary>
		public static IDropTarget GetDropHandler(DependencyObject d) => (IDropTarget)d.GetValue(DropHandlerProperty);
		public static void SetDropHandler(DependencyObject d, IDropTarget value) => d.SetValue(DropHandlerProperty, value);

		// One drag at a time: where the mouse went down, the running drag, its drop, the shown mark.
		private static ItemsControl _pressSource;
		private static FrameworkElement _pressContainer;
		private static Point _pressPoint;
		private static DragInfo _dragInfo;
		private static DropInfo _dropInfo;
		private static DropMark _mark;

		private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is ItemsControl control))
				return;
			control.PreviewMouseLeftButtonDown -= SourceMouseDown;
			control.PreviewMouseMove -= SourceMouseMove;
			if ((bool)e.NewValue)
			{
				control.PreviewMouseLeftButtonDown += SourceMouseDown;
				control.PreviewMouseMove += SourceMouseMove;
			}
		}

		private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is ItemsControl control))
				return;
			control.DragEnter -= TargetDragOver;
			control.DragOver -= TargetDragOver;
			control.DragLeave -= TargetDragLeave;
			control.Drop -= TargetDrop;
			control.AllowDrop = (bool)e.NewValue;
			if ((bool)e.NewValue)
			{
				control.DragEnter += TargetDragOver;
				control.DragOver += TargetDragOver;
				control.DragLeave += TargetDragLeave;
				control.Drop += TargetDrop;
			}
		}

		private static void SourceMouseDown(object sender, MouseButtonEventArgs e)
		{
			ItemsControl control = (ItemsControl)sender;
			FrameworkElement container = FindContainer(control, e.OriginalSource);
			if (container != null)
			{
				_pressSource = control;
				_pressContainer = container;
				_pressPoint = e.GetPosition(control);
			}
			else if (_pressSource == control)
				_pressContainer = null;
		}

		private static void SourceMouseMove(object sender, MouseEventArgs e)
		{
			ItemsControl control = (ItemsControl)sender;
			if (_pressSource != control || _pressContainer == null || e.LeftButton != MouseButtonState.Pressed)
				return;
			Vector moved = e.GetPosition(control) - _pressPoint;
			if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;
			FrameworkElement container = _pressContainer;
			_pressContainer = null;
			// The pointer must still be on the pressed item, not coming back with the button held from elsewhere.
			if (FindContainer(control, e.OriginalSource) != container)
				return;

			DragInfo dragInfo = new DragInfo(container.DataContext);
			IDragSource handler = GetDragHandler(control);
			handler?.StartDrag(dragInfo);
			if (dragInfo.Data == null || dragInfo.Effects == DragDropEffects.None)
				return;
			_dragInfo = dragInfo;
			_dropInfo = null;
			try
			{
				DragDrop.DoDragDrop(container, dragInfo.Data, dragInfo.Effects);
			}
			finally
			{
				_dragInfo = null;
				ShowMark(null, DropTargetAdorners.None);
			}
			if (_dropInfo != null)
				handler?.Dropped(_dropInfo);
			_dropInfo = null;
		}

		private static void TargetDragOver(object sender, DragEventArgs e)
		{
			DropInfo dropInfo = CreateDropInfo((ItemsControl)sender, e, out FrameworkElement container, out IDropTarget handler);
			handler?.DragOver(dropInfo);
			e.Effects = handler == null ? DragDropEffects.None : dropInfo.Effects & e.AllowedEffects;
			ShowMark(handler == null ? null : container, dropInfo.DropTargetAdorner);
			e.Handled = true;
		}

		private static void TargetDragLeave(object sender, DragEventArgs e)
		{
			ShowMark(null, DropTargetAdorners.None);
			DropInfo dropInfo = CreateDropInfo((ItemsControl)sender, e, out _, out IDropTarget handler);
			handler?.DragLeave(dropInfo);
			e.Handled = true;
		}

		private static void TargetDrop(object sender, DragEventArgs e)
		{
			ShowMark(null, DropTargetAdorners.None);
			DropInfo dropInfo = CreateDropInfo((ItemsControl)sender, e, out _, out IDropTarget handler);
			if (handler != null)
			{
				handler.Drop(dropInfo);
				if (_dragInfo != null)
					_dropInfo = dropInfo;
			}
			e.Effects = handler == null ? DragDropEffects.None : dropInfo.Effects & e.AllowedEffects;
			e.Handled = true;
		}

		/// <summary>The drop information for the item under the pointer, and who handles it.</summary>
		private static DropInfo CreateDropInfo(ItemsControl control, DragEventArgs e, out FrameworkElement container, out IDropTarget handler)
		{
			container = FindContainer(control, e.OriginalSource);
			int index = container == null ? control.Items.Count : ItemsControl.ItemsControlFromItemContainer(container).ItemContainerGenerator.IndexFromContainer(container);
			object target = container?.DataContext;
			DropInfo dropInfo = new DropInfo(_dragInfo != null ? _dragInfo.Data : e.Data, _dragInfo, index);
			handler = GetDropHandler(control) ?? target as IDropTarget;
			return dropInfo;
		}

		/// <summary>The nearest item container around the element that belongs to the control, directly or through nested items (tree items).</summary>
		private static FrameworkElement FindContainer(ItemsControl control, object source)
		{
			for (DependencyObject d = source as DependencyObject; d != null && d != control; d = d is Visual || d is Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
			{
				for (ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(d); owner != null; owner = ItemsControl.ItemsControlFromItemContainer(owner))
					if (owner == control)
						return d as FrameworkElement;
			}
			return null;
		}

		/// <summary>Highlights the container (a tree item only by its header) unless the kind is None, removing the former mark.</summary>
		private static void ShowMark(FrameworkElement container, DropTargetAdorners kind)
		{
			UIElement element = container is TreeViewItem item ? item.Template?.FindName("PART_Header", item) as UIElement ?? item : container;
			if (_mark != null && _mark.AdornedElement == element && kind != DropTargetAdorners.None)
				return;
			if (_mark != null)
				AdornerLayer.GetAdornerLayer(_mark.AdornedElement)?.Remove(_mark);
			_mark = null;
			AdornerLayer layer = element == null || kind == DropTargetAdorners.None ? null : AdornerLayer.GetAdornerLayer(element);
			if (layer != null)
			{
				_mark = new DropMark(element);
				layer.Add(_mark);
			}
		}

		/// <summary>Highlights an item that data is dragged over.</summary>
		private sealed class DropMark : Adorner
		{
			public DropMark(UIElement element)
				: base(element)
			{
				IsHitTestVisible = false;
			}

			protected override void OnRender(DrawingContext drawingContext)
			{
				SolidColorBrush fill = new SolidColorBrush(SystemColors.HighlightColor) { Opacity = 0.25 };
				drawingContext.DrawRectangle(fill, new Pen(SystemColors.HighlightBrush, 2), new Rect(AdornedElement.RenderSize));
			}
		}
	}
}
