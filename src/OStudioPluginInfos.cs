/*
 * Base for plugin info components, each of which carries an options component and a license
 * component marked for automatic creation. The constructor adds the Hidden flag to the license
 * component's options.
 */
using Concept;
using Concept.Model;

namespace OStudioFramework
{
	/// <summary>
	/// oFramework generic infos plugins
	/// </summary>
	[OStudioPluginInfos]
	[ConceptVisible(true)]
	public abstract class OStudioPluginInfos : ConceptComponent
	{
		protected OStudioPluginInfos()
		{
			OStudioLicense.Options |= ConceptOptions.Hidden;
		}

		[ConceptAutoCreate]
		public ConceptDynamicComponent<OStudioOptions> OStudioOptions { get; protected set; }

		[ConceptAutoCreate]
		public ConceptDynamicComponent<OStudioLicense> OStudioLicense { get; protected set; }
	}
}
