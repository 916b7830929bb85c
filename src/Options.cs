/*
 * Holds the per-plugin option and license components, persisted under the Options node of the user
 * preferences, and edits them in a dialog. Load reads that node, and the ReadFrom override then
 * runs Update, which adds an entry for each concrete plugin-info type with no entry yet, saves
 * when any were added and registers licenses. Edit rebuilds the views and snapshots the XML, skin,
 * skin color and language. OK saves; otherwise the options are reloaded if their XML changed, and
 * the previous appearance and language are applied again.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Concept.Components;
using Concept.Utils;
using Concept.Utils.UserPreference;
using Concept.Utils.Wpf;
using Concept.Model;
using Concept.Model.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace OStudioFramework
{
    [ConceptLargeImage(typeof(Options), "Images/Toolbar/MenuOptions.png")]
    [ConceptSmallImage(typeof(Options), "Images/Menu/Options.png")]
    ///<summary>Represents the options.</summary>
    public class Options : ConceptComponent
    {
        const string OptionsEntry = "Options";

        public Options()
        {
            OptionViews = new ObservableCollection<FrameworkElement>();
            Load();
        }

        /// <summary>Gets the collection of options views.</summary>
        public ObservableCollection<FrameworkElement> OptionViews { get; private set; }

        /// <summary>Opens the dialog.</summary>
        public void Edit()
        {
            // Views are rebuilt on every call: skins and languages first, then one view per plugin
            // that has an options component.
            OptionViews.Clear();
            OptionViews.Add(new ConceptSkinsView());
            OptionViews.Add(new ConceptLanguagesView() { IsAdminMode = false });

            foreach (OStudioPluginInfos pluginInfos in PluginsInfos)
                if (pluginInfos.OStudioOptions.Component != null)
                    OptionViews.Add(pluginInfos.OStudioOptions.Component.GetView(""));

            OStudioOptionsEditor editor = new OStudioOptionsEditor();
            editor.DataContext = this;
            editor.OptionViews = OptionViews;
            editor.Width = 820;
            editor.Height = 400;

            string oldSkinName = ConceptStyle.SelectedSkinName;
            string oldSkinColorName = ConceptStyle.SelectedSkinColorName;
            string oldLanguageCode = Intl.Dictionnary.SelectedLanguageCode;
            
            // The serialized form serves as the change check on cancel.
            string backup = this.ToXml();
            bool? dialogResult = WindowEditSingleContent.CreateExecute(editor, Intl.Text("OStudioFramework.Options.Title", OptionsEntry), false, true);
            
            if (dialogResult == true)
            {
                Save();
                return;
            }

            // Reloading goes through ReadFrom, so Update and license registration run again.
            if (!StringUtils.SameText(this.ToXml(), backup))
                Load();

            // Both checks test the skin name, so an empty skin name skips restoring the color as
            // well.
            if (oldSkinName != string.Empty)
                ConceptStyle.ApplySkin(oldSkinName);

            if (oldSkinName != string.Empty)
                ConceptStyle.ApplySkinColor(oldSkinColorName);

            // The language is restored on every cancel, changed or not.
            Intl.Dictionnary.SelectedLanguageCode = oldLanguageCode;
            return;
        }

        /// <summary>Loads the options from the user preferences.</summary>
        internal void Load()
        {
            // Passing true creates the node when nothing is stored, so that ReadFrom, and with it
            // Update, runs on a fresh profile too.
            IDataStoreNode node = UserOptions.GetNode(OptionsEntry, true);

            // A null node leaves the current values, and Update is not run.
            if (node != null)
                ReadFrom(node, this.AllConceptFactories(), null);
        }

        /// <summary>Saves the options to the user preferences.</summary>
        internal void Save()
        {
            IDataStoreNode node = UserOptions.GetNode(OptionsEntry, true);
            // WriteTo does not call ReadFrom, so saving from Update does not run Update again.
            WriteTo(node);
        }

        [ConceptAutoCreate]
        public ConceptDynamicList<OStudioPluginInfos> PluginsInfos { get; protected set; }

        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            base.ReadFrom(node, factories, messageCollector);
            Update();
        }

        ///<summary>
        ///Updates component's list.
        ///</summary>
        internal void Update()
        {
            // Counts new entries so a save happens only when the list actually grew.
            int countAdded = 0;
            foreach (Type type in PluginClassManager.ConceptElementClassList)
            {
                if (OStudioUtils.GetAttributePluginInfos(type) && !type.IsAbstract)
                {
                    bool found = false;
                    foreach (OStudioPluginInfos pluginInfos in PluginsInfos)
                    {
                        // One matching entry is enough; the scan stops at the first.
                        if (pluginInfos.GetType().IsA(type))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // The entry is built through a factory for the plugin type and appended.
                        PluginsInfos.AddNew(new ConceptFactory(type));
                        countAdded++;
                    }
                }
            }

            if (countAdded > 0)
                Save();

            // Runs on every Update, whether or not entries were added.
            RegisterOStudioLicenses();
        }
        
        /// <summary>Registers the OStudio licenses.</summary>
        void RegisterOStudioLicenses()
        {
            // Entries whose license component is null are skipped.
            foreach (OStudioPluginInfos info in PluginsInfos.Where(info => info.OStudioLicense.Component != null))
            {
                LicenseRepository.Instance.AddInternalLicense(info.OStudioLicense.Component);
            }
        }
    }
}
