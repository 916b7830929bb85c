using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace OStudioFramework
{
    /// <summary>
    /// Registration of the plugins' licences: one entry per plugin licence.
    /// </summary>
    public partial class RegisterEditor : UserControl
    {
        private Options _options;

        public RegisterEditor()
        {
            InitializeComponent();
        }

        /// <summary>Gets or sets the options whose plugin licences are shown.</summary>
        public Options Options
        {
            get { return _options; }
            set
            {
                _options = value;
                licenses.ItemsSource = value?.PluginsInfos.Where(infos => infos.OStudioLicense.Component != null).Select(infos => infos.OStudioLicense.Component).ToList();
            }
        }

        /// <summary>
        /// The key is checked by its own licence's rule, so the binding is made once the licence is known.
        /// </summary>
        private void KeyTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            OStudioLicense license = (OStudioLicense)textBox.DataContext;
            Binding binding = new Binding("Key") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            binding.ValidationRules.Add(license.SerialValidationRule);
            textBox.SetBinding(TextBox.TextProperty, binding);
        }
    }
}
