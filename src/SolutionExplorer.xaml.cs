using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Concept.Model;
using Concept.Model.Wpf;

namespace OStudioFramework
{
    /// <summary>
    /// The solution tree: the element given as DataContext and its children, recursively.
    /// </summary>
    public partial class SolutionExplorer : UserControl
    {
        public SolutionExplorer()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) =>
            {
                ConceptElement element = e.NewValue as ConceptElement;
                tree.ItemsSource = element == null ? null : new[] { new TreeViewModelConceptElement(element) { IsExpanded = true } };
            };
        }

        /// <summary>
        /// A double click opens the element in its editor.
        /// </summary>
        private void TreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            // Only the innermost item handles the click; its ancestors see it as already handled.
            if (!item.IsSelected || e.Handled)
                return;
            e.Handled = true;
            OStudioUtils.Edit(((TreeViewModelConceptElement)item.DataContext).ConceptElement);
        }
    }
}
