// Stand-in for the maker's user preference store, which is not to be had: one options file (.puo)
// in the application data folder, saved after each write.
using System.Collections.Generic;
using System.IO;

namespace Concept.Utils.Wpf
{
	/// <summary>The user options of the program.</summary>
	public static class UserPreference
	{
		private static XmlAdvancedDataStore _userOptions;

		/// <summary>The options store, read from the options file on first use.</summary>
		public static IDataStoreNode UserOptions
		{
			get
			{
				if (_userOptions == null)
					Reload();
				return _userOptions;
			}
		}

		/// <summary>Reads the options file again; what is in memory is dropped.</summary>
		public static void Reload()
		{
			XmlAdvancedDataStore store = new XmlAdvancedDataStore("UserOptions");
			if (File.Exists(ConceptUtilsUtils.PuoFilePath))
				store.LoadFromFile(ConceptUtilsUtils.PuoFilePath);
			store.Change.Event += (sender, e) => store.SaveToFile(ConceptUtilsUtils.PuoFilePath);
			_userOptions = store;
		}
	}
}

namespace Concept.Utils.UserPreference
{
	/// <summary>The user options store, entry by entry.</summary>
	public static class UserOptions
	{
		private static IDataStoreNode Store => Wpf.UserPreference.UserOptions;

		public static bool HasItem(string name) => Store.HasItem(name);
		public static IDataStoreNode GetNode(string name, bool create = false) => Store.GetNode(name, create);
		public static string ReadString(string name, string defaultValue, IMessageCollector messageCollector = null) => Store.ReadString(name, defaultValue, messageCollector);
		public static int ReadInt(string name, int defaultValue, IMessageCollector messageCollector = null) => Store.ReadInt(name, defaultValue, messageCollector);
		public static IEnumerable<string> ReadStrings(string name, IMessageCollector messageCollector = null) => Store.ReadStrings(name, messageCollector);
		public static void WriteString(string name, string value) => Store.WriteString(name, value);
		public static void WriteInt(string name, int value) => Store.WriteInt(name, value);
		public static void WriteStrings(string name, IEnumerable<string> values) => Store.WriteStrings(name, values);
	}
}
