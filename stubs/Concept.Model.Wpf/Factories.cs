// Stand-in for the maker's Concept.Model factories, plugin class manager and model helpers, which are
// not to be had.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Concept.Utils;

namespace Concept.Model
{
	/// <summary>Creates the elements of one class; its key is the class's full name.</summary>
	public class ConceptFactory
	{
		public ConceptFactory(Type type)
		{
			Type = type;
		}

		public Type Type { get; }

		public string Key => Type.FullName;

		/// <summary>The class name, localised under the key.</summary>
		public IntlText DisplayName => new IntlText(Key, Type.Name);

		/// <summary>A new element of the class; null for an abstract or open generic class.</summary>
		public ConceptElement CreateObject()
		{
			return Type.IsAbstract || Type.ContainsGenericParameters ? null : (ConceptElement)Activator.CreateInstance(Type, true);
		}

		public override string ToString() => DisplayName.ToString();
	}

	/// <summary>A fixed set of factories.</summary>
	public class ConceptFactories : IEnumerable<ConceptFactory>
	{
		private readonly List<ConceptFactory> _factories;

		public ConceptFactories(IEnumerable<ConceptFactory> factories)
		{
			_factories = factories.ToList();
		}

		/// <summary>The factory of the key, or null.</summary>
		public ConceptFactory Find(string key) => _factories.FirstOrDefault(factory => factory.Key == key);

		/// <summary>The factories whose class is, derives from or implements the type.</summary>
		public ConceptFactories FactoriesOf(Type type) => new ConceptFactories(_factories.Where(factory => factory.Type.IsA(type)));

		public IEnumerator<ConceptFactory> GetEnumerator() => _factories.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>
	/// The element classes of the application: those of the loaded assemblies that reference this one, and
	/// those of the plugin assemblies loaded through <see cref="LoadAssemblies"/>.
	/// </summary>
	public static class PluginClassManager
	{
		private static readonly List<Assembly> _plugins = new List<Assembly>();
		private static readonly object _sync = new object();
		private static List<Type> _classes;
		private static ConceptFactories _factories;
		private static DataLogger _log;

		static PluginClassManager()
		{
			AppDomain.CurrentDomain.AssemblyLoad += (sender, e) => Reset();
		}

		private static void Reset()
		{
			lock (_sync)
			{
				_classes = null;
				_factories = null;
			}
		}

		/// <summary>Every element class, abstract ones included (open generic classes left out).</summary>
		public static IEnumerable<Type> ConceptElementClassList
		{
			get
			{
				lock (_sync)
				{
					if (_classes == null)
					{
						string self = typeof(PluginClassManager).Assembly.GetName().Name;
						IEnumerable<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies()
							.Where(assembly => assembly.GetReferencedAssemblies().Any(name => name.Name == self))
							.Union(_plugins);
						_classes = assemblies.SelectMany(LoadableTypes)
							.Where(type => type.IsClass && !type.ContainsGenericParameters && type.IsA(typeof(ConceptElement)))
							.ToList();
					}
					return _classes;
				}
			}
		}

		/// <summary>One factory for each element class.</summary>
		public static ConceptFactories AllFactories
		{
			get
			{
				IEnumerable<Type> classes = ConceptElementClassList;
				lock (_sync)
					return _factories ?? (_factories = new ConceptFactories(classes.Select(type => new ConceptFactory(type))));
			}
		}

		private static IEnumerable<Type> LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(type => type != null);
			}
		}

		/// <summary>The log of plugin loading: Plugins.log in the program's Logs folder, beside the program's own log.</summary>
		private static DataLogger Log => _log ?? (_log = new DataLogger(new DataLoggingService(Path.Combine(ConceptUtilsUtils.ApplicationDataPath, "Logs"), true), "Plugins", DataLoggerMode.File, "log"));

		/// <summary>Loads plugin assemblies; a file that fails adds a message and writes it to the log. Raises ApplicationAssembliesCollectionChanged when one was added.</summary>
		public static void LoadAssemblies(string[] files, IMessageCollector messages = null)
		{
			bool added = false;
			foreach (string file in files)
			{
				try
				{
					Assembly assembly = Assembly.LoadFrom(file);
					assembly.GetTypes();
					lock (_sync)
					{
						if (!_plugins.Contains(assembly))
						{
							_plugins.Add(assembly);
							added = true;
						}
					}
				}
				catch (Exception e)
				{
					string message = Intl.Format("Concept.Model.PluginClassManager.LoadFailed", "The plugin \"{0}\" could not be loaded: {1}", file, e.Message);
					messages?.Add(message);
					Log.WriteLine("{0}", message);
				}
			}
			if (added)
			{
				Reset();
				ConceptUtilsUtils.ApplicationAssembliesCollectionChanged.Raise(typeof(PluginClassManager));
			}
		}
	}

	/// <summary>Helpers over elements, containers and factories.</summary>
	public static class ConceptModelUtils
	{
		extension(ConceptElement element)
		{
			/// <summary>The names from the root down to the element, joined by "\" (resolved back by <see cref="ConceptElement.Find"/> on the root, without its first name).</summary>
			/// <remarks>An extension, so that System.IO.Path stays reachable by its simple name inside element classes.</remarks>
			public string Path => element.Container == null ? element.Name : element.Container.Path + "\\" + element.Name;
		}

		/// <summary>Loads the store from the file; false with a message when it cannot be read.</summary>
		public static bool LoadStoreFromFile(XmlDataStore store, string filename, IMessageCollector messages)
		{
			try
			{
				store.LoadFromFile(filename);
				return true;
			}
			catch (Exception e)
			{
				messages?.Add(Intl.Format("Concept.Model.ConceptModelUtils.LoadFailed", "The file \"{0}\" could not be read: {1}", filename, e.Message));
				return false;
			}
		}

		/// <summary>True when the container holds the element, directly or deeper.</summary>
		public static bool IsAncestorOf(ConceptContainer container, ConceptElement element)
		{
			for (ConceptContainer parent = element?.Container; parent != null; parent = parent.Container)
				if (parent == container)
					return true;
			return false;
		}

		/// <summary>The nearest container of the element that is a T, or null.</summary>
		public static T FindContainerOfType<T>(ConceptElement element) where T : ConceptContainer
		{
			return FindContainerOfSpecialType<T>(element);
		}

		/// <summary>The nearest container of the element that is or implements T, or null.</summary>
		public static T FindContainerOfSpecialType<T>(this ConceptElement element) where T : class
		{
			for (ConceptContainer parent = element.Container; parent != null; parent = parent.Container)
				if (parent is T found)
					return found;
			return null;
		}

		/// <summary>The factories the element can use, of the type when one is given.</summary>
		public static ConceptFactories AllConceptFactories(this ConceptElement element, Type type = null)
		{
			return type == null ? PluginClassManager.AllFactories : PluginClassManager.AllFactories.FactoriesOf(type);
		}

		/// <summary>The factories whose class is, derives from or implements the type.</summary>
		public static IEnumerable<ConceptFactory> FactoriesOf(ConceptFactories factories, Type type)
		{
			return factories.FactoriesOf(type);
		}
	}
}
