using System.Windows;
using System.Windows.Controls;

namespace OStudioFramework
{
    /// <summary>
    /// Classe permettant de sélectionner le template de l'entête des IClient
    /// </summary>
    public class ClientTemplateSelector : DataTemplateSelector
    {
        public const string ErrorProviderClientHeaderTemplate = "ErrorProviderClientHeaderTemplate";
        public const string CommonClientHeaderTemplate = "CommonClientHeaderTemplate";
        /// <summary>
        /// Selection du template 
        /// </summary>
        /// <param name="item">L'objet de l'entête</param>
        /// <param name="container">Le container</param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Containers that are not FrameworkElements have no resource lookup, so null is
            // returned and WPF falls back to its default template.
            FrameworkElement element = container as FrameworkElement;
            if (element != null)
            {
                // Any IErrorProvider gets the error header, whatever its HasError value.
                // FindResource throws if the key is missing.
                if (item is IErrorProvider)
                {
                    return element.FindResource(ErrorProviderClientHeaderTemplate) as DataTemplate;
                }
                return element.FindResource(CommonClientHeaderTemplate) as DataTemplate;
            }
            return null;
        }
    }
}
