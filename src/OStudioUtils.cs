/*
 * Static helpers for the studio shell. They build the WPF commands and menu functions for
 * creating, deleting, excluding, renaming and reopening solution items. They also keep the list of
 * open editors in `OStudioController.Solution.Elements` and its selected index consistent through
 * Edit, Close and Reload. Deleting and renaming also change the backing files on disk. Around that
 * sit readers for plugin type attributes, encrypted user-registration values, first-run detection,
 * path conversion relative to the application base directory, binding validation, and a lazily
 * created shared logger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows.Controls;
using Concept.Components;
using Concept.Model;
using Concept.Model.Wpf;
using Concept.Utils;
using Concept.Utils.Wpf;
using Path = System.IO.Path;

namespace OStudioFramework
{
    public static class OStudioUtils
    {
        #region Constants

        /// <summary>
        /// Name of the marker file looked up in the application data folder by FirstRun.
        /// </summary>
        public const string FirstRunFile = "FirstRun.txt";
        public const string CompanyName = "Evnelin";
        public const string ProductName = "oStudio 2";

        /// <summary>
        /// Key names under which the registration values are stored in the encrypted program
        /// preferences; the matching properties below read and write them.
        /// </summary>
        public const string UsernameEntry = "Username";
        public const string CompanyEntry = "Company";
        public const string ValidationDateEntry = "ValidationDate";
        public const string InstallationDateEntry = "InstallationDate";

        #endregion

        /// <summary>
        /// Localized labels shared by menus; each pairs a lookup key with the fallback text used
        /// when no translation exists.
        /// </summary>
        public static IntlText IntlTextEdit = new IntlText("OStudioFramework.OStudioUtils.Edit", "Edit");
        public static IntlText IntlTextDelete = new IntlText("OStudioFramework.OStudioUtils.Delete", "Delete");
        public static IntlText IntlTextRemove = new IntlText("OStudioFramework.OStudioUtils.Remove", "Remove");
        public static IntlText IntlTextRename = new IntlText("OStudioFramework.OStudioUtils.Rename", "Rename");
        public static IntlText IntlTextNewFolder = new IntlText("OStudioFramework.OStudioUtils.NewFolder", "New folder");
        public static IntlText IntlTextNewProject = new IntlText("OStudioFramework.OStudioUtils.NewProject", "New project..");
        public static IntlText IntlTextExistingProject = new IntlText("OStudioFramework.OStudioUtils.ExistingProject", "Add Existing project..");

        #region fields

        // Hopefully it is safe, because there is no need for resetting this value : if it is true once, it is never false again.
        private static bool? _firstRun = null;
        /// <summary>
        /// The logger and its service are created on first access by Logger and Service and are
        /// shared for the whole process.
        /// </summary>
        private static DataLogger _logger;
        private static DataLoggingService _service;
        /// <summary>
        /// Cache of plugin options per requested type, filled by FindOptionsOfType so the plugin
        /// scan runs once per type.
        /// </summary>
        private static Dictionary<Type, OStudioOptions> _options = new Dictionary<Type, OStudioOptions>();

        #endregion

        #region Miscellaneous

        /// <summary>
        /// Returns a command that asks the user for a project type, name and path, then creates,
        /// saves and opens the new project. When list is null, the captured variable is set to the
        /// solution's items on the first execution, so later executions reuse that same list.
        /// </summary>
        public static WpfCommand CreateNewProjectCommand(ConceptList list = null)
        {
            WpfCommand createProject = new WpfCommand();

            createProject.Executed += (sender, e) =>
            {
                if (list == null)
                    list = OStudioController.Solution.SolutionItems;

                // Only factories producing OStudioProject subtypes are offered, and the first one
                // is preselected; with none available the dialog gets a null default.
                IEnumerable<ConceptFactory> factoriesOfProject = list.FactoriesOf(PluginClassManager.AllFactories, typeof(OStudioProject));
                ConceptFactory projectFactory = factoriesOfProject.Any() ? factoriesOfProject.First() : null;
                NewProjectInfo newProjectInfo = WindowCreateProject.CreateExecute(factoriesOfProject, projectFactory, OStudioSolution.LastUsedFolder);

                if (newProjectInfo != null)
                {
                    ConceptFactory factory = newProjectInfo.Factory;
                    if (factory.Type.IsA(typeof(OStudioProject)))
                    {
                        OStudioProject newProject = factory.CreateObject() as OStudioProject;
                        // The requested name is passed through GenerateUniqueName against the
                        // target list, so an existing name is not duplicated in that list.
                        newProject.Name = list.GenerateUniqueName(null, newProjectInfo.Name);
                        newProject.FilePath = newProjectInfo.Path;
                        // The chosen folder is remembered relative to the application base
                        // directory when possible, so the next creation can start there.
                        UserPreference.UserOptions.WriteString("LastSolutionFolder", TryGetRelativePath(newProjectInfo.Path));
                        // The project joins the list before saving; if Save fails it is removed
                        // again below, leaving the list as it was.
                        list.Add(newProject);

                        if (OStudioProject.Save(newProject))
                        {
                            // Only projects that supply an editor control are opened in a tab
                            // after a successful save.
                            if (newProject.EditControl() != null)
                                Edit(newProject);

                            OStudioController.AddRecentProject(newProject.FileName);
                        }
                        else
                            list.Remove(newProject);
                    }
                }
            };

            return createProject;
        }

        /// <summary>
        /// Builds a command that reveals the element's location in Windows Explorer. The element
        /// and its location are checked here at creation time, so a command is never built without
        /// a location.
        /// </summary>
        public static WpfCommand CreateOpenFolderInExplorerCommand(OStudioElement element)
        {
            if (element != null && element.Location != null)
            {
                WpfCommand openModelFromFolderInExplorer = new WpfCommand();

                openModelFromFolderInExplorer.Executed += (sender, e) =>
                {
                    OpenInExplorer(element.Location.ToString());
                };

                return openModelFromFolderInExplorer;
            }
            throw new NotSupportedException("The element cannot be null and the location must be set");
        }

        /// <summary>
        /// Builds a command that hands the URL to Process.Start, which lets the shell open it with
        /// the default handler. Null or empty URLs are rejected when the command is built, not when
        /// it runs.
        /// </summary>
        public static WpfCommand CreateGoToUrlCommand(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {

                WpfCommand goToUrl = new WpfCommand();

                goToUrl.Executed += (sender, e) =>
                {
                    Process.Start(url);
                };

                return goToUrl;
            }
            throw new NotSupportedException("url couldn't be null.");
        }

        /// <summary>
        /// Wraps the open-in-Explorer command with its label and menu icon. It throws like
        /// CreateOpenFolderInExplorerCommand when the element or its location is missing.
        /// </summary>
        public static ApplicationFunctionCommand CreateOpenFolderInExplorer(OStudioElement element)
        {
            return new ApplicationFunctionCommand(
                  new IntlText("OStudioFramework.OStudioUtils.OpenInExplorer", "Open in Explorer..."),
                  new BitmapImage(typeof(OStudioSolution).GetUri("Images/Menu/OpenInExplorer.png", true)),
                  CreateOpenFolderInExplorerCommand(element));
        }

        /// <summary>
        /// Extension that packages the delete command with its label and icon for a context menu.
        /// </summary>
        public static ApplicationFunctionCommand CreateDeleteFunction(this ConceptElement element)
        {
            return new ApplicationFunctionCommand(
                IntlTextDelete,
                CreateImage(typeof(ConceptModelWpfUtils), "Images/Delete16x16.png"),
                 CreateDeleteCommand(element));
        }

        public static WpfCommand CreateDeleteCommand(ConceptElement element)
        {
            WpfCommand deleteCommand = new WpfCommand();

            deleteCommand.Executed += (sender, e) =>
            {
                DeleteElement(element);
            };

            return deleteCommand;
        }

        /// <summary>
        /// Asks for confirmation and then deletes the element. A solution folder runs its own
        /// PrepareDelete, and a false result keeps it in place. For a savable element, the file on
        /// disk is deleted first; a read-only file stops the whole operation with a warning, and
        /// the element stays in its container. The confirmation dialog is shown before anything
        /// changes, so Cancel leaves both disk and model untouched.
        /// </summary>
        public static void DeleteElement(ConceptElement element)
        {
            if (ConceptMessage.ShowWarning(IntlTextDeleteSelf(element.DisplayName.ToString()), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                bool canRemoveFromContainer=true;

                if (element is OStudioSolutionFolder)
                    canRemoveFromContainer= (element as OStudioSolutionFolder).PrepareDelete();
                else if (element is ISavableElement)
                {
                    ISavableElement file = element as ISavableElement;
                    FileInfo fileInfo = new FileInfo(file.Filename);
                    if (fileInfo.IsReadOnly)
                    {
                        ConceptMessage.ShowWarning(Intl.Format("OStudioFramework.OStudioUtils.FileIsReadOnly", "Unable to delete {0} because is on ReadOnly mode.", element.DisplayName));
                        return;
                    }
                    else
                        fileInfo.Delete();
                }
                // Close must come before ExcludeElement, because Close only acts on elements still
                // listed as open, and ExcludeElement disposes the element. It closes without the
                // save prompt, as the element and its file are being deleted.
                if (canRemoveFromContainer)
                {
                    Close(element, true);
                    ExcludeElement(element);
                }
            }
        }

        /// <summary>
        /// Detaches the element from its container and disposes it; an element without a container
        /// is left alone and not disposed.
        /// </summary>
        public static void ExcludeElement(ConceptElement element)
        {
            if (element.Container != null)
            {
                element.Container.Remove(element);
                element.Dispose(true);
            }
        }

        public static ApplicationFunctionCommand CreateUnloadFunction(this ConceptElement element)
        {
            return new ApplicationFunctionCommand(
                new IntlText("OStudioFramework.OStudioUtils.Exclude", "Exclude from project"),
                CreateImage(typeof(OStudioUtils), "Images/Menu/Unload16x16.png"),
                CreateUnloadCommand(element));
        }

        /// <summary>
        /// Builds a command that removes an element from its project without touching its file.
        /// Unlike DeleteElement, it calls Close without isDisposing, so modified content still gets
        /// the save prompt before the element is excluded.
        /// </summary>
        public static WpfCommand CreateUnloadCommand(ConceptElement element)
        {
            WpfCommand unload = new WpfCommand();
            unload.Executed += (sender, eventArgs) =>
            {
                if (ConceptMessage.ShowWarning(Intl.Format("OStudioFramework.OStudioUtils.ExcludeQuestion", "Are you sure you want to exclude \"{0}\" ?", element.DisplayName.ToString()), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Close(element);
                    ExcludeElement(element);
                }
            };

            return unload;
        }

        /// <summary>
        /// Extension that gives a rename menu entry for a fixed element, using the default label
        /// and the rename icon.
        /// </summary>
        public static ApplicationFunctionCommand CreateRenameFunction(this ConceptElement element)
        {
            return CreateRenameFunction(IntlTextRename, CreateRenameCommand(element));
        }

        public static ApplicationFunctionCommand CreateRenameFunction(IntlText title, ICommand command)
        {
            return new ApplicationFunctionCommand(
                title,
                CreateImage(typeof(OStudioUtils), "Images/Menu/Rename16x16.png"),
                command);
        }

        public static WpfCommand CreateRenameCommand(this ConceptElement element)
        {
            // The element is wrapped in a lambda and the cancel check always returns false, so
            // this overload is always executable.
            return CreateRenameCommand(() => { return element; }, () => { return false; });
        }

        public static WpfCommand CreateRenameCommand(this ConceptElement element, Func<bool> cancel)
        {
            return CreateRenameCommand(() => { return element; }, cancel);
        }

        public static WpfCommand CreateRenameCommand(Func<ConceptElement> element)
        {
            return CreateRenameCommand(element, () => { return false; });
        }

        /// <summary>
        /// The element is resolved through the delegate when the command runs, not when it is
        /// built, so a caller can point it at whatever is selected at that moment. The cancel
        /// delegate is asked on every CanExecute check, and a true result disables the command.
        /// </summary>
        public static WpfCommand CreateRenameCommand(Func<ConceptElement> element, Func<bool> cancel)
        {
            WpfCommand rename = new WpfCommand();
            rename.CanExecuteChecking += (sender, e) =>
            {
                e.Cancel = cancel();
            };

            rename.Executed += (sender, eventArgs) =>
            {
                OStudioUtils.RenameConceptElement(element());
            };
            return rename;
        }

        /// <summary>
        /// Returns true only when the user entered an acceptable name and the element's Name was
        /// set. An empty result from GetNewNameForConceptElement means cancelled or rejected, and
        /// the element is left unchanged.
        /// </summary>
        public static bool RenameConceptElement(ConceptElement element, ConceptContainer newContainer = null, string specialInstructionText = null, string baseNewName = null)
        {
            string newName = GetNewNameForConceptElement(element, newContainer, specialInstructionText, baseNewName);
            if (newName != string.Empty)
            {
                element.Name = newName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Prompts for a new name and validates it. Empty string is the single failure value for a
        /// cancelled dialog, an invalid name, a name already used in the container, or a refused
        /// overwrite. The default prompt text, the proposed name (the current name) and the
        /// container (the element's own) apply when arguments are null. For savable elements, the
        /// file is renamed on disk here before the caller sets Name, keeping its directory and
        /// extension.
        /// </summary>
        public static string GetNewNameForConceptElement(ConceptElement element, ConceptContainer newContainer = null, string specialInstructionText = null, string baseNewName = null)
        {
            if (specialInstructionText == null)
                specialInstructionText = Intl.Text("OStudioFramework.OStudioUtils.RenameBoxDesc", "Introduce the new name of the element");
            if (baseNewName == null)
                baseNewName = element.Name;
            if (newContainer == null)
                newContainer = element.Container;

            string newName = InputBox.Show(Intl.Text("OStudioFramework.OStudioUtils.RenameBoxTitle", "Rename element"), specialInstructionText, baseNewName);
            if (newName == null) return string.Empty;

            if (!IsNameValid(newName))
            {
                ConceptMessage.ShowWarning(Intl.Format("OStudioFramework.OStudioUtils.InvalidName", "The name \"{0}\" is not suitable for name property.", newName));
                return string.Empty;
            }

            // Uniqueness is checked in newContainer, which lets a caller test a name against a
            // container the element is about to move into.
            if (newContainer.IsNameUnique(element, newName))
            {
                if (element is ISavableElement)
                {
                    ISavableElement file = element as ISavableElement;

                    string extension = Path.GetExtension(file.Filename);
                    string dir = Path.GetDirectoryName(file.Filename);
                    // Example: with a file named "Model.ext" and newName "Main", the target
                    // becomes "Main.ext" in the same directory.
                    string newFileName = Path.Combine(dir, $"{newName}{extension}");

                    DirectoryInfo directoryInfo = new DirectoryInfo(dir);
                    // The clash test compares file names inside the directory case-sensitively,
                    // while the path comparison before it checks whether the target is the
                    // element's current file.
                    if (newFileName != file.Filename && directoryInfo.EnumerateFiles().Any(existingFile => existingFile.Name == newName + extension))
                    {
                        // The existing target is deleted only after the user confirms, because
                        // FileInfo.MoveTo throws when the destination already exists. The
                        // unchanged name targets the element's own file, which is no clash.
                        if (ConceptMessage.ShowWarning(IntlTextOverwrite(newName), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            File.Delete(newFileName);
                        else
                            return string.Empty;
                    }

                    FileInfo fi = new FileInfo(file.Filename);
                    fi.MoveTo(newFileName);
                    // Filename is updated from the FileInfo after the move, so it carries the full
                    // new path.
                    file.Filename = fi.FullName;
                }
            }
            else
            {
                ConceptMessage.ShowWarning(Intl.Format("OStudioFramework.OStudioUtils.RenameDuplicationName", "The element \"{0}\" or one with the same name is already in the solution.", newName));
                return string.Empty;
            }
            return newName;
        }

        #endregion

        #region Solution

        /// <summary>
        /// The main content area of the shell window; this class only stores it.
        /// </summary>
        public static UIElement ClientZone { get; set; }

        /// <summary>
        /// Opens an element as an editor tab, or focuses it when it is already open. An element
        /// already in the open list is selected and nothing else happens. For editor providers, an
        /// element whose edit control is already shown by another open element is treated as open
        /// and that tab is selected. A provider that returns no control is never added. index -1
        /// appends; any index up to Count inserts there; larger values throw.
        /// </summary>
        public static void Edit(ConceptElement element, bool isSelected = true, int index = -1)
        {
            if (OStudioController.Solution.Elements.Contains(element))
            {
                OStudioController.Solution.SelectedIndex = OStudioController.Solution.Elements.IndexOf(element);
                return;
            }

            bool isAlreadyOpen = false;
            if (element is IConceptEditorProvider)
            {
                FrameworkElement currentControl = element.EditControl();

                if (currentControl != null)
                {
                    foreach (ConceptElement alreadyOpenElement in OStudioController.Solution.Elements)
                    {
                        if ((alreadyOpenElement is IConceptEditorProvider) &&
                            alreadyOpenElement.EditControl() == currentControl)
                        {
                            if (isSelected)
                                OStudioController.Solution.SelectedIndex = OStudioController.Solution.Elements.IndexOf(alreadyOpenElement);

                            isAlreadyOpen = true;
                        }
                    }
                }
                else
                    isAlreadyOpen = true;
            }

            if (!isAlreadyOpen)
            {
                if (index == -1)
                    OStudioController.Solution.Elements.Add(element);
                else if (index <= OStudioController.Solution.Elements.Count)
                    OStudioController.Solution.Elements.Insert(index, element);
                else
                    throw new NotSupportedException("Index out of range");

                // After opening, the selection goes to the last tab, whatever index was used.
                if (isSelected)
                    OStudioController.Solution.SelectedIndex = OStudioController.Solution.Elements.Count - 1;
            }
        }

        /// <summary>
        /// Closes and reopens an open element in the same tab position without prompting and
        /// without selecting it. It returns false, doing nothing, when the element is not open.
        /// </summary>
        public static bool Reload(ConceptElement element)
        {
            int oldIndex = OStudioController.Solution.Elements.IndexOf(element);

            if (OStudioController.Solution.Elements.Contains(element))
            {
                Close(element, false);
                Edit(element, false, oldIndex);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes an element's tab. When isDisposing is false and a savable element has unsaved
        /// changes, the user is asked Yes/No/Cancel: Yes saves, No discards, and Cancel leaves the
        /// tab open. The edit control is disposed after removal so it is not reused. When the
        /// solution is not user-managed, any open descendants are closed too and the element is
        /// excluded from its container.
        /// </summary>
        public static void Close(ConceptElement element, bool isDisposing = false)
        {
            if (OStudioController.Solution.Elements.Contains(element))
            {
                MessageBoxResult messageBoxResult = MessageBoxResult.Yes;
                if (!isDisposing && element is ISavableElement && (element as ISavableElement).HasBeenModified)
                {
                    messageBoxResult = ConceptMessage.ShowWarning(
                        Intl.Format("OStudioFramework.OStudioUtils.SaveModificationsOfView", "Do you want to save the modifications of \"{0}\" ?", element.Name),
                        MessageBoxButton.YesNoCancel);
                    if (messageBoxResult == MessageBoxResult.Yes)
                        (element as ISavableElement).Save();
                }

                if (messageBoxResult != MessageBoxResult.Cancel)
                {
                    int selectedIndex = OStudioController.Solution.SelectedIndex;
                    int indexOfClosingElement = OStudioController.Solution.Elements.IndexOf(element);

                    OStudioController.Solution.Elements.Remove(element);

                    // The selection moves only when the closed tab was the selected one. Example:
                    // tabs A,B,C with C (index 2) selected and closed leaves Count 2, so index 1
                    // is selected; closing B at index 1 in the same set selects index 0, the
                    // previous tab.
                    if (selectedIndex == indexOfClosingElement)
                    {
                        if (selectedIndex > OStudioController.Solution.Elements.Count - 1)
                            OStudioController.Solution.SelectedIndex = OStudioController.Solution.Elements.Count - 1;
                        else
                            OStudioController.Solution.SelectedIndex = selectedIndex - 1 >= 0 ? selectedIndex - 1 : 0;
                    }

                    FrameworkElement currentControl = ConceptModelWpfUtils.EditControl(element);
                    // Control reusing is forbidden in a paradigm where each element has its own control.
                    if (currentControl is IDisposable)
                    {
                        (ConceptModelWpfUtils.EditControl(element) as IDisposable).Dispose();
                        currentControl.DataContext = null;
                    }

                    // In a user-managed solution the element stays in its container, and answering
                    // No reloads it from its file so the discarded edits do not linger in memory.
                    if (OStudioController.Solution.IsSolutionManagedByUser)
                    {
                        if (messageBoxResult == MessageBoxResult.No)
                            (element as ISavableElement).Load();
                    }
                    else
                    {
                        if (element is ConceptContainer)
                        {
                            // The loop runs backwards because each nested Close removes entries
                            // from the same list.
                            for (int i = OStudioController.Solution.Elements.Count - 1; i >= 0; i--)
                            {
                                ConceptElement currentElement = OStudioController.Solution.Elements[i];
                                if (ConceptModelUtils.IsAncestorOf(element as ConceptContainer, currentElement))
                                    Close(currentElement);
                            }
                        }

                        if (element != null)
                            ExcludeElement(element);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the localized display name from the attribute on the enum field that matches the
        /// value's name.
        /// </summary>
        public static string GetIntlName(Enum value)
        {
            return value.GetType().GetField(value.ToString()).GetEnumNameAttributeText();
        }

        /// <summary>
        /// Reads the file dialog filter declared on a type, including inherited declarations;
        /// returns empty when none is declared.
        /// </summary>
        public static string GetAttributeFileFilter(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(OStudioFileFilterAttribute), true);
            return attributes.Length > 0 ? (attributes[0] as OStudioFileFilterAttribute).Filter : string.Empty;
        }

        /// <summary>
        /// Returns the extension declared on a type without a leading dot, as GetImageFromProject
        /// prepends one, or empty when none is declared.
        /// </summary>
        public static string GetAttributeFileExtension(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(OStudioFileExtensionAttribute), true);
            return attributes.Length > 0 ? (attributes[0] as OStudioFileExtensionAttribute).Extension : string.Empty;
        }

        /// <summary>
        /// Only reports whether the plugin-info attribute is present on the type or a base class;
        /// no data is read from it.
        /// </summary>
        public static bool GetAttributePluginInfos(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(OStudioPluginInfosAttribute), true);
            return attributes.Length > 0;
        }

        /// <summary>
        /// True when the type is marked as a feature provider; InitializePlugins uses this to
        /// decide which types must register a license.
        /// </summary>
        public static bool GetAttributeOStudioFeatureProvider(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(OStudioFeatureProviderAttribute), true);
            return attributes.Length > 0;
        }

        public static Enum GetAttributeOStudioFeature(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(OStudioFeatureAttribute), true);
            return attributes.Length > 0 ? (attributes[0] as OStudioFeatureAttribute).Feature : null;
        }

        /// <summary>
        /// Turns the declared key and modifiers into a KeyGesture, or returns null when the type
        /// declares no shortcut.
        /// </summary>
        public static KeyGesture GetAttributeOStudioShortCut(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(OStudioShortCutAttribute), true);
            if (attributes.Length > 0)
            {
                OStudioShortCutAttribute shortCutAttribute = (attributes[0] as OStudioShortCutAttribute);
                return new KeyGesture(shortCutAttribute.Key, shortCutAttribute.ModifierKeys);
            }

            return null;

        }

        /// <summary>
        /// Registration name kept in the encrypted preferences; empty string when never set.
        /// </summary>
        public static string Username
        {
            get { return ProgramEncryptedPreferences.EncryptedPreferences.ReadString(UsernameEntry, string.Empty, null); }
            set { ProgramEncryptedPreferences.EncryptedPreferences.WriteString(UsernameEntry, value); }
        }

        public static string Company
        {
            get { return ProgramEncryptedPreferences.EncryptedPreferences.ReadString(CompanyEntry, string.Empty, null); }
            set { ProgramEncryptedPreferences.EncryptedPreferences.WriteString(CompanyEntry, value); }
        }

        /// <summary>
        /// Dates are stored as invariant-culture text, so they read back the same under any locale;
        /// a null value is stored as empty, and empty or unparsable text reads back as null.
        /// </summary>
        public static DateTime? ValidationDate
        {
            get { return ConvertTo(ProgramEncryptedPreferences.EncryptedPreferences.ReadString(ValidationDateEntry, string.Empty, null)); }
            set { ProgramEncryptedPreferences.EncryptedPreferences.WriteString(ValidationDateEntry, value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty); }
        }

        public static DateTime? InstallationDate
        {
            get { return ConvertTo(ProgramEncryptedPreferences.EncryptedPreferences.ReadString(InstallationDateEntry, string.Empty, null)); }
            set { ProgramEncryptedPreferences.EncryptedPreferences.WriteString(InstallationDateEntry, value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty); }
        }

        /// <summary>
        /// Starts Explorer with /select so the item is highlighted in its folder. Embedded quotes
        /// are stripped so the path fits inside the single pair of quotes added here. A null
        /// location does nothing, and any failure to start the process is shown as an error message
        /// instead of propagating.
        /// </summary>
        public static void OpenInExplorer(string location)
        {
            try
            {
                if (location != null)
                    Process.Start("explorer.exe", "/select,\"" + location.Replace("\"", string.Empty) + "\"");
            }
            catch
            {
                ConceptMessage.ShowError(Intl.Format("OStudioFramework.OStudioUtils.OpenInExplorerFailed", "The file \"{0}\" could not be open", location));
            }
        }

        /// <summary>
        /// Reloads user preferences. Plugins and options are reloaded only when a solution is
        /// loaded, because both are reached through the controller's solution state.
        /// </summary>
        public static void ReloadPuo()
        {
            UserPreference.Reload();

            if (OStudioController.Solution != null)
            {
                OStudioController.Configuration.LoadPlugins(true);
                OStudioController.Options.Load();
            }
        }

        /// <summary>
        /// Loads an image from a resource URI resolved relative to the given type's assembly.
        /// </summary>
        public static BitmapImage CreateImage(Type type, string uri)
        {
            return new BitmapImage(type.GetUri(uri, true));
        }

        /// <summary>
        /// Flattens a menu tree lazily and depth-first: items are yielded in order, and folders are
        /// replaced by the items found inside them at any depth.
        /// </summary>
        public static IEnumerable<ApplicationFunctionItem> GetAllFunctionItems(IEnumerable<ApplicationFunction> functions)
        {
            foreach (ApplicationFunction function in functions)
            {
                if (function is ApplicationFunctionItem item)
                    yield return item;
                else if (function is ApplicationFunctionFolder folder)
                {
                    foreach (ApplicationFunctionItem childItem in GetAllFunctionItems(folder.Functions))
                        yield return childItem;
                }
            }
        }

        #endregion

        #region Attributs

        /// <summary>
        /// Reports whether this is the first launch after installation. The marker file is deleted
        /// on the first read, so later processes see false. The result is cached, so every read
        /// within the current process returns the same answer.
        /// </summary>
        public static bool? FirstRun
        {
            get
            {
                if (!_firstRun.HasValue)
                {
                    string filePathFirstRun = Path.Combine(ConceptUtilsUtils.ApplicationDataPath, FirstRunFile);
                    if (File.Exists(filePathFirstRun))
                    {
                        _firstRun = true;
                        File.Delete(filePathFirstRun);
                    }
                    else
                        _firstRun = false;
                }
                return _firstRun;
            }
        }

        #endregion

        #region Paths

        /// <summary>
        /// A name is accepted when it is non-empty, does not start with a digit, and every
        /// character lies in the allowed character class. Example: "Model1" passes, "1Model" fails
        /// the digit test, and "Model.v2" fails because '.' is outside the class.
        /// </summary>
        public static bool IsNameValid(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            bool startWithDigit = Regex.IsMatch(name, @"^\d");
            bool containsOnlyAllowedCharacters = Regex.IsMatch(name, @"^[a-zA-Z0-9-_\-\s]+$");

            return (!startWithDigit && containsOnlyAllowedCharacters);
        }

        /// <summary>
        /// Rejects null, blank and whitespace-only paths and any containing characters from
        /// Path.GetInvalidPathChars.
        /// </summary>
        public static bool IsFilePathValid(string filePath)
        {
            return !string.IsNullOrWhiteSpace(filePath) && !Path.GetInvalidPathChars().Any(c => filePath.Contains(c));
        }

        public static List<string> TryGetRelativePaths(IEnumerable<string> absolutePaths)
        {
            List<string> relativePaths = new List<string>();
            foreach (string absolutePath in absolutePaths)
                relativePaths.Add(TryGetRelativePath(absolutePath));

            return relativePaths;
        }

        public static List<string> TryGetAbsolutePaths(IEnumerable<string> relativePaths)
        {
            List<string> absolutePaths = new List<string>();
            foreach (string relativePath in relativePaths)
                absolutePaths.Add(TryGetAbsolutePath(relativePath));

            return absolutePaths;
        }

        /// <summary>
        /// Converts to a path relative to the application base directory; invalid input, including
        /// null or blank, is returned unchanged rather than throwing.
        /// </summary>
        public static string TryGetRelativePath(string absolutePath)
        {
            if (IsFilePathValid(absolutePath))
                return absolutePath.GetRelativeFilePath(AppDomain.CurrentDomain.BaseDirectory);
            else
                return absolutePath;
        }

        /// <summary>
        /// Inverse of TryGetRelativePath, resolving against the application base directory with the
        /// same pass-through for invalid input.
        /// </summary>
        public static string TryGetAbsolutePath(string relativePath)
        {
            if (IsFilePathValid(relativePath))
                return relativePath.GetAbsoluteFilePath(AppDomain.CurrentDomain.BaseDirectory);
            else
                return relativePath;
        }

        #endregion

        #region Options

        /// <summary>
        /// Returns the options object of type T supplied by a loaded plugin, caching it per type.
        /// When several plugins match, the last one scanned wins. Callers need some plugin to
        /// provide options of type T, since the final dictionary lookup throws when nothing was
        /// cached.
        /// </summary>
        public static T FindOptionsOfType<T>() where T : OStudioOptions
        {
            Type type = typeof(T);

            if (!_options.ContainsKey(type))
            {
                foreach (OStudioPluginInfos currentPluginInfo in OStudioController.Options.PluginsInfos)
                    if (currentPluginInfo.OStudioOptions.Component != null && currentPluginInfo.OStudioOptions.Component.GetType().IsA(typeof(T)))
                        _options[type] = currentPluginInfo.OStudioOptions.Component as T;
            }

            return _options[type] as T;
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Parses with the invariant culture to match the format used when the dates are written.
        /// </summary>
        private static DateTime? ConvertTo(string dateTime)
        {
            if (DateTime.TryParse(dateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                return result;

            return null;
        }

        #endregion

        #region Images

        /// <summary>
        /// Finds the small icon of the project type whose declared extension matches the file's
        /// extension. The comparison is case-sensitive and includes the dot, so "a.x" matches a
        /// declared extension "x"; it returns null when no project type matches.
        /// </summary>
        public static ImageSource GetImageFromProject(string filename)
        {
            string extension = Path.GetExtension(filename);

            foreach (ConceptFactory factory in ConceptModelUtils.FactoriesOf(PluginClassManager.AllFactories, typeof(OStudioProject)))
                if (string.Format(".{0}", GetAttributeFileExtension(factory.Type)) == extension)
                    return factory.SmallImage();

            return null;
        }

        #endregion

        #region Recent Files

        /// <summary>
        /// Builds a command that opens a recent solution. When the file has vanished, the user is
        /// told and the entry is dropped from the recent list instead of being opened.
        /// </summary>
        public static WpfCommand CreateOpenRecentSolutionCommand(string filename)
        {
            WpfCommand result = new WpfCommand();

            result.Executed += (sender, e) =>
            {
                if (File.Exists(filename))
                    OStudioSolution.Open(filename);
                else
                {
                    ConceptMessage.ShowError(Intl.Format("OStudioFramework.MainViewModel.RecentCannotBeFound", "The file \"{0}\" does not exist. This entry will be removed from recent files.", filename));
                    OStudioController.RemoveRecentSolution(filename);
                }
            };
            return result;
        }

        /// <summary>
        /// Same as the solution variant, but a missing file is removed from the recent projects
        /// list.
        /// </summary>
        public static WpfCommand CreateOpenRecentProjectCommand(string filename)
        {
            WpfCommand result = new WpfCommand();

            result.Executed += (sender, e) =>
            {
                if (File.Exists(filename))
                    OStudioSolution.Open(filename);
                else
                {
                    ConceptMessage.ShowError(Intl.Format("OStudioFramework.MainViewModel.RecentCannotBeFound", "The file \"{0}\" does not exist. This entry will be removed from recent files.", filename));
                    OStudioController.RemoveRecentProject(filename);
                }
            };

            return result;
        }

        #endregion

        #region Solution

        public static string IntlTextDeleteSelf(string name)
        {
            return Intl.Format("OStudioFramework.OStudioSolution.DeleteSelf", "Are you sure you want to delete \"{0}\" ?", name);
        }

        public static string IntlTextOverwrite(string name)
        {
            return Intl.Format("OStudioFramework.OStudioSolution.Overwrite", "Are you sure you want to overwrite existing file \"{0}\" ?", name);
        }

        #endregion

        #region Validation

        /// <summary>
        /// Runs every validation rule of every binding on the element and all its visual
        /// descendants against the current values. Each failure is marked on its binding expression
        /// so the UI shows it. The walk does not stop at the first failure, so all invalid fields
        /// get marked before false is returned.
        /// </summary>
        public static bool AreBindingValidationsValid(DependencyObject parent)
        {
            bool isValid = true;

            LocalValueEnumerator localValues = parent.GetLocalValueEnumerator();

            while (localValues.MoveNext())
            {
                LocalValueEntry entry = localValues.Current;

                if (BindingOperations.IsDataBound(parent, entry.Property))
                {
                    foreach (ValidationRule rule in BindingOperations.GetBinding(parent, entry.Property).ValidationRules)
                    {
                        ValidationResult result = rule.Validate(parent.GetValue(entry.Property), null);

                        if (!result.IsValid)
                        {
                            BindingExpression expression = BindingOperations.GetBindingExpression(parent, entry.Property);

                            Validation.MarkInvalid(expression, new ValidationError(rule, expression, result.ErrorContent, null));
                            isValid = false;
                        }
                    }
                }
            }

            for (int i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
                if (!AreBindingValidationsValid(VisualTreeHelper.GetChild(parent, i)))
                    isValid = false;

            return isValid;
        }

        #endregion

        #region AddNew
        /// <summary>
        /// Extension that creates a command entry with an icon loaded from this assembly's
        /// resources, appends it to the folder and returns it so the caller can adjust it further.
        /// </summary>
        public static ApplicationFunctionCommand AddNewCommand(this ApplicationFunctionFolder folder, IntlText intlText, string image, ICommand command, IntlText tooltip = null)
        {
            ApplicationFunctionCommand function = new ApplicationFunctionCommand(intlText, CreateImage(typeof(OStudioUtils), image), command, tooltip);

            folder.Add(function);
            return function;
        }
        #endregion

        #region Features
        public static void AddRange(this List<Feature> features, FeaturesGroup group)
        {
            features.AddRange(group.Features);
        }
        #endregion


        /// <summary>
        /// Lists the registered factories whose type is T or derives from it.
        /// </summary>
        public static IEnumerable<ConceptFactory> FactoryOf<T>()
        {
            return PluginClassManager.AllFactories.FactoriesOf(typeof(T));
        }
        /// <summary>
        /// Calls the public static parameterless RegisterLicense method on every factory type
        /// marked as a feature provider. A marked type without that method stops initialization
        /// with an exception.
        /// </summary>
        public static void InitializePlugins()
        {
            foreach (ConceptFactory factory in PluginClassManager.AllFactories)
            {
                if (GetAttributeOStudioFeatureProvider(factory.Type))
                {
                    MethodInfo windowMethod = factory.Type.GetMethod("RegisterLicense", BindingFlags.Public | BindingFlags.Static);
                    if (windowMethod != null)
                        windowMethod.Invoke(null, null);
                    else
                        throw new NotSupportedException("A static method 'RegisterLicense' must be defined on classes using attribute 'OStudioFeatureProvider'.");
                }
            }
        }


        /// <summary>
        /// Builds one menu entry per non-empty recent solution. The label is either the full path
        /// or just the file name, and the full path is always used as the tooltip.
        /// </summary>
        public static IEnumerable<ApplicationFunctionCommand> CreateRecentSolutionsApplicationFunctions(bool useShortName = false)
        {
            List<ApplicationFunctionCommand> functions = new List<ApplicationFunctionCommand>();

            foreach (string solution in OStudioController.RecentSolutions)
                if (!string.IsNullOrEmpty(solution))
                    functions.Add(new ApplicationFunctionCommand(
                        (IntlText)(useShortName ? Path.GetFileName(solution) : solution),
                        typeof(OStudioSolution).GetAttributeImage(false),
                        CreateOpenRecentSolutionCommand(solution),
                        (IntlText)solution));

            return functions;
        }

        /// <summary>
        /// Same as the solution list, but each entry's icon comes from the project type matching
        /// the file extension, which can be null.
        /// </summary>
        public static IEnumerable<ApplicationFunctionCommand> RecentProjectsApplicationFunctions(bool useShortName = false)
        {
            List<ApplicationFunctionCommand> functions = new List<ApplicationFunctionCommand>();

            foreach (string project in OStudioController.RecentProjects)
                if (!string.IsNullOrEmpty(project))
                    functions.Add(new ApplicationFunctionCommand(
                       (IntlText)(useShortName ? Path.GetFileName(project) : project),
                        GetImageFromProject(project), CreateOpenRecentProjectCommand(project),
                        (IntlText)project));

            return functions;
        }


        #region DataLogger

        /// <summary>
        /// Created on first use, which also creates the logging service; it writes to files through
        /// that shared service.
        /// </summary>
        public static DataLogger Logger { get { return _logger ?? (_logger = new DataLogger(Service, "oStudio", DataLoggerMode.File, "log")); } }

        /// <summary>
        /// Created on first use with a Logs folder under the application data path.
        /// </summary>
        public static DataLoggingService Service
        {
            get
            {
                if (_service == null)
                    _service = new DataLoggingService(Path.Combine(ConceptUtilsUtils.ApplicationDataPath, "Logs"), true);

                return _service;
            }
        }

        /// <summary>
        /// Terminates the service only if something has created it, so calling this before any
        /// logging does nothing.
        /// </summary>
        public static void FinalizeLogger()
        {
            if (_service != null)
                _service.Terminate();
        }
        #endregion


    }
}
