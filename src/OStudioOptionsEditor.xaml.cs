using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace OStudioFramework
{
    /// <summary>
    /// Shows the options views, one under the other.
    /// </summary>
    public partial class OStudioOptionsEditor : UserControl
    {
        public OStudioOptionsEditor()
        {
            InitializeComponent();
            // The views are given again to the next editor, so a closed one lets them go.
            Unloaded += (sender, e) => views.ItemsSource = null;
        }

        /// <summary>Gets or sets the views shown.</summary>
        public ObservableCollection<FrameworkElement> OptionViews
        {
            get { return views.ItemsSource as ObservableCollection<FrameworkElement>; }
            set { views.ItemsSource = value; }
        }
    }
}
