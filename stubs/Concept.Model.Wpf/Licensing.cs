// Stand-in for the maker's Concept.Components licensing, which is not to be had. It keeps licence
// keys and re-validates them on a timer, but cannot verify a key itself: the base key never validates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
	/// <summary>A licence key of a product, for a user of a company.</summary>
	public class ConceptLicenseKey : ConceptComponent
	{
		private readonly List<FeaturesGroup> _featuresGroups = new List<FeaturesGroup>();
		private readonly object _sync = new object();
		private string _username;
		private string _companyName;
		private string _key;
		private string _failureDescription = string.Empty;

		public string Username
		{
			get { return _username; }
			set { SetText(ref _username, value, nameof(Username)); }
		}

		public string CompanyName
		{
			get { return _companyName; }
			set { SetText(ref _companyName, value, nameof(CompanyName)); }
		}

		public string Key
		{
			get { return _key; }
			set { SetText(ref _key, value, nameof(Key)); }
		}

		/// <summary>
		/// Writes the user, company and key with the rest: they are kept in the licence's own file alone,
		/// so that the tree holding the licence (the options) carries no copy to be read over them.
		/// </summary>
		protected override void WriteFileData(IDataStoreNode node)
		{
			base.WriteFileData(node);
			node.WriteString(nameof(Username), Username);
			node.WriteString(nameof(CompanyName), CompanyName);
			node.WriteString(nameof(Key), Key);
		}

		protected override void ReadFileData(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
		{
			base.ReadFileData(node, factories, messageCollector);
			Username = node.ReadString(nameof(Username), Username);
			CompanyName = node.ReadString(nameof(CompanyName), CompanyName);
			Key = node.ReadString(nameof(Key), Key);
		}

		private void SetText(ref string field, string value, string propertyName)
		{
			if (field == value)
				return;
			field = value;
			DoPropertyChanged(propertyName);
		}

		/// <summary>Where the product is bought.</summary>
		public string ProductUrl { get; set; }

		public Uri ProductImage { get; set; }

		/// <summary>Why the last validation failed; empty when it did not. Read and written from any thread.</summary>
		public string FailureDescriptionThreadShared
		{
			get { lock (_sync) return _failureDescription; }
			set
			{
				lock (_sync)
				{
					if (_failureDescription == value)
						return;
					_failureDescription = value;
				}
				DoPropertyChanged(nameof(FailureDescriptionThreadShared));
			}
		}

		/// <summary>The group of features of the name, created when missing.</summary>
		public virtual FeaturesGroup AddFeatureGroup(string name)
		{
			lock (_featuresGroups)
			{
				FeaturesGroup group = _featuresGroups.FirstOrDefault(g => g.Name == name);
				if (group == null)
					_featuresGroups.Add(group = new FeaturesGroup(name));
				return group;
			}
		}

		/// <summary>The features the key allows. A key the base cannot verify allows none.</summary>
		public virtual IEnumerable<Feature> AllowedFeaturesThreadShared => Enumerable.Empty<Feature>();

		/// <summary>Checks the key. The base cannot verify a key, so it tells so and returns false.</summary>
		public virtual bool Validate()
		{
			FailureDescriptionThreadShared = Intl.Text("Concept.Components.ConceptLicenseKey.CannotVerify", "This licence key cannot be verified.");
			return false;
		}
	}

	/// <summary>A named group of features, such as an edition.</summary>
	public class FeaturesGroup
	{
		private readonly List<Feature> _features = new List<Feature>();

		public FeaturesGroup(string name)
		{
			Name = name;
		}

		public string Name { get; }

		/// <summary>A copy of the features, safe to read from any thread.</summary>
		public IEnumerable<Feature> Features
		{
			get { lock (_features) return _features.ToArray(); }
		}

		/// <summary>Adds the feature once; returns it.</summary>
		public Feature AddNewFeature(Enum value)
		{
			lock (_features)
			{
				Feature feature = _features.FirstOrDefault(f => Equals(f.Value, value));
				if (feature == null)
					_features.Add(feature = new Feature(value));
				return feature;
			}
		}
	}

	/// <summary>A feature, named by an enum value.</summary>
	public class Feature
	{
		public Feature(Enum value)
		{
			Value = value;
		}

		public Enum Value { get; }
	}

	/// <summary>The licences of the application, re-validated on a timer off the UI thread.</summary>
	public sealed class LicenseRepository
	{
		private readonly List<ConceptLicenseKey> _licenses = new List<ConceptLicenseKey>();
		private readonly HashSet<Type> _featureTypes = new HashSet<Type>();
		private Timer _timer;
		private int _maxParallelValidations = 1;
		private int _validating;

		private LicenseRepository()
		{ }

		public static LicenseRepository Instance { get; } = new LicenseRepository();

		/// <summary>Re-validates every licence at each interval, at most maxParallelValidations of them at a time.</summary>
		public void Initialize(TimeSpan interval, int maxParallelValidations)
		{
			_maxParallelValidations = Math.Max(1, maxParallelValidations);
			_timer?.Dispose();
			_timer = new Timer(state => ValidateAll(), null, interval, interval);
		}

		/// <summary>Records an enum whose values name features.</summary>
		public void RegisterFeatures(Type enumType)
		{
			if (enumType.IsEnum)
				lock (_featureTypes)
					_featureTypes.Add(enumType);
		}

		/// <summary>Adds the licence, in place of an earlier one of the same class and name, and validates it.</summary>
		public void AddInternalLicense(ConceptLicenseKey license)
		{
			lock (_licenses)
			{
				if (_licenses.Contains(license))
					return;
				_licenses.RemoveAll(l => l.GetType() == license.GetType() && l.Name == license.Name);
				_licenses.Add(license);
			}
			Validate(license);
		}

		/// <summary>Validates one licence at a time; a failure is told through its failure description.</summary>
		private static void Validate(ConceptLicenseKey license)
		{
			try
			{
				lock (license)
					license.Validate();
			}
			catch (Exception e)
			{
				license.FailureDescriptionThreadShared = e.Message;
			}
		}

		private void ValidateAll()
		{
			// A tick that comes while the former one still runs is skipped.
			if (Interlocked.Exchange(ref _validating, 1) == 1)
				return;
			try
			{
				ConceptLicenseKey[] licenses;
				lock (_licenses)
					licenses = _licenses.ToArray();
				Parallel.ForEach(licenses, new ParallelOptions { MaxDegreeOfParallelism = _maxParallelValidations }, Validate);
			}
			finally
			{
				Interlocked.Exchange(ref _validating, 0);
			}
		}
	}
}
