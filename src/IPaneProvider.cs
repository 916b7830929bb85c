using System.Collections.Generic;
using System.Windows;
using Concept.Utils;

namespace OStudioFramework
{
    /// <summary>
    /// An element that shows panes beside the editors, such as the solution explorer.
    /// </summary>
    public interface IPaneProvider
    {
        IEnumerable<IPaneItem> PaneItems { get; }
    }

    /// <summary>
    /// A pane: its title and the element displaying it.
    /// </summary>
    public interface IPaneItem
    {
        IntlText Title { get; }
        UIElement Displayer { get; }
    }
}
