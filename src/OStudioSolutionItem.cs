/*
 * An abstract base type marks elements that can sit in solution item lists. DisplayedElements
 * keeps the open elements, saved as element paths and restored by looking each path up in the
 * current solution.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Collections.Generic;
using Concept.Model;
using Concept.Model.Wpf;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace OStudioFramework
{
  #region OStudioSolutionItem

  public abstract class OStudioSolutionItem : OStudioSolutionElement
  {
    protected OStudioSolutionItem()
    {
    }
  }

  #endregion

  #region DisplayedElements

  public class DisplayedElements  : ObservableCollection<ConceptElement>
  {
    #region Internal read/write methods
    
    const string DisplayedElementsEntry="DisplayElements";

    /// <summary>
    /// Stores each element's Path under the "DisplayElements" key, in collection order.
    /// </summary>
    public void WriteTo(IDataStoreNode node)
    {
      List<string> displayedElementNames=new List<string>();
      foreach (ConceptElement element in Items)
      {
        displayedElementNames.Add(element.Path);
      }
      node.WriteStrings(DisplayedElementsEntry, displayedElementNames);
    }

    /// <summary>
    /// For each stored path, StringUtils.Extract with a backslash separator fills typeFactoryKey
    /// and updates elementKey in place. A blank elementKey means the solution itself; otherwise the
    /// solution is searched for it. Elements not found, or with no edit control, are left out.
    /// OStudioController.Solution must be set. A null node only adds a message.
    /// </summary>
    public void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
    {
      if (node!=null)
      {
        IEnumerable<string> displayedElements=node.ReadStrings(DisplayedElementsEntry, null);

        if (displayedElements!=null)
        {
          foreach (string element in displayedElements)
          {
            string typeFactoryKey;
            string elementKey=element;
            StringUtils.Extract(out typeFactoryKey, ref elementKey, @"\"); 
            ConceptElement elt=string.IsNullOrWhiteSpace(elementKey) ? OStudioController.Solution : OStudioController.Solution.Find(elementKey);
            if (elt!=null && elt.EditControl()!=null)
            {
              Add(elt);
            }
          }
        }
      }
      else
      {
        messageCollector.Add(Intl.Text("OStudioFramework.OStudioProject.DisplayObjectsNotFound","Could not find \"DisplayObjects\""));
      }
    }

    #endregion
  }

  #endregion
}
