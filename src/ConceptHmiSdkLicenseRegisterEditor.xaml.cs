/*
 * User control that lists the license files in the SDK license folder and lets the user import or
 * delete them. Import opens a file dialog and checks the file with ConceptLicenseUtils. A valid
 * license is copied either to one fixed license path or into the license folder, under a name
 * built from its company, product and version. While the control is loaded, a one-second timer
 * rescans the folder and rebuilds Licenses. A context menu on a grid cell offers that row's delete
 * command.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System;
using Microsoft.Win32;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace OStudioFramework
{
	/// <summary>
    /// Interaction logic for ConceptHmiSdkLicenseRegisterEditor.xaml
	/// </summary>
	public partial class ConceptHmiSdkLicenseRegisterEditor : UserControl
	{
		/// <summary>
		/// The control is its own DataContext, so bindings resolve against Licenses and the command
		/// properties. The context menu starts empty; OnMenuOpened fills it each time it opens.
		/// </summary>
		public ConceptHmiSdkLicenseRegisterEditor()
		{
			this.InitializeComponent();

            Licenses = new ObservableCollection<LicenseViewModel>();

            this.DataContext = this;

            // The polling timer exists only between Loaded and Unloaded; see the two handlers.
            this.Loaded += ConceptHmiSdkLicenseRegisterEditor_Loaded;
            this.Unloaded += ConceptHmiSdkLicenseRegisterEditor_Unloaded;

            //Create ContextMenu
            RadContextMenu menu = new RadContextMenu();
            menu.Opened += this.OnMenuOpened;
            // Gives the menu the same Telerik theme as the grid it belongs to.
            StyleManager.SetTheme(menu, StyleManager.GetTheme(this.RadGridView));

            RadContextMenu.SetContextMenu(this.RadGridView, menu);
		}

        public ObservableCollection<LicenseViewModel> Licenses { get; private set; }

        #region Commands

        private WpfCommand _commandImportLicenseFile;
        /// <summary>
        /// Created on first read and cached, so every binding gets the same command with its single
        /// Executed handler.
        /// </summary>
        public WpfCommand CommandImportLicenseFile
        {
            get
            {
                if (_commandImportLicenseFile == null)
                {
                    _commandImportLicenseFile = new WpfCommand();
                    _commandImportLicenseFile.Executed += delegate 
                    {
                        OpenFileDialog dlg = ConceptUtilsWpfUtils.GetNewOpenFileDialog();
                        dlg.Filter = "Concept Hmi License File (*.clic)|*.clic";
                        // ShowDialog returns a nullable bool; comparing with true treats both
                        // cancel and null as no selection.
                        if(dlg.ShowDialog() == true)
                        {
                            string fileName = Path.GetFullPath(dlg.FileName);
                            LicenseInfos infos = ConceptLicenseUtils.GetLicenseInfos(fileName);
                            if(infos.IsValid)
                            {
                                // A substring test on the version text. For example, "2.0.5" and
                                // "3.1.0" take the fixed-path registration, while "3.0.0" contains
                                // neither and is stored in the folder.
                                if (infos.ReleaseVersion.Contains("2") || infos.ReleaseVersion.Contains("3.1.0"))
                                {
                                    RegisterExclusiveLicense(fileName);
                                }
                                else
                                {
                                    RegisterRegularLicense(infos, fileName);
                                }
                            }
                            else
                            {
                                // Invalid files are not copied; the user only gets a localized
                                // error box.
                                string title = Intl.Text("OStudioFramework.ConceptHmiSdkLicenseRegisterEditor.LicenseErrorTitle", "Invalid License");
                                ConceptMessage.ShowError(Intl.Text("OStudioFramework.ConceptHmiSdkLicenseRegisterEditor.LicenseErrorContent", "The license file is not valid."), title);
                            }
                        }
                    };
                }

                return _commandImportLicenseFile; 
            }
        }

        private WpfCommand _commandPurchase;
        public WpfCommand CommandPurchase
        {
            get
            {
                if (_commandPurchase == null)
                {
                    _commandPurchase = new WpfCommand();
                    _commandPurchase.Executed += delegate
                        {
                            Process.Start(@"http://purchase.vendor-software.example/oStudio/");
                        };
                }

                return _commandPurchase;
            }
        }

        #endregion

        /// <summary>
        /// Copies to the single SdkLicenseFilePath. The copy happens when no file is there yet, or
        /// when the user answers OK to the overwrite warning.
        /// </summary>
        [Obsolete]
        private void RegisterExclusiveLicense(string sourceFilename)
        {
            if (!File.Exists(ConceptLicenseUtils.SdkLicenseFilePath) || ConceptMessage.ShowWarning(Intl.Text("OStudioFramework.ConceptHmiSdkLicenseRegisterEditor.FileAlreadyExists", "A Concept Hmi license file already exists on your computer, would you like to overwrite it?"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                File.Copy(sourceFilename, ConceptLicenseUtils.SdkLicenseFilePath, true);
                ConceptMessage.ShowInformation(Intl.Text("LicenseImportedCorrecty", "Concept Hmi license file was imported correclty."));
            }
        }

        private void RegisterRegularLicense(LicenseInfos infos, string sourceFilename)
        {
            // For example, company "X", product "Y" and version "3.2.0" give "[X] Y -
            // v3.2.0.clic". A second import of the same license therefore hits the same name and
            // triggers the overwrite prompt.
            string dstFilename = string.Format("[{0}] {1} - v{2}{3}", infos.CompanyName, infos.ProductName, infos.ReleaseVersion, ".clic");
            string dstFilePath = Path.Combine(ConceptLicenseUtils.SdkLicenseFolderPath, dstFilename);
            bool copyFile = true;

            if(File.Exists(dstFilePath))
            {
                copyFile = ConceptMessage.ShowWarning(Intl.Text("OStudioFramework.ConceptHmiSdkLicenseRegisterEditor.FileAlreadyExists", "A Concept Hmi license file already exists on your computer, would you like to overwrite it?"), MessageBoxButton.OKCancel) == MessageBoxResult.OK;
            }

            if (copyFile)
            {
                // Overwrite is passed as true because an existing file was already confirmed by
                // the user above.
                File.Copy(sourceFilename, dstFilePath, true);
                ConceptMessage.ShowInformation(Intl.Text("LicenseImportedCorrecty", "Concept Hmi license file was imported correclty."));
            }
        }

        /// <summary>
        /// Clears and rebuilds the items on every opening, so the Delete item always targets the
        /// row that was just clicked.
        /// </summary>
        private void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            RadContextMenu menu = (RadContextMenu)sender;
            menu.Items.Clear();

            GridViewCell cell = menu.GetClickedElement<GridViewCell>();
            // Only a click on a grid cell adds an item; its command is the CommandDelete of that
            // row's LicenseViewModel.
            if (cell != null)
            {
                LicenseViewModel viewModel = cell.ParentRow.DataContext as LicenseViewModel;

                RadMenuItem item = new RadMenuItem();
                item.Header = Intl.Text(@"Dictionary.ConceptHmiSdkLicenseRegisterEditor.Delete", @"Delete");
                item.Icon = OStudioUtils.CreateImage(typeof(OStudioUtils), "Images/Menu/Delete.png");
                item.Command = viewModel.CommandDelete;
                menu.Items.Add(item);
            }

            // A click outside any cell leaves no items, so the menu is closed instead of being
            // shown empty.
            if (menu.Items.Count == 0)
                menu.IsOpen = false;
        }

        private DispatcherTimer _conceptHmiSdkLicenseCheckTimer;
        /// <summary>
        /// Each Loaded creates and starts a new timer that ticks once per second; Unloaded stops
        /// the current one.
        /// </summary>
        private void ConceptHmiSdkLicenseRegisterEditor_Loaded(object sender, RoutedEventArgs e)
        {
            _conceptHmiSdkLicenseCheckTimer = new DispatcherTimer();
            _conceptHmiSdkLicenseCheckTimer.Interval = TimeSpan.FromSeconds(1);
            _conceptHmiSdkLicenseCheckTimer.Tick += this.ConceptHmiSdkLicenseCheckTimer_Tick;
            _conceptHmiSdkLicenseCheckTimer.Start();
        }

        private void ConceptHmiSdkLicenseRegisterEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            _conceptHmiSdkLicenseCheckTimer.Stop();
        }

        /// <summary>
        /// Lists the *.clic files in the license folder. The list is rebuilt only when the number
        /// of files differs from the number of entries.
        /// </summary>
        private void ConceptHmiSdkLicenseCheckTimer_Tick(object sender, EventArgs e)
        {
            var content = Directory.GetFiles(ConceptLicenseUtils.SdkLicenseFolderPath, string.Format("*{0}", ".clic")).ToList();
            if (Licenses.Count != content.Count)
            {
                // A full rebuild: every entry is recreated from its path and reads its license
                // infos through UpdateInfos.
                Licenses.Clear();
                foreach (string item in content)
                {
                    LicenseViewModel viewModel = new LicenseViewModel(item);
                    viewModel.UpdateInfos();
                    Licenses.Add(viewModel);
                }
            }
        }
	}
}
