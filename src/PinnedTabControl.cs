using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Collections.Specialized;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Windows.Media.Effects;

namespace OStudioFramework
{
    /// <summary>
    /// PART_SelectedContentHost is the same part name the base TabControl uses for its selected
    /// content.
    /// </summary>
    [TemplatePart(Name = PinnedTabControl.UnPinnedElementName, Type = typeof(UIElement))]
    [TemplatePart(Name = PinnedTabControl.FloattingAreaName, Type = typeof(ContentPresenter))]
    public class PinnedTabControl : TabControl
    {
        #region Public Fields

        /// <summary>
        /// Identifies the unpinned element template part
        /// </summary>
        public const string UnPinnedElementName = "PART_UnPinnedElement";

        /// <summary>
        /// Identifies the floatting area template part
        /// </summary>
        public const string FloattingAreaName = "PART_SelectedContentHost";

        /// <summary>
        /// Represents the identifier for the IsPinned dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPinnedProperty;

        #endregion Public Fields

        #region Constructors

        static PinnedTabControl()
        {
            // No default value is given, so IsPinned starts as false.
            IsPinnedProperty = DependencyProperty.Register("IsPinned", typeof(bool), typeof(PinnedTabControl), new PropertyMetadata(IsPinnedChanged));

            // Makes WPF look up the default style keyed by this type instead of the TabControl
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PinnedTabControl), new FrameworkPropertyMetadata(typeof(PinnedTabControl)));
        }

        #endregion Constructors

        #region Overriden Methods

        /// <summary>
        /// Called when the <see langword="Items"/> property is changed.
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Any change to the items, including adding or removing a tab, moves the selection
            // back to the first tab.
            SelectedIndex = 0;
        }

        #endregion Overriden Methods

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether the tab control is pinned.
        /// </summary>
        /// <value>True if pinned, false otherwise.</value>
        public bool IsPinned
        {
            get
            {
                return (bool)GetValue(IsPinnedProperty);
            }
            set
            {
                SetValue(IsPinnedProperty, value);
            }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// The property is registered only on PinnedTabControl, so this cast always holds.
        /// </summary>
        private static void IsPinnedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((PinnedTabControl)dependencyObject).OnIsPinnedChanged();
        }

        private void OnIsPinnedChanged()
        {
        }

        #endregion Private Methods
    }
}
