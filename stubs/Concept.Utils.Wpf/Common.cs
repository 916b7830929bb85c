// Stand-in for the maker's Concept.Utils helpers (events, messages, strings, application folders),
// which are not to be had.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Concept.Utils
{
	/// <summary>An event that is subscribed through its Event member and raised by its owner.</summary>
	public class ConceptEvent
	{
		public event EventHandler Event;

		public void Raise(object sender)
		{
			Event?.Invoke(sender, EventArgs.Empty);
		}
	}

	/// <summary>Event data that carries one value.</summary>
	public class EventArgs<T> : EventArgs
	{
		public EventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; private set; }
	}

	/// <summary>Event data that carries one value and lets a handler cancel.</summary>
	public class CancelEventArgs<T> : EventArgs<T>
	{
		public CancelEventArgs(T value)
			: base(value)
		{ }

		public bool Cancel { get; set; }
	}

	/// <summary>Collects messages, such as the warnings of a load.</summary>
	public interface IMessageCollector
	{
		void Add(string message);
	}

	public class MessageCollection : List<string>, IMessageCollector
	{
		/// <summary>The messages, one a line.</summary>
		public string Text => string.Join(Environment.NewLine, this);
	}

	/// <summary>An element that shows details, for example as a tooltip.</summary>
	public interface IDetailsProvider
	{
		IntlText Details { get; }
	}

	public static class StringUtils
	{
		/// <summary>The path relative to the base (a folder, or a file whose folder is taken) when it lies under it, else the path unchanged.</summary>
		public static string GetRelativeFilePath(this string path, string basePath)
		{
			string folder = BaseFolder(basePath);
			if (string.IsNullOrEmpty(path) || folder == null || !Path.IsPathRooted(path))
				return path;
			string full = Path.GetFullPath(path);
			return full.StartsWith(folder, StringComparison.OrdinalIgnoreCase) ? full.Substring(folder.Length) : path;
		}

		/// <summary>The relative path resolved against the base (a folder, or a file whose folder is taken); a rooted or empty path is returned unchanged.</summary>
		public static string GetAbsoluteFilePath(this string path, string basePath)
		{
			string folder = BaseFolder(basePath);
			if (string.IsNullOrEmpty(path) || folder == null || Path.IsPathRooted(path))
				return path;
			return Path.GetFullPath(Path.Combine(folder, path));
		}

		private static string BaseFolder(string basePath)
		{
			if (string.IsNullOrEmpty(basePath))
				return null;
			string folder = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) || basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()) || Directory.Exists(basePath)
				? basePath : Path.GetDirectoryName(basePath);
			if (string.IsNullOrEmpty(folder))
				return null;
			folder = Path.GetFullPath(folder);
			return folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
		}

		/// <summary>Splits off the text before the first separator into head; text keeps the rest, or becomes empty without a separator.</summary>
		public static void Extract(out string head, ref string text, string separator)
		{
			int index = text.IndexOf(separator, StringComparison.Ordinal);
			head = index < 0 ? text : text.Substring(0, index);
			text = index < 0 ? string.Empty : text.Substring(index + separator.Length);
		}

		/// <summary>Equal texts, ignoring case.</summary>
		public static bool SameText(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}

	public static class ConceptUtilsUtils
	{
		/// <summary>Raised after assemblies were added to the application, such as loaded plugins.</summary>
		public static readonly ConceptEvent ApplicationAssembliesCollectionChanged = new ConceptEvent();

		/// <summary>The program's name, from its entry assembly.</summary>
		public static string ApplicationName => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;

		/// <summary>The per-user data folder of the program, created when missing.</summary>
		public static string ApplicationDataPath
		{
			get
			{
				string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationName);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>True when the type is the base type, derives from it or implements it.</summary>
		public static bool IsA(this Type type, Type baseType)
		{
			return type != null && baseType.IsAssignableFrom(type);
		}

		/// <summary>The user options file (.puo) in the application data folder.</summary>
		public static string PuoFilePath => Path.Combine(ApplicationDataPath, ApplicationName + ".puo");

		/// <summary>Writes an empty user options file when there is none, or always when reset, and reloads the options.</summary>
		public static void InitializePuoFile(bool reset)
		{
			if (reset || !File.Exists(PuoFilePath))
				new XmlDataStore().SaveToFile(PuoFilePath);
			Wpf.UserPreference.Reload();
		}
	}
}
