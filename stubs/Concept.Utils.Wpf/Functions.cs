// Stand-in for the maker's Concept.Utils.Wpf commands and application functions (the entries that
// menus, toolbars and the start page show), which are not to be had.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
	/// <summary>A command whose work and availability are given by event handlers.</summary>
	public class WpfCommand : ICommand
	{
		/// <summary>Raised to run the command; Value is the command parameter.</summary>
		public event EventHandler<EventArgs<object>> Executed;

		/// <summary>Raised to ask whether the command can run; a handler sets Cancel to disable it.</summary>
		public event EventHandler<CancelEventArgs<object>> CanExecuteChecking;

		/// <summary>Follows WPF's requery, so the availability is asked again after user input.</summary>
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			CancelEventArgs<object> e = new CancelEventArgs<object>(parameter);
			CanExecuteChecking?.Invoke(this, e);
			return !e.Cancel;
		}

		public void Execute(object parameter)
		{
			Executed?.Invoke(this, new EventArgs<object>(parameter));
		}
	}

	/// <summary>An entry of a menu, toolbar or start page: a text, an image and a tooltip.</summary>
	public abstract class ApplicationFunction
	{
		protected ApplicationFunction(IntlText text, ImageSource image, IntlText toolTip)
		{
			Text = text;
			Image = image;
			ToolTip = toolTip;
		}

		public IntlText Text { get; }
		public ImageSource Image { get; }
		public IntlText ToolTip { get; }
	}

	/// <summary>An entry that is not a folder: a command or a separator.</summary>
	public abstract class ApplicationFunctionItem : ApplicationFunction
	{
		protected ApplicationFunctionItem(IntlText text, ImageSource image, IntlText toolTip)
			: base(text, image, toolTip)
		{ }
	}

	/// <summary>An entry that runs a command.</summary>
	public class ApplicationFunctionCommand : ApplicationFunctionItem
	{
		public ApplicationFunctionCommand(IntlText text, ImageSource image, ICommand command, IntlText toolTip = null)
			: base(text, image, toolTip)
		{
			Command = command;
		}

		public ICommand Command { get; }
	}

	/// <summary>A line between groups of entries.</summary>
	public class ApplicationFunctionSeparator : ApplicationFunctionItem
	{
		public ApplicationFunctionSeparator()
			: base(IntlText.Empty, null, null)
		{ }
	}

	/// <summary>An entry that holds other entries, such as a menu or a start page group.</summary>
	public class ApplicationFunctionFolder : ApplicationFunction
	{
		public ApplicationFunctionFolder(IntlText text, ImageSource image = null, IntlText toolTip = null)
			: base(text, image, toolTip)
		{ }

		public ObservableCollection<ApplicationFunction> Functions { get; } = new ObservableCollection<ApplicationFunction>();

		public void Add(ApplicationFunction function)
		{
			Functions.Add(function);
		}

		public void AddRange(IEnumerable<ApplicationFunction> functions)
		{
			foreach (ApplicationFunction function in functions)
				Functions.Add(function);
		}

		/// <summary>Adds an empty sub-folder and returns it.</summary>
		public ApplicationFunctionFolder AddNewFolder(IntlText text, ImageSource image = null)
		{
			ApplicationFunctionFolder folder = new ApplicationFunctionFolder(text, image);
			Functions.Add(folder);
			return folder;
		}

		public ApplicationFunctionSeparator AddNewSeparator()
		{
			ApplicationFunctionSeparator separator = new ApplicationFunctionSeparator();
			Functions.Add(separator);
			return separator;
		}

		public ApplicationFunctionCommand AddNewCommand(IntlText text, ImageSource image, ICommand command, IntlText toolTip = null)
		{
			ApplicationFunctionCommand function = new ApplicationFunctionCommand(text, image, command, toolTip);
			Functions.Add(function);
			return function;
		}
	}

	/// <summary>An object that has a context menu.</summary>
	public interface IContextMenuProvider
	{
		IEnumerable<ApplicationFunction> ContextMenu { get; }
	}

	/// <summary>An object that adds entries to the main menu while it is shown.</summary>
	public interface IMenuProvider
	{
		IEnumerable<ApplicationFunction> Menu { get; }
	}

	/// <summary>An object that has toolbar entries.</summary>
	public interface IToolbarProvider
	{
		IEnumerable<ApplicationFunctionItem> Toolbar { get; }
	}

	/// <summary>A view that adds entries to the main toolbar while it is shown.</summary>
	public interface IToolbarViewProvider
	{
		IEnumerable<ApplicationFunctionItem> Toolbar { get; }
	}
}
