using System;
using System.Collections.Generic;
using System.Linq;
using Concept.Utils;
using Concept.Utils.Wpf;
using Concept.Model;
using System.Windows.Controls;
using Concept.Model.Wpf;
using System.Windows;

namespace OStudioFramework
{
    [ConceptVisible(true)]
    ///<summary>A Hierarchical class to all Elements in the solution.</summary>
    public abstract class OStudioElement
        : ConceptComponent, IContextMenuProvider, IDetailsProvider, IConceptEditorProvider, IToolbarProvider, IDropTarget
    {
        internal const string HasBeenModifiedPropertyName = "HasBeenModified";
        bool _hasBeenModified;
        public const string DynamicToolbarPropertyName = "DynamicToolbar";

        /// <summary>Gets the command list when lauching an solution item from context menus.</summary>
        protected abstract IEnumerable<ApplicationFunction> DynamicContextMenu { get; }

        /// <summary>Initializes a new instance of the <see cref="OStudioElement"/> class.</summary>
        protected OStudioElement()
        {
            // New elements start modified, so they count as unsaved until WriteTo or ReadFrom
            // clears the flag.
            _hasBeenModified = true;
        }
        
#region HasBeenModified

        /// <summary>Gets or sets a value indicating whether the item has been modified (meaning 
        /// the element need to be save again.</summary>
        public bool HasBeenModified
        {
            get { return _hasBeenModified; }
            set
            {
                // While frozen, assignments are ignored; assigning the current value raises no
                // notification.
                if (!IsHasBeenModifiedFreezed
                    && _hasBeenModified != value)
                {
                    _hasBeenModified = value;
                    DoPropertyChanged(OStudioElement.HasBeenModifiedPropertyName);
                    // DisplayName depends on this flag through its trailing "*".
                    DoPropertyChanged("DisplayName");
                }
            }
        }

        public bool IsHasBeenModifiedFreezed { get; set; }

        /// <summary>
        /// Recurses through every container, including ones that are not OStudioElements, so nested
        /// descendants are frozen too.
        /// </summary>
        public void FreezeChildrenHasBeenModified(IEnumerable<ConceptElement> elements, bool freeze)
        {
            foreach (ConceptElement item in elements)
            {
                if (item is OStudioElement)
                    (item as OStudioElement).IsHasBeenModifiedFreezed = freeze;

                if (item is ConceptContainer)
                    FreezeChildrenHasBeenModified(((item as ConceptContainer).Items).OfType<ConceptElement>(), freeze);
            }
        }

        /// <summary>Seeks for item(s) has been modified.</summary>
        /// <param name="elements">The elements.</param>
        /// <param name="filenames">The (original) filenames.</param>
        /// <returns>A value indication whether at least one child item has been modified.</returns>
        protected bool SeekForItemBeenModified(IEnumerable<ConceptElement> elements, IMessageCollector filenames)
        {
            // There is no early exit. Every element is visited so all modified locations are
            // collected, including children of a modified parent.
            bool result = false;
            foreach (ConceptElement item in elements)
            {
                OStudioElement oStudioItem = item as OStudioElement;

                if (oStudioItem != null && oStudioItem.HasBeenModified)
                {
                    // Each entry reads "  - " followed by the location, e.g. "  - model.xml".
                    if (filenames != null && oStudioItem.Location != null)
                        filenames.Add(string.Format("  - {0}", oStudioItem.Location));

                    result = true;
                }

                if (item is ConceptContainer && SeekForItemBeenModified((item as ConceptContainer).Items.OfType<ConceptElement>(), filenames))
                    result = true;
            }
            return result;
        }
        

#endregion

        public override string ToString()
        {
            return this.Path;
        }

        public override IntlText DisplayName
        {
            get
            {
                // For example, "Model" shows as "Model*", and a null base name gives "*".
                if (_hasBeenModified)
                    return base.DisplayName?.ToString() + "*";
                return base.DisplayName;
            }

            set
            {
                base.DisplayName = value;
                DoPropertyChanged("DisplayName");
            }
        }


        public override void WriteTo(IDataStoreNode node)
        {
            // The flag is cleared only after the base write returns, so a write that throws leaves
            // the element marked modified.
            base.WriteTo(node);
            HasBeenModified = false;
        }

        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            // Clears the flag set by the constructor. A frozen element keeps its current value.
            base.ReadFrom(node, factories, messageCollector);
            HasBeenModified = false;
        }

        /// <summary>
        /// Gets the location (often the file's path).
        /// </summary>
        public virtual IntlText Location
        {
            get
            {
                return IntlText.Empty;
            }
        }
        
        #region IDetailsProvider Members
        ///<summary>Gets details to show when hover item in treeview.</summary>
        public IntlText Details
        {
            get { return Location; }
        }

        IntlText IDetailsProvider.Details
        {
            get { return Details; }
        }
        #endregion

        #region IContextMenuProvider Members
        ///<summary>Gets the context menu.</summary>
        IEnumerable<ApplicationFunction> IContextMenuProvider.ContextMenu
        {
            get
            {
                return DynamicContextMenu;
            }
        }
        #endregion
        
        #region IToolbarProvider Members

        protected virtual IEnumerable<ApplicationFunctionItem> DynamicToolbar
        {
            get
            {
                // The toolbar is derived from the context menu functions unless overridden.
                return OStudioUtils.GetAllFunctionItems(DynamicContextMenu);
            }
        }

        ///<summary>Gets the toolbar.</summary>
        IEnumerable<ApplicationFunctionItem> IToolbarProvider.Toolbar
        {
            get
            {
                return DynamicToolbar;
            }
        }
        #endregion

        #region IConceptEditorProvider Members
        ///<summary>Gets the element's editor.</summary>
        public virtual UserControl EditControl
        {
            get { return null; }
        }

        Control IConceptEditorProvider.EditControl
        {
            get { return EditControl; }
        }

        #endregion

        #region IDropTarget Members

        public virtual void DragOver(DropInfo dropInfo)
        {
            if (dropInfo.DragInfo == null)
                return;

            TreeViewModelConceptElement draggedItem = dropInfo.Data as TreeViewModelConceptElement;
            if (draggedItem == null)
                return;

            OStudioSolutionItem item = draggedItem.ConceptElement as OStudioSolutionItem;

            // Accepts only a solution item that is neither this element nor an ancestor of it;
            // dropping onto a descendant would create a cycle.
            if (item != null
                && item != this
                && !ConceptModelUtils.IsAncestorOf(item, this))
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            }
        }

        public virtual void DragLeave(DropInfo dropInfo)
        {
            //nothing
        }


        public virtual void Drop(DropInfo dropInfo)
        {
            TreeViewModelConceptElement draggedItem = dropInfo.Data as TreeViewModelConceptElement;
            if (draggedItem == null)
                return;

            OStudioElement item = draggedItem.ConceptElement as OStudioElement;

            if (item != null)
            {
                // Drops always target the solution item list of the ISolutionItemsProvider
                // container around this element.
                OStudioSolutionItems solutionItems = this.FindContainerOfSpecialType<ISolutionItemsProvider>().SolutionItems;
                // An item already in this list is only reordered, with no name check.
                if (solutionItems.Contains(item))
                {
                    int index = solutionItems.IndexOf(item);

                    if (index != dropInfo.InsertIndex)
                        solutionItems.Move(index, dropInfo.InsertIndex);

                }
                else
                {
                    // An item from elsewhere is first moved with a name check, then placed at the
                    // drop position. A cancelled rename leaves it out of the list, with nothing to place.
                    MoveOStudioElementInTree(item.Container, solutionItems, item);

                    // Note: We use dropInfo.InsertIndex+1 because treeView expect an index pointing
                    //       BEFORE inserted item, while other collections (editor, cg...) expect index positionning
                    //       AFTER inserted item.
                    if (solutionItems.Contains(item))
                        solutionItems.Move(solutionItems.IndexOf(item), dropInfo.InsertIndex + 1);

                    // we must set IsSelected manually because insertion in ConceptContainer call Clear
                    // of the concerned container node, to regenerate all nodes. So we need to
                    // re-select it.
                    draggedItem.IsSelected = true;
                }
            }
        }

        protected void MoveOStudioElementInTree(ConceptContainer oldOStudioElementContainer, ConceptContainer newOStudioElementContainer, OStudioElement oStudioElementToMove)
        {
            string newName = string.Empty;

            // On a name clash the user is asked for a new name, with a generated unique one
            // proposed. An empty answer leaves the element where it was.
            if (!newOStudioElementContainer.IsNameUnique(oStudioElementToMove, oStudioElementToMove.Name))
                newName = OStudioUtils.GetNewNameForConceptElement(oStudioElementToMove, newOStudioElementContainer, Intl.Format("OStudioFramework.oStudioElement.NameNotUnique", "The name \"{0}\" is already used at this new location.\n Please rename it, or accept the proposition below.", oStudioElementToMove.Name), newOStudioElementContainer.GenerateUniqueName(oStudioElementToMove, oStudioElementToMove.Name));
            else
                newName = oStudioElementToMove.Name;

            if (newName != string.Empty)
            {
                // Removing, renaming and adding may change the modified flag, so the value from
                // before the move is restored.
                bool hasBeenModified = oStudioElementToMove.HasBeenModified;

                if (oldOStudioElementContainer != null)
                    oldOStudioElementContainer.Remove(oStudioElementToMove, false);

                oStudioElementToMove.Name = newName;
                newOStudioElementContainer.Add(oStudioElementToMove);
                oStudioElementToMove.HasBeenModified = hasBeenModified;
            }
        }
        #endregion IDropTarget members
    }

    ///<summary>A Hierarchical class which represents a OStudioElement having its place in the ConceptSolution.</summary>
    public abstract class OStudioSolutionElement : OStudioElement, IMenuProvider, IToolbarViewProvider
    {
        public const string DynamicMenuPropertyName = "DynamicMenu";
        public const string DynamicToolbarViewPropertyName = "DynamicToolbarView";

        #region IMenu provider members
        ///<summary>Gets the menu.</summary>
        protected virtual IEnumerable<ApplicationFunction> DynamicMenu
        {
            // Defaults to null, meaning the element adds no menu entries.
            get { return null; }
        }

        IEnumerable<ApplicationFunction> IMenuProvider.Menu
        {
            get { return DynamicMenu; }
        }
        #endregion

        #region IToolbarViewProvider Members

        protected virtual IEnumerable<ApplicationFunctionItem> DynamicToolbarView
        {
            // Defaults to null, meaning the element has no view toolbar.
            get { return null; }
        }

        IEnumerable<ApplicationFunctionItem> IToolbarViewProvider.Toolbar
        {
            get { return DynamicToolbarView; }
        }

        #endregion
    }
}
