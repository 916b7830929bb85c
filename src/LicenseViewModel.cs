/*
 * View model for one license file. It holds the file path, reads the license details from that
 * file on demand, and raises PropertyChanged for each field that changes so bindings refresh. The
 * constructor sets only Filename; Version, Product, Company, ValidityDate and IsValid keep their
 * defaults until UpdateInfos is called. CommandDelete lets the view remove the file from disk
 * after the user confirms.
 */
using System;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Concept.Utils.Wpf;
using Concept.Utils;

namespace OStudioFramework
{
    public class LicenseViewModel : INotifyPropertyChanged
    {
        #region Binding

        /// <summary>
        /// These names are passed to DoPropertyChanged and must match the property names exactly,
        /// or WPF bindings won't refresh. Only IsValidPropertyName is a const; the others are
        /// per-instance fields.
        /// </summary>
        public string FilenamePropertyName = "Filename";
        public string VersionPropertyName = "Version";
        public string ProductPropertyName = "Product";
        public string CompanyPropertyName = "Company";
        public string ValidityDatePropertyName = "ValidityDate";
        public const string IsValidPropertyName = "IsValid";

        private string _filename = null;
        private string _version = null;
        private string _product = null;
        private string _company = null;
        /// <summary>
        /// Holds DateTime.MinValue until UpdateInfos runs.
        /// </summary>
        private DateTime _validityDate;
        private bool _isValid = false;

        #endregion

        public LicenseViewModel(string filename)
        {
            Filename = filename;
        }

        public string Filename
        {
            get { return _filename; }
            set
            {
                // Each setter compares before assigning, so setting an equal value raises no
                // notification; the other setters below follow the same pattern.
                if (_filename != value)
                {
                    _filename = value;

                    DoPropertyChanged(FilenamePropertyName);
                }
            }
        }

        public string Version
        {
            get { return _version; }
            set
            {
                if (_version != value)
                {
                    _version = value;

                    DoPropertyChanged(VersionPropertyName);
                }
            }
        }

        public string Product
        {
            get { return _product; }
            set
            {
                if (_product != value)
                {
                    _product = value;

                    DoPropertyChanged(ProductPropertyName);
                }
            }
        }

        public string Company
        {
            get { return _company; }
            set
            {
                if (_company != value)
                {
                    _company = value;

                    DoPropertyChanged(CompanyPropertyName);
                }
            }
        }

        public DateTime ValidityDate
        {
            get { return _validityDate; }
            set
            {
                if (_validityDate != value)
                {
                    _validityDate = value;

                    DoPropertyChanged(ValidityDatePropertyName);
                }
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                if (_isValid != value)
                {
                    _isValid = value;

                    DoPropertyChanged(IsValidPropertyName);
                }
            }
        }

        public void UpdateInfos()
        {
            // Reads all five details again from the file named by Filename. Nothing here watches
            // the file, so call this again after it changes. Each value goes through its setter,
            // so only the fields that differ raise PropertyChanged.
            var license = ConceptLicenseUtils.GetLicenseInfos(Filename);
            Version = license.ReleaseVersion;
            Product = license.ProductName;
            Company = license.CompanyName;
            ValidityDate = license.ValidityDate;
            IsValid = license.IsValid;
        }

        private Concept.Utils.Wpf.WpfCommand _commandDelete;
        public Concept.Utils.Wpf.WpfCommand CommandDelete
        {
            get
            {
                // The command is created on first read and cached, so every binding shares one
                // instance with one Executed handler.
                if (_commandDelete == null)
                {
                    _commandDelete = new Concept.Utils.Wpf.WpfCommand();
                    _commandDelete.Executed += delegate
                        {
                            // The confirmation only appears when the file exists; Cancel or a
                            // missing file leaves the disk untouched. This view model is not
                            // removed or updated after deletion, so any list holding it has to
                            // refresh on its own.
                            if (File.Exists(Filename) && Concept.Utils.Wpf.ConceptMessage.ShowWarning(Intl.Text("OStudioFramework.LicenseViewModel.FileDelete", "Are you sure you want to delete this file from your computer ?"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                File.Delete(Filename);
                            }
                        };
                }
                return _commandDelete;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void DoPropertyChanged(string name)
        {
            // The event field is null while nobody is subscribed, hence the check.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
