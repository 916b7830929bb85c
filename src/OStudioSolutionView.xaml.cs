using System.Windows.Controls;

namespace OStudioFramework
{
    /// <summary>
    /// The edit control of the solution: the start page.
    /// </summary>
    public partial class OStudioSolutionView : UserControl
    {
        public OStudioSolutionView()
        {
            InitializeComponent();
            DataContext = new OStudioSolutionViewModel();
        }
    }
}
