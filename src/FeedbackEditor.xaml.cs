/*
 * Code-behind for a user control that loads its XAML and makes a new FeedbackViewModel its binding
 * source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Concept.Utils.Wpf;
using OStudioFramework;

using Concept.Utils;

namespace OStudioFramework
{
    public partial class FeedbackEditor : UserControl
    {
        public FeedbackEditor()
        {
            InitializeComponent();
            DataContext = new FeedbackViewModel();
        }
    }
}
