/*
 * Checks a license serial and decides which feature group is allowed. Validate decodes the key,
 * requires a non-empty company name and user name, takes a feature group and a time limit from the
 * key and measures that limit from the installation date kept in OStudioUtils. An invalid key
 * falls back to a 14-day Professional evaluation, and any expired limit falls back to an unlimited
 * Community license. Groups added by any instance go into one static repository keyed by the enum,
 * and the active group's features are then copied into the allowed list. Notifications are raised
 * on the WPF dispatcher thread, and edits to user name, company or key save the license file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Concept;
using Concept.Components;
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace OStudioFramework
{
	/// <summary>
	/// Class to handle OStudio plugins licensing
	/// </summary>
	[ConceptVisible(false)]
	public class OStudioLicense : ConceptLicenseKey
	{
		#region Public constants
		public const string LastValidationCheckEntry = "LastValidationCheck";
		public const string InstallationDateEntry = "InstallationDate";
		/// <summary>
		/// Besides naming a duration, this value is used as the index of one of the sixteen decoded
		/// serial digits in CheckSerialValidation.
		/// </summary>
		public const int EvaluationDays = 14;
		#endregion

		#region Private constants
		/// <summary>
		/// Radix of the serial digits; three digits d0, d1, d2 combine as (d0 * 36 + d1) * 36 + d2.
		/// </summary>
		private const int Base = 36;
		/// <summary>
		/// Modulus used for the company-name comparison and for the checksum comparison; SecretB is
		/// the modulus for the group code, the duration code and the product value.
		/// </summary>
		private const int SecretA = 2053;
		private const int SecretB = 143;
		#endregion

		#region Private static attributes

		/// <summary>
		/// Shared by all instances; AddFeatureGroup writes to it and Validate reads from it, each
		/// under a lock on the dictionary.
		/// </summary>
		private static readonly Dictionary<OStudioFeatureGroups, FeaturesGroup> _featuresGroupsRepository;

		#endregion

		#region Public constructor

		/// <summary>
		/// A static constructor runs once per process before the class is first used, so the clock
		/// check below happens at most once per run.
		/// </summary>
		static OStudioLicense()
		{
			_featuresGroupsRepository = new Dictionary<OStudioFeatureGroups, FeaturesGroup>();
			ManageSystemDateModification();
		}

		public OStudioLicense()
		{
			PropertyChanged += OStudioLicensePropertyChanged;
			SerialValidationRule = new SerialValidationRule(this);
			_allowedFeaturesThreadShared = new List<Feature>();
			// Restores the last group written under LicenseEntry, defaulting to 0. The field is
			// set directly, so nothing is written back and no notification is raised.
			_activeFeaturesGroup = (OStudioFeatureGroups)Concept.Utils.UserPreference.UserOptions.ReadInt(LicenseEntry, 0);
		}

		#endregion

		#region Private static methods

		/// <summary>
		/// Maps '0'-'9' to 0-9 and 'A'-'Z' to 10-35; for 'A', 65 - 48 = 17 and 17 - 7 = 10.
		/// Lowercase letters and other characters fall outside 0-35, for example 'a' gives 42.
		/// </summary>
		private static int Base36ToInt(char value)
		{
			int res = value - '0';
			return res <= 9 ? res : res - 7;
		}

		/// <summary>
		/// Should be called once at the first Feature Access Validation in order to detect a system modification date which may cause time limitation to fail.
		/// </summary>
		private static void ManageSystemDateModification()
		{
			DateTime currentDate = DateTime.Now;
			// The stored dates are inconsistent when installation comes after the last validation
			// or the last validation lies in the future, for example after the clock has been set
			// back. Clearing the installation date makes CheckTimeLimitation treat every
			// time-limited license as expired.
			if (OStudioUtils.ValidationDate != null && OStudioUtils.InstallationDate != null
				&& (OStudioUtils.InstallationDate > OStudioUtils.ValidationDate
					|| OStudioUtils.ValidationDate > currentDate))
			{
				OStudioUtils.InstallationDate = null;
			}

			// Stores this run's time so the next run compares against it.
			OStudioUtils.ValidationDate = currentDate;
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Returns a new read-only wrapper over the live dictionary on each call, so later
		/// additions show through it; reading it does not take the lock.
		/// </summary>
		public static ReadOnlyDictionary<OStudioFeatureGroups, FeaturesGroup> FeaturesGroupsRepository => new ReadOnlyDictionary<OStudioFeatureGroups, FeaturesGroup>(_featuresGroupsRepository);
		/// <summary>
		/// The extension argument already carries a dot, so for the Name "X" the path is
		/// Licenses\X..lic under the application data folder.
		/// </summary>
		public string Filename => Path.Combine(ConceptUtilsUtils.ApplicationDataPath, "Licenses", string.Format("{0}.{1}", Name, ".lic"));

		#region ProductDescription

		public const string ProductDescriptionPropertyName = "ProductDescription";
		private IntlText _productDescription;

		public IntlText ProductDescription
		{
			get { return _productDescription; }
			set
			{
				// Compares references, so assigning an equal but distinct IntlText still raises a
				// change.
				if (!ReferenceEquals(_productDescription, value))
				{
					_productDescription = value;
					DoPropertyChanged(ProductDescriptionPropertyName);
				}
			}
		}

		#endregion

		#region RemainingDays

		public const string RemainingDaysPropertyName = "RemainingDays";
		private int _remainingDays;

		/// <summary>
		/// Validate sets int.MaxValue when there is no time limit, and CheckTimeLimitation sets 0
		/// on expiry or the whole days left otherwise.
		/// </summary>
		public int RemainingDays
		{
			get { return _remainingDays; }
			set
			{
				if (_remainingDays != value)
				{
					_remainingDays = value;
					DoPropertyChanged(RemainingDaysPropertyName);
				}
			}
		}

		#endregion

		#region CanUpdrade

		public const string CanUpgradePropertyName = "CanUpgrade";
		private bool _canUpgrade;

		public bool CanUpgrade
		{
			get { return _canUpgrade; }
			set
			{
				if (_canUpgrade != value)
				{
					_canUpgrade = value;
					DoPropertyChanged(CanUpgradePropertyName);
				}
			}
		}

		#endregion

		#region IsSerialValid

		public const string IsSerialValidPropertyName = "IsSerialValid";
		private bool _isSerialValid;

		public bool IsSerialValid
		{
			get { return _isSerialValid; }
			set
			{
				if (_isSerialValid != value)
				{
					_isSerialValid = value;
					DoPropertyChanged(IsSerialValidPropertyName);
				}
			}
		}
		#endregion

		#region ActiveFeaturesGroup

		private const string LicenseEntry = "License\\OStudio";
		public const string ActiveFeaturesGroupPropertyName = "ActiveFeaturesGroup";
		private OStudioFeatureGroups _activeFeaturesGroup;

		public OStudioFeatureGroups ActiveFeaturesGroup
		{
			get { return _activeFeaturesGroup; }
			set
			{
				if (_activeFeaturesGroup != value)
				{
					_activeFeaturesGroup = value;
					DoPropertyChanged(ActiveFeaturesGroupPropertyName);
					// The group is persisted only when it changes, and the next instance's
					// constructor reads it back.
					Concept.Utils.UserPreference.UserOptions.WriteInt(LicenseEntry, (int)_activeFeaturesGroup);
				}
			}
		}

		#endregion

		#region ActiveLimitation

		public const string ActiveLimitationPropertyName = "ActiveLimitation";
		private OStudioLicenseLimitations _activeLimitation;

		public OStudioLicenseLimitations ActiveLimitation
		{
			get { return _activeLimitation; }
			set
			{
				if (_activeLimitation != value)
				{
					_activeLimitation = value;
					DoPropertyChanged(ActiveLimitationPropertyName);
				}
			}
		}
		#endregion

		#region SerialValidationRule

		public SerialValidationRule SerialValidationRule { get; set; }
		#endregion

		#region CheckSerialValidation

		/// <summary>
		/// Runs the full check but discards the decoded group and duration;
		/// FailureDescriptionThreadShared is still updated, which SerialValidationRule relies on.
		/// </summary>
		public bool CheckSerialValidation(string serial)
		{
			OStudioFeatureGroups id;
			OStudioLicenseLimitations limitation;
			return CheckSerialValidation(serial, out id, out limitation);
		}

		#endregion

		#region CommandPurchase

		private WpfCommand _commandPurchase;
		public WpfCommand CommandPurchase
		{
			get
			{
				// Created on first access only, so the handler is attached once.
				if (_commandPurchase == null)
				{
					_commandPurchase = new WpfCommand();
					_commandPurchase.Executed += (sender, e) => System.Diagnostics.Process.Start(ProductUrl);
				}
				return _commandPurchase;
			}
		}
		#endregion
		#endregion

		#region BaseLicense Members

		private readonly List<Feature> _allowedFeaturesThreadShared;
		public override IEnumerable<Feature> AllowedFeaturesThreadShared
		{
			// The lock covers only the return of the reference; callers receive the live list that
			// Validate clears and refills, not a copy.
			get { lock (_allowedFeaturesThreadShared) return _allowedFeaturesThreadShared; }
		}

		public override FeaturesGroup AddFeatureGroup(string groupName)
		{
			OStudioFeatureGroups id;
			// Parsing ignores case, so any casing of a member name is accepted; an unknown name
			// throws before the base class creates a group.
			if (!Enum.TryParse(groupName, true, out id))
				throw new Exception(Intl.Format("OStudioFramework.OStudioLicense.NoFeatureGroup", "Unable to found a FeatureGroup {0} on enum on OStudioFeatureGroups", groupName));

			FeaturesGroup group = base.AddFeatureGroup(groupName);

			// Only the first group for each id is kept; groups of the same id from later instances
			// are returned to their caller but are not used by Validate.
			lock (_featuresGroupsRepository)
				if (!_featuresGroupsRepository.ContainsKey(id))
					_featuresGroupsRepository.Add(id, group);

			return group;
		}

		/// <summary>
		/// Always returns true; the outcome is reported through IsSerialValid, ActiveFeaturesGroup,
		/// ActiveLimitation, RemainingDays, CanUpgrade and the allowed feature list.
		/// </summary>
		public override bool Validate()
		{
			bool isEvaluationLicense = true;

			OStudioFeatureGroups featureId;
			OStudioLicenseLimitations limitation;

			IsSerialValid = CheckSerialValidation(Key, out featureId, out limitation);

			if (IsSerialValid)
			{
				FailureDescriptionThreadShared = string.Empty;
				ActiveLimitation = limitation;
				ActiveFeaturesGroup = featureId;
				RemainingDays = int.MaxValue;

				// Each limitation is measured from the installation date: Minutes5 as 5 minutes,
				// Days14 as 14 days, Month1 as 30, Month3 as 60, Month6 as 90, Year1 as 365. A
				// decoded value that matches no case leaves isEvaluationLicense true, which later
				// turns the license into Community.
				switch (ActiveLimitation)
				{
					case OStudioLicenseLimitations.Minutes5:
						isEvaluationLicense = !CheckTimeLimitation(TimeSpan.FromMinutes(5));
						break;
					case OStudioLicenseLimitations.Days14:
						isEvaluationLicense = !CheckTimeLimitation(TimeSpan.FromDays(14));
						break;
					case OStudioLicenseLimitations.Month1:
						isEvaluationLicense = !CheckTimeLimitation(TimeSpan.FromDays(30));
						break;
					case OStudioLicenseLimitations.Month3:
						isEvaluationLicense = !CheckTimeLimitation(TimeSpan.FromDays(60));
						break;
					case OStudioLicenseLimitations.Month6:
						isEvaluationLicense = !CheckTimeLimitation(TimeSpan.FromDays(90));
						break;
					case OStudioLicenseLimitations.Year1:
						isEvaluationLicense = !CheckTimeLimitation(TimeSpan.FromDays(365));
						break;
					case OStudioLicenseLimitations.Unlimited:
						isEvaluationLicense = false;
						break;
				}
			}
			else
			{
				// It doesn't matter to redefine all value as it won't be displayed
				ActiveLimitation = OStudioLicenseLimitations.Days14;
				ActiveFeaturesGroup = OStudioFeatureGroups.Professional;
				// An invalid or empty key still gets Professional features until 14 days after
				// installation.
				isEvaluationLicense = !CheckTimeLimitation(TimeSpan.FromDays(14));
			}

			// Example: a valid Standard key with Month1, installed 40 days ago, fails
			// CheckTimeLimitation, so the group becomes Community, the limit Unlimited,
			// RemainingDays stays 0 and CanUpgrade becomes true.
			ActiveFeaturesGroup = isEvaluationLicense ? OStudioFeatureGroups.Community : ActiveFeaturesGroup;
			ActiveLimitation = isEvaluationLicense ? OStudioLicenseLimitations.Unlimited : ActiveLimitation;
			// Upgrading is offered in every case except Professional without a time limit.
			CanUpgrade = ActiveFeaturesGroup != OStudioFeatureGroups.Professional || ActiveLimitation != OStudioLicenseLimitations.Unlimited;

			FeaturesGroup activeFeaturesGroup = null;

			lock (_featuresGroupsRepository)
				if (_featuresGroupsRepository.ContainsKey(ActiveFeaturesGroup))
					activeFeaturesGroup = _featuresGroupsRepository[ActiveFeaturesGroup];

			// When the active group was never added to the repository, the allowed list keeps the
			// features of the previous validation.
			if (activeFeaturesGroup != null)
			{
				lock (_allowedFeaturesThreadShared)
				{
					_allowedFeaturesThreadShared.Clear();
					OStudioUtils.AddRange(_allowedFeaturesThreadShared, _featuresGroupsRepository[ActiveFeaturesGroup]);
				}
			}

			return true;
		}

		/// <summary>
		/// Notifies directly on the UI thread and queues through BeginInvoke from other threads.
		/// Without a running Application or dispatcher nothing is raised at all.
		/// </summary>
		protected override void DoPropertyChanged(string propertyName)
		{
			if (Application.Current != null && Application.Current.Dispatcher != null)
			{
				if (Application.Current.Dispatcher.CheckAccess())
				{
					base.DoPropertyChanged(propertyName);
				}
				else
				{
					ConceptUtilsWpfUtils.BeginInvoke(() => base.DoPropertyChanged(propertyName));
				}
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Listens to its own notifications, so it runs on the UI thread whenever DoPropertyChanged
		/// queues them. Changes made by Validate do not save the file; only user name, company name
		/// and key do.
		/// </summary>
		private void OStudioLicensePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Username")
				OStudioUtils.Username = Username;

			if (e.PropertyName == "CompanyName")
				OStudioUtils.Company = CompanyName;

			if (e.PropertyName == "Username" || e.PropertyName == "CompanyName" || e.PropertyName == "Key")
				this.SaveToFile(Filename);
		}

		private bool CheckTimeLimitation(TimeSpan limitation)
		{
			// A missing installation date counts as expired.
			if (OStudioUtils.InstallationDate == null || DateTime.Now > OStudioUtils.InstallationDate + limitation)
			{
				FailureDescriptionThreadShared = Intl.Text("OStudioFramework.OStudioLicense.EvaluationExpired", "Evaluation Expired");
				RemainingDays = 0;
				return false;
			}

			// Example: a 14-day limit with installation 3.5 days ago leaves 10.5 days, and Days
			// truncates this to 10.
			TimeSpan evaluationDuration = limitation - (DateTime.Now - OStudioUtils.InstallationDate.Value);
			RemainingDays = evaluationDuration.Days;
			return true;
		}

		/// <summary>
		/// Check if the serial is valid, return bool variable (isValid) and id variable which is defined if it is valid otherwise given a default value.
		/// </summary>
		private bool CheckSerialValidation(string serial, out OStudioFeatureGroups groupId, out OStudioLicenseLimitations durationId)
		{
			// Default values
			groupId = OStudioFeatureGroups.Community;
			durationId = OStudioLicenseLimitations.Minutes5;
			// Cleared first so a message from an earlier failed check does not remain after a
			// successful one.
			FailureDescriptionThreadShared = string.Empty;

			// The user name is only tested for emptiness; it is not used in the computation below.
			if (string.IsNullOrEmpty(serial) || string.IsNullOrEmpty(CompanyName) || string.IsNullOrEmpty(Username))
			{
				FailureDescriptionThreadShared = Intl.Text("OStudioFramework.OStudioLicense.EntryEmpty", "Inputs couldn't be empty.");
				return false;
			}

			// Dashes are dropped wherever they appear, so "XXXX-XXXX-XXXX-XXXX" and the same
			// sixteen characters without dashes both pass the length check.
			int[] b = serial.Where(c => c != '-').ToArray().Select(Base36ToInt).ToArray();
			if (b.Length != 16)
			{
				FailureDescriptionThreadShared = Intl.Text("OStudioFramework.OStudioLicense.BadFormat", "Serial format is : xxxx-xxxx-xxxx-xxxx");
				return false;
			}

			// valid starts at 1 and each comparison below ANDs in 1 or 0, so both the company
			// check and the checksum check must hold.
			int valid = 1;
			int a = b[0];
			a = (a * OStudioLicense.Base) + b[1];
			a = (a * OStudioLicense.Base) + b[2];

			// Each character code is taken modulo its 1-based position and the results are summed;
			// "AB" gives 65 % 1 + 66 % 2 = 0.
			int compMod = CompanyName.Select((t, i) => t % (i + 1)).Sum();

			valid &= compMod == a % SecretA ? 1 : 0;
			// The casts do not check that the result is a defined member; group and duration are
			// returned even when the key is rejected.
			groupId = (OStudioFeatureGroups)(((OStudioLicense.Base * b[12]) + b[13]) % SecretB);
			durationId = (OStudioLicenseLimitations)(((OStudioLicense.Base * b[OStudioLicense.EvaluationDays]) + b[15]) % SecretB);

			int compPos = b[8];
			compPos = (compPos * OStudioLicense.Base) + b[9];
			compPos = (compPos * OStudioLicense.Base) + b[10];
			// Digits 8 to 10 enter the sum as one base-36 number, while every other digit is added
			// on its own.
			int sum = b[0] + b[1] + b[2] + b[3] + b[4] + b[5] + b[6] + b[7] + b[11] + b[12] + b[13] + b[OStudioLicense.EvaluationDays] + b[15] + compPos;

			string prodKey = "oStudio 2".ToUpper();
			// Sums the character codes of a fixed string, so the value is the same on every call.
			int prodVal = prodKey.Aggregate(0, (current, c) => current + c);
			valid &= ((prodVal % SecretB) == (sum % SecretA)) ? 1 : 0;

			return valid != 0;
		}
		#endregion
	}

	public class SerialValidationRule : ValidationRule
	{
		#region Private fields
		private readonly OStudioLicense _license;
		#endregion

		#region Public constructor

		public SerialValidationRule(OStudioLicense license)
		{
			_license = license;
		}
		#endregion

		#region ValidationRule derived Members

		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			// The failure message is read after the check, which sets it, so it matches the value
			// just tested.
			return new ValidationResult(_license.CheckSerialValidation(value as string), _license.FailureDescriptionThreadShared);
		}
		#endregion
	}
}
