/*
 * Drives start-up and shutdown for oStudio. The first Start runs one-time setup (license, recent
 * lists, configuration, options, plugins) and opens a solution, file or project type chosen from
 * the command-line arguments; later calls only repeat the argument handling. The recent solution
 * and project lists are shared static state: they are read from user preferences as absolute
 * paths, kept most-recent-first and capped, and Stop writes them back as relative paths. Argument
 * handling ends in LoadSolution, which chooses between reloading the last solution and starting a
 * new one.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shell;
using Concept.Utils;
using Concept.Utils.Wpf;
using Concept.Components;
using Concept.Model;
using System.IO;

namespace OStudioFramework
{
  public static class OStudioController
  {
    public const string SolutionPropertyName="Solution";

    #region Static initialization

    /// <summary>
    /// Caps on the recent lists: once a list grows past its cap, the add methods drop its oldest
    /// entry. The "Entry" constants are the user-preference keys the lists are stored under.
    /// </summary>
    private const int MaxRecentSolutionEntries=5;
    const string RecentSolutionsEntry="RecentSolutions";
    private const int MaxRecentProjectEntries=10;
    const string RecentProjectsEntry="RecentProjects";
    /// <summary>
    /// Command-line switches. InitializeSolution splits arguments on '/', so it puts the slash back
    /// before comparing a piece with these prefixes.
    /// </summary>
    const string FactoryCommand = "/Project=";
    const string OpenSolutionTreeViewCommand = "/OpenSolutionView";
    
    /// <summary>
    /// The single jump list that ManageJumpList hands to the WPF shell.
    /// </summary>
    private static readonly JumpList _jumpList = new JumpList();

    /// <summary>
    /// Set after the first Start, even one that threw, so later Start calls skip setup and only
    /// handle arguments.
    /// </summary>
    private static bool _isInitialized=false;

    public static void Start (string[] mainArgs)
    {
      try
      {
        // First call only: the solution is opened after configuration and options exist. The
        // assembly-change handler is attached last, so it reacts only to changes after the first
        // plugin load.
        if (!_isInitialized)
        {
          InitializeLicense();
          InitializeRecents();
          InitializeConfiguration();
          InitializeOptions();
          InitializeSolution(mainArgs);
          OStudioUtils.InitializePlugins();
          ConceptUtilsUtils.ApplicationAssembliesCollectionChanged.Event+=ApplicationAssembliesCollectionChanged_Event;
        }
        else
        {
          InitializeSolution(mainArgs);
        }
      }
      catch (Exception exception)
      {
        // A failure during start-up is shown to the user and not rethrown; _isInitialized is still
        // set below.
        WindowExceptionDisplayer.CreateExecute(exception, true);
      }
      _isInitialized=true;
    }

    /// <summary>
    /// Relies on InitializeRecents having run, because both lists are null until then.
    /// </summary>
    public static void Stop()
    {
      UserPreference.UserOptions.WriteStrings(RecentSolutionsEntry, OStudioUtils.TryGetRelativePaths(RecentSolutions));
      UserPreference.UserOptions.WriteStrings(RecentProjectsEntry, OStudioUtils.TryGetRelativePaths(RecentProjects));
      OStudioUtils.FinalizeLogger();
    }

    public static Configuration Configuration { get; set; }

    public static bool KeepDataFilesLocally { get; set; }

    public static Options Options { get; set; }

    public static OStudioSolution Solution { get; internal set; }

    public static ObservableCollection<string> RecentSolutions { get; private set; }

    public static ObservableCollection<string> RecentProjects { get; private set; }

    /// <summary>
    /// Reads both lists from user preferences, with null as the default when absent. Stored
    /// relative paths are made absolute again, and the recent solutions are then published to the
    /// jump list.
    /// </summary>
    public static void InitializeRecents()
    {
      RecentSolutions = new ObservableCollection<string>(OStudioUtils.TryGetAbsolutePaths(
        UserPreference.UserOptions.ReadStrings(RecentSolutionsEntry, null)));
      RecentProjects = new ObservableCollection<string>(OStudioUtils.TryGetAbsolutePaths(
        UserPreference.UserOptions.ReadStrings(RecentProjectsEntry, null)));
      ManageJumpList();
    }

    /// <summary>
    /// Moves or inserts filename at the top of the recent solutions; the unmanaged solution file is
    /// never added. Example with the cap of 5: [a,b,c,d,e] plus f gives [f,a,b,c,d,e], and index 5
    /// (e) is removed. Adding c instead gives [c,a,b,d,e], with no trim.
    /// </summary>
    public static void AddRecentSolution(string filename)
    {
      if (filename != OStudioSolution.FullUnmanagedSolutionFilename)
      {
        if ((RecentSolutions.Count != 0) && (RecentSolutions[0] == filename)) return;
        if (RecentSolutions.Contains(filename))
        {
          RecentSolutions.RemoveAt(RecentSolutions.IndexOf(filename));
        }
        RecentSolutions.Insert(0, filename);
        if (RecentSolutions.Count > MaxRecentSolutionEntries)
        {
          // Remove last item
          RecentSolutions.RemoveAt(MaxRecentSolutionEntries);
        }
      }
    }

    /// <summary>
    /// Removes only the first matching entry; a filename not in the list is ignored.
    /// </summary>
    public static void RemoveRecentSolution(string filename)
    {
      if (RecentSolutions.Contains(filename))
      {
        RecentSolutions.Remove(filename);
      }
    }

    /// <summary>
    /// Same most-recent-first logic as AddRecentSolution with a cap of 10, but no file is excluded.
    /// </summary>
    public static void AddRecentProject(string filename)
    {
      if ((RecentProjects.Count!=0) && (RecentProjects[0]==filename)) return;
      if (RecentProjects.Contains(filename))
      {
        RecentProjects.RemoveAt(RecentProjects.IndexOf(filename));
      }
      RecentProjects.Insert(0, filename);
      if (RecentProjects.Count>MaxRecentProjectEntries)
      {
        // Remove last item
        RecentProjects.RemoveAt(MaxRecentProjectEntries);
      }
    }

    public static void RemoveRecentProject(string filename)
    {
      if (RecentProjects.Contains(filename))
      {
        RecentProjects.Remove(filename);
      }
    }

    /// <summary>
    /// Only recent solutions whose file still exists go into the shell's recent category. The list
    /// is then attached to Application.Current, so a running WPF application is required.
    /// </summary>
    private static void ManageJumpList()
    {
      // Fill the recently open solution list
      foreach (string filename in RecentSolutions)
      {
        if (File.Exists(filename))
        {
          JumpList.AddToRecentCategory(new JumpPath { Path = filename });
        }
      }
      _jumpList.ShowRecentCategory=true;
      JumpList.SetJumpList(Application.Current, _jumpList);
    }

    private static void InitializeConfiguration()
    {
      Configuration=new Configuration();
    }
    /// <summary>
    /// OptionsInitialized fires only here, with null sender and arguments, so subscribers must
    /// attach before Start.
    /// </summary>
    private static void InitializeOptions()
    {
      Options=new Options();
      if (OptionsInitialized!=null)
      {
        OptionsInitialized(null, null);
      }
    }
    public static event EventHandler OptionsInitialized;

    /// <summary>
    /// With no arguments, the last solution is loaded. Otherwise each argument is split on '/' and
    /// each piece handled in turn: an existing file is opened, "Project=Key" goes to LoadFactory,
    /// "OpenSolutionView" restores the tree width, and anything else reloads the last solution.
    /// Example: "/Project=Foo" splits to "Project=Foo", which with the slash restored matches
    /// FactoryCommand.
    /// </summary>
    private static void InitializeSolution(string[] mainArgs)
    {
      if (mainArgs==null || mainArgs.Length==0)
      {
        LoadSolution();
      }
      else
      {
        foreach (string mainArg in mainArgs)
        {
          foreach (string cmd in mainArg.Split(new[]{'/'}, StringSplitOptions.RemoveEmptyEntries))
          {
            if (File.Exists(cmd))
            {
              LoadFile(cmd.Trim());
            }
            else if (("/"+cmd).StartsWith(FactoryCommand))
            {
              LoadFactory("/"+cmd.Trim());
            }
            else if (("/"+cmd).StartsWith(OpenSolutionTreeViewCommand))
            {
              // Has no effect unless a solution is already set by an earlier piece or an earlier
              // Start.
              OpenSolutionViewCommand();
            }
            else
            {
              LoadSolution();
            }
          }
        }
      } 
    }

    private static void InitializeLicense()
    {
      LicenseRepository.Instance.Initialize(TimeSpan.FromSeconds(2), 2);
    }
    
    /// <summary>
    /// A missing file is ignored. An "osn" extension opens the file as a solution; any other
    /// extension is matched against the file-extension attribute of each project factory type, and
    /// the first match opens it as a project. With no match, a warning is shown and the last
    /// solution is loaded.
    /// </summary>
    private static void LoadFile(string filename)
    {
      if (File.Exists(filename))
      {
        string extension=Path.GetExtension(filename).TrimStart('.');
        if (extension == "osn")
        {
          // Only one solution possible
          OStudioSolution.Open(filename);
        }
        else
        {
          // Project: verify the extension
          bool found=false;
          foreach (ConceptFactory factory in PluginClassManager.AllFactories.FactoriesOf(typeof(OStudioProject)))
          {
            if (OStudioUtils.GetAttributeFileExtension(factory.Type)==extension)
            {
              InitializeSolutionWithProject(filename);
              found=true;
              break;
            }
          }
          if (!found)
          {
            ConceptMessage.ShowWarning(Intl.Format("OStudioFramework.OStudioController.LoadingNotSupportedExtension", "The extension \"{0}\" is not supported in this version of oStudio!", extension));
            OStudioSolution.LoadLast();

          }
        }
      }
    }
    /// <summary>
    /// Takes the text after "/Project=" as a factory key, so "/Project=Foo" gives "Foo". An empty
    /// key just loads the last solution. A key whose factory is missing or doesn't build an
    /// OStudioProject gives a warning and then loads the last solution.
    /// </summary>
    private static void LoadFactory(string factoryCommand)
    {
      string factoryKey=factoryCommand.Substring(FactoryCommand.Length);
    
      if (factoryKey!=string.Empty)
      {
        // Command is valid
        ConceptFactory factory=PluginClassManager.AllFactories.Find(factoryKey);

          if (factory != null && factory.Type.IsA(typeof(OStudioProject)))
        {
          // Unique command, so we initialize a solution here, not later
          InitializeSolutionWithProject(factory);
        }
        else
        {
          ConceptMessage.ShowWarning(Intl.Format("OStudioFramework.OStudioController.UnvalidParameter", "Parameter \"{0}\" is not a valid project type!", factoryKey));
          OStudioSolution.LoadLast();
        }
      }
      else
      {
        OStudioSolution.LoadLast();
      }
    }

    /// <summary>
    /// Restores the solution tree panel to its last width.
    /// </summary>
    private static void OpenSolutionViewCommand()
    {
      if (Solution!=null)
      {
        Solution.TabTreeWidth = Solution.LastTabTreeWidth;
      }
    }

    /// <summary>
    /// If the created object is not an OStudioProject, the cast yields null and the project
    /// overload does nothing, so no solution is loaded either.
    /// </summary>
    private static void InitializeSolutionWithProject(ConceptFactory factory)
    {
      if (factory!=null)
      {
        InitializeSolutionWithProject(factory.CreateObject() as OStudioProject);
      }
    }
    /// <summary>
    /// Prepares a solution, then edits the project if that solution already contains this file, or
    /// else opens it from disk.
    /// </summary>
    private static void InitializeSolutionWithProject(string filename)
    {
      LoadSolution(true);
      OStudioProject project=OStudioSolution.FindProject(filename);
      if (project!=null)
      {
        OStudioUtils.Edit(project, true);
      }
      else
      {
        OStudioSolution.OpenProject(filename);
      }
    }
    private static void InitializeSolutionWithProject(OStudioProject project)
    {
      if (project!=null)
      {
        LoadSolution(true);
        Solution.AddToSolution(project, null);
      }
    }
    /// <summary>
    /// Without a project to open, the last solution is reloaded. When a project is being opened,
    /// the last solution is reloaded only if it was the unmanaged solution file; otherwise
    /// OStudioSolution.New(true) is called instead.
    /// </summary>
    private static void LoadSolution(bool openingProject=false)
    {
      if (!openingProject || OStudioSolution.LastFilePath==OStudioSolution.FullUnmanagedSolutionFilename)
      {
        OStudioSolution.LoadLast();
      }
      else
      {
        OStudioSolution.New(true);
      }
    }

    #endregion

    #region Static event handling

    /// <summary>
    /// Detaches itself while plugins are re-initialized, so that if that work raises the event
    /// again this handler is not re-entered. It re-attaches afterwards.
    /// </summary>
    private static void ApplicationAssembliesCollectionChanged_Event(object sender, EventArgs e)
    {
      ConceptUtilsUtils.ApplicationAssembliesCollectionChanged.Event-=ApplicationAssembliesCollectionChanged_Event;
      OStudioUtils.InitializePlugins();
      ConceptUtilsUtils.ApplicationAssembliesCollectionChanged.Event+=ApplicationAssembliesCollectionChanged_Event;
    }

    #endregion
  }
}
