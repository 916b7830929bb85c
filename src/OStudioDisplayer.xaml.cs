/*
 * Hosts the main content panel. Construction hands its client zone to OStudioUtils.ClientZone for
 * other code to use, and a right-click in a tab header opens the editor for the element bound to
 * that tab.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Concept;
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;
using Microsoft.Win32;

namespace OStudioFramework
{
	/// <summary>
	/// Main ControlPanelContent
	/// </summary>
	public partial class OStudioDisplayer
	{
		#region Public constructors and destructor

		public OStudioDisplayer()
		{
			InitializeComponent();
			OStudioUtils.ClientZone = clientZone;
		}
		#endregion

		private void StackPanel_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// As the StackPanel is a child of the tabitem
			DependencyObject dep = e.OriginalSource as DependencyObject;
			// The click usually lands on a descendant such as header text, so the visual tree is
			// walked upwards until a TabItem is found or the root is passed.
			while (dep != null && !(dep is TabItem))
			{
				dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
			}
			FrameworkElement ele = dep as FrameworkElement;
			// Nothing happens when no TabItem encloses the click or its DataContext is not a
			// ConceptElement.
			if (ele != null)
			{
				ConceptElement el = ele.DataContext as ConceptElement;
				if (el != null)
					OStudioUtils.Edit(el, true, -1);
			}
		}
	}
}
