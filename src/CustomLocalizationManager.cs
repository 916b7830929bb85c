/*
 * Replaces Telerik's built-in English texts for the RadGridView new-row, filtering and grouping UI
 * with strings looked up through Intl. Each recognized Telerik key maps to an Intl key of the same
 * name under the OStudioFramework.Telerik prefix, together with its English wording. Any key not
 * listed here is resolved by Telerik's own LocalizationManager. This lets those grid captions
 * follow the application's language catalogue instead of the control library's resources.
 */
using Telerik.Windows.Controls;

using Concept.Utils;

namespace OStudioFramework
{
    /// <summary>Provides a custom localization manager for Telerik localizations strings.</summary>
    public class CustomLocalizationManager : LocalizationManager
    {
        /// <summary>Gets the overriden string.</summary>
        /// <param name="key">The key.</param>
        /// <returns>The translated string for the given key.</returns>
        public override string GetStringOverride(string key)
        {
            // The switch compares keys exactly and case-sensitively. A key with different casing,
            // or one for another Telerik control, falls through to the base lookup.
            switch (key)
            {
                // Each case follows the same pattern. For example, "GridViewFilter" becomes
                // Intl.Text("OStudioFramework.Telerik.GridViewFilter", "Filter").
                case "GridViewAlwaysVisibleNewRow": return Intl.Text("OStudioFramework.Telerik.GridViewAlwaysVisibleNewRow", "Click here to add new item");
                case "GridViewClearFilter": return Intl.Text("OStudioFramework.Telerik.GridViewClearFilter", "Clear Filter");
                case "GridViewFilter": return Intl.Text("OStudioFramework.Telerik.GridViewFilter", "Filter");
                // The connectors offered between the two conditions of a column filter.
                case "GridViewFilterAnd": return Intl.Text("OStudioFramework.Telerik.GridViewFilterAnd", "And");
                // The comparison operators listed in the column filter's condition drop-downs.
                case "GridViewFilterContains": return Intl.Text("OStudioFramework.Telerik.GridViewFilterContains", "Contains");
                case "GridViewFilterDoesNotContain": return Intl.Text("OStudioFramework.Telerik.GridViewFilterDoesNotContain", "Does not contain");
                case "GridViewFilterEndsWith": return Intl.Text("OStudioFramework.Telerik.GridViewFilterEndsWith", "Ends with");
                case "GridViewFilterIsContainedIn": return Intl.Text("OStudioFramework.Telerik.GridViewFilterIsContainedIn", "Is contained in");
                case "GridViewFilterIsEqualTo": return Intl.Text("OStudioFramework.Telerik.GridViewFilterIsEqualTo", "Is equal to");
                case "GridViewFilterIsGreaterThan": return Intl.Text("OStudioFramework.Telerik.GridViewFilterIsGreaterThan", "Is greater than");
                case "GridViewFilterIsGreaterThanOrEqualTo": return Intl.Text("OStudioFramework.Telerik.GridViewFilterIsGreaterThanOrEqualTo", "Is greater than or equal to");
                case "GridViewFilterIsNotContainedIn": return Intl.Text("OStudioFramework.Telerik.GridViewFilterIsNotContainedIn", "Is not contained in");
                case "GridViewFilterIsLessThan": return Intl.Text("OStudioFramework.Telerik.GridViewFilterIsLessThan", "Is less than");
                case "GridViewFilterIsLessThanOrEqualTo": return Intl.Text("OStudioFramework.Telerik.GridViewFilterIsLessThanOrEqualTo", "Is less than or equal to");
                case "GridViewFilterIsNotEqualTo": return Intl.Text("OStudioFramework.Telerik.GridViewFilterIsNotEqualTo", "Is not equal to");
                case "GridViewFilterMatchCase": return Intl.Text("OStudioFramework.Telerik.GridViewFilterMatchCase", "Match case");
                case "GridViewFilterOr": return Intl.Text("OStudioFramework.Telerik.GridViewFilterOr", "Or");
                case "GridViewFilterSelectAll": return Intl.Text("OStudioFramework.Telerik.GridViewFilterSelectAll", "Select All");
                case "GridViewFilterShowRowsWithValueThat": return Intl.Text("OStudioFramework.Telerik.GridViewFilterShowRowsWithValueThat", "Show rows with value that");
                case "GridViewFilterStartsWith": return Intl.Text("OStudioFramework.Telerik.GridViewFilterStartsWith", "Starts with");
                // Operators for null and empty values.
                case "GridViewFilterIsNull": return Intl.Text("OStudioFramework.Telerik.GridViewFilterIsNull", "Is null");
                case "GridViewFilterIsNotNull": return Intl.Text("OStudioFramework.Telerik.GridViewFilterIsNotNull", "Is not null");
                case "GridViewFilterIsEmpty": return Intl.Text("OStudioFramework.Telerik.GridViewFilterIsEmpty", "Is empty");
                case "GridViewFilterIsNotEmpty": return Intl.Text("OStudioFramework.Telerik.GridViewFilterIsNotEmpty", "Is not empty");
                // Labels shown among the distinct filter values for null and empty-string cells;
                // the brackets set them apart from real cell text.
                case "GridViewFilterDistinctValueNull": return Intl.Text("OStudioFramework.Telerik.GridViewFilterDistinctValueNull", "[null]");
                case "GridViewFilterDistinctValueStringEmpty": return Intl.Text("OStudioFramework.Telerik.GridViewFilterDistinctValueStringEmpty", "[empty]");
                // Texts of the grouping panel above the grid, before and after a column has been
                // dropped on it.
                case "GridViewGroupPanelText": return Intl.Text("OStudioFramework.Telerik.GridViewGroupPanelText", "Drag a column header and drop it here to group by that column");
                case "GridViewGroupPanelTopText": return Intl.Text("OStudioFramework.Telerik.GridViewGroupPanelTopText", "Group Header");
                case "GridViewGroupPanelTopTextGrouped": return Intl.Text("OStudioFramework.Telerik.GridViewGroupPanelTopTextGrouped", "Grouped by:");
            }

            // Unlisted keys get whatever Telerik's default manager returns.
            return base.GetStringOverride(key);
        }
    }
}
