/*
 * View model for the main window, reached through a lazily created singleton, that supplies the
 * window title, the menu bar, the toolbar, the tab context menu and the commands behind them. It
 * follows the solution held by OStudioController. On each SolutionChanged it hooks the new
 * solution's plugin menu changes, resets the title and the panel animation target, and raises
 * notifications so bindings rebuild the menu and toolbar. Most commands are built on their first
 * read, and several register a key gesture on the main window at that moment, so a shortcut works
 * only once something has read its command. A DispatcherTimer moves the solution panel's
 * TabTreeWidth step by step toward a target to show or hide it. Tabs are reordered live while a
 * dragged element moves over the tab strip.
 */
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OStudioFramework
{
    /// <summary>
    /// Implements property notification for WPF bindings and the drag source and drop target
    /// interfaces used to reorder solution tabs.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged, IDropTarget, IDragSource
    {
        #region singleton

        /// <summary>
        /// Filled on the first read of Instance; the constructor is public as well, so other
        /// instances can be created beside this one.
        /// </summary>
        private static MainViewModel? _instance;

        public static MainViewModel Instance
        {
            get
            {
                return _instance ?? (_instance = new MainViewModel());
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// The solution that ManageSolutionChanged last hooked for plugin menu changes.
        /// </summary>
        private OStudioSolution? _lastSolution;

        /// <summary>
        /// Order matters: InitializeManageSolution runs ManageSolutionChanged at once, which sets
        /// the title and timer for any solution already present. InitializeView then hooks the main
        /// window's Closing, so ConceptUtilsWpfUtils.MainWindow must already be set.
        /// </summary>
        public MainViewModel()
        {
            InitializeManageSolution();
            InitializeView();

            Intl.Dictionnary.SelectedLanguageChanged.Event += SelectedLanguageChanged_Event;
            // The File menu is rebuilt from these lists each time DynamicMenu is read, so any
            // change to them re-raises DynamicMenu.
            OStudioController.RecentSolutions.CollectionChanged += (sender, e) =>
            {
                DoPropertyChanged(nameof(DynamicMenu));
            };
            OStudioController.RecentProjects.CollectionChanged += (sender, e) =>
            {
                DoPropertyChanged(nameof(DynamicMenu));
            };
        }

        /// <summary>
        /// Title, SolutionName and FullTitle are plain auto properties; only SetApplicationTitle
        /// raises their change notifications, so setting them from elsewhere does not update
        /// bindings.
        /// </summary>
        public string Title { get; set; }
        public string SolutionName { get; set; }
        public string FullTitle { get; set; }

        /// <summary>
        /// The title text comes from Intl.Text, so a language change must rebuild it.
        /// </summary>
        private void SelectedLanguageChanged_Event(object? sender, EventArgs e)
        {
            SetApplicationTitle();
        }

        /// <summary>
        /// Handles the solution present now, then each later change announced by the static
        /// SolutionChanged event.
        /// </summary>
        private void InitializeManageSolution()
        {
            ManageSolutionChanged();
            OStudioSolution.SolutionChanged += (object? e, EventArgs args) =>
            {
                ManageSolutionChanged();
            };
        }
        /// <summary>
        /// Called after open, save all and save as, so the title's file path and modified marker
        /// are recalculated and the animation target matches the current panel width.
        /// </summary>
        private void ManageSolutionUpdate()
        {
            InitializeTimer();
            SetApplicationTitle();
        }
        /// <summary>
        /// Builds FullTitle as the translated application title plus a suffix. A user-managed
        /// solution saved as a.sln with unsaved changes gives "&lt;title&gt; - a.sln*". A
        /// user-managed solution with no path gives the unsaved text, and any other solution gives
        /// no suffix. With no solution, SolutionName keeps its previous value, which is null before
        /// any assignment, and null concatenates as nothing.
        /// </summary>
        private void SetApplicationTitle()
        {
            String applicationTitle = Intl.Text("OStudioFramework.MainViewModel.ApplicationTitle", "oStudio");
            if (OStudioController.Solution != null)
            {
                if (OStudioController.Solution.IsSolutionManagedByUser
                    && OStudioSolution.LastFilePath != String.Empty)
                {
                    SolutionName = " - " + OStudioSolution.LastFilePath;
                    if (OStudioController.Solution.HasBeenModified)
                    {
                        SolutionName += "*";
                    }
                }
                else if (OStudioController.Solution.IsSolutionManagedByUser)
                {
                    SolutionName = " - " + OStudioSolution.UnsaveText;
                }
                else
                {
                    SolutionName = String.Empty;
                }
            }
            Title = applicationTitle;
            FullTitle = Title + SolutionName;
            // All three are raised because bindings may read any of them.
            DoPropertyChanged("Title");
            DoPropertyChanged("FullTitle");
            DoPropertyChanged("SolutionName");
        }

        #endregion

        #region constructor

        /// <summary>
        /// Lets the solution veto the window closing.
        /// </summary>
        private void InitializeView()
        {
            ConceptUtilsWpfUtils.MainWindow.Closing += MainWindow_Closing;
        }
        /// <summary>
        /// Closing is cancelled when OStudioSolution.Close returns false.
        /// </summary>
        private void MainWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !OStudioSolution.Close();
        }

        #endregion

        #region Solution

        /// <summary>
        /// Forwards to the controller; bindings are told of a new value only by the raise in
        /// ManageSolutionChanged.
        /// </summary>
        public OStudioSolution? Solution
        {
            get { return OStudioController.Solution; }
        }
        /// <summary>
        /// Raises no change notification; the commands below read Solution.SelectedItem instead.
        /// </summary>
        public ConceptElement? SelectedItem { get; set; }
        /// <summary>
        /// Hooks the current solution so a change to its PluginMenu re-raises DynamicMenu. Each
        /// call adds another handler to whatever solution is current.
        /// </summary>
        private void ManageSolutionChanged()
        {
            _lastSolution = OStudioController.Solution;
            if (_lastSolution != null)
            {
                _lastSolution.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "PluginMenu")
                    {
                        DoPropertyChanged(nameof(DynamicMenu));
                    }
                };
            }

            ManageSolutionUpdate();
            // Bindings to Solution must re-read the new instance.
            DoPropertyChanged("Solution");
            // Raising these makes bindings read CommandNewProject again, directly or through the
            // menu and toolbar that hold it, and the menu the new solution's plugin menu. That
            // getter returns a new command each time.
            DoPropertyChanged("CommandNewProject");
            DoPropertyChanged(nameof(DynamicMenu));
            DoPropertyChanged(nameof(MainToolbar));
        }

        #endregion

        #region menu

        /// <summary>
        /// Built anew on each read, so the File menu always shows the current recent list.
        /// </summary>
        public IEnumerable<ApplicationFunctionCommand> RecentSolutions
        {
            get
            {
                return OStudioUtils.CreateRecentSolutionsApplicationFunctions(false);
            }
        }
        public IEnumerable<ApplicationFunctionCommand> RecentProjects
        {
            get
            {
                return OStudioUtils.RecentProjectsApplicationFunctions(false);
            }
        }

        /// <summary>
        /// Each enumeration yields new menu items, but they wrap the shared command instances.
        /// Reading this also runs the command getters, so it can register the Ctrl+S and
        /// Ctrl+Shift+S gestures.
        /// </summary>
        public IEnumerable<ApplicationFunction> TabItemContextMenu
        {
            get
            {
                yield return new ApplicationFunctionCommand(new IntlText("OStudioFramework.MainViewModel.Close", "Close"), OStudioUtils.CreateImage(typeof(OStudioUtils), "Images/Menu/Close.png"), CommandClose, null);
                yield return new ApplicationFunctionCommand(new IntlText("OStudioFramework.MainViewModel.CloseAllButThis", "Close all but this"), null, CommandCloseAllButThis, null);
                yield return new ApplicationFunctionCommand(new IntlText("OStudioFramework.MainViewModel.Save", "_Save"), OStudioUtils.CreateImage(typeof(OStudioUtils), "Images/Menu/Save.png"), CommandSave, null);
                yield return new ApplicationFunctionCommand(new IntlText("OStudioFramework.MainViewModel.SaveAll", "Save _all"), OStudioUtils.CreateImage(typeof(OStudioUtils), "Images/Menu/SaveAll.png"), CommandSaveAll, null);
                yield return new ApplicationFunctionCommand(new IntlText("OStudioFramework.MainViewModel.Delete", "Delete"), OStudioUtils.CreateImage(typeof(OStudioUtils), "Images/Menu/Delete.png"), CommandDelete, null);
            }
        }

        /// <summary>
        /// Menu bar order: File, then each plugin menu of the current solution, then Tools and
        /// Help. Enumerating it needs a non-null Solution, because of the ! operator.
        /// </summary>
        public IEnumerable<ApplicationFunction> DynamicMenu
        {
            get
            {
                yield return FileFolderMenu;
                foreach (var pluginMenu in Solution!.PluginMenu)
                {
                    yield return pluginMenu;
                }
                yield return ToolsFolderMenu;
                yield return HelpFolderMenu;
            }
        }
        #region File

        /// <summary>
        /// Rebuilt on every read, unlike Tools and Help, so the recent lists and the
        /// CommandNewProject instance are current. Each read therefore also replaces the Ctrl+N
        /// binding.
        /// </summary>
        private ApplicationFunctionFolder FileFolderMenu
        {
            get
            {
                ApplicationFunctionFolder folderMenu = new ApplicationFunctionFolder(new IntlText("OStudioFramework.MainViewModel.File", "_File"));
                ApplicationFunctionFolder newFolderMenu = folderMenu.AddNewFolder(new IntlText("OStudioFramework.MainViewModel.New", "_New"));
                OStudioUtils.AddNewCommand(newFolderMenu, new IntlText("OStudioFramework.MainViewModel.Project", "_Project"), "Images/Menu/NewProject.png", CommandNewProject);
                OStudioUtils.AddNewCommand(newFolderMenu, new IntlText("OStudioFramework.MainViewModel.Solution", "_Solution"), "Images/Menu/NewSolution.png", CommandNewSolution);
                OStudioUtils.AddNewCommand(folderMenu, new IntlText("OStudioFramework.MainViewModel.Open", "Open Project/Solution"), "Images/Menu/Open.png", CommandOpen);
                folderMenu.AddNewSeparator();
                OStudioUtils.AddNewCommand(folderMenu, new IntlText("OStudioFramework.MainViewModel.Save", "_Save"), "Images/Menu/Save.png", CommandSave);
                OStudioUtils.AddNewCommand(folderMenu, new IntlText("OStudioFramework.MainViewModel.SaveAll", "Save _all"), "Images/Menu/SaveAll.png", CommandSaveAll);
                OStudioUtils.AddNewCommand(folderMenu, new IntlText("OStudioFramework.MainViewModel.SaveFileAs", "Save _file as.."), "Images/Menu/SaveAs.png", CommandSavePartAs);
                OStudioUtils.AddNewCommand(folderMenu, new IntlText("OStudioFramework.MainViewModel.SaveSolutionAs", "Save sol_ution as.."), "Images/Menu/SaveAs.png", CommandSaveSolutionAs);
                folderMenu.AddNewSeparator();
                // The recent lists become submenus, filled from the two properties above.
                folderMenu.AddNewFolder(new IntlText("OStudioFramework.MainViewModel.RecentSolutions", "_Recent solutions")).AddRange(RecentSolutions);
                folderMenu.AddNewFolder(new IntlText("OStudioFramework.MainViewModel.RecentProjects", "Recent pro_jects")).AddRange(RecentProjects);
                folderMenu.AddNewSeparator();
                OStudioUtils.AddNewCommand(folderMenu, new IntlText("OStudioFramework.MainViewModel.Exit", "_Exit"), "Images/Menu/Exit.png", CommandExit);
                return folderMenu;
            }
        }

        /// <summary>
        /// Built once and kept, since its items do not depend on the solution.
        /// </summary>
        private ApplicationFunctionFolder? _toolsFolderMenu;
        /// <summary>
        /// First read builds the folder and, through the command getters, registers F7, F4 and F8.
        /// </summary>
        private ApplicationFunctionFolder ToolsFolderMenu
        {
            get
            {
                if (_toolsFolderMenu == null)
                {
                    _toolsFolderMenu = new ApplicationFunctionFolder(new IntlText("OStudioFramework.MainViewModel.Tools", "_Tools"));
                    OStudioUtils.AddNewCommand(_toolsFolderMenu, new IntlText("OStudioFramework.MainViewModel.ShowHideSolutionView", "Show/Hide solution view"), "Images/Menu/SolutionView.png", CommandShowHideSolutionView);
                    _toolsFolderMenu.AddNewSeparator();
                    OStudioUtils.AddNewCommand(_toolsFolderMenu, new IntlText("OStudioFramework.MainViewModel.Options", "Options"), "Images/Menu/Options.png", CommandOptions);
                    OStudioUtils.AddNewCommand(_toolsFolderMenu, new IntlText("OStudioFramework.MainViewModel.Plugins", "_Plugins"), "Images/Menu/Plugins.png", CommandConfig);
                }
                return _toolsFolderMenu;
            }
        }

        /// <summary>
        /// Built once and kept; the first read registers F1 through CommandHelp.
        /// </summary>
        private ApplicationFunctionFolder? _helpFolderMenu;
        private ApplicationFunctionFolder HelpFolderMenu
        {
            get
            {
                if (_helpFolderMenu == null)
                {
                    _helpFolderMenu = new ApplicationFunctionFolder(new IntlText("OStudioFramework.MainViewModel.Help", "_Help"));
                    OStudioUtils.AddNewCommand(_helpFolderMenu, new IntlText("OStudioFramework.MainViewModel.Feedback", "_Feedback"), "Images/Menu/Feedback.png", CommandFeedback);
                    OStudioUtils.AddNewCommand(_helpFolderMenu, new IntlText("OStudioFramework.MainViewModel.Register", "_Register"), "Images/Menu/Register.png", CommandRegister);
                    OStudioUtils.AddNewCommand(_helpFolderMenu, new IntlText("OStudioFramework.MainViewModel.About", "_About"), "Images/Menu/About.png", CommandHelp);
                }
                return _helpFolderMenu;
            }
        }

        /// <summary>
        /// Re-enumerated whenever MainToolbar is raised. Each enumeration reads CommandNewProject
        /// and so rebuilds the Ctrl+N command and binding.
        /// </summary>
        public IEnumerable<ApplicationFunctionItem> MainToolbar
        {
            get
            {
                yield return new ApplicationFunctionCommand(new IntlText("OStudioFramework.MainViewModel.ToolBar.NewProject", "New project (Ctrl+N)"), OStudioUtils.CreateImage(typeof(OStudioSolution), "Images/ToolBar/MenuNewProject.png"), CommandNewProject, null);
                yield return new ApplicationFunctionCommand(new IntlText("OStudioFramework.MainViewModel.ToolBar.OpenSolution", "Open Project/Solution (Ctrl+O)"), OStudioUtils.CreateImage(typeof(OStudioSolution), "Images/ToolBar/MenuOpen.png"), CommandOpen, null);
                yield return new ApplicationFunctionCommand(new IntlText("OStudioFramework.MainViewModel.ToolBar.Save", "Save (Ctrl+S)"), OStudioUtils.CreateImage(typeof(OStudioSolution), "Images/ToolBar/MenuSave.png"), CommandSave, null);
                yield return new ApplicationFunctionCommand(new IntlText("OStudioFramework.MainViewModel.ToolBar.SaveAll", "Save all (Ctrl+Shift+S)"), OStudioUtils.CreateImage(typeof(OStudioSolution), "Images/ToolBar/MenuSaveAll.png"), CommandSaveAll, null);
                yield return new ApplicationFunctionSeparator();
                yield return new ApplicationFunctionCommand(new IntlText("OStudioFramework.MainViewModel.ToolBar.Options", "Options (F4)"), OStudioUtils.CreateImage(typeof(OStudioSolution), "Images/ToolBar/MenuOptions.png"), CommandOptions, null);
                yield return new ApplicationFunctionSeparator();
            }
        }

        /// <summary>
        /// Ctrl+Shift+N. The new solution is opened for editing only when OStudioSolution.New
        /// reports success.
        /// </summary>
        private WpfCommand? _commandNewSolution;
        public WpfCommand CommandNewSolution
        {
            get
            {
                if (_commandNewSolution == null)
                {
                    _commandNewSolution = new WpfCommand();
                    _commandNewSolution.Executed += (sender, e) =>
                    {
                        if (OStudioSolution.New(true))
                        {
                            OStudioUtils.Edit(OStudioController.Solution, true, -1);
                        }
                    };
                    ConceptUtilsWpfUtils.MainWindow.InputBindings.Add(new InputBinding(_commandNewSolution, new KeyGesture(System.Windows.Input.Key.N, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift)));
                }
                return _commandNewSolution;
            }
        }
        /// <summary>
        /// The Ctrl+N binding added by the last read of CommandNewProject, kept so the next read
        /// can remove it.
        /// </summary>
        private InputBinding? _newProjectBinding;
        /// <summary>
        /// Unlike the other commands, this getter builds a new command on every read, and its
        /// Ctrl+N input binding replaces the one of the previous read.
        /// </summary>
        public WpfCommand CommandNewProject
        {
            get
            {
                WpfCommand command = OStudioUtils.CreateNewProjectCommand(null);
                ConceptUtilsWpfUtils.MainWindow.InputBindings.Remove(_newProjectBinding);
                // Ctrl+N without Shift, so it does not clash with the Ctrl+Shift+N of
                // CommandNewSolution.
                _newProjectBinding = new InputBinding(command, new KeyGesture(System.Windows.Input.Key.N, System.Windows.Input.ModifierKeys.Control));
                ConceptUtilsWpfUtils.MainWindow.InputBindings.Add(_newProjectBinding);
                return command;
            }
        }

        /// <summary>
        /// Ctrl+O. The title and timer are refreshed after the open dialog whatever it did, since
        /// Open's outcome is not checked.
        /// </summary>
        private WpfCommand? _commandOpen;
        public WpfCommand CommandOpen
        {
            get
            {
                if (_commandOpen == null)
                {
                    _commandOpen = new WpfCommand();
                    _commandOpen.Executed += (sender, e) =>
                    {
                        OStudioSolution.Open();
                        ManageSolutionUpdate();
                    };
                    ConceptUtilsWpfUtils.MainWindow.InputBindings.Add(new InputBinding(_commandOpen, new KeyGesture(System.Windows.Input.Key.O, System.Windows.Input.ModifierKeys.Control)));
                }
                return _commandOpen;
            }
        }

        /// <summary>
        /// Ctrl+Shift+S. The refresh recalculates the modified marker "*" in the title after
        /// saving.
        /// </summary>
        private WpfCommand? _commandSaveAll;
        public WpfCommand CommandSaveAll
        {
            get
            {
                if (_commandSaveAll == null)
                {
                    _commandSaveAll = new WpfCommand();
                    _commandSaveAll.Executed += (sender, e) =>
                    {
                        OStudioSolution.SaveAll();
                        ManageSolutionUpdate();
                    };
                    ConceptUtilsWpfUtils.MainWindow.InputBindings.Add(new InputBinding(_commandSaveAll, new KeyGesture(System.Windows.Input.Key.S, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift)));
                }
                return _commandSaveAll;
            }
        }

        /// <summary>
        /// Ctrl+S. CanExecuteChecking disables the command when there is no solution, no selected
        /// item, or the selection is not an ISavableElement. Executed checks the type again before
        /// saving.
        /// </summary>
        private WpfCommand? _commandSave;
        public WpfCommand CommandSave
        {
            get
            {
                if (_commandSave == null)
                {
                    _commandSave = new WpfCommand();
                    _commandSave.CanExecuteChecking += (sender, e) =>
                    {
                        e.Cancel = Solution == null
                        || Solution.SelectedItem == null
                        || Solution.SelectedItem is ISavableElement == false;
                    };
                    _commandSave.Executed += (sender, e) =>
                    {
                        if (Solution.SelectedItem is ISavableElement)
                        {
                            ((ISavableElement)Solution.SelectedItem).Save();
                        }
                    };
                    ConceptUtilsWpfUtils.MainWindow.InputBindings.Add(new InputBinding(_commandSave, new KeyGesture(System.Windows.Input.Key.S, System.Windows.Input.ModifierKeys.Control)));
                }
                return _commandSave;
            }
        }

        /// <summary>
        /// Ctrl+Alt+S. Enabled only while the selected item is an ISavableElement, and it then
        /// calls that element's SaveAs.
        /// </summary>
        private WpfCommand? _commandSavePartAs;
        public WpfCommand CommandSavePartAs
        {
            get
            {
                if (_commandSavePartAs == null)
                {
                    _commandSavePartAs = new WpfCommand();
                    _commandSavePartAs.CanExecuteChecking += (sender, e) =>
                    {
                        e.Cancel = Solution.SelectedItem == null
                        || Solution.SelectedItem is ISavableElement == false;
                    };
                    _commandSavePartAs.Executed += (sender, e) =>
                    {
                        if (Solution.SelectedItem is ISavableElement)
                        {
                            ((ISavableElement)Solution.SelectedItem).SaveAs();
                        }
                    };
                    ConceptUtilsWpfUtils.MainWindow.InputBindings.Add(new InputBinding(_commandSavePartAs, new KeyGesture(System.Windows.Input.Key.S, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Control)));
                }
                return _commandSavePartAs;
            }
        }

        /// <summary>
        /// Shuts the application down with exit code 0; no key gesture is registered.
        /// </summary>
        private WpfCommand? _commandExit;
        public WpfCommand CommandExit
        {
            get
            {
                if (_commandExit == null)
                {
                    _commandExit = new WpfCommand();
                    _commandExit.Executed += (sender, e) =>
                    {
                        Application.Current.Shutdown(0);
                    };
                }
                return _commandExit;
            }
        }

        /// <summary>
        /// F1. Shows the about window modally, owned by the main window, and closes it once
        /// ShowDialog returns.
        /// </summary>
        private WpfCommand? _commandHelp;
        public WpfCommand CommandHelp
        {
            get
            {
                if (_commandHelp == null)
                {
                    _commandHelp = new WpfCommand();
                    _commandHelp.Executed += (sender, e) =>
                    {
                        AboutWindow window = new AboutWindow();
                        window.Owner = ConceptUtilsWpfUtils.MainWindow;
                        window.ShowDialog();
                        window.Close();
                    };
                    ConceptUtilsWpfUtils.MainWindow.InputBindings.Add(new InputBinding(_commandHelp, new KeyGesture(System.Windows.Input.Key.F1)));
                }
                return _commandHelp;
            }
        }

        /// <summary>
        /// Has no key gesture. Feedback is sent only when the dialog returns true. The text is
        /// taken from the editor's FeedbackViewModel and passed to SendFeedback through the
        /// delegate's BeginInvoke, with no callback or state.
        /// </summary>
        private WpfCommand? _commandFeedback;
        public WpfCommand CommandFeedback
        {
            get
            {
                if (_commandFeedback == null)
                {
                    _commandFeedback = new WpfCommand();
                    _commandFeedback.Executed += (sender, e) =>
                    {
                        FeedbackEditor feedbackView = new FeedbackEditor();
                        bool? result = WindowEditSingleContent.CreateExecute(feedbackView
                            , Intl.Text("OStudioFramework.MainViewModel.FeedbackWindowTitle", "Your opinion counts")
                            , false, false, false, false);
                        if (result == true)
                        {
                            ReportFeedbackDelegate del = SendFeedback;
                            del.BeginInvoke(((FeedbackViewModel)feedbackView.DataContext).FeedbackText, null, null);
                        }
                    };
                }
                return _commandFeedback;
            }
        }

        /// <summary>
        /// Has no key gesture; opens the register window.
        /// </summary>
        private WpfCommand? _commandRegister;
        public WpfCommand CommandRegister
        {
            get
            {
                if (_commandRegister == null)
                {
                    _commandRegister = new WpfCommand();
                    _commandRegister.Executed += (sender, e) =>
                    {
                        OpenRegisterWindow();
                    };
                }
                return _commandRegister;
            }
        }

        /// <summary>
        /// Has no key gesture. The title and panel are refreshed only when SaveAs returns true.
        /// </summary>
        private WpfCommand? _commandSaveSolutionAs;
        public WpfCommand CommandSaveSolutionAs
        {
            get
            {
                if (_commandSaveSolutionAs == null)
                {
                    _commandSaveSolutionAs = new WpfCommand();
                    _commandSaveSolutionAs.Executed += (sender, e) =>
                    {
                        // Read before SaveAs, since saving can change whether the solution is
                        // user-managed. The panel is shown only on a change from false, and only
                        // while it is hidden.
                        bool beforeIsManagedByUser = OStudioController.Solution?.IsSolutionManagedByUser == true;
                        if (OStudioSolution.SaveAs())
                        {
                            // The update resets the panel's animation target, so it comes before a
                            // solution that has just become user-managed gets its hidden panel shown.
                            ManageSolutionUpdate();
                            if (beforeIsManagedByUser == false && IsSolutionHide)
                            {
                                ShowSolution();
                            }
                        }
                    };
                }
                return _commandSaveSolutionAs;
            }
        }

        /// <summary>
        /// F4 opens the options editor.
        /// </summary>
        private WpfCommand? _commandOptions;
        public WpfCommand CommandOptions
        {
            get
            {
                if (_commandOptions == null)
                {
                    _commandOptions = new WpfCommand();
                    _commandOptions.Executed += (sender, e) =>
                    {
                        OStudioController.Options.Edit();
                    };
                    ConceptUtilsWpfUtils.MainWindow.InputBindings.Add(new InputBinding(_commandOptions, new KeyGesture(System.Windows.Input.Key.F4)));
                }
                return _commandOptions;
            }
        }

        /// <summary>
        /// F8 opens the plugin configuration editor.
        /// </summary>
        private WpfCommand? _commandConfig;
        public WpfCommand CommandConfig
        {
            get
            {
                if (_commandConfig == null)
                {
                    _commandConfig = new WpfCommand();
                    _commandConfig.Executed += (sender, e) =>
                    {
                        OStudioController.Configuration.Edit("");
                    };
                    ConceptUtilsWpfUtils.MainWindow.InputBindings.Add(new InputBinding(_commandConfig, new KeyGesture(System.Windows.Input.Key.F8)));
                }
                return _commandConfig;
            }
        }

        #endregion

        #endregion

        #region Solution

        /// <summary>
        /// Closes the element passed as the command parameter, or the selected item when the
        /// parameter is not a ConceptElement. The solution itself can be closed only when it is
        /// user-managed; otherwise a warning is shown and nothing is closed.
        /// </summary>
        private WpfCommand? _commandClose;
        public WpfCommand CommandClose
        {
            get
            {
                if (_commandClose == null)
                {
                    _commandClose = new WpfCommand();
                    _commandClose.Executed += (sender, e) =>
                    {
                        if (e.Value is not ConceptElement el)
                        {
                            el = Solution.SelectedItem;
                        }
                        if (el != null)
                        {
                            bool canClose = true;
                            OStudioSolution sol = OStudioController.Solution;
                            if (el == sol)
                            {
                                if (sol.IsSolutionManagedByUser == false)
                                {
                                    canClose = false;
                                    ConceptMessage.ShowWarning(Intl.Text("OStudioFramework.OStudioSolution.CloseHomeCloseAll", "This screen cannot be closed."), MessageBoxButton.OK);
                                }
                            }

                            if (canClose)
                            {
                                OStudioUtils.Close(el, false);
                            }
                        }
                    };
                }
                return _commandClose;
            }
        }

        /// <summary>
        /// Closes every element except the selected item and the solution itself.
        /// </summary>
        private WpfCommand? _commandCloseAllButThis;
        public WpfCommand CommandCloseAllButThis
        {
            get
            {
                if (_commandCloseAllButThis == null)
                {
                    _commandCloseAllButThis = new WpfCommand();
                    _commandCloseAllButThis.Executed += (sender, e) =>
                    {
                        // Walks backward so that closing an element, which may remove it from
                        // Elements, does not shift the indexes still to visit. With four elements,
                        // closing index 3 and then 2 leaves 0 and 1 where they were.
                        for (int i = Solution.Elements.Count - 1; i >= 0; i--)
                        {
                            ConceptElement el = Solution.Elements[i];
                            if (el != Solution.SelectedItem && el != Solution)
                            {
                                OStudioUtils.Close(el, false);
                            }
                        }
                    };
                }
                return _commandCloseAllButThis;
            }
        }

        /// <summary>
        /// Deletes the selected item through OStudioUtils, if there is one.
        /// </summary>
        private WpfCommand? _commandDelete;
        public WpfCommand CommandDelete
        {
            get
            {
                if (_commandDelete == null)
                {
                    _commandDelete = new WpfCommand();
                    _commandDelete.Executed += (sender, e) =>
                    {
                        ConceptElement el = Solution.SelectedItem;
                        if (el != null)
                        {
                            OStudioUtils.DeleteElement(el);
                        }
                    };
                }
                return _commandDelete;
            }
        }

        /// <summary>
        /// F7 toggles the solution panel.
        /// </summary>
        private WpfCommand? _commandShowHideSolutionView;
        public WpfCommand CommandShowHideSolutionView
        {
            get
            {
                if (_commandShowHideSolutionView == null)
                {
                    _commandShowHideSolutionView = new WpfCommand();
                    _commandShowHideSolutionView.Executed += (sender, e) =>
                    {
                        ShowHideSolution();
                    };
                    ConceptUtilsWpfUtils.MainWindow.InputBindings.Add(new InputBinding(_commandShowHideSolutionView, new KeyGesture(System.Windows.Input.Key.F7)));
                }
                return _commandShowHideSolutionView;
            }
        }

        /// <summary>
        /// True when the panel is collapsed, or while an animation shrinks it. For example, width
        /// 140 on the way from 300 to target 0 counts as hidden, so the next toggle shows it again.
        /// It reads _timer, which exists only after InitializeTimer has run with a solution.
        /// </summary>
        internal bool IsSolutionHide
        {
            get
            {
                return OStudioController.Solution.TabTreeWidth == 0 || (_timer.IsEnabled && _tabTreeViewTarget < OStudioController.Solution.TabTreeWidth);
            }
        }

        /// <summary>
        /// Toggling also reverses an animation that is still running.
        /// </summary>
        internal void ShowHideSolution()
        {
            if (IsSolutionHide)
            {
                ShowSolution();
            }
            else
            {
                HideSolution();
            }
        }

        /// <summary>
        /// The width to restore is stored only when no animation runs. Otherwise an intermediate
        /// width such as 160 would replace the real one.
        /// </summary>
        internal void HideSolution()
        {
            if (_timer.IsEnabled == false)
            {
                OStudioController.Solution.LastTabTreeWidth = OStudioController.Solution.TabTreeWidth;
            }

            _tabTreeViewTarget = 0;
            _timer.Start();
        }
        /// <summary>
        /// The restored width is at least MinTreeWidth. A stored 120 or 0 shows at 200, and a
        /// stored 320 shows at 320.
        /// </summary>
        internal void ShowSolution()
        {
            _tabTreeViewTarget = Math.Max(OStudioController.Solution.LastTabTreeWidth, MinTreeWidth);

            _timer.Start();
        }

        #endregion

        #region Report

        /// <summary>
        /// Recipient used in the feedback mail.
        /// </summary>
        public const string DefaultReportEmail = "feedback@vendor.example";
        /// <summary>
        /// Builds a mailto URI whose subject and body are escaped with Uri.EscapeDataString; a null
        /// text gives an empty body. The URI is handed to Process.Start.
        /// </summary>
        private void SendFeedback(string text)
        {
            String fullApplicationName = String.Format("[{0}] | Feedback", OStudioUtils.ProductName);

            // send an email
            System.Diagnostics.Process.Start(String.Format("mailto:{0}?subject={1}&body={2}", DefaultReportEmail, Uri.EscapeDataString(fullApplicationName), Uri.EscapeDataString(text ?? String.Empty)));
        }

        /// <summary>
        /// The editor gets the shared options object, so registration edits it directly.
        /// </summary>
        private void OpenRegisterWindow()
        {
            RegisterEditor editor = new RegisterEditor();
            editor.Options = OStudioController.Options;
            WindowEditSingleContent.CreateExecute(editor, Intl.Text("OStudioFramework.WindowRegister.Title", "Register"), true, false, false, false, 400, 800);
        }

        #endregion

        #region timers

        /// <summary>
        /// Sets the target to the current width, so a running animation stops on its next tick. The
        /// timer is created once and reused; with no solution nothing happens and _timer stays
        /// null.
        /// </summary>
        private void InitializeTimer()
        {
            if (OStudioController.Solution != null)
            {
                _tabTreeViewTarget = OStudioController.Solution.TabTreeWidth;

                if (_timer == null)
                {
                    _timer = new System.Windows.Threading.DispatcherTimer();
                    // The width moves by AnimationStep (20) per 10 ms tick. Hiding a 300-wide
                    // panel takes 15 ticks, about 150 ms at the nominal rate.
                    _timer.Interval = TimeSpan.FromMilliseconds(10);
                    _timer.Tick += _timer_Tick;
                }
            }
        }

        /// <summary>
        /// Smallest width the panel is reopened at.
        /// </summary>
        private const int MinTreeWidth = 200;
        private const double AnimationStep = 20;

        /// <summary>
        /// Width the timer moves TabTreeWidth toward; 0 means hidden.
        /// </summary>
        private double _tabTreeViewTarget;
        private System.Windows.Threading.DispatcherTimer _timer;
        /// <summary>
        /// Each tick moves the width one step toward the target and snaps when within a step. From
        /// 150 to target 200 the width goes 170, 190, then 200, since 10 is under 20. The next tick
        /// finds them equal, stops the timer and, for a solution not managed by the user, saves it
        /// with the final width.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            if (_tabTreeViewTarget != Solution.TabTreeWidth)
            {
                if (Math.Abs(Solution.TabTreeWidth - _tabTreeViewTarget) < AnimationStep)
                {
                    Solution.TabTreeWidth = _tabTreeViewTarget;
                }
                else
                {
                    if (Solution.TabTreeWidth < _tabTreeViewTarget)
                    {
                        Solution.TabTreeWidth = Solution.TabTreeWidth + AnimationStep;
                    }
                    else
                    {
                        Solution.TabTreeWidth = Solution.TabTreeWidth - AnimationStep;
                    }
                }
            }
            else
            {
                _timer.Stop();
                if (Solution.IsSolutionManagedByUser == false)
                {
                    Solution.SaveUnmanagedSolution();
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged Membres

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property when any handler is attached.
        /// </summary>
        private void DoPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region IDragSource

        /// <summary>
        /// The dragged tab's item itself is the payload, and only moving is allowed.
        /// </summary>
        public void StartDrag(DragInfo dragInfo)
        {
            dragInfo.Data = dragInfo.SourceItem;
            dragInfo.Effects = DragDropEffects.Move;
        }
        #endregion

        #region IDropTarget

        /// <summary>
        /// Reordering is done during DragOver, so nothing remains to do on drop.
        /// </summary>
        public void Dropped(DropInfo dropInfo) { }
        #endregion

        /// <summary>
        /// Reorders Elements live as the pointer moves. Dragging the element at 0 to insert index 2
        /// of four moves it to 2 and selects index 2. An insert index equal to Count, past the last
        /// tab, is ignored. Data other than an OStudioElement is refused.
        /// </summary>
        public void DragOver(DropInfo dropInfo)
        {
            if (dropInfo.Data is OStudioElement elem)
            {
                dropInfo.Effects = DragDropEffects.Move;

                int sourceIndex = Solution.Elements.IndexOf(elem);
                int targetIndex = dropInfo.InsertIndex;


                if (sourceIndex != targetIndex && targetIndex < Solution.Elements.Count)
                {
                    Solution.Elements.Move(sourceIndex, targetIndex);
                    Solution.SelectedIndex = targetIndex;
                }
            }
            else
            {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        public void DragLeave(DropInfo dropInfo) { }

        public void Drop(DropInfo dropInfo) { }

        #region private class

        /// <summary>
        /// Matches SendFeedback so that it can be started through BeginInvoke.
        /// </summary>
        private delegate void ReportFeedbackDelegate(string text);
        #endregion
    }
}
