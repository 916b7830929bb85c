// Stand-in for the maker's Concept.Model element model (elements, containers, components, lists
// and their persistence), which is not to be had.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Concept.Utils;

namespace Concept
{
	/// <summary>Options of an element.</summary>
	[Flags]
	public enum ConceptOptions
	{
		None = 0,
		/// <summary>The element is not shown in trees.</summary>
		Hidden = 1,
	}
}

namespace Concept.Model
{
	/// <summary>
	/// A named element of the model: it notifies its property changes, tells of changes of itself or of
	/// its descendants through <see cref="Changed"/>, and is persisted to data store nodes.
	/// Its [ConceptSerialized] properties are written and read by name; [ConceptDefaultValue] gives their
	/// initial value and the value read when absent.
	/// </summary>
	public class ConceptElement : INotifyPropertyChanged
	{
		private const string FactoryEntry = "Factory";
		private const string NameEntry = "Name";
		private const string DataEntry = "Data";

		private string _name;
		private IntlText _displayName;

		public ConceptElement()
		{
			foreach (PropertyInfo property in SerializedProperties)
			{
				ConceptDefaultValueAttribute defaultValue = property.GetCustomAttribute<ConceptDefaultValueAttribute>(true);
				if (defaultValue != null)
					SetProperty(property, ChangeType(defaultValue.Value, property.PropertyType));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Raised on this element and every ancestor when an element is renamed (Value = the element) or a container's items change (Value = the container).</summary>
		public event EventHandler<EventArgs<ConceptElement>> Changed;

		public string Name
		{
			get { return _name; }
			set
			{
				if (_name == value)
					return;
				_name = value;
				DoPropertyChanged(nameof(Name));
				if (_displayName == null)
					DoPropertyChanged(nameof(DisplayName));
				DoChanged(this);
			}
		}

		/// <summary>The text shown for the element; the name unless set.</summary>
		public virtual IntlText DisplayName
		{
			get { return _displayName ?? new IntlText(null, Name ?? string.Empty); }
			set
			{
				_displayName = value;
				DoPropertyChanged(nameof(DisplayName));
			}
		}

		/// <summary>The container holding this element, set when it is added.</summary>
		public ConceptContainer Container { get; internal set; }

		public ConceptOptions Options { get; set; }

		/// <summary>False when the name may not be edited in place.</summary>
		public virtual bool IsNameEditable => true;

		/// <summary>The element reached from this one by a "\"-joined path of child names (see <see cref="ConceptModelUtils"/>' Path), or null.</summary>
		public ConceptElement Find(string path)
		{
			ConceptElement element = this;
			foreach (string name in path.Split('\\').Where(name => name.Length > 0))
			{
				element = (element as ConceptContainer)?.Items.FirstOrDefault(item => item.Name == name);
				if (element == null)
					return null;
			}
			return element;
		}

		/// <summary>The text shown for the element, as in an items list without a template.</summary>
		public override string ToString() => DisplayName.ToString();

		protected virtual void DoPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>Raises <see cref="Changed"/> here and on every ancestor.</summary>
		protected void DoChanged(ConceptElement changed)
		{
			for (ConceptElement element = this; element != null; element = element.Container)
				element.Changed?.Invoke(element, new EventArgs<ConceptElement>(changed));
		}

		#region Persistence

		private IEnumerable<PropertyInfo> SerializedProperties =>
			GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(property => property.IsDefined(typeof(ConceptSerializedAttribute), true));

		private void SetProperty(PropertyInfo property, object value)
		{
			property.GetSetMethod(true)?.Invoke(this, new[] { value });
		}

		private static object ChangeType(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
				return value;
			if (type.IsEnum)
				return value is string text ? Enum.Parse(type, text) : Enum.ToObject(type, value);
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		/// <summary>Writes the [ConceptSerialized] properties.</summary>
		protected void WriteProperties(IDataStoreNode node)
		{
			foreach (PropertyInfo property in SerializedProperties)
			{
				object value = property.GetValue(this);
				node.WriteString(property.Name, value is double || value is float
					? ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture)
					: Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}

		/// <summary>Reads the [ConceptSerialized] properties; an absent one takes its default value, if it has one.</summary>
		protected void ReadProperties(IDataStoreNode node, IMessageCollector messageCollector)
		{
			foreach (PropertyInfo property in SerializedProperties)
			{
				string text = node.ReadString(property.Name, null);
				object value = property.GetCustomAttribute<ConceptDefaultValueAttribute>(true)?.Value;
				if (text == null && value == null)
					continue;
				try
				{
					SetProperty(property, ChangeType(text ?? value, property.PropertyType));
				}
				catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
				{
					messageCollector?.Add(Intl.Format("Concept.Model.ConceptElement.BadValue", "\"{0}\" of \"{1}\" cannot be read: {2}", property.Name, Name, text));
				}
			}
		}

		public virtual void WriteTo(IDataStoreNode node)
		{
			WriteProperties(node);
		}

		public virtual void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
		{
			ReadProperties(node, messageCollector);
		}

		/// <summary>Saves the element as an object file: its factory key, its name and its data.</summary>
		public virtual void SaveToFile(string filename)
		{
			XmlDataStore store = new XmlDataStore();
			store.WriteString(FactoryEntry, GetType().FullName);
			store.WriteString(NameEntry, Name);
			WriteFileData(store.GetNode(DataEntry, true));
			store.SaveToFile(filename);
		}

		/// <summary>Writes the data of the element's own file: by default what it writes into any node.</summary>
		protected virtual void WriteFileData(IDataStoreNode node)
		{
			WriteTo(node);
		}

		/// <summary>Reads the data of the element's own file.</summary>
		protected virtual void ReadFileData(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
		{
			ReadFrom(node, factories, messageCollector);
		}

		/// <summary>Reads the data of an object file into this element; its name is kept. A failure adds a message.</summary>
		public virtual void LoadFromFile(string filename, ConceptFactories factories = null, IMessageCollector messageCollector = null)
		{
			XmlDataStore store = new XmlDataStore();
			if (!ConceptModelUtils.LoadStoreFromFile(store, filename, messageCollector))
				return;
			IDataStoreNode data = store.GetNode(DataEntry);
			if (data == null)
				messageCollector?.Add(Intl.Format("Concept.Model.ConceptElement.NoData", "\"{0}\" holds no data.", filename));
			else
				ReadFileData(data, factories ?? PluginClassManager.AllFactories, messageCollector);
		}

		/// <summary>The element's data as XML text.</summary>
		public string ToXml()
		{
			XmlDataStore store = new XmlDataStore();
			WriteTo(store);
			return store.Xml;
		}

		/// <summary>Saves the element as an object file.</summary>
		public static void SaveObjectToFile(ConceptElement element, string filename)
		{
			element.SaveToFile(filename);
		}

		/// <summary>Creates the object saved in a file (see <see cref="CreateObjectFromNode"/>); null with a message when it cannot be read.</summary>
		public static ConceptElement CreateObjectFromFile(string filename, ConceptFactories factories, IMessageCollector messageCollector, ConceptContainer container = null)
		{
			XmlDataStore store = new XmlDataStore();
			return ConceptModelUtils.LoadStoreFromFile(store, filename, messageCollector)
				? CreateObjectFromNode(store, factories, messageCollector, container)
				: null;
		}

		/// <summary>
		/// Creates the object of a node holding Factory (the factory key), Name and Data; null with a message when
		/// the factory is unknown. Given a container, the object is added to it before its data is read, so it can
		/// reach its ancestors while reading.
		/// </summary>
		public static ConceptElement CreateObjectFromNode(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, ConceptContainer container = null)
		{
			ConceptElement element = NewObjectFromNode(node, factories, messageCollector);
			if (element != null)
			{
				container?.Add(element);
				element.ReadData(node, factories, messageCollector);
			}
			return element;
		}

		/// <summary>The object named by a Factory/Name/Data node, created but not read yet.</summary>
		internal static ConceptElement NewObjectFromNode(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
		{
			string key = node.ReadString(FactoryEntry, string.Empty);
			ConceptElement element = (factories ?? PluginClassManager.AllFactories).Find(key)?.CreateObject();
			if (element == null)
				messageCollector?.Add(Intl.Format("Concept.Model.ConceptElement.UnknownFactory", "No class can create \"{0}\".", key));
			else
				element.Name = node.ReadString(NameEntry, element.Name);
			return element;
		}

		/// <summary>Reads the Data part of a Factory/Name/Data node.</summary>
		internal void ReadData(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
		{
			IDataStoreNode data = node.GetNode(DataEntry);
			if (data != null)
				ReadFrom(data, factories ?? PluginClassManager.AllFactories, messageCollector);
		}

		/// <summary>Writes the element as a Factory/Name/Data node.</summary>
		internal void WriteObject(IDataStoreNode node)
		{
			node.WriteString(FactoryEntry, GetType().FullName);
			node.WriteString(NameEntry, Name);
			WriteTo(node.GetNode(DataEntry, true));
		}

		#endregion

		/// <summary>Releases the element: its listeners are dropped.</summary>
		public virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				PropertyChanged = null;
				Changed = null;
			}
		}
	}

	/// <summary>An element holding child elements. Each item's Container is this; changes are told through INotifyCollectionChanged and <see cref="ConceptElement.Changed"/>.</summary>
	public class ConceptContainer : ConceptElement, INotifyCollectionChanged
	{
		private readonly ObservableCollection<ConceptElement> _items = new ObservableCollection<ConceptElement>();

		public ConceptContainer()
		{
			Items = new ReadOnlyCollection<ConceptElement>(_items);
			_items.CollectionChanged += (sender, e) => CollectionChanged?.Invoke(this, e);
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public ReadOnlyCollection<ConceptElement> Items { get; }

		public int Count => _items.Count;

		/// <summary>Every descendant, depth first.</summary>
		public IEnumerable<ConceptElement> AllNestedItems =>
			_items.SelectMany(item => new[] { item }.Concat((item as ConceptContainer)?.AllNestedItems ?? Enumerable.Empty<ConceptElement>()));

		/// <summary>Adds the element at the end, taking it out of its former container.</summary>
		public virtual void Add(ConceptElement element)
		{
			element.Container?.Remove(element, false);
			element.Container = this;
			_items.Add(element);
			DoChanged(this);
		}

		/// <summary>Removes the element, and disposes it unless told not to.</summary>
		public virtual void Remove(ConceptElement element, bool dispose = true)
		{
			if (!_items.Remove(element))
				return;
			element.Container = null;
			DoChanged(this);
			if (dispose)
				element.Dispose(true);
		}

		public bool Contains(ConceptElement element) => _items.Contains(element);

		public int IndexOf(ConceptElement element) => _items.IndexOf(element);

		/// <summary>Moves an item; the new index is kept within the list.</summary>
		public void Move(int oldIndex, int newIndex)
		{
			newIndex = Math.Max(0, Math.Min(newIndex, _items.Count - 1));
			if (oldIndex == newIndex)
				return;
			_items.Move(oldIndex, newIndex);
			DoChanged(this);
		}

		/// <summary>True when no other item has the name.</summary>
		public bool IsNameUnique(ConceptElement element, string name)
		{
			return !_items.Any(item => item != element && item.Name == name);
		}

		/// <summary>The name when it is unique, else the name followed by the first number that makes it unique.</summary>
		public string GenerateUniqueName(ConceptElement element, string name)
		{
			string result = name;
			for (int i = 1; !IsNameUnique(element, result); i++)
				result = name + i.ToString(CultureInfo.InvariantCulture);
			return result;
		}

		/// <summary>The factories able to create items of the type for this container: not abstract nor marked [ConceptVisible(false)].</summary>
		public IEnumerable<ConceptFactory> FactoriesOf(ConceptFactories factories, Type type)
		{
			return factories.FactoriesOf(type).Where(factory => !factory.Type.IsAbstract
				&& factory.Type.GetCustomAttribute<ConceptVisibleAttribute>(true)?.Visible != false);
		}

		/// <summary>Writes the properties, then each item in a child node named after it.</summary>
		public override void WriteTo(IDataStoreNode node)
		{
			base.WriteTo(node);
			foreach (ConceptElement item in _items)
				item.WriteTo(node.GetNode(item.Name, true));
		}

		/// <summary>Reads the properties, then each item from the child node named after it, when there is one.</summary>
		public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
		{
			base.ReadFrom(node, factories, messageCollector);
			foreach (ConceptElement item in _items.ToList())
			{
				IDataStoreNode child = node.GetNode(item.Name);
				if (child != null)
					item.ReadFrom(child, factories, messageCollector);
			}
		}

		/// <summary>Disposes the items too.</summary>
		public override void Dispose(bool disposing)
		{
			if (disposing)
				foreach (ConceptElement item in _items)
					item.Dispose(true);
			base.Dispose(disposing);
		}
	}

	/// <summary>A component: each [ConceptAutoCreate] property is created with it as a child named after the property.</summary>
	public class ConceptComponent : ConceptContainer
	{
		public ConceptComponent()
		{
			foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (!property.IsDefined(typeof(ConceptAutoCreateAttribute), true))
					continue;
				ConceptElement child = (ConceptElement)Activator.CreateInstance(property.PropertyType, true);
				child.Name = property.Name;
				Add(child);
				property.GetSetMethod(true).Invoke(this, new object[] { child });
			}
		}
	}

	/// <summary>A container whose items are added and removed by its users.</summary>
	public class ConceptList : ConceptContainer
	{
	}

	/// <summary>A list of items of varying types derived from T, persisted as Count plus Item&lt;i&gt; nodes each holding Factory, Name and Data.</summary>
	public class ConceptDynamicList<T> : ConceptList, IEnumerable<T> where T : ConceptElement
	{
		private const string CountEntry = "Count";
		private const string ItemEntry = "Item";

		/// <summary>Creates an item with the factory, under a unique name taken from its type.</summary>
		public T AddNew(ConceptFactory factory)
		{
			T item = (T)factory.CreateObject();
			item.Name = GenerateUniqueName(null, factory.Type.Name);
			Add(item);
			return item;
		}

		public T2 AddNew<T2>(string name) where T2 : T, new()
		{
			T2 item = new T2 { Name = name };
			Add(item);
			return item;
		}

		public override void WriteTo(IDataStoreNode node)
		{
			WriteProperties(node);
			node.WriteInt(CountEntry, Count);
			for (int i = 0; i < Count; i++)
				Items[i].WriteObject(node.GetNode(ItemEntry + i.ToString(CultureInfo.InvariantCulture), true));
		}

		/// <summary>Replaces the items by those stored; each is added before its data is read.</summary>
		public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
		{
			ReadProperties(node, messageCollector);
			foreach (ConceptElement item in Items.ToList())
				Remove(item);
			int count = node.ReadInt(CountEntry, 0, messageCollector);
			for (int i = 0; i < count; i++)
			{
				IDataStoreNode child = node.GetNode(ItemEntry + i.ToString(CultureInfo.InvariantCulture));
				ConceptElement element = child == null ? null : NewObjectFromNode(child, factories, messageCollector);
				if (element is T)
				{
					Add(element);
					element.ReadData(child, factories, messageCollector);
				}
				else if (element != null)
					messageCollector?.Add(Intl.Format("Concept.Model.ConceptDynamicList.BadItem", "\"{0}\" cannot be held here.", element.Name));
			}
		}

		public IEnumerator<T> GetEnumerator() => Items.Cast<T>().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>Holds one optional component of a type derived from T, persisted as a Component node holding Factory, Name and Data.</summary>
	public class ConceptDynamicComponent<T> : ConceptContainer where T : ConceptElement
	{
		private const string ComponentEntry = "Component";

		public T Component => Items.OfType<T>().FirstOrDefault();

		/// <summary>Creates the component, replacing the former one.</summary>
		public T2 AddNew<T2>(string name) where T2 : T, new()
		{
			if (Component != null)
				Remove(Component);
			T2 component = new T2 { Name = name };
			Add(component);
			DoPropertyChanged(nameof(Component));
			return component;
		}

		public override void WriteTo(IDataStoreNode node)
		{
			WriteProperties(node);
			Component?.WriteObject(node.GetNode(ComponentEntry, true));
		}

		/// <summary>Reads the stored component into the present one when it is of the stored factory's type, else creates it anew.</summary>
		public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
		{
			ReadProperties(node, messageCollector);
			IDataStoreNode child = node.GetNode(ComponentEntry);
			if (child == null)
				return;
			T component = Component;
			if (component != null && component.GetType().FullName == child.ReadString("Factory", string.Empty))
			{
				component.ReadData(child, factories, messageCollector);
				return;
			}
			ConceptElement element = NewObjectFromNode(child, factories, messageCollector);
			if (element is T)
			{
				if (component != null)
					Remove(component);
				Add(element);
				element.ReadData(child, factories, messageCollector);
				DoPropertyChanged(nameof(Component));
			}
		}
	}

	/// <summary>Whether elements of the class are shown to the user.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class ConceptVisibleAttribute : Attribute
	{
		public ConceptVisibleAttribute(bool visible)
		{
			Visible = visible;
		}

		public bool Visible { get; }
	}

	/// <summary>The property's element is created with its component, as a child named after the property.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ConceptAutoCreateAttribute : Attribute
	{
	}

	/// <summary>The property is written and read with its element.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ConceptSerializedAttribute : Attribute
	{
	}

	/// <summary>The initial value of a serialized property, also taken when it is absent from stored data.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ConceptDefaultValueAttribute : Attribute
	{
		public ConceptDefaultValueAttribute(object value)
		{
			Value = value;
		}

		public object Value { get; }
	}

	/// <summary>An image of a class: a resource of the owner type's assembly.</summary>
	public abstract class ConceptImageAttribute : Attribute
	{
		protected ConceptImageAttribute(Type resourceOwner, string path)
		{
			ResourceOwner = resourceOwner;
			Path = path;
		}

		public Type ResourceOwner { get; }
		public string Path { get; }
	}

	/// <summary>The small image of a class.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class ConceptSmallImageAttribute : ConceptImageAttribute
	{
		public ConceptSmallImageAttribute(Type resourceOwner, string path)
			: base(resourceOwner, path)
		{ }
	}

	/// <summary>The large image of a class.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class ConceptLargeImageAttribute : ConceptImageAttribute
	{
		public ConceptLargeImageAttribute(Type resourceOwner, string path)
			: base(resourceOwner, path)
		{ }
	}

	/// <summary>An element saved to its own file.</summary>
	public interface ISavableElement
	{
		string Filename { get; set; }
		bool HasBeenModified { get; set; }
		void Save();
		void SaveAs();
		void Load();
	}

	/// <summary>An element showing children in trees.</summary>
	public interface IChildrenView
	{
		IEnumerable<ConceptElement> Children { get; }
	}
}
