/*
 * Defines the main view as a WPF user control whose only behavior is building its content from its
 * XAML markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Concept.Utils.Wpf;
using Concept.Utils;
using Concept.Model;
using Concept.Components;
using Telerik.Windows.Controls;
using static OStudioFramework.HeaderComboBox;

namespace OStudioFramework
{
    /// <summary>
    /// Interaction logic for OStudioMainView.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Cannot change following WPF")]
    public partial class OStudioMainView : UserControl
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public OStudioMainView()
        {
            // Loads the XAML markup and connects its named elements; without this call the control
            // shows nothing and those element fields stay null.
            InitializeComponent();
        }
    }
}
