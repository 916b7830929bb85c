using System;
using System.Windows;
using System.Windows.Data;
using OStudioFramework;
using Telerik.Windows.Controls;

namespace OStudio
{
    /// <summary>
    /// Starts the studio.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The main window exists before the controller starts, because the main view model hooks it.
        /// Arguments: a .osn or project file, /Project=&lt;factory key&gt;, /OpenSolutionView.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application application = new Application();
            Window window = new Window { Width = 1024, Height = 768 };
            application.MainWindow = window;
            LocalizationManager.Manager = new CustomLocalizationManager();

            OStudioController.Start(args);

            window.Content = new OStudioMainView();
            window.SetBinding(Window.TitleProperty, new Binding("FullTitle") { Source = MainViewModel.Instance });
            application.Run(window);
            OStudioController.Stop();
        }
    }
}
