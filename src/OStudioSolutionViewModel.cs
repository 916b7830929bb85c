/*
 * View model of the start page that builds two menu trees. SolutionElements holds the start
 * commands and the recent solutions and projects. FeaturesElements holds documentation links and
 * the license and feedback commands. CreateMenu rebuilds both trees from scratch when the object
 * is constructed and whenever OStudioController's recent solution or project list changes. Each
 * rebuild raises PropertyChanged for both properties so views bound to them pick up the new
 * instances.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

using Telerik.Windows.Controls;

using Concept.Utils;
using Concept.Utils.Wpf;

namespace OStudioFramework
{
    /*============================================================================*/
    /// <summary>
    /// View model of the start page menus.
    /// </summary>
    /*============================================================================*/
    public class OStudioSolutionViewModel : INotifyPropertyChanged
    {
        public const string IsClosedAfterLoadEntry = "IsClosedAfterLoad";
        public const string IsShowOnStartupEntry = "IsShowOnStartup";

        /// <summary>
        /// Link targets opened through OStudioUtils.CreateGoToUrlCommand when CreateMenu builds the
        /// What's New folder.
        /// </summary>
        public const string LiveTuningUrl = "http://www.vendor-software.example/links/oStudio-2013-sp1-LiveTuningUrl";
        public const string OcfApiUrl = "http://www.vendor-software.example/links/oStudio-2013-sp1-OcfApiUrl";
        public const string OcfEmbeddedUrl = "http://www.vendor-software.example/links/oStudio-2013-sp1-OcfEmbeddedUrl";

        /// <summary>
        /// Relative path, resolved against the executable folder.
        /// </summary>
        public const string LiveTuningDocumentation = @".\Doc\Live Tuning - User's Guide.pdf";
        /// <summary>
        /// Documentation links used by the Getting Started folder.
        /// </summary>
        public const string ConceptRtDocumentation = "http://www.vendor-software.example/links/oStudio-2013-sp1-ConceptRt-Documentation";
        public const string ConceptHmiDocumentation = "http://www.vendor-software.example/links/oStudio-2013-sp1-ConceptHmi-Documentation";

        /// <summary>
        /// These strings must equal the property names, since CreateMenu raises PropertyChanged
        /// with them.
        /// </summary>
        public const string SolutionElementsPropertyName = "SolutionElements";
        public const string FeaturesElementsPropertyName = "FeaturesElements";

        private WpfCommand _commandLiveTuningDocumentation;

        /// <summary>
        /// The menu is built first. From then on, each change to either recent list rebuilds both
        /// trees, not only the affected folder.
        /// </summary>
        public OStudioSolutionViewModel()
        {
            CreateMenu();

            OStudioController.RecentSolutions.CollectionChanged += delegate { this.CreateMenu(); };
            OStudioController.RecentProjects.CollectionChanged += delegate { this.CreateMenu(); };
        }

        #region Properties

        /// <summary>
        /// Replaced by a new instance on each rebuild rather than modified, which is why CreateMenu
        /// raises change notifications.
        /// </summary>
        public ApplicationFunctionRoot SolutionElements { get; private set; }
        public ApplicationFunctionFolder FeaturesElements { get; private set; }

        public WpfCommand CommandLiveTuningDocumentation
        {
            get
            {
                if (_commandLiveTuningDocumentation == null)
                {
                    _commandLiveTuningDocumentation = new WpfCommand();
                    _commandLiveTuningDocumentation.Executed += delegate
                    {
                        // The relative path is resolved before the existence check. A missing file
                        // shows a warning instead of calling Process.Start.
                        string documentation = OStudioUtils.TryGetAbsolutePath(LiveTuningDocumentation);
                        if (System.IO.File.Exists(documentation))
                            System.Diagnostics.Process.Start(documentation);
                        else
                            ConceptMessage.ShowWarning(Intl.Text("OStudioFramework.OStudioSolutionViewModel.NoLiveTuningDoc", "LiveTuning documentation is no more available."));
                    };
                }

                return _commandLiveTuningDocumentation;
            }
        }

        public Concept.Utils.Wpf.WpfCommand CommandNewProject
        {
            // Not cached: each read calls OStudioUtils.CreateNewProjectCommand again, unlike the
            // lazily stored commands around it.
            get { return OStudioUtils.CreateNewProjectCommand(null);  }
        }

        private WpfCommand _commandOpenSolution;
        public WpfCommand CommandOpenSolution
        {
            get
            {
                if (_commandOpenSolution == null)
                {
                    _commandOpenSolution = new WpfCommand();
                    _commandOpenSolution.Executed += delegate { OStudioSolution.Open(); };
                }
                return _commandOpenSolution;
            }
        }

        public IEnumerable<ApplicationFunctionCommand> RecentSolutions
        {
            // Built on each read from the current recent list; CreateMenu reads it during every
            // rebuild.
            get { return OStudioUtils.CreateRecentSolutionsApplicationFunctions(true); }
        }
        public IEnumerable<ApplicationFunctionCommand> RecentProjects
        {
            get { return OStudioUtils.RecentProjectsApplicationFunctions(true); }
        }

        #endregion

        /// <summary>
        /// Creates fresh trees each time and drops the previous ones. For example, SolutionElements
        /// ends up as a separator, then Start (New Project, Open Project), then Recent solutions,
        /// then Recent projects, with a separator before each of the last two.
        /// </summary>
        private void CreateMenu()
        {
            SolutionElements = new ApplicationFunctionRoot(new IntlText("OStudioFramework.OStudioSolutionViewModel.Title", "oStudio 2"), null);

            SolutionElements.AddNewSeparator();
            ApplicationFunctionFolder cbStart = SolutionElements.AddNewFolder(new IntlText("OStudioFramework.OStudioSolutionViewModel.Start", "Start"));
            cbStart.AddNewCommand(new IntlText("OStudioFramework.OStudioSolutionViewModel.NewProject", "New Project..."), null, CommandNewProject);
            cbStart.AddNewCommand(new IntlText("OStudioFramework.OStudioSolutionViewModel.OpenProject", "Open Project..."), null, CommandOpenSolution);

            SolutionElements.AddNewSeparator();
            SolutionElements.AddNewFolder(new IntlText("OStudioFramework.OStudioSolutionViewModel.RecentSolutions", "Recent solutions")).AddRange(RecentSolutions);

            SolutionElements.AddNewSeparator();
            SolutionElements.AddNewFolder(new IntlText("OStudioFramework.OStudioSolutionViewModel.RecentProjects", "Recent projects")).AddRange(RecentProjects);

            // Untitled, image-less container whose folders are the start-page feature groups.
            FeaturesElements = new ApplicationFunctionFolder(IntlText.Empty, (ImageSource)null);

            ApplicationFunctionFolder cbWhatsNew = FeaturesElements.AddNewFolder(
                new IntlText("OStudioFramework.OStudioSolutionViewModel.WhatsNew", "What's New"),
                OStudioUtils.CreateImage(typeof(OStudioSolutionViewModel), @"\Images\StartPage\WhatsNew.png"));
            cbWhatsNew.AddNewCommand(new IntlText("OStudioFramework.OStudioSolutionViewModel.LiveTuning", "Increase productivity with Live Tuning"), null, OStudioUtils.CreateGoToUrlCommand(LiveTuningUrl));
            cbWhatsNew.AddNewCommand(new IntlText("OStudioFramework.OStudioSolutionViewModel.OcfApi", "Interconnecting application with OcfApi"), null, OStudioUtils.CreateGoToUrlCommand(OcfApiUrl));
            cbWhatsNew.AddNewCommand(new IntlText("OStudioFramework.OStudioSolutionViewModel.OcfEmbedded", "Mastering embedded platform with OcfEmbedded"), null, OStudioUtils.CreateGoToUrlCommand(OcfEmbeddedUrl));

            FeaturesElements.AddNewSeparator();
            ApplicationFunctionFolder cbGettingStarted = FeaturesElements.AddNewFolder(
                new IntlText("OStudioFramework.OStudioSolutionViewModel.GettingStarted", "Getting Started"),
                OStudioUtils.CreateImage(typeof(OStudioSolutionViewModel), @"\Images\StartPage\GettingStarted.png"));
            // The only local document: it uses the cached command that checks the PDF exists,
            // while the other two entries open web links.
            cbGettingStarted.AddNewCommand(new IntlText("OStudioFramework.OStudioSolutionViewModel.HowToUseLiveTuning", "How to use LiveTuning"), null, this.CommandLiveTuningDocumentation);
            cbGettingStarted.AddNewCommand(new IntlText("OStudioFramework.OStudioSolutionViewModel.HowToUseConceptRt", "How to develop with ConceptRT"), null, OStudioUtils.CreateGoToUrlCommand(ConceptRtDocumentation));
            cbGettingStarted.AddNewCommand(new IntlText("OStudioFramework.OStudioSolutionViewModel.HowToUseConceptHmi", "How to develop with ConceptHMI"), null, OStudioUtils.CreateGoToUrlCommand(ConceptHmiDocumentation));


            FeaturesElements.AddNewSeparator();
            ApplicationFunctionFolder cbEnhancements = FeaturesElements.AddNewFolder(
                new IntlText("OStudioFramework.OStudioSolutionViewModel.Enhancements", "Enhancements"),
                OStudioUtils.CreateImage(typeof(OStudioSolutionViewModel), @"\Images\StartPage\Enhancements.png"));
            // Taken from MainViewModel.Instance at every rebuild, so the license and feedback
            // entries reuse the main view model's commands.
            cbEnhancements.AddNewCommand(new IntlText("OStudioFramework.OStudioSolutionViewModel.Register", "Manage your license"), null, MainViewModel.Instance.CommandRegister);
            cbEnhancements.AddNewCommand(new IntlText("OStudioFramework.OStudioSolutionViewModel.Feedback", "Send your feedback"), null, MainViewModel.Instance.CommandFeedback);

            // Raised only after both trees are fully built.
            DoPropertyChanged(SolutionElementsPropertyName);
            DoPropertyChanged(FeaturesElementsPropertyName); 
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// If no handler is attached, nothing is raised.
        /// </summary>
        protected void DoPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
