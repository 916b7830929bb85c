/*
 * Keeps the list of plugin file paths stored in the user options, loads their assemblies and
 * offers a dialog to edit the list. The constructor reads the stored list and loads it, and load
 * messages either reset the puo file on first run and retry, or reopen the editor with the message
 * text. While Edit runs, a collection handler loads each added path at once and rewrites the
 * stored list on every change. OK writes relative paths, reloads and updates the options, and
 * cancel restores the list taken before the dialog opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Concept.Model;
using Concept.Model.Wpf;
using Concept.Utils;
using Concept.Utils.UserPreference;
using Concept.Utils.Wpf;

namespace OStudioFramework
{
    ///<summary>Represents a configuration, containing informations about the location
    /// of plugins to load and how to load them.</summary>
    public class Configuration : ConceptComponent
    {
        const string EntryPluginFiles = "Plugins";
        string _backupSolutionPath;

        public Configuration()
            : base()
        {
            // The collection must exist before LoadPlugins, which diffs against it and may open
            // Edit, which binds to it.
            PluginFiles = new ObservableCollection<string>();
            LoadPlugins();
        }

        /// <summary>Gets the collection of plugin files names.</summary>
        public ObservableCollection<string> PluginFiles { get; private set; }

        /// <summary>Edits the plugins.</summary>
        public void Edit(string lastError = "")
        {
            // The snapshot is taken before the handler is attached and is what a cancelled dialog
            // puts back.
            string[] backup = PluginFiles.ToArray();

            // Only attached for the dialog's lifetime, so list changes made outside Edit are
            // neither loaded nor stored by this handler.
            PluginFiles.CollectionChanged += new NotifyCollectionChangedEventHandler(PluginFilesCollectionChanged);

            ConceptPluginsView pluginsView = new ConceptPluginsView()
            {
                CanRestore = true,
                IsStandalone = false,
                Width = 820,
                Height = 400,
            };

            // The two restoration handlers work as a pair: Before reads LastSolution and After
            // writes that same value back once the puo is reloaded.
            pluginsView.BeforePuoRestoration += DoBeforePuoRestoration;
            pluginsView.AfterPuoRestoration += pluginsView_AfterPuoRestoration;
            // One-way, so the view reads this instance's PluginFiles and edits reach it by
            // changing the collection itself, not by setting the property.
            pluginsView.SetBinding(ConceptPluginsView.PluginsSourceProperty, new Binding("PluginFiles") { Source = this, Mode = BindingMode.OneWay });

            bool? dialogResult = WindowEditSingleContent.CreateExecute(CreateVisual(pluginsView, lastError), Intl.Text("OStudioFramework.Configuration.PluginError", "Update your plugins"));

            // Any result other than true, including null, counts as cancel.
            if (dialogResult == true)
            {
                UserOptions.WriteStrings(EntryPluginFiles, OStudioUtils.TryGetRelativePaths(PluginFiles));
                // If loading reports messages, LoadAssemblies calls Edit again with them, so
                // dialogs can nest, each with its own handler subscription.
                LoadAssemblies();

                if (OStudioController.Options != null)
                    OStudioController.Options.Update();
            }
            else
                FillPluginFiles(backup);

            pluginsView.AfterPuoRestoration -= pluginsView_AfterPuoRestoration;
            pluginsView.BeforePuoRestoration -= DoBeforePuoRestoration;
            // Removal works with a fresh delegate because delegates compare equal on target and
            // method.
            PluginFiles.CollectionChanged -= new NotifyCollectionChangedEventHandler(PluginFilesCollectionChanged);
        }
        
        /// <summary>Handles the AfterPuoRestoration event of the pluginsView control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void pluginsView_AfterPuoRestoration(object sender, RoutedEventArgs e)
        {
            OStudioUtils.ReloadPuo();
            // False keeps a load failure here from opening a second editor on top of the open one.
            LoadPlugins(false);
            UserOptions.WriteString("LastSolution", _backupSolutionPath);
        }
        
        /// <summary>Does the before puo restoration.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void DoBeforePuoRestoration(object sender, RoutedEventArgs e)
        {
            _backupSolutionPath = UserOptions.ReadString("LastSolution", "");
        }
        
        /// <summary>Creates the visual.</summary>
        /// <param name="control">The control.</param>
        FrameworkElement CreateVisual(Control control, string lastError)
        {
            // Null or empty text returns the control itself with no wrapper.
            if (String.IsNullOrEmpty(lastError))
                return control;

            DockPanel dockPanel = new DockPanel();

            PluginWarningMessage warningControl = new PluginWarningMessage();
            warningControl.Message = Intl.Text("OStudioFramework.Configuration.PluginLoadingError", "Some warnings appeared when load plugins. \nSee log file for more informations.");
            DockPanel.SetDock(warningControl, Dock.Top);

            // The control is added last, and a DockPanel's last child fills the remaining space by
            // default, so the list takes what the warning leaves.
            DockPanel.SetDock(control, Dock.Bottom);

            dockPanel.Children.Add(warningControl);
            dockPanel.Children.Add(control);

            return dockPanel;
        }

        /// <summary>Loads the assemblies.</summary>
        void LoadAssemblies(bool promptEditionWindow = true)
        {
            MessageCollection messageCollector = new MessageCollection();

            PluginClassManager.LoadAssemblies(PluginFiles.ToArray(), messageCollector);

            // On first run with messages, the puo file is reinitialized and the stored list read
            // again instead of prompting.
            if (OStudioUtils.FirstRun == true && messageCollector.Count > 0)
            {
                ConceptUtilsUtils.InitializePuoFile(true);
                LoadPlugins();
            }
            else if (messageCollector.Count > 0 && promptEditionWindow)
                Edit(messageCollector.Text);
        }

        internal void LoadPlugins(bool promptEditionWindow = true)
        {
            // With no stored entry nothing happens and PluginFiles keeps its current contents.
            if (UserOptions.HasItem(EntryPluginFiles))
            {
                MessageCollection messageCollector = new MessageCollection();
                FillPluginFiles(OStudioUtils.TryGetAbsolutePaths(UserOptions.ReadStrings(EntryPluginFiles, messageCollector)));
                LoadAssemblies(promptEditionWindow);
            }
        }

        /// <summary>Fills the plugin files.</summary>
        /// <param name="array">The array.</param>
        private void FillPluginFiles(IEnumerable<string> array)
        {
            // The diff keeps existing entries in place and appends new ones, e.g. {a, b} filled
            // with {b, c} removes a and adds c to give {b, c}; Except yields distinct values, so a
            // repeated path is added once.
            var removeItems = PluginFiles.Except(array).ToArray();
            var addItems = array.Except(PluginFiles).ToArray();
            foreach (string item in removeItems)
                PluginFiles.Remove(item);
            foreach (string item in addItems)
                PluginFiles.Add(item);
        }

        /// <summary>Plugins the files collection changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        void PluginFilesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removal does not unload anything; only added paths are loaded.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                MessageCollection messageCollector = new MessageCollection();
                PluginClassManager.LoadAssemblies(e.NewItems.OfType<string>().ToArray(), messageCollector);
            }

            // Runs for every action, so the stored list always mirrors the collection during
            // editing.
            UserOptions.WriteStrings(EntryPluginFiles, OStudioUtils.TryGetRelativePaths(PluginFiles));
        }
    }
}
