using System.Linq;
using System.Windows;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace OStudioFramework
{
	/// <summary>
	/// Interaction logic for AboutWindow.xaml
	/// </summary>
	public partial class AboutWindow : Window
	{
		public const string PluginsPropertyName = "Plugins";

		#region Public constructor

		public AboutWindow()
		{
			InitializeComponent();

			Loaded += AboutWindowLoaded;
			// Removes the handler that AboutWindowLoaded adds; without this the static event would
			// keep a reference to the window and keep refreshing it after it is closed.
			Unloaded += (sender, e) => OStudioController.OptionsInitialized -= OStudioControllerOptionInitialized;
			Plugins = new ApplicationFunctionRoot();
		}

		public AboutWindow(bool closable)
			: this()
		{
			// Collapsed rather than Hidden, so a non-closable window reserves no layout space for
			// the button.
			buttonClose.Visibility = closable ? Visibility.Visible : Visibility.Collapsed;
		}
		#endregion

		#region Public properties
		public ApplicationFunctionRoot Plugins { get; private set; }
		#endregion

		#region Private methods
		private void OStudioControllerOptionInitialized(object sender, System.EventArgs e)
		{
			UpdateLicensesDisplay();
			ManageInstalledPlugins();
		}

		private void AboutWindowLoaded(object sender, RoutedEventArgs e)
		{
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
			AssemblyInfoReader reader = new AssemblyInfoReader(assembly);

			buttonClose.Content = Concept.Utils.Intl.Close;
			labelVersionInfo.Content = string.Format("Product ID : version {0}.{1}.{2}.{3} \n{4}",
													 assembly.GetName().Version.Major,
													 assembly.GetName().Version.Minor,
													 assembly.GetName().Version.Build,
													 assembly.GetName().Version.Revision,
													 reader.AssemblyCopyright);

			OStudioController.OptionsInitialized += OStudioControllerOptionInitialized;
			UpdateLicensesDisplay();
			ManageInstalledPlugins();
		}

		private void UpdateLicensesDisplay()
		{
			// Options can still be null before the controller has initialized; the list is then
			// left as it is until the OptionsInitialized handler fills it.
			if (OStudioController.Options != null)
			{
				ListBoxLicenses.Items.Clear();

				foreach (OStudioPluginInfos pluginInfos in OStudioController.Options.PluginsInfos.Where(o => o.OStudioLicense.Component != null))
				{
					ListBoxLicenses.Items.Add(pluginInfos.OStudioLicense.Component);
				}
			}
		}

		private void ButtonCloseClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void ManageInstalledPlugins()
		{
			// Only non-abstract types deriving from OStudioProject are listed. The query is lazy,
			// so it runs when the list box enumerates it.
			ListBoxPlugins.ItemsSource = Concept.Model.PluginClassManager.AllFactories.Where(factory => factory.Type.IsA(typeof(OStudioProject)) && !factory.Type.IsAbstract);
		}
		#endregion

	}
}
