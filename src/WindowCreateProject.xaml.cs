/*
 * Modal dialog for adding a project: the user picks a factory from a categorizable list, then
 * enters a project name and a directory. CreateExecute builds the window and fills in defaults. It
 * then runs Execute, which shows the window modally, and turns the outcome into a NewProjectInfo,
 * or null when cancelled. Selecting a factory proposes a name not yet used in the solution.
 * Validate closes the dialog with success only after the name, directory, project type,
 * duplicate-name and existing-file checks pass.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using OStudioFramework;
using Concept.Utils.Wpf;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using Concept.Model;
using Concept.Model.Wpf;

using Concept.Utils;

namespace OStudioFramework
{
    /// <summary>
    /// Logique d'interaction pour WindowCreateProject.xaml
    /// </summary>
    public partial class WindowCreateProject : Window
    {
        /// <summary>
        /// defaultPath seeds the directory field and defaults to the current directory. The method
        /// returns null when the dialog ends without success.
        /// </summary>
        public static NewProjectInfo CreateExecute(IEnumerable<ConceptFactory> factories, ConceptFactory selected, string defaultPath = @".\")
        {
            WindowCreateProject window = new WindowCreateProject();
            // Set as a resource reference, so the style is looked up dynamically in the resource
            // tree rather than copied once.
            window.SetResourceReference(StyleProperty, "ConceptChildWindowStyle");

            window.Owner = ConceptUtilsWpfUtils.MainWindow;
            window.Icon = ConceptUtilsWpfUtils.MainWindow.Icon;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Title = Intl.Text("OStudioFramework.WindowCreateProject.AddNewProject", "Add new project");
            // Path and ProjectName are named input elements from the XAML, not System.IO.Path;
            // their Value holds the text.
            window.Path.Value = defaultPath;
            // the execute of dialog is in the below function
            ConceptFactory selectedFactory = window.Execute(factories, selected);
            // The window is closed before its fields are read, but the controls still hold the
            // entered values, so NewProjectInfo gets what the user typed.
            window.Close();

            if (selectedFactory != null)
            {
                return new NewProjectInfo(selectedFactory, window.ProjectName.Value, window.Path.Value);
            }
            return null;
        }

        #region constructor

        public WindowCreateProject()
        {
            InitializeComponent();
            // remove the maximize and minimize
            ResizeMode = ResizeMode.NoResize;
        }

        #endregion

        #region Properties

        public IEnumerable<ConceptFactory> Factories
        {
            // Each setter writes straight to the list view and then re-evaluates the OK button,
            // because the items or the selection may have changed.
            get { return displayObjectCategorizableListView.ItemsSource as IEnumerable<ConceptFactory>; }
            set
            {
                displayObjectCategorizableListView.ItemsSource = value;
                UpdateButtons();
            }
        }

        public ConceptFactory SelectedItem
        {
            get { return displayObjectCategorizableListView.SelectedItem as ConceptFactory; }
            set
            {
                displayObjectCategorizableListView.SelectedItem = value;
                UpdateButtons();
            }
        }

        public bool Categorized
        {
            get { return displayObjectCategorizableListView.IsCategorized; }
            set
            {
                displayObjectCategorizableListView.IsCategorized = value;
                UpdateButtons();
            }
        }

        #endregion

        /// <summary>
        /// Executes the dialog box.
        /// </summary>
        /// <returns>The selected ConceptFactory.</returns>
        public ConceptFactory Execute(IEnumerable<ConceptFactory> factories, ConceptFactory selected)
        {
            // Items are set before the selection, since a selection can only land on an item
            // already in the source.
            Factories = factories;
            SelectedItem = selected;

            // the content of the two buttons is set in here
            buttonOk.Content = Intl.OK;
            buttonCancel.Content = Intl.Cancel;

            // remove the maximize and minimize
            Concept.Utils.Wpf.SystemCommands.SetIsMinimizable(this, false);
            Concept.Utils.Wpf.SystemCommands.SetIsMaximizable(this, false);

            // Blocks until Validate or Cancel sets DialogResult, or until the window is closed,
            // which returns false.
            bool? result = ShowDialog();

            // The list is read again instead of reusing the selected argument, so the result
            // reflects the user's final choice.
            if (result == true)
                return displayObjectCategorizableListView.SelectedItem as ConceptFactory;
            else
                return null;
        }

        /// <summary>
        /// Updates the buttons.
        /// </summary>
        private void UpdateButtons()
        {
            // OK is enabled only while a factory is selected.
            buttonOk.IsEnabled = displayObjectCategorizableListView.SelectedItem != null;
        }

        /// <summary>
        /// Handles the Click event of the buttonOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            Validate();
        }

        private void Validate()
        {
            // Checks run in order and stop at the first failure, which leaves the dialog open:
            // empty name, then empty directory, then the factory checks.
            if (string.IsNullOrEmpty(ProjectName.Value))
            {
                ConceptMessage.ShowError(Intl.Text("OStudioFramework.WindowCreateProject.ProjectNameEmpty", "The project name couldn't by empty."));
            }
            else
                if (string.IsNullOrEmpty(Path.Value))
                {
                    ConceptMessage.ShowError(Intl.Text("OStudioFramework.WindowCreateProject.PathEmpty", "The project directory couldn't by empty."));
                }
                else
                {
                    ConceptFactory factory = SelectedItem;
                    if (factory != null)
                    {
                        // Only factories whose Type is an OStudioProject can complete; for other
                        // types no message is shown and the dialog stays open.
                        if (ConceptUtilsUtils.IsA(factory.Type, typeof(OStudioProject)))
                        {
                            // Builds the project file path, e.g. directory C:\Work, name Demo and
                            // extension xyz give C:\Work\Demo.xyz.
                            string filenameProject = string.Format("{0}\\{1}.{2}", Path.Value, ProjectName.Value, OStudioUtils.GetAttributeFileExtension(factory.Type));
                            // A name already used in the open solution is refused outright, while
                            // a clash only on disk can be overridden by the user below.
                            if (OStudioController.Solution.IsProjectNameAlreadyInSolution(ProjectName.Value))
                            {
                                ConceptMessage.ShowWarning(Intl.Format("OStudioFramework.WindowCreateProject.IsProjectAlreadyInSolution", "The project \"{0}\" or one with the same name is already in the solution.", ProjectName.Value));
                            }
                            else
                            {
                                if (!System.IO.File.Exists(filenameProject))
                                {
                                    // Setting DialogResult on a modal window closes it and makes
                                    // ShowDialog return true.
                                    DialogResult = true;
                                }
                                else
                                {
                                    if (ConceptMessage.ShowWarning(Intl.Format("OStudioFramework.WindowCreateProject.ProjectAlreadyExist", "The project \"{0}\" already exists. Do you want to replace it ?", filenameProject), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                    {
                                        DialogResult = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no factory selected, the dialog closes as cancelled.
                        DialogResult = false;
                    }
                }
        }

        /// <summary>
        /// Handles the Click event of the buttonCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Cancel()
        {
            // Closes the dialog with ShowDialog returning false, so Execute returns null.
            DialogResult = false;
        }

        /// <summary>
        /// Handles the SelectionChanged event of the displayObjectCategorizableListView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void displayObjectCategorizableListView_SelectionChanged(object sender, EventArgs e)
        {
            UpdateProjectName();
            UpdateButtons();
        }

        private void UpdateProjectName()
        {
            // Caps the suffix search: the names tried are base, then base1 up to base29. If all of
            // them are taken, the loop stops on base29 even though it clashes.
            int MAX_TEST = 30;
            ConceptFactory factory = SelectedItem;
            if (factory != null)
            {
                // Example: with "Library" and "Library1" already in the solution, the loop tries
                // Library1, then Library2, and stops there.
                string name = factory.DisplayName.ToString();
                string baseName = name;
                int i = 1;
                while (OStudioController.Solution.IsProjectNameAlreadyInSolution(name) && i < MAX_TEST)
                {
                    name = baseName + (i++).ToString();
                }
                ProjectName.Value = name;
                // Selecting and focusing the text lets the user type over the proposed name
                // straight away.
                ProjectName.SelectText();
                ProjectName.FocusText();
            }
        }

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The WinForms folder browser opens at the current directory field; cancelling it
            // keeps the old value.
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();

            dlg.SelectedPath = Path.Value;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Path.Value = dlg.SelectedPath;
            }
        }

        private void displayObjectCategorizableListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click runs the same checks as OK, so it can close the dialog directly.
            Validate();
        }
    }

    public class NewProjectInfo
    {
        /// <summary>
        /// Path is the directory the user entered, not the project file path built in Validate.
        /// </summary>
        public NewProjectInfo(ConceptFactory factory, string name, string path)
        {
            Factory = factory;
            Name = name;
            Path = path;
        }

        public ConceptFactory Factory { get; private set; }
        public string Name { get; private set; }
        public string Path { get; private set; }
    }
}
