/*
 * Options component that keeps a list of plugin assembly paths. Whenever the list changes, it
 * loads the paths through PluginClassManager and then raises PluginChanged. WriteTo stores the
 * paths relative through OStudioUtils, and ReadFrom turns them back into absolute paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Concept.Utils;
using Concept.Model;

namespace OStudioFramework
{
    public abstract class OStudioOptionsWithPlugins : OStudioOptions
    {
        private ObservableCollection<string> _files;
        private bool _messageDisplayed = false;


        public event EventHandler PluginChanged;
        protected virtual void OnPluginChanged()
        {
            if (PluginChanged != null)
                this.PluginChanged(this, EventArgs.Empty);
        }

        void LoadAssemblies()
        {
            // Passes the complete current list on every change, not just the added or removed
            // file.
            PluginClassManager.LoadAssemblies(this.PluginFiles.ToArray());

            this.OnPluginChanged();
        }

        #region Properties & Fields

        public IList<string> PluginFiles
        {
            get
            {
                if (_files == null)
                {
                    _files = new ObservableCollection<string>();
                    // Any change reloads, including Clear. Through the setter, assigning three
                    // files calls LoadAssemblies four times: once for the clear and once per add.
                    _files.CollectionChanged += delegate { LoadAssemblies(); };
                }

                return _files;
            }
            protected set
            {
                // Uses the getter so that _files and its handler exist before the loop adds to
                // _files.
                this.PluginFiles.Clear();

                foreach (var file in value)
                    _files.Add(file);
            }
        }

        #endregion

        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            base.ReadFrom(node, factories, messageCollector);
            // Assigning the property replaces the list item by item, so reading options triggers
            // plugin loading.
            this.PluginFiles = OStudioUtils.TryGetAbsolutePaths(node.ReadStrings("PluginFiles"));
        }

        public override void WriteTo(IDataStoreNode node)
        {
            base.WriteTo(node);
            node.WriteStrings("PluginFiles", OStudioUtils.TryGetRelativePaths(this.PluginFiles));
        }
    }
}
