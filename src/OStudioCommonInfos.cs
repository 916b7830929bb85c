/*
 * Sets up the shared license for the common plugins. The license named OStudioCommonLicense is
 * obtained through AddNew, loaded from its saved file when that file exists, then given its
 * display texts and product image. Three feature groups are defined: Community holds exploration
 * and watch read/write, Standard adds the four retriever features, and Professional adds
 * languages, online resources, full documentation and knowledge base on top of all of those. Both
 * feature enums are registered with the license repository at the end.
 */
using System.IO;
using System.Windows;
using Concept;
using Concept.Components;
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;
using OStudioFramework;

namespace OStudioFramework
{
	public class OStudioCommonInfos : OStudioPluginInfos
	{
		#region Public constructor
		public OStudioCommonInfos()
		{
			OStudioLicense oStdLicense = OStudioLicense.AddNew<OStudioLicense>("OStudioCommonLicense");

			// Filename is built from the license Name, so the file is looked up under the
			// application data Licenses folder.
			if (File.Exists(oStdLicense.Filename))
				oStdLicense.LoadFromFile(oStdLicense.Filename);

			oStdLicense.DisplayName = new IntlText("LiveTuning.LiveTuningLicense.Title", "oStudio and plugins LT, CE & Intl ");
			oStdLicense.ProductDescription = new IntlText("OStudioFramework.OStudioCommonLicense.Description", "You can register here your oStudio license using the key you received. This is a per-seat license.");
			oStdLicense.ProductUrl = "http://purchase.example/oStudio/";
			oStdLicense.ProductImage = ConceptUtilsWpfUtils.GetUri(typeof(OStudioCommonInfos), @"Images\Logo.png", true);

			// The group name comes from the enum's ToString, and OStudioLicense.AddFeatureGroup
			// parses it back; a name that is not an OStudioFeatureGroups member would throw there.
			FeaturesGroup commuFeaturesGroup = oStdLicense.AddFeatureGroup(OStudioFeatureGroups.Community.ToString());
			commuFeaturesGroup.AddNewFeature(LiveTuningFeatures.DynamicExploration);
			commuFeaturesGroup.AddNewFeature(LiveTuningFeatures.WatchRead);
			commuFeaturesGroup.AddNewFeature(LiveTuningFeatures.WatchWrite);

			FeaturesGroup standFeaturesGroup = oStdLicense.AddFeatureGroup(OStudioFeatureGroups.Standard.ToString());
			standFeaturesGroup.AddNewFeature(LiveTuningFeatures.DynamicExploration);
			standFeaturesGroup.AddNewFeature(LiveTuningFeatures.WatchRead);
			standFeaturesGroup.AddNewFeature(LiveTuningFeatures.WatchWrite);
			standFeaturesGroup.AddNewFeature(LiveTuningFeatures.OcfRetrieverTrace);
			standFeaturesGroup.AddNewFeature(LiveTuningFeatures.OcfRetrieverDropBox);
			standFeaturesGroup.AddNewFeature(LiveTuningFeatures.OcfRetrieverLog);
			standFeaturesGroup.AddNewFeature(LiveTuningFeatures.OcfRetrieverConsole);

			FeaturesGroup proFeaturesGroup = oStdLicense.AddFeatureGroup(OStudioFeatureGroups.Professional.ToString());
			proFeaturesGroup.AddNewFeature(OStudioFeatures.Languages);
			proFeaturesGroup.AddNewFeature(OStudioFeatures.OnlineResources);
			proFeaturesGroup.AddNewFeature(OStudioFeatures.FullSdkDocumentation);
			proFeaturesGroup.AddNewFeature(OStudioFeatures.KnowledgeBase);
			proFeaturesGroup.AddNewFeature(LiveTuningFeatures.DynamicExploration);
			proFeaturesGroup.AddNewFeature(LiveTuningFeatures.WatchRead);
			proFeaturesGroup.AddNewFeature(LiveTuningFeatures.WatchWrite);
			proFeaturesGroup.AddNewFeature(LiveTuningFeatures.OcfRetrieverTrace);
			proFeaturesGroup.AddNewFeature(LiveTuningFeatures.OcfRetrieverDropBox);
			proFeaturesGroup.AddNewFeature(LiveTuningFeatures.OcfRetrieverLog);
			proFeaturesGroup.AddNewFeature(LiveTuningFeatures.OcfRetrieverConsole);

			// Each user of this library must register their custom enum
			LicenseRepository.Instance.RegisterFeatures(typeof(OStudioFeatures));
			// Both enums used by the groups above are registered in the same constructor that
			// defines the groups.
			LicenseRepository.Instance.RegisterFeatures(typeof(LiveTuningFeatures));
		}
		#endregion
	}
}
