/*
 * Extends the base element-name check by rejecting a name when a file with that name already sits
 * in the folder of the element's current file. The extra check runs only after the base rule has
 * passed.
 */
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Concept;
using Concept.Model;
using Concept.Model.Wpf;
using Concept.Utils;

namespace OStudioFramework
{
	/// <summary>
	/// A ValidationRule which checks there is not already such a file in the project folder.
	/// </summary>
	public class ConceptFileNameValidationRule : ConceptElementNameValidationRule
	{
		public bool AddExtensionToName { get; set; }

		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			ValidationResult result = base.Validate(value, cultureInfo);

			if (result.IsValid)
			{
				string name = value as string;
				ISavableElement savableElement = ConceptElement as ISavableElement;

				// Applies only to savable elements that already have a file and only when the name
				// differs from that file's name without extension, so keeping the current name
				// never collides with the element's own file.
				if (savableElement != null && !string.IsNullOrEmpty(savableElement.Filename) && Path.GetFileNameWithoutExtension(savableElement.Filename) != name)
				{
					// For a current file "Old.xml" and the name "Report", the name becomes
					// "Report.xml"; without this flag the bare name is compared against full file
					// names.
					if (AddExtensionToName)
						name += Path.GetExtension(savableElement.Filename);

					DirectoryInfo projectDirectory = new DirectoryInfo(Path.GetDirectoryName(savableElement.Filename));

					// The comparison with file names is exact and case-sensitive.
					if (projectDirectory.EnumerateFiles().Any(file => file.Name == name))
						result = new ValidationResult(false, Intl.Format("OStudioFramework.RenameConceptFileValidationRule.ErrorFileExists", "A file with this name already exists"));
				}
			}

			return result;
		}
	}

}
