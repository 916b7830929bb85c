// Stand-in for the maker's licence file reader, which is not to be had. It reads the fields of a
// .clic file but cannot verify its signature, so it reports every licence as invalid.
using System;
using System.Globalization;
using System.IO;

namespace Concept.Utils
{
	/// <summary>What a licence file says of itself.</summary>
	public class LicenseInfos
	{
		public string CompanyName { get; set; } = string.Empty;
		public string ProductName { get; set; } = string.Empty;
		public string ReleaseVersion { get; set; } = string.Empty;
		public DateTime ValidityDate { get; set; }
		public bool IsValid { get; set; }
	}

	public static class ConceptLicenseUtils
	{
		/// <summary>The folder of the SDK licence files, created when missing.</summary>
		public static string SdkLicenseFolderPath
		{
			get
			{
				string path = Path.Combine(ConceptUtilsUtils.ApplicationDataPath, "Licenses");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>The one fixed licence file of the older SDK releases.</summary>
		public static string SdkLicenseFilePath => Path.Combine(SdkLicenseFolderPath, "ConceptHmi.clic");

		/// <summary>Reads the company, product, release version and validity date of a licence file (XML entries); never valid.</summary>
		public static LicenseInfos GetLicenseInfos(string filename)
		{
			LicenseInfos infos = new LicenseInfos();
			XmlDataStore store = new XmlDataStore();
			try { store.LoadFromFile(filename); }
			catch (Exception) { return infos; }
			infos.CompanyName = store.ReadString("Company", string.Empty);
			infos.ProductName = store.ReadString("Product", string.Empty);
			infos.ReleaseVersion = store.ReadString("ReleaseVersion", string.Empty);
			DateTime.TryParse(store.ReadString("ValidityDate", string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date);
			infos.ValidityDate = date;
			return infos;
		}
	}
}
