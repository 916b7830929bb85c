// Stand-in for the maker's Concept.Utils localisation (Intl, IntlText), which is not to be had.
// Texts come from the selected language's dictionary file when there is one, else from the default text.
using System;
using System.Collections.Generic;
using System.IO;

namespace Concept.Utils
{
	/// <summary>A localisable text: a key and its default text, read in the selected language.</summary>
	public class IntlText
	{
		public static readonly IntlText Empty = new IntlText(null, string.Empty);

		public IntlText(string key, string defaultText)
		{
			Key = key;
			DefaultText = defaultText;
		}

		/// <summary>A fixed text, not localised.</summary>
		public IntlText(string text)
			: this(null, text)
		{ }

		public string Key { get; private set; }
		public string DefaultText { get; private set; }

		public override string ToString()
		{
			return Key == null ? DefaultText : Intl.Text(Key, DefaultText);
		}

		public static implicit operator IntlText(string text)
		{
			return text == null ? null : new IntlText(null, text);
		}
	}

	/// <summary>The texts of the selected language, read from Languages\&lt;code&gt;.xml beside the program.</summary>
	public class LanguageDictionary
	{
		private string _selectedLanguageCode = "en";
		private Dictionary<string, string> _texts = new Dictionary<string, string>();

		public ConceptEvent SelectedLanguageChanged { get; } = new ConceptEvent();

		/// <summary>The folder holding one dictionary file per language.</summary>
		public static string LanguagesFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");

		/// <summary>The codes of the languages that have a dictionary file, and the default English.</summary>
		public IEnumerable<string> LanguageCodes
		{
			get
			{
				yield return "en";
				if (Directory.Exists(LanguagesFolder))
					foreach (string file in Directory.GetFiles(LanguagesFolder, "*.xml"))
						if (Path.GetFileNameWithoutExtension(file) != "en")
							yield return Path.GetFileNameWithoutExtension(file);
			}
		}

		public string SelectedLanguageCode
		{
			get { return _selectedLanguageCode; }
			set
			{
				if (_selectedLanguageCode == value)
					return;
				_selectedLanguageCode = value;
				_texts = new Dictionary<string, string>();
				string file = Path.Combine(LanguagesFolder, value + ".xml");
				if (File.Exists(file))
				{
					XmlDataStore store = new XmlDataStore();
					store.LoadFromFile(file);
					foreach (KeyValuePair<string, string> entry in store.Values)
						_texts[entry.Key] = entry.Value;
				}
				SelectedLanguageChanged.Raise(this);
			}
		}

		public bool TryGetText(string key, out string text)
		{
			return _texts.TryGetValue(key, out text);
		}
	}

	/// <summary>Localised texts by key.</summary>
	public static class Intl
	{
		public static LanguageDictionary Dictionnary { get; } = new LanguageDictionary();

		public static string OK => Text("Concept.Utils.Intl.OK", "OK");
		public static string Cancel => Text("Concept.Utils.Intl.Cancel", "Cancel");
		public static string Close => Text("Concept.Utils.Intl.Close", "Close");

		/// <summary>The selected language's text for the key, else the default text.</summary>
		public static string Text(string key, string defaultText)
		{
			return key != null && Dictionnary.TryGetText(key, out string text) ? text : defaultText;
		}

		/// <summary>The localised format filled with the arguments.</summary>
		public static string Format(string key, string defaultFormat, params object[] args)
		{
			return string.Format(Text(key, defaultFormat), args);
		}
	}
}
