// Stand-in for the maker's Concept.Utils data stores, which are not to be had: named values and
// child nodes kept as XML, one element an entry, with a "\" in a name going down into nested nodes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Concept.Utils
{
	/// <summary>A node of named values and named child nodes. A missing entry reads as the default.</summary>
	public interface IDataStoreNode
	{
		bool HasItem(string name);
		IDataStoreNode GetNode(string name, bool create = false);
		string ReadString(string name, string defaultValue, IMessageCollector messageCollector = null);
		int ReadInt(string name, int defaultValue, IMessageCollector messageCollector = null);
		bool ReadBool(string name, bool defaultValue, IMessageCollector messageCollector = null);
		IEnumerable<string> ReadStrings(string name, IMessageCollector messageCollector = null);
		void WriteString(string name, string value);
		void WriteInt(string name, int value);
		void WriteBool(string name, bool value);
		void WriteStrings(string name, IEnumerable<string> values);
	}

	/// <summary>A node over one XML element of its store.</summary>
	public class XmlDataStoreNode : IDataStoreNode
	{
		private const string ItemElement = "Item";

		internal XmlDataStoreNode(XmlDataStore store, XElement element)
		{
			Store = store ?? (XmlDataStore)this;
			Element = element;
		}

		internal XmlDataStore Store { get; }
		internal XElement Element { get; set; }

		/// <summary>The plain values of this node, by entry name.</summary>
		public IEnumerable<KeyValuePair<string, string>> Values =>
			Element.Elements().Where(e => !e.HasElements).Select(e => new KeyValuePair<string, string>(XmlConvert.DecodeName(e.Name.LocalName), e.Value));

		private XElement Find(string name, bool create)
		{
			XElement element = Element;
			foreach (string part in name.Split('\\'))
			{
				XName xname = XmlConvert.EncodeLocalName(part);
				XElement child = element.Element(xname);
				if (child == null)
				{
					if (!create)
						return null;
					child = new XElement(xname);
					element.Add(child);
				}
				element = child;
			}
			return element;
		}

		// Every access locks the store: licences are validated, and may write, off the UI thread.
		public bool HasItem(string name)
		{
			lock (Store)
				return Find(name, false) != null;
		}

		public IDataStoreNode GetNode(string name, bool create = false)
		{
			lock (Store)
			{
				XElement element = Find(name, create);
				return element == null ? null : new XmlDataStoreNode(Store, element);
			}
		}

		public string ReadString(string name, string defaultValue, IMessageCollector messageCollector = null)
		{
			lock (Store)
			{
				XElement element = Find(name, false);
				return element == null ? defaultValue : element.Value;
			}
		}

		public int ReadInt(string name, int defaultValue, IMessageCollector messageCollector = null)
		{
			string text = ReadString(name, null);
			if (text == null)
				return defaultValue;
			if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
				return value;
			messageCollector?.Add(string.Format("\"{0}\" is not an integer: {1}", name, text));
			return defaultValue;
		}

		public bool ReadBool(string name, bool defaultValue, IMessageCollector messageCollector = null)
		{
			string text = ReadString(name, null);
			if (text == null)
				return defaultValue;
			if (bool.TryParse(text, out bool value))
				return value;
			messageCollector?.Add(string.Format("\"{0}\" is not a boolean: {1}", name, text));
			return defaultValue;
		}

		public IEnumerable<string> ReadStrings(string name, IMessageCollector messageCollector = null)
		{
			lock (Store)
			{
				XElement element = Find(name, false);
				return element == null ? new List<string>() : element.Elements(ItemElement).Select(e => e.Value).ToList();
			}
		}

		public void WriteString(string name, string value)
		{
			lock (Store)
			{
				Find(name, true).Value = value ?? string.Empty;
				Store.OnWritten();
			}
		}

		public void WriteInt(string name, int value) => WriteString(name, value.ToString(CultureInfo.InvariantCulture));

		public void WriteBool(string name, bool value) => WriteString(name, value.ToString());

		public void WriteStrings(string name, IEnumerable<string> values)
		{
			lock (Store)
			{
				XElement element = Find(name, true);
				element.RemoveAll();
				foreach (string value in values)
					element.Add(new XElement(ItemElement, value));
				Store.OnWritten();
			}
		}
	}

	/// <summary>A root node kept as an XML document, loaded from and saved to a file.</summary>
	public class XmlDataStore : XmlDataStoreNode
	{
		public XmlDataStore()
			: this("Root")
		{ }

		public XmlDataStore(string rootName)
			: base(null, new XElement(XmlConvert.EncodeLocalName(rootName)))
		{ }

		/// <summary>The whole store as XML text.</summary>
		public string Xml
		{
			get { return Element.ToString(); }
			set { Element = XElement.Parse(value); }
		}

		public virtual void LoadFromFile(string filename)
		{
			Xml = File.ReadAllText(filename);
		}

		public virtual void SaveToFile(string filename)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
			File.WriteAllText(filename, Xml);
		}

		/// <summary>Called after each write to any node of the store.</summary>
		protected internal virtual void OnWritten()
		{ }
	}

	/// <summary>An XML store that tells of each write and, with an encryption key, is saved encrypted (AES).</summary>
	public class XmlAdvancedDataStore : XmlDataStore
	{
		public XmlAdvancedDataStore(string rootName)
			: base(rootName)
		{ }

		public string EncryptionKey { get; set; }

		/// <summary>True once a value was written since the store was made or loaded.</summary>
		public bool Changed { get; set; }

		/// <summary>Raised after each write.</summary>
		public ConceptEvent Change { get; } = new ConceptEvent();

		protected internal override void OnWritten()
		{
			Changed = true;
			Change.Raise(this);
		}

		public override void LoadFromFile(string filename)
		{
			if (string.IsNullOrEmpty(EncryptionKey))
				base.LoadFromFile(filename);
			else
			{
				byte[] data = File.ReadAllBytes(filename);
				using (Aes aes = CreateAes())
				{
					aes.IV = data.Take(16).ToArray();
					using (ICryptoTransform decryptor = aes.CreateDecryptor())
						Xml = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
				}
			}
			Changed = false;
		}

		public override void SaveToFile(string filename)
		{
			if (string.IsNullOrEmpty(EncryptionKey))
			{
				base.SaveToFile(filename);
				return;
			}
			using (Aes aes = CreateAes())
			{
				aes.GenerateIV();
				byte[] plain = Encoding.UTF8.GetBytes(Xml);
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
					File.WriteAllBytes(filename, aes.IV.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
				}
			}
		}

		private Aes CreateAes()
		{
			Aes aes = Aes.Create();
			using (SHA256 sha = SHA256.Create())
				aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(EncryptionKey));
			return aes;
		}
	}
}
