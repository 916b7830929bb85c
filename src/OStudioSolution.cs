using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Concept.Model;
using Concept.Model.Wpf;
using Concept.Utils;
using Concept.Utils.UserPreference;
using Concept.Utils.Wpf;
using Microsoft.Win32;

namespace OStudioFramework
{
    /// <summary>
    /// Represent an OStudio solution. <br/>
    /// A solution file (.osn) can be opened by OStudio with the command "open f=MySolutionFile.osn"
    /// </summary>
    [ConceptSmallImage(typeof(OStudioSolution), "Images/Menu/Solution.png")]
    [ConceptLargeImage(typeof(OStudioSolution), "Images/Menu/Solution.png")]
    public class OStudioSolution : OStudioElement, IChildrenView, ISavableElement, IPaneProvider, ISolutionItemsProvider
    {

        /// <summary>
        /// Name displayed when the solution is not saved.
        /// </summary>
        public static IntlText UnsaveText = new IntlText("OStudioFramework.OStudioSolution.UnsavedProjectName", "<Unsaved>");

        /// <summary>
        /// Extension of solution files
        /// </summary>
        public const string Extension = "osn";

        /// <summary>
        /// Entry. Absolute path to the last solution opened.
        /// </summary>
        public const string EntryLastSolution = "LastSolution";

        /// <summary>
        /// Entry. Path to the folder of the last solution used.
        /// </summary>
        public const string EntrySolutionFolder = "LastSolutionFolder";

        /// <summary>
        /// Name of the property <see cref="OStudioSolution.SelectedIndex"/>
        /// </summary>
        public const string SelectedIndexEntry = "SelectedIndex";

        /// <summary>
        /// Name of the property <see cref="OStudioSolution.Elements"/>
        /// </summary>
        public const string EntryDisplayedElements = "DisplayedElements";

        /// <summary>
        /// Unmanaged solution are always save in a specific file.
        /// </summary>
        private const string UnmanagedSolutionFilename = "Home.osn";

        /// <summary>
        /// Gets or sets the file path of an unmanaged solution.
        /// </summary>
        public static string FullUnmanagedSolutionFilename { get; set; } = Path.Combine(ConceptUtilsUtils.ApplicationDataPath, UnmanagedSolutionFilename);

        /// <summary>
        /// Creates a new, empty solution.
        /// Closes the currently open solution if it has any.
        /// </summary>
        /// <param name="updateFilenameProject">If true, the new solution is edited, saved to the unmanaged solution file and <see cref="SolutionChanged"/> is raised.</param>
        /// <returns>True, if the new solution was created successfully.</returns>
        public static bool New(bool updateFilenameProject = true)
        {
            bool success = true;
            if (OStudioController.Solution != null)
            {
                success = OStudioController.Solution.CloseSolution();
            }

            if (success)
            {
                // The new solution must be assigned before UpdateLastSolution, which acts on
                // OStudioController.Solution. Initialize leaves it unmanaged until SaveSolution is
                // used.
                OStudioController.Solution = new OStudioSolution() { Name = Intl.Text("OStudioFramework.OStudioSolution.SolutionName", "Home"), HasBeenModified = false };

                if (updateFilenameProject)
                {
                    OStudioUtils.Edit(OStudioController.Solution, true);
                    UpdateLastSolution(FullUnmanagedSolutionFilename);
                    OStudioController.Solution.SaveToFile(FullUnmanagedSolutionFilename);
                    DoSolutionChanged();
                }
            }

            return success;
        }

        /// <summary>
        /// Opens the solution which filename is passed as parameter.
        /// </summary>
        /// <param name="filename">Solution filename.</param>
        internal static void OpenSolution(string filename)
        {
            // With false, the old solution is closed and an empty one created without writing the
            // Home file. If the user cancels closing, nothing is opened.
            if (New(false))
            {
                OStudioSolution solution = OStudioController.Solution;
                MessageCollection messages = new MessageCollection();

                // The path is recorded before loading, so it stays the last solution even if
                // loading reports errors.
                UpdateLastSolution(filename);

                // update name of solution
                solution.Name = Path.GetFileNameWithoutExtension(filename);

                solution.LoadFromFile(filename, ConceptModelUtils.AllConceptFactories(OStudioController.Solution), messages);
                if (messages.Count > 0)
                {
                    ConceptMessage.ShowError(messages.Text, Intl.Text("OStudioFramework.OStudioSolution.ErrorLoadingFile", "Error loading file"));
                    solution.ErrorOnLoading = true;
                }

                OStudioController.AddRecentSolution(filename);

                // HasBeenModified is set reset to false when file is loaded.
                // Changes in the tree of projects are ignored.
                solution._isLoading = true;
                try
                {
                    // Specific behavior for unmanaged solution.
                    if (solution.IsSolutionManagedByUser)
                    {
                        solution.HasBeenModified = solution.ErrorOnLoading;
                    }
                    else
                    {
                        // If solution cannot be opened, the solution is immediately saved. This will avoid loading-error messages on the following session.
                        if (solution.ErrorOnLoading)
                        {
                            solution.SaveUnmanagedSolution();
                        }
                    }
                }
                finally
                {
                    solution._isLoading = false;
                }

                // Restore project edition, if there are any.
                if (solution.IsSolutionManagedByUser && !OStudioController.Solution.Elements.Any())
                {
                    OStudioUtils.Edit(OStudioController.Solution);
                }

                DoSolutionChanged();
            }
        }

        /// <summary>
        /// Raised when solution changed.
        /// </summary>
        public static event EventHandler SolutionChanged;

        /// <summary>
        /// Loads the last solution.
        /// </summary>
        public static void LoadLast()
        {
            bool autoLoadIfPossible = false;
            string solutionFilename = LastFilePath;
            if (!string.IsNullOrEmpty(solutionFilename))
            {
                if (File.Exists(solutionFilename))
                {
                    // Any existing last path is opened. If there is none, or the file is missing,
                    // New creates and writes the Home file.
                    Open(solutionFilename);
                    autoLoadIfPossible = true;
                }
                else
                {
                    ConceptMessage.ShowWarning(Intl.Format("OStudioFramework.OStudioSolution.AutoOpenFailed", "The last open solution cannot be found \"{0}\"\nA new one has been created", solutionFilename));
                }
            }

            if (!autoLoadIfPossible)
            {
                New();
            }
        }

        /// <summary>
        /// A dialog box is shown to select a project or a solution.
        /// </summary>
        public static bool Open()
        {
            OpenFileDialog openFileDialog = ConceptUtilsWpfUtils.GetNewOpenFileDialog();
            openFileDialog.InitialDirectory = LastUsedFolder;
            openFileDialog.Filter = OpenFilter(true);

            bool result = openFileDialog.ShowDialog().Value;
            if (result)
            {
                Open(openFileDialog.FileName);
            }

            return result;
        }

        internal static void Open(string filename)
        {
            // It is a solution
            if (Path.GetExtension(filename) == $".{Extension}")
            {
                OpenSolution(filename);
            }
            // It is not a solution
            else
            {
                OpenProject(filename);
            }
        }

        /// <summary>
        /// A dialog box is shown to select an output file to save.
        /// </summary>
        internal static bool SaveAs()
        {
            SaveFileDialog saveFileDialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
            saveFileDialog.Filter = $"OStudio Solution (*.{Extension})|*.{Extension}";
            saveFileDialog.DefaultExt = Extension;
            saveFileDialog.InitialDirectory = LastUsedFolder;
            saveFileDialog.FileName = OStudioController.Solution.Name;

            // The result is true only when the dialog returned true and SaveSolution succeeded. A
            // cancelled or dismissed dialog gives false.
            return saveFileDialog.ShowDialog() == true && SaveSolution(saveFileDialog.FileName);
        }

        /// <summary>
        /// Saves the current solution to the specified file, which makes it managed by the user.
        /// </summary>
        internal static bool SaveSolution(string filename)
        {
            // Rename of the solution
            if (!OStudioUtils.IsNameValid(Path.GetFileNameWithoutExtension(filename)))
            {
                ConceptMessage.ShowWarning(Intl.Format("OStudioFramework.OStudioSolution.InvalidName", "The name \"{0}\" is not suitable for solution", filename));
                return false;
            }

            // The managed flag is set before writing so it is serialized as true and auto-saving
            // to the Home file stops. SaveToFile then renames the solution after the chosen file.
            OStudioController.Solution.IsSolutionManagedByUser = true;
            OStudioController.Solution.SaveToFile(filename);
            // A failed write leaves the solution marked modified.
            if (OStudioController.Solution.HasBeenModified)
            {
                return false;
            }
            OStudioController.AddRecentSolution(filename);

            return true;
        }

        /// <summary>
        /// Saves the current solution to its last file, or asks for an output file if it has none.
        /// </summary>
        internal static bool SaveAll()
        {
            // After New, LastFilePath is the unmanaged Home file, so an unmanaged solution is
            // written there without a dialog. The dialog appears only when no path is stored.
            if (LastFilePath == string.Empty)
            {
                return SaveAs();
            }

            OStudioController.Solution.SaveToFile(LastFilePath);

            // A failed write leaves a user-managed solution, or a project it saves, marked modified.
            return !OStudioController.Solution.HasItemBeenModified(null);
        }

        /// <summary>
        /// Saves the specified project.
        /// </summary>
        internal static void SaveProject(OStudioProject project)
        {
            if (project != null)
            {
                OStudioProject.Save(project);
            }
        }

        internal static bool Close()
        {
            return OStudioController.Solution.CloseSolution();
        }


        internal static void UpdateLastSolution(string filename)
        {
            LastFilePath = filename;
            if (!string.IsNullOrEmpty(filename))
            {
                // Update last used folder
                if (LastUsedFolder != Path.GetDirectoryName(filename))
                {
                    LastUsedFolder = Path.GetDirectoryName(filename);
                }

                // The unmanaged Home file never renames the solution, so it keeps its default
                // name.
                if(filename != FullUnmanagedSolutionFilename)
                {
                    OStudioController.Solution.Rename(Path.GetFileNameWithoutExtension(filename));
                }
            }
            // "Details" is raised even for an empty filename. This method reads
            // OStudioController.Solution, so a solution must already be assigned.
            OStudioController.Solution.DoPropertyChanged("Details");
        }
        internal static OStudioProject FindProject(string filename)
        {
            OStudioSolution solution = OStudioController.Solution;
            if (solution != null)
            {
                foreach (OStudioProject project in OStudioController.Solution.SolutionItems.OfType<OStudioProject>())
                {
                    // Only projects directly under the root are searched, and the match is an
                    // exact string comparison with Location.
                    if (project.Location.ToString() == filename)
                    {
                        return project;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Gets or sets the path to the last used solution.
        /// </summary>
        public static string LastFilePath
        {
            // The path is stored through TryGetRelativePath and resolved on read, so the read
            // value may differ in form from the one set.
            get { return OStudioUtils.TryGetAbsolutePath(UserOptions.ReadString(EntryLastSolution, "")); }
            set { UserOptions.WriteString(EntryLastSolution, OStudioUtils.TryGetRelativePath(value)); }
        }

        /// <summary>
        /// Gets or sets the path to the folder where the last solution has been saved.
        /// </summary>
        public static string LastUsedFolder
        {
            get
            {
                // The stored folder is used only if it still exists. A stored but missing folder
                // falls back to Personal, not to the application folder.
                if (UserOptions.HasItem(EntrySolutionFolder))
                {
                    string path = OStudioUtils.TryGetAbsolutePath(UserOptions.ReadString(EntrySolutionFolder, ""));
                    if (Directory.Exists(path))
                    {
                        return path;
                    }
                }
                else
                {
                    if (OStudioController.KeepDataFilesLocally)
                    {
                        return AppDomain.CurrentDomain.BaseDirectory;
                    }
                }

                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            set { UserOptions.WriteString(EntrySolutionFolder, OStudioUtils.TryGetRelativePath(value)); }
        }

        /// <summary>
        /// Gets the filter used for the OpenFileDialog (for opening solutions or projects).
        /// </summary>
        /// <param name="allowSolution">If true, solution files are also proposed.</param>
        /// <returns>Filter as a string, to use in an OpenFileDialog.</returns>
        public static string OpenFilter(bool allowSolution = true)
        {
            // The result has a trailing separator. For example, extensions "a" and "b" give
            // "*.a;*.b;".
            string extensionsOpen = ConceptModelUtils.AllConceptFactories(OStudioController.Solution, typeof(OStudioProject)).Aggregate(string.Empty, (current, factory) => current + $"*.{OStudioUtils.GetAttributeFileExtension(factory.Type)};");

            StringBuilder builder = new StringBuilder();
            builder.Append($"oStudio Project ({extensionsOpen}) | {extensionsOpen}");
            if (allowSolution)
            {
                builder.Append("|");
                // Filter entries alternate description and pattern. For example: "...|oStudio
                // Solution (*.osn)|*.osn".
                builder.Append($"oStudio Solution (*.{Extension})|*.{Extension}");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Opens the project
        /// </summary>
        internal static void OpenProject(string filename, ConceptList list = null)
        {
            // If already load, edit only
            OStudioProject loadedProject = OStudioController.Solution.GetProjectInSolution(filename);
            // A project already in the solution, matched by FileName, is only brought into
            // edition, not loaded twice.
            if (loadedProject != null)
            {
                OStudioUtils.Edit(loadedProject);
                return;
            }

            MessageCollection messages = new MessageCollection();
            loadedProject = OStudioProject.Load(filename, PluginClassManager.AllFactories, messages);

            if (loadedProject != null)
            {
                if (list == null)
                {
                    OStudioController.Solution.AddToSolution(loadedProject, messages);
                }
                else
                {
                    AddToSolution(loadedProject, messages, list);
                }
            }

            if (messages.Count > 0)
            {
                ConceptMessage.ShowError(messages.Text, Intl.Text("OStudioFramework.OStudioSolution.ErrorLoadingProject", "Error loading project"));
            }
            else
            {
                // The project is added to the recent list only when no message was collected.
                OStudioController.AddRecentProject(filename);
            }
        }

        internal static void DoSolutionChanged()
        {
            SolutionChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OStudioSolution()
        {
            Initialize();

            ManageHasBeenModified();
        }

        public DisplayedElements Elements { get; set; }

        /// <summary>
        /// Name of the property <see cref="OStudioSolution.TabTreeWidth"/>
        /// </summary>
        public const string TabTreeWidthPropertyName = "TabTreeWidth";

        private double _tabTreeWidth;
        [ConceptSerialized]
        [ConceptDefaultValue(0d)]
        public double TabTreeWidth
        {
            get => _tabTreeWidth;
            set
            {
                if(_tabTreeWidth != value)
                {
                    _tabTreeWidth = value;
                    DoPropertyChanged(TabTreeWidthPropertyName);
                }
            }
        }

        [ConceptSerialized]
        [ConceptDefaultValue(300d)]
        public double LastTabTreeWidth { get; set; }

        /// <summary>
        /// Gets the selected item.
        /// </summary>
        public ConceptElement SelectedItem
        {
            get
            {
                if (SelectedIndex >= 0 && SelectedIndex < Elements.Count)
                {
                    // Out-of-range indexes, including the initial -1, give null.
                    return Elements[SelectedIndex];
                }

                return null;
            }
        }

        private int _selectedIndex;

        private bool _isLoading;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex != value)
                {
                    // The plugin menu, toolbars and panes depend on the selected element, so they
                    // are refreshed with the index.
                    _selectedIndex = value;
                    DoPropertyChanged(SelectedIndexEntry);
                    DoPropertyChanged(PluginMenuPropertyName);
                    DoPropertyChanged(DynamicToolbarPropertyName);
                    DoPropertyChanged(nameof(DynamicToolbarView));
                    DoPropertyChanged(nameof(PaneItems));
                }
            }
        }

        public void UpdateDynamicMenu()
        {
            DoPropertyChanged("DynamicMenu");
            DoPropertyChanged(nameof(DynamicToolbarView));
            DoPropertyChanged(PluginMenuPropertyName);
            DoPropertyChanged(DynamicToolbarPropertyName);
        }

        /// <summary>
        /// Name of the property <see cref="OStudioSolution.PluginMenu"/>
        /// </summary>
        public const string PluginMenuPropertyName = "PluginMenu";

        public IEnumerable<ApplicationFunction> PluginMenu
        {
            get
            {
                if (SelectedIndex != -1 && SelectedIndex < Elements.Count)
                {
                    IMenuProvider menuProvider = Elements[SelectedIndex] as IMenuProvider;
                    if (menuProvider?.Menu != null)
                    {
                        foreach (ApplicationFunction function in menuProvider.Menu)
                        {
                            yield return function;
                        }
                    }
                }
            }
        }

        [ConceptSerialized]
        [ConceptDefaultValue(true)]
        public bool IsSolutionManagedByUser { get; set; }

        [ConceptAutoCreate]
        public OStudioSolutionItems SolutionItems { get; protected set; }

        /// <summary>
        /// Gets dynamic context menus.
        /// </summary>
        /// <value>Dynamic context menus.
        /// </value>
        private List<ApplicationFunction> _functions;
        protected override IEnumerable<ApplicationFunction> DynamicContextMenu
        {
            get
            {
                // The menu is built once and cached, so later changes to SolutionItems.ContextMenu
                // are not reflected.
                if (_functions == null)
                {
                    _functions = new List<ApplicationFunction>();
                    _functions.AddRange(SolutionItems.ContextMenu);
                    _functions.Add(OStudioUtils.CreateOpenFolderInExplorer(this));
                    _functions.Add(OStudioUtils.CreateRenameFunction(OStudioUtils.IntlTextRename, CreateRenameCommand()));
                }

                return _functions;
            }
        }

        private WpfCommand CreateRenameCommand()
        {
            WpfCommand wpfCommand = new WpfCommand();
            wpfCommand.Executed += delegate
            {
                string newName = InputBox.Show(Intl.Text("OStudioFramework.OStudioSolution.RenameBoxTitle", "Rename element"), Intl.Text("OStudioFramework.OStudioSolution.RenameBoxDesc", "Introduce the new name of the element"), Name);
                // A null result means the input box was cancelled.
                if (newName == null)
                {
                    return;
                }

                // Rename of the solution
                if (!OStudioUtils.IsNameValid(newName))
                {
                    ConceptMessage.ShowWarning(Intl.Format("OStudioFramework.OStudioSolution.InvalidName", "The name \"{0}\" is not suitable for solution", newName));
                    return;
                }

                // If solution already saved, verify that no file exist then rename or save as.
                if (!string.IsNullOrEmpty(LastFilePath))
                {
                    string solutionFolder = Path.GetDirectoryName(LastFilePath);
                    DirectoryInfo directory = new DirectoryInfo(solutionFolder);
                    string newFilePath = Path.Combine(solutionFolder, newName + Path.GetExtension(LastFilePath));

                    // Any file in the folder with the same base name counts as a clash, whatever
                    // its extension. Only the file with the solution's own extension is deleted.
                    // For example, renaming to "B" next to "B.txt" asks to overwrite, then deletes
                    // "B.osn" if present. The unchanged name is no clash: that file is the solution's own.
                    if (newFilePath != LastFilePath
                        && directory.EnumerateFiles().Any(file => Path.GetFileNameWithoutExtension(file.Name) == newName))
                    {
                        if (ConceptMessage.ShowWarning(OStudioUtils.IntlTextOverwrite(newName), MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                        {
                            return;
                        }
                        File.Delete(newFilePath);
                    }

                    OStudioController.RemoveRecentSolution(LastFilePath);

                    // Rename solution file
                    FileInfo solutionInfo = new FileInfo(LastFilePath);
                    // MoveTo updates solutionInfo, so FullName below is the new path. The old
                    // entry was removed from the recent list first, and the new path is not added
                    // here.
                    solutionInfo.MoveTo(newFilePath);

                    // Update information of last solution
                    UpdateLastSolution(solutionInfo.FullName);
                }


                // Rename of the solution
                Name = newName;

                HasBeenModified = true;
                DoSolutionChanged();
            };

            wpfCommand.CanExecuteChecking += delegate (object sender, CancelEventArgs<object> e)
            {
                // Rename is allowed only for managed solutions
                e.Cancel = !IsSolutionManagedByUser;
            };

            return wpfCommand;
        }

        /// <summary>
        /// Returns true if the current element or one of its children has been modified since it has been opened.
        /// A list of message is also returned
        /// </summary>
        public bool HasItemBeenModified(IMessageCollector filenames)
        {
            if (HasBeenModified && Location != null && filenames != null)
            {
                filenames.Add($"  - {Location}");
            }

            // SeekForItemBeenModified is the left operand so it always runs, and the modified
            // children are listed even when the solution itself is already modified.
            return SeekForItemBeenModified(SolutionItems, filenames) || HasBeenModified;
        }

        /// <summary>
        /// Returns true if the name is unique amongst all solution items.
        /// </summary>
        public bool IsNameUnique(string name)
        {
            return SolutionItems.IsNameUnique(name);
        }

        public void AddToSolution(OStudioProject project, IMessageCollector messages)
        {
            AddToSolution(project, messages, SolutionItems);
        }

        public static void AddToSolution(OStudioProject project, IMessageCollector messages, ConceptList list)
        {
            if (project != null)
            {
                // Names are checked across the whole current solution, including folders, not only
                // in the target list. The comparison is case-sensitive.
                if (!OStudioController.Solution.IsProjectNameAlreadyInSolution(project.Name))
                {
                    // Adding the project to the list and editing it can change the project's
                    // modified flag. The flag is restored so only the solution is marked modified.
                    // For an unmanaged solution, that mark triggers the auto-save.
                    bool hasBeenModified = project.HasBeenModified;
                    list.Add(project);
                    // Every added project is also put in edition.
                    OStudioUtils.Edit(project);
                    project.HasBeenModified = hasBeenModified;
                    OStudioController.Solution.HasBeenModified = true;
                }
                else
                {
                    messages?.Add(Intl.Format("OStudioFramework.OStudioSolution.ErrorAddingProject", "Error adding project {0} in the solution. A project with the same name already exist.", project.Name));
                }
            }

            else
            {
                messages?.Add(Intl.Text("OStudioFramework.OStudioSolution.CanOnlyAddAProject", "Error adding element in the solution. Only projects can be opened in a solution."));
            }
        }

        public bool CloseSolution()
        {
            bool success = true;
            if (OStudioController.Solution != null)
            {
                MessageCollection messages = new MessageCollection();
                if (OStudioController.Solution.HasItemBeenModified(messages))
                {
                    MessageBoxResult result = ConceptMessage.ShowWarning(Intl.Format("OStudioFramework.OStudioSolution.SaveModifications", "Do you want to save the modifications of the following files ? {0}", messages.Text), MessageBoxButton.YesNoCancel);
                    if (result == MessageBoxResult.Yes)
                    {
                        // If saving fails or the Save As dialog is cancelled, the close is
                        // aborted. Answering No closes without saving, and Cancel always aborts.
                        success &= SaveAll();
                    }
                    success &= result != MessageBoxResult.Cancel;
                }

                if (success)
                {
                    // The solution is disposed before the controller reference is cleared. Nothing
                    // is disposed when the close is aborted.
                    Dispose(true);
                    OStudioController.Solution = null;
                }
            }

            return success;
        }

        public void Rename(string name)
        {
            // The name change is bracketed by freezing and unfreezing the items' modified flags.
            // Keep the unfreeze after the assignment.
            FreezeChildrenHasBeenModified(SolutionItems, true);
            OStudioController.Solution.Name = name;
            FreezeChildrenHasBeenModified(SolutionItems, false);
        }

        public bool IsProjectNameAlreadyInSolution(string name)
        {
            foreach (OStudioSolutionItem item in SolutionItems.Items)
            {
                if (IsProjectNameAlreadyInSolution(item, name))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsProjectNameAlreadyInSolution(OStudioSolutionItem solutionItem, string name)
        {
            if (solutionItem is OStudioSolutionFolder)
            {
                foreach (OStudioSolutionItem item in ((OStudioSolutionFolder)solutionItem).SolutionItems.Items)
                {
                    if (IsProjectNameAlreadyInSolution(item, name))
                    {
                        return true;
                    }
                }
            }
            else if (solutionItem is OStudioProject && solutionItem.Name == name)
            {
                return true;
            }
            return false;
        }

        public OStudioProject GetProjectInSolution(string filename)
        {
            foreach (OStudioSolutionItem item in SolutionItems.Items)
            {
                OStudioProject project = GetProjectInSolution(item, filename);
                if (project != null)
                {
                    return project;
                }
            }
            return null;
        }

        private OStudioProject GetProjectInSolution(OStudioSolutionItem solutionItem, string filename)
        {
            if (solutionItem is OStudioSolutionFolder)
            {
                foreach (OStudioSolutionItem item in ((OStudioSolutionFolder)solutionItem).SolutionItems.Items)
                {
                    OStudioProject project = GetProjectInSolution(item, filename);
                    if (project != null)
                    {
                        return project;
                    }
                }
            }
            else
            {
                OStudioProject project = solutionItem as OStudioProject;
                if (project != null && project.FileName == filename)
                {
                    return project;
                }
            }
            return null;
        }

        #region Implements OStudioElement
        public override IntlText Location
        {
            get
            {
                // An unmanaged solution shows the unsaved text even though it is written to the
                // Home file.
                return (LastFilePath != string.Empty && IsSolutionManagedByUser) ? (IntlText)LastFilePath : UnsaveText;
            }
        }

        private UserControl _editControl;

        /// <summary>
        /// Gets the edit control of the user control.
        /// </summary>
        public override UserControl EditControl
        {
            get { return _editControl ?? (_editControl = new OStudioSolutionView()); }
        }

        public override void SaveToFile(string filename)
        {
            try
            {
                // LastFilePath is set before writing, and UpdateLastSolution then renames the
                // solution after the file. Any exception is shown as a warning and not rethrown.
                // Writing clears the modified flag, so a user-managed solution gets it back when
                // the write fails; an unmanaged one would only start its auto-save again.
                LastFilePath = filename;
                base.SaveToFile(filename);
                UpdateLastSolution(filename);
                OStudioController.Solution.HasBeenModified = false;
            }
            catch (Exception ex)
            {
                ConceptMessage.ShowWarning(ex.Message);
                if (IsSolutionManagedByUser)
                {
                    HasBeenModified = true;
                }
            }
        }
        #endregion

        public IEnumerable<ApplicationFunctionItem> DynamicToolbarView
        {
            get
            {
                // Null is returned when there is no selection or the element provides no toolbar.
                if (SelectedIndex != -1 && SelectedIndex < Elements.Count && Elements[SelectedIndex] is IToolbarViewProvider)
                {
                    return ((IToolbarViewProvider)Elements[SelectedIndex]).Toolbar;
                }
                return null;
            }
        }

        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            _isLoading = true;
            try
            {
                base.ReadFrom(node, factories, messageCollector);
                Elements.ReadFrom(node.GetNode(EntryDisplayedElements), factories, messageCollector);
                // The stored index is clamped to the last displayed element. For example, a stored
                // 5 with 3 elements gives 2, and any value with no elements gives -1, meaning "no
                // selection".
                SelectedIndex = Math.Min(node.ReadInt(SelectedIndexEntry, 0, messageCollector), (Elements.Count - 1));
            }
            finally
            {
                _isLoading = false;
            }
        }

        public override void WriteTo(IDataStoreNode node)
        {
            base.WriteTo(node);
            Elements.WriteTo(node.GetNode(EntryDisplayedElements, true));
            node.WriteInt(SelectedIndexEntry, SelectedIndex);
        }

        protected override void DoPropertyChanged(string name)
        {
            base.DoPropertyChanged(name);

            // Automatic saving of an unmanaged solution.
            if (name == HasBeenModifiedPropertyName && !IsSolutionManagedByUser && HasBeenModified && !_isLoading)
            {
                SaveUnmanagedSolution();
            }
        }

        /// <summary>
        /// Saves the current solution to the predefined location.
        /// </summary>
        internal void SaveUnmanagedSolution()
        {
            // The static flag is reset in finally so it cannot stay set if the save throws.
            OStudioProject.SavingOnlySolution = true;
            try
            {
                SaveToFile(FullUnmanagedSolutionFilename);
            }
            finally
            {
                OStudioProject.SavingOnlySolution = false;
            }

            // Set modification flag to false, as the saved unmanaged file isn't really a "modified" state.
            HasBeenModified = false;
        }

        /// <summary>
        /// Gets or sets a flag to remember if error occured when solution has been loaded.
        /// </summary>
        internal bool ErrorOnLoading { get; set; }

        private void ManageHasBeenModified()
        {
            Changed += delegate (object sender, EventArgs<ConceptElement> e)
                       {
                           if (e.Value is OStudioSolutionItem || e.Value is OStudioSolutionItems)
                           {
                               // Only changes from solution items or the item list mark the
                               // solution modified.
                               HasBeenModified = true;
                           }
                       };
        }

        void Initialize()
        {
            IsSolutionManagedByUser = false;
            Elements = new DisplayedElements();
            // Initial value
            _selectedIndex = -1;
        }

        IEnumerable<ConceptElement> IChildrenView.Children
        {
            get
            {
                return SolutionItems;
            }
        }

        string ISavableElement.Filename
        {
            get
            {
                return LastFilePath;
            }
            set
            {
                // Setting the filename goes through UpdateLastSolution, which may rename the
                // solution.
                UpdateLastSolution(value);
            }
        }

        bool ISavableElement.HasBeenModified
        {
            get
            {
                return HasBeenModified;
            }
            set
            {
                HasBeenModified = value;
            }
        }

        void ISavableElement.Save()
        {
            SaveAll();
        }

        void ISavableElement.SaveAs()
        {
            SaveAs();
        }

        void ISavableElement.Load()
        {
            Open();
        }

        private IPaneItem _solutionExplorer;
        public IPaneItem SolutionExplorer
        {
            get
            {
                if (_solutionExplorer == null)
                {
                    SolutionExplorer view = new SolutionExplorer() { DataContext = this };
                    _solutionExplorer = new PaneItem(new IntlText("OStudioFramework.SolutionExplorer.Title", "Solution Explorer"), view);
                }
                return _solutionExplorer;
            }
        }

        public IEnumerable<IPaneItem> PaneItems
        {
            get
            {
                yield return SolutionExplorer;
                if (SelectedIndex != -1 && SelectedIndex < Elements.Count)
                {
                    IPaneProvider paneProvider = Elements[SelectedIndex] as IPaneProvider;
                    // The solution is skipped as its own provider, since it would re-enter this
                    // same enumeration. The explorer always comes first.
                    if (paneProvider != null && paneProvider != this)
                    {
                        foreach (IPaneItem paneItem in paneProvider.PaneItems)
                        {
                            yield return paneItem;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves a dropped solution item to the root of the solution.
        /// </summary>
        public override void Drop(DropInfo dropInfo)
        {
            TreeViewModelConceptElement treeItem = dropInfo.Data as TreeViewModelConceptElement;
            if (treeItem == null)
            {
                return;
            }

            OStudioSolutionItem solutionItem = treeItem.ConceptElement as OStudioSolutionItem;
            // Items already at the root are ignored. Others are moved to the root and selected.
            if (solutionItem != null && !SolutionItems.Contains(solutionItem))
            {
                MoveOStudioElementInTree(solutionItem.Container, SolutionItems, solutionItem);
                treeItem.IsSelected = true;
            }
        }
    }
}
