/*
 * Holds the projects and folders of a solution or solution folder and serializes them. Each entry
 * becomes an indexed child node storing either a folder's name and nested data or a project's path
 * relative to the solution file; writing also saves each project to its own file. It also builds
 * the container's context menu, with commands to add new or existing projects and folders.
 */
using System.Collections.Generic;
using System.Linq;
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace OStudioFramework
{
  #region OStudioSolutionItems

  public class OStudioSolutionItems : ConceptDynamicList<OStudioSolutionItem>
  {
    #region Constants

    /// <summary>
    /// Entries are stored as child nodes named Item0, Item1 and so on, each with an IsFolder flag.
    /// </summary>
    const string ItemEntry = "Item";
    const string ProjectPathEntry = "ProjectPath";
    const string IsFolderEntry = "IsFolder";

    #endregion

    #region Implementation of Concept.Utils.IDataStoreObject

    /// <summary>
    /// Example: a folder "Docs" followed by a project writes Count=2, then Item0 with
    /// IsFolder=true, Name="Docs" and a Data node, then Item1 with IsFolder=false and a ProjectPath
    /// relative to OStudioSolution.LastFilePath. An item that is neither a folder nor a project
    /// gets only IsFolder=false.
    /// </summary>
    public override void WriteTo(IDataStoreNode node)
    {
      int index=0;
      node.WriteInt("Count", Count);
      foreach (OStudioSolutionItem item in Items)
      {
        IDataStoreNode child=node.GetNode(string.Format("{0}{1}", OStudioSolutionItems.ItemEntry, index++), true);
        child.WriteBool(IsFolderEntry, item is OStudioSolutionFolder);
        if (item is OStudioSolutionFolder)
        {
          child.WriteString("Name", item.Name);
          item.WriteTo(child.GetNode("Data", true));
        }
        else if (item is OStudioProject)
        {
          OStudioProject project=item as OStudioProject;
          child.WriteString(ProjectPathEntry, StringUtils.GetRelativeFilePath(project.FileName, OStudioSolution.LastFilePath));
          // Writing the list also saves each project's own file.
          OStudioProject.Save(project);
        }
      }
    }

    /// <summary>
    /// Rebuilds entries from Count and the ItemN nodes. A missing ItemN node is skipped, and an
    /// absent IsFolder flag counts as a folder. A project that fails to load sets ErrorOnLoading on
    /// the containing solution, which is found through the container chain.
    /// </summary>
    public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
    {
      OStudioSolution solution=ConceptModelUtils.FindContainerOfType<OStudioSolution>(this);
      solution.ErrorOnLoading=false;

      int count=node.ReadInt("Count", 0, messageCollector);
      for (int i=0; i<count; i++)
      {
        IDataStoreNode child=node.GetNode(string.Format("{0}{1}", ItemEntry, i), false);
        if (child!=null)
        {
          if (child.ReadBool(IsFolderEntry, true, messageCollector))
          {
            OStudioSolutionFolder item=new OStudioSolutionFolder();
            item.Name=child.ReadString("Name", Intl.Text("OStudioFramework.OStudioSolution.NewFolder", "New folder"), messageCollector);
            // A duplicate folder name read from the file is renamed, not rejected.
            if (!IsNameUnique(item, item.Name))
            {
              item.Name=GenerateUniqueName(item, item.Name);
            }
            // The folder is added before its data is read, so its own SolutionItems can reach the
            // containing solution through it.
            Add(item);
            item.ReadFrom(child.GetNode("Data", false), factories, messageCollector);
          }
          else
          {
            string projectFileName=child.ReadString(ProjectPathEntry, "", messageCollector);
            // A relative path is resolved against the solution file; an empty result means no
            // project is loaded.
            projectFileName=StringUtils.GetAbsoluteFilePath(projectFileName, OStudioSolution.LastFilePath);
            if (projectFileName!=string.Empty)
            {
              OStudioProject project=OStudioProject.Load(projectFileName, factories, messageCollector);
              if (project!=null)
              {
                Add(project);
                // A project that loads without error starts unmodified.
                if (!project.HasError) project.HasBeenModified=false;
              }
              else
              {
                solution.ErrorOnLoading=true;
              }
            }
          }
        }
      }
    }

    #endregion

    #region ContextMenu Management

    public IEnumerable<ApplicationFunction> ContextMenu
    {
      get { return CreateMenu(); }
    }

    /// <summary>
    /// Rebuilds the menu on each access: new project, existing project, new folder and a separator.
    /// When the container is not the solution, it adds rename and delete for the container, plus
    /// unload unless the container is a folder.
    /// </summary>
    private IEnumerable<ApplicationFunction> CreateMenu()
    {
      _functions=new List<ApplicationFunction>();
      ApplicationFunctionCommand fcAdd=new ApplicationFunctionCommand(
        OStudioUtils.IntlTextNewProject,
        new System.Windows.Media.Imaging.BitmapImage(ConceptUtilsWpfUtils.GetUri(typeof(OStudioSolution), "Images/Menu/NewProject.png", true)),
        OStudioUtils.CreateNewProjectCommand(this));
      ApplicationFunctionCommand fcAddExisting=new ApplicationFunctionCommand(
        OStudioUtils.IntlTextExistingProject,
        new System.Windows.Media.Imaging.BitmapImage(ConceptUtilsWpfUtils.GetUri(typeof(OStudioSolution), "Images/Menu/ExistingProject.png", true)),
        AddExistingProjectCommand);
      ApplicationFunctionCommand fcAddFolder=new ApplicationFunctionCommand(
        OStudioUtils.IntlTextNewFolder,
        new System.Windows.Media.Imaging.BitmapImage(ConceptUtilsWpfUtils.GetUri(typeof(OStudioSolution), "Images/Menu/Folder.png", true)),
        AddFolderCommand);
      
      _functions.Add(fcAdd);
      _functions.Add(fcAddExisting);
      _functions.Add(fcAddFolder);
      _functions.Add(new ApplicationFunctionSeparator());
      if (!(Container is OStudioSolution))
      {
        _functions.Add(OStudioUtils.CreateRenameFunction(Container));
        if (!(Container is OStudioSolutionFolder)) _functions.Add(OStudioUtils.CreateUnloadFunction(Container));
        _functions.Add(OStudioUtils.CreateDeleteFunction(Container));
      }
      return _functions;
    }

    /// <summary>
    /// Each access creates a new command whose handler lets the user pick a project file and opens
    /// it into this list.
    /// </summary>
    private WpfCommand AddExistingProjectCommand
    {
      get
      {
        _addExistingProjectCommand=new WpfCommand();
        _addExistingProjectCommand.Executed+=delegate(object sender, EventArgs<object> e)
          {
            Microsoft.Win32.OpenFileDialog dlg=ConceptUtilsWpfUtils.GetNewOpenFileDialog();
            dlg.Filter=OStudioSolution.OpenFilter(false);
            if (dlg.ShowDialog()==true)
            {
              OStudioSolution.OpenProject(dlg.FileName, this);
            }
          };
        return _addExistingProjectCommand;
      }
    }

    private WpfCommand AddFolderCommand
    {
      get
      {
        _addFolderCommand=new WpfCommand();
        _addFolderCommand.Executed+=delegate(object sender, EventArgs<object> e)
          {
            // Adds a folder whose name is made unique from "New folder".
            AddNew<OStudioSolutionFolder>(GenerateUniqueName(null, Intl.Text("OStudioFramework.OStudioSolution.NewFolder", "New folder")));
          };
        return _addFolderCommand;
      }
    }

    #endregion

    /// <summary>
    /// True when no nested project has this name; folders are not compared.
    /// </summary>
    public bool IsNameUnique(string name)
    {
      return AllNestedItems.All(element => !(element is OStudioProject) || element.Name!=name);
    }

    #region Variables

    /// <summary>
    /// Hold the last built commands and menu; each access replaces them.
    /// </summary>
    private WpfCommand _addExistingProjectCommand;
    private WpfCommand _addFolderCommand;
    private List<ApplicationFunction> _functions;

    #endregion
  }

  #endregion
}
