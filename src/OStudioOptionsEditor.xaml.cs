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
        }

        /// <summary>Gets or sets the views shown.</summary>
        public ObservableCollection<FrameworkElement> OptionViews
        {
            get { return views.ItemsSource as ObservableCollection<FrameworkElement>; }
            set { views.ItemsSource = value; }
        }
    }
}
