// Stand-in for the maker's Concept.Utils logging and enum naming helpers, which are not to be had.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Concept.Utils
{
	/// <summary>Helpers for enum values.</summary>
	public static class EnumUtils
	{
		/// <summary>The text of the field's Description attribute, else the field's name.</summary>
		public static string GetEnumNameAttributeText(this FieldInfo field)
		{
			return field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? field.Name;
		}
	}

	/// <summary>Where a logger writes.</summary>
	public enum DataLoggerMode
	{
		/// <summary>To a file of the logging service's folder.</summary>
		File,
	}

	/// <summary>Keeps the log files of a folder open and writes lines to them.</summary>
	public class DataLoggingService
	{
		private readonly Dictionary<string, StreamWriter> _writers = new Dictionary<string, StreamWriter>();

		/// <param name="folder">The folder of the log files, created on the first write.</param>
		/// <param name="timeStamped">Each line starts with the date and time it was written.</param>
		public DataLoggingService(string folder, bool timeStamped)
		{
			Folder = folder;
			TimeStamped = timeStamped;
		}

		public string Folder { get; }
		public bool TimeStamped { get; }

		internal void Write(string fileName, string line)
		{
			lock (_writers)
			{
				if (!_writers.TryGetValue(fileName, out StreamWriter writer))
				{
					Directory.CreateDirectory(Folder);
					// Shared, so that a second running copy of the program can write to the same file.
					writer = new StreamWriter(new FileStream(Path.Combine(Folder, fileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
					_writers[fileName] = writer;
				}
				writer.WriteLine(TimeStamped ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + line : line);
			}
		}

		/// <summary>Closes the open log files; a later write opens its file again.</summary>
		public void Terminate()
		{
			lock (_writers)
			{
				foreach (StreamWriter writer in _writers.Values)
					writer.Dispose();
				_writers.Clear();
			}
		}
	}

	/// <summary>Writes lines to the log file &lt;name&gt;.&lt;extension&gt; of a logging service.</summary>
	public class DataLogger
	{
		private readonly DataLoggingService _service;
		private readonly string _fileName;

		/// <param name="mode">Where to write; File is the only mode.</param>
		public DataLogger(DataLoggingService service, string name, DataLoggerMode mode, string extension)
		{
			_service = service;
			_fileName = name + "." + extension;
		}

		public void WriteLine(string format, params object[] args)
		{
			_service.Write(_fileName, string.Format(format, args));
		}
	}
}
