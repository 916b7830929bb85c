using System;
using System.Collections.Generic;
using System.IO;
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;
using System.Windows;
using System.ComponentModel;
using Microsoft.Win32;

namespace OStudioFramework
{
    /// <summary>
    /// Represent a project context (special kind of <see cref="OStudioSolutionItem"/> )
    /// </summary>
    [OStudioFileExtension("proj")]
    [OStudioFileFilter("OStudio Project(*.proj)|*.proj|All files (*.*)|*.*")]
    public abstract class OStudioProject : OStudioSolutionItem, ISavableElement, IErrorProvider
    {
        #region Statics methods

        /// <summary>
        /// Load a project from a file (must be a <see cref="OStudioProject.FileExtension"/> file (by default ".proj")
        /// </summary>
        /// <param name="fileName">Path of the file to load</param>
        /// <returns>Loaded project or null if the loading failed</returns>
        public static OStudioProject Load(string fileName, ConceptFactories factories, IMessageCollector messageCollector)
        {
            // A missing file is reported to the collector and gives null. A store that fails to
            // load gives null with no extra message here.
            if (File.Exists(fileName))
            {
                XmlDataStore store = new XmlDataStore();
                if (ConceptModelUtils.LoadStoreFromFile(store, fileName, messageCollector))
                {
                    // A non-empty Factory entry marks the current format. Anything else is tried
                    // as the older layout.
                    if (store.ReadString("Factory", string.Empty, null) != string.Empty)
                    {
                        OStudioProject project = ConceptElement.CreateObjectFromFile(fileName, factories, messageCollector, null) as OStudioProject;
                        if (project != null)
                        {
                            project.FileName = fileName;
                            // A project with load warnings stays marked modified, because ReadFrom
                            // sets that flag.
                            if (!project.HasError)
                            {
                                project.HasBeenModified = false;
                            }
                        }
                        return project; 
                    }
                    else
                    {
                        return LoadLiveTuning2012(fileName, factories, messageCollector, store);
                    }
                }
            }
            else
            {
                messageCollector.Add(Intl.Format("OStudioFramework.OStudioProject.FileNotFound", "File not found {0}", fileName));
            }
            return null;
        }

        private static OStudioProject LoadLiveTuning2012(string fileName, ConceptFactories factories, IMessageCollector messageCollector, XmlDataStore store)
        {
            // Both entries must be present. Otherwise, or if the user cancels, null is returned
            // without a message.
            bool isLivetuning2012 = store.HasItem("OcfConnections") && store.HasItem("OcfRetrievers");
            if (isLivetuning2012)
            {
                if (ConceptMessage.ShowWarning(Intl.Text("OStudioFramework.OStudioProject.UpdateProject", "This project use an earlier version of oStudio. Do you want to update your project ? \n(The compatibility with older versions will be lost)"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    string xml = store.Xml;
                    // Plain text replacements match only these exact tags, without attributes or
                    // whitespace. The Project content is wrapped as a Component with a fixed
                    // Factory and Name, and Paths becomes Pathes.
                    xml = xml.Replace("<Factory>TuningStudioBase.", "<Factory>LiveTuning.");
                    xml = xml.Replace("<Paths>", "<Pathes>");
                    xml = xml.Replace("</Paths>", "</Pathes>");
                    xml = xml.Replace("<Project>", "<Component><Factory>LiveTuning.LiveTuningProject</Factory><Name>Project</Name><Data>");
                    xml = xml.Replace("</Project>", "</Data></Component>");
                    store.Xml = xml;
                    OStudioProject project = ConceptElement.CreateObjectFromNode(store, factories, messageCollector) as OStudioProject;
                    if (project != null)
                    {
                        project.FileName = fileName;
                        // The converted project is marked unsaved so that it is written in the new
                        // layout.
                        project.HasBeenModified = true;
                    }
                    return project;
                }
            }

            return null;
        }

        public static bool SavingOnlySolution
        {
            get;
            set;
        }

        /// <summary>
        /// Save a project to a file (.proj)
        /// </summary>
        /// <param name="project">Project to save</param>
        public static bool Save(OStudioProject project)
        {
            // While this flag is set, nothing is written, the modified flag is left as it was, and
            // the call still reports success.
            if (!SavingOnlySolution)
            {
                //If the project has no absolute filename
                if (string.IsNullOrEmpty(project.FilePath))
                {
                    // SaveAs sets FileName and calls back into Save. That nested call then takes
                    // the direct branch because FilePath is no longer empty.
                    if (!SaveAs(project))
                    {
                        return false;
                    }
                }
                else
                {
                    try
                    {
                        //Save it to it's filename
                        ConceptElement.SaveObjectToFile(project, project.FileName);
                    }
                    catch (Exception e)
                    {
                        // On a write failure the warning is shown and the project stays marked
                        // modified, although writing its data has cleared the flag.
                        ConceptMessage.ShowWarning(e.Message);
                        project.HasBeenModified = true;
                        return false;
                    }
                }
                project.HasBeenModified = false;
                return true;
            }
            return true;
        }
        /// <summary>
        /// Save As ... the project and ask for a filename
        /// </summary>
        /// <param name="project">project to save</param>
        /// <returns>true if saved or false if the user cancel</returns>
        public static bool SaveAs(OStudioProject project)
        {
            SaveFileDialog dlg = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
            dlg.Filter = project.FileFilter;
            dlg.DefaultExt = project.FileExtension;
            dlg.FileName = project.Name;
            // ShowDialog returns a nullable; only an explicit true continues, so closing the
            // dialog counts as a cancel.
            if (dlg.ShowDialog() == true)
            {
                project.FileName = dlg.FileName;
                // Setting FileName changes Name, so the displayed name is refreshed.
                project.DoPropertyChanged("DisplayName");
                if (Save(project))
                {
                    // The file is added to the recent list only after a successful save.
                    OStudioController.AddRecentProject(dlg.FileName);
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }
        public static event EventHandler ProjectCreated;
        #endregion

        #region Constructors
        protected OStudioProject()
        {
            // This is raised from the base constructor, so handlers see the object before any
            // derived constructor has run.
            if(ProjectCreated != null)
            {
                ProjectCreated(this, EventArgs.Empty);
            }
        }
        #endregion

        #region "Properties"
        /// <summary>
        /// Filename absolute of the project with extension (<see cref="OStudioFramework.OStudioFileExtensionAttribute"/>)
        /// </summary>
        public string FileName
        {
            get
            {
                // The extension always comes from the type attribute. Setting "C:\work\demo.xml"
                // gives FilePath "C:\work" and Name "demo", and this getter then returns
                // "C:\work\demo.proj". A null FilePath makes Path.Combine throw.
                return Path.Combine(FilePath, Name + "." + FileExtension);
            }
            set
            {
                FilePath = Path.GetDirectoryName(value);
                Name = Path.GetFileNameWithoutExtension(value);
                DoPropertyChanged("Details");
            }
        }
        /// <summary>
        /// Folder or physical location of the project
        /// </summary>
        public string FilePath
        {
            get; set;
        }
        /// <summary>
        /// Get the file name with path
        /// </summary>
        public override IntlText Location
        {
            get
            {
                return new IntlText(FileName);
            }
        }

        /// <summary>
        /// Get the default context menu for an empty project 
        /// (OpenFolder, Rename, Delete)
        /// </summary>
        protected override IEnumerable<ApplicationFunction> DynamicContextMenu
        {
            get
            {
                return ContextFunctions;
            }
        }

        private IList<ApplicationFunction> _functions;
        private IEnumerable<ApplicationFunction> ContextFunctions
        {
            get
            {
                // The menu is built once per instance; later calls return the same list.
                if(_functions == null)
                {
                    _functions = new List<ApplicationFunction>();
                    _functions.Add(OStudioUtils.CreateOpenFolderInExplorer(this));
                    _functions.Add(new ApplicationFunctionSeparator());
                    _functions.Add(OStudioUtils.CreateRenameFunction(this));
                    _functions.Add(OStudioUtils.CreateUnloadFunction(this));
                    _functions.Add(OStudioUtils.CreateDeleteFunction(this));
                }
                return _functions;
            }
        }

        #endregion

        #region Serialization
        /// <summary>
        /// Serialize the project to a <see cref="IDataStoreNode"/>
        /// </summary>
        /// <param name="node">Node to fill</param>
        public override void WriteTo(IDataStoreNode node)
        {
            base.WriteTo(node);
            // The file now matches the current state, so any earlier load error is cleared.
            HasError = false;
            LastError = string.Empty;
        }
        /// <summary>
        /// Deserialize the project from a <see cref="DataStoreNode"/>
        /// </summary>
        /// <param name="node">Node to read</param>
        /// <param name="factories">Factories for sub <see cref="ConceptObject"/></param>
        /// <param name="messageCollector">Message collector for warnings</param>
        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            HasError = false;
            LastError = string.Empty;
            // Warnings are gathered locally so that they can be bundled into LastError. The
            // caller's collector receives one summary line per project instead of each warning.
            MessageCollection collectorLocal = new MessageCollection();
            base.ReadFrom(node, factories, collectorLocal);
            if (collectorLocal.Count > 0)
            {
                string errorMessage = Intl.Format("OStudioFramework.OStudioProject.LoadWarning", "Warning occured loading the projet \"{0}\".\nSee the warnings for more informations.",Name);
                messageCollector.Add(errorMessage);
                HasError = true;
                LastError = string.Format("{0} \n\n{1}", errorMessage, collectorLocal.Text);
                // A project loaded with warnings counts as unsaved.
                HasBeenModified = true;
            }

        }
        #endregion

        #region Files (filter, extension)

        private string _filter;

        /// <summary>
        /// Get the file filter for open and save dialog
        /// (<see cref="OStudioFramework.OStudioFileFilterAttribute"/>)
        /// </summary>
        public string FileFilter
        {
            get
            {
                if (_filter == null)
                {
                    // Read from the runtime type and cached per instance, so a derived class's
                    // attribute applies.
                    _filter = OStudioUtils.GetAttributeFileFilter(GetType());
                }
                return _filter;
            }
        }
        
        private string _extension;
        /// <summary>
        /// Get the file extension for open and save dialog
        /// (<see cref="OStudioFramework.OStudioFileExtensionAttribute"/>)
        /// </summary>
        public string FileExtension
        {
            get
            {
                if (_extension == null)
                {
                    _extension = OStudioUtils.GetAttributeFileExtension(GetType());
                }
                return _extension;
            }
        }

        #endregion
        
        #region Interface ISavableElement
        /// <summary>
        /// Load the project (ISavableElement implementation)
        /// </summary>
        public virtual void Load()
        {
        }
        /// <summary>
        /// Unload the project (ISavableElement implementation)
        /// </summary>
        public virtual void Unload()
        {
        }
        /// <summary>
        /// ISavableElement interface implementation 
        /// </summary>
        string ISavableElement.Filename
        {
            get
            {
                return FileName;
            }
            set
            {
                FileName = value;
            }
        }
        /// <summary>
        /// Call the static method <see cref="OStudioProject.Save"/>
        /// </summary>
        void ISavableElement.Save()
        {
            Save(this);
        }
        /// <summary>
        /// Call the static method <see cref="OStudioProject.SaveAs"/>
        /// </summary>
        void ISavableElement.SaveAs()
        {
            SaveAs(this);
        }

        /// <summary>
        /// Fully reload the project from the file
        /// </summary>
        void ISavableElement.Load()
        {
            // Nothing happens if the file is gone or the store fails to load. Messages gathered
            // here are not passed on.
            if (File.Exists(FileName))
            {
                //Read the store to have the data part
                XmlDataStore store = new XmlDataStore();
                MessageCollection messages = new MessageCollection();
                //If the store has been loaded correctly ...
                if (ConceptModelUtils.LoadStoreFromFile(store, FileName, messages))
                {
                    // Only the Data node is read back into this existing instance, so the object
                    // identity is kept.
                    IDataStoreNode node = store.GetNode("Data", false);
                    if (node != null)
                    {
                        ReadFrom(node, PluginClassManager.AllFactories, messages);
                        if (!HasError)
                        {
                            HasBeenModified = false;
                        }
                    }
                }
            }
        }
        #endregion

        #region IErrorProvider implementation
        private bool _hasError;
        public const string HasErrorPropertyName = "HasError";
        public bool HasError
        {
            get
            {
                return _hasError;
            }
            set
            {
                _hasError = value;
                // The change is raised on every set, even when the value is the same.
                DoPropertyChanged(OStudioProject.HasErrorPropertyName);
            }
        }
        private string _lastError;
        public const string LastErrorPropertyName = "LastError";
        public string LastError
        {
            get
            {
                return _lastError;
            }
            set
            {
                _lastError = value;
                DoPropertyChanged(OStudioProject.LastErrorPropertyName);
            }
        }
        #endregion
    }
}
