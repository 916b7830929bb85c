using System.Windows.Controls;

namespace OStudioFramework
{
    /// <summary>
    /// Combo box of a header.
    /// </summary>
    public class HeaderComboBox : ComboBox
    {
    }
}
