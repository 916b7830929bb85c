/*
 * Groups solution items in the tree. It exposes its SolutionItems as tree children, takes their
 * context menu and accepts dropped items. Before it is deleted, it offers to save modified
 * contents and closes every open element beneath it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Concept.Model;
using Concept.Model.Wpf;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace OStudioFramework
{
  #region OStudioSolutionFolder

  [ConceptSmallImage(typeof(OStudioSolution), "Images/Menu/Folder.png")]
  [ConceptLargeImage(typeof(OStudioSolution), "Images/Menu/Folder.png")]
  public class OStudioSolutionFolder : OStudioSolutionItem, IChildrenView, IDetailsProvider, ISolutionItemsProvider
  {
    /// <summary>
    /// A new folder starts unmodified.
    /// </summary>
    public OStudioSolutionFolder()
    {
      HasBeenModified=false;
    }
    #region Identifiers

    public override bool IsNameEditable
    {
      get { return false; }
    }

    #endregion

    #region Solution folder elements

    [ConceptAutoCreate]
    public OStudioSolutionItems SolutionItems { get; protected set; }

    #endregion

    #region Menu

    protected override IEnumerable<ApplicationFunction> DynamicContextMenu
    {
      get { return SolutionItems.ContextMenu; }
    }

    #endregion

    /// <summary>
    /// Returns whether deletion may go ahead. If any nested item is modified, the user is asked
    /// Yes/No/Cancel: Yes saves every savable nested item, No goes on without saving, and Cancel
    /// returns false and closes nothing.
    /// </summary>
    public bool PrepareDelete()
    {
      bool res=true;
      MessageCollection seekedMessages=new MessageCollection();
      if (SeekForItemBeenModified(SolutionItems, seekedMessages))
      {
        MessageBoxResult saveResult= ConceptMessage.ShowWarning(
          Intl.Format("OStudioFramework.OStudioSolution.SaveModifications", "Do you want to save the modifications of the following files ? {0}", seekedMessages.Text),
          MessageBoxButton.YesNoCancel);
        if (saveResult==MessageBoxResult.Yes)
        {
          foreach (ISavableElement savableElement in AllNestedItems.OfType<ISavableElement>())
          {
            savableElement.Save();
          }
        }
        res=saveResult != MessageBoxResult.Cancel;
      }
      if (res)
      {
        // Walks backwards so that the indexes still to be visited stay valid if closing an element
        // removes it from Solution.Elements.
        for (int i=OStudioController.Solution.Elements.Count-1; i>=0; i--)
        {
          ConceptElement item=OStudioController.Solution.Elements[i];
          if (ConceptModelUtils.IsAncestorOf(this, item))
          {
            OStudioUtils.Close(item, true);
          }
        }
      }
      return res;
    }

    #region Implementation of Concept.Model.IChildrenView

    IEnumerable<ConceptElement> IChildrenView.Children
    {
      get { return SolutionItems; }
    }

    #endregion

    #region Implementation of Concept.Utils.IDetailsProvider

    IntlText IDetailsProvider.Details
    {
      get { return null; }
    }

    #endregion

    /// <summary>
    /// Accepts only a tree view-model holding a solution item that isn't already directly in this
    /// folder. The item is moved from its current container into SolutionItems and then selected.
    /// </summary>
    public override void Drop(DropInfo dropInfo)
    {
      TreeViewModelConceptElement viewModel=dropInfo.Data as TreeViewModelConceptElement;
      if (viewModel==null) return;
      OStudioSolutionItem item=viewModel.ConceptElement as OStudioSolutionItem;
      if (item==null || SolutionItems.Contains(item)) return;
      MoveOStudioElementInTree(item.Container, SolutionItems, item);
      viewModel.IsSelected=true;
    }
  }

  #endregion
}
