/*
 * Makes an application-function folder usable where a sequence of folders is expected. Enumerating
 * the root yields one element, the root itself, and its children are reached through that element.
 * The start-page view model builds its menu into such a root with the inherited AddNew methods.
 */
using System.Collections;
using System.Collections.Generic;

using System.Windows.Media;

using Concept.Utils;

namespace OStudioFramework
{
    /*============================================================================*/
    /// <summary>
    /// Represents the toplevel menu of an ApplicationFunctionFolder.
    /// </summary>
    public class ApplicationFunctionRoot : Concept.Utils.Wpf.ApplicationFunctionFolder, IEnumerable<Concept.Utils.Wpf.ApplicationFunctionFolder>
    {
        /// <summary>
        /// Untitled root with no image; the cast on null selects the base constructor overload that
        /// takes an ImageSource.
        /// </summary>
        public ApplicationFunctionRoot()
            : base(IntlText.Empty, (ImageSource)null)
        { }

        public ApplicationFunctionRoot(IntlText text, ImageSource image, IntlText toolTip = null)
            : base(text, image, toolTip)
        { }

        /*----------------------------------------------------------------------------*/
        /// <summary>
        /// Enumerates this folder.
        /// </summary>
        /// <returns>Returns an IEnumerator&lt;ApplicationFunctionFolder&gt;.</returns>
        public IEnumerator<Concept.Utils.Wpf.ApplicationFunctionFolder> GetEnumerator()
        {
            // Yields only this instance, so a foreach over the root produces one item whose
            // contents hold the whole tree.
            yield return this;
        }

        /*----------------------------------------------------------------------------*/
        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>Returns an IEnumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic form that IEnumerable requires; it delegates to the generic
            // enumerator, so both produce the same single item.
            return GetEnumerator();
        }
    }
}
