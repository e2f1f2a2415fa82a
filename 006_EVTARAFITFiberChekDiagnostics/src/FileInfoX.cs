using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
	/// <summary>
	/// FileInfoX provides strongly-typed access to known metadata about files, such as its local
	/// name, version, md5 hash, etc. 
	/// 
	/// FileInfoX also permits unstructured access to any other metadata via its Metadata property.
	/// 
	/// These file infos are typically read or created from the server index and they are normalized
	/// to remove items that are not necessary to process, such as invalid metadata items, leading 
	/// whitespace/newline stuff, etc. 
	/// </summary>
	public class FileInfoX
	{
		private IDictionary<string, string> _metadata;

		public FileInfoX()
		{
		}

		/// <summary>
		/// An attribute in a namespace gets the key "namespace:local". A MetadataItem child
		/// overrides an attribute with the same key, because the children are read second.
		/// </summary>
		public FileInfoX (XElement e)
		{
			_metadata = new Dictionary<string, string>();

			foreach (var attr in e.Attributes())
			{
				string key = attr.Name.LocalName;
				if (!String.IsNullOrEmpty(attr.Name.NamespaceName))
					key = attr.Name.NamespaceName + ":" + key;

				_metadata[key] = attr.Value;
			}

			foreach (var metaItem in e.Elements("MetadataItem"))
			{
				string key = metaItem.GetAttributeValue("Key");
				if (!String.IsNullOrEmpty(key))
					_metadata[key] = metaItem.Value;
			}

			InitFrom(_metadata);
		}

		public FileInfoX(NameValueCollection metadata)
		{
			_metadata = new Dictionary<string, string>();

			foreach (string key in metadata.AllKeys)
			{
				_metadata[key] = metadata[key];
			}

			InitFrom(_metadata);
		}

		public FileInfoX (FileInfoX other)
		{
			CopyFrom(other);
		}

		/// <summary>
		/// Known keys are taken out of the map after they are read, so the metadata holds only
		/// extra items. ToXElement relies on this, or it would write every known attribute twice.
		/// </summary>
		private void InitFrom (IDictionary<string, string> map)
		{
			// Name is never null, because ToXElement always writes it as an attribute.
			Name = map.GetString ("Name") ?? "";
			Version = map.GetString ("Version");
			MD5Hash = map.GetString ("MD5Hash");
			IsCompressed = map.GetBool ("IsCompressed");
			SizeCompressed = map.GetLong ("SizeCompressed");
			SizeUncompressed = map.GetLong("SizeUncompressed");

			foreach (var key in KnownKeys)
				map.Remove (key);
		}

		public XElement ToXElement()
		{
			return ToXElement ("File");
		}

		/// <summary>
		/// Known fields are written only when they are set. IsCompressed is lowercased to "true" or
		/// "false", which bool.TryParse reads back.
		/// </summary>
		public XElement ToXElement (string elementName)
		{
			var xeFile = new XElement (elementName);
            xeFile.Add (new XAttribute ("Name", Name));

			if (!string.IsNullOrEmpty (Version))
				xeFile.Add (new XAttribute ("Version", Version));
			if (!string.IsNullOrEmpty (MD5Hash))
                xeFile.Add (new XAttribute ("MD5Hash", MD5Hash));
			if (IsCompressed != null)
				xeFile.Add (new XAttribute ("IsCompressed", IsCompressed.ToString().ToLower()));
			if (SizeCompressed != null)
				xeFile.Add (new XAttribute ("SizeCompressed", SizeCompressed.ToString()));
			if (SizeUncompressed != null)
				xeFile.Add (new XAttribute ("SizeUncompressed", SizeUncompressed.ToString()));

			if (_metadata != null)
			{
				foreach (var pair in _metadata)
				{
					// A key that is not a valid XML name, such as one with a space, is saved as a
					// MetadataItem element so that it still loads back under the same key. A
					// namespaced "ns:local" key, or any key with a colon, is saved the same way,
					// because an attribute name cannot contain a colon.
					if (IsValidXmlName (pair.Key) && pair.Key.IndexOf (':') < 0)
						xeFile.Add (new XAttribute (pair.Key, pair.Value));
					else
					{
						xeFile.Add (new XElement ("MetadataItem",
							new XAttribute ("Key", pair.Key),
							new XText (pair.Value)
							));
					}
				}
			}

			return xeFile;
		}
		
		/// <summary>
		/// Metadata is merged into any existing entries instead of replacing them, and the known
		/// fields are overwritten even when they are null.
		/// </summary>
		public void CopyFrom (FileInfoX other)
		{
			this.Name = other.Name;
			this.Version = other.Version;
			this.MD5Hash = other.MD5Hash;
			this.IsCompressed = other.IsCompressed;
			this.SizeCompressed = other.SizeCompressed;
			this.SizeUncompressed = other.SizeUncompressed;

			if (other._metadata != null)
			{
				foreach (var pair in other._metadata)
				{
					this.Metadata[pair.Key] = pair.Value;
				}
			}
		}

		/// <summary>
		/// Gets the unstructured metadata for this file info.  The dictionary is created on first use and
		/// changes made to it are kept by this file info.
		/// </summary>
		public IDictionary<string, string> Metadata
		{
			get
			{
				if (_metadata == null)
					_metadata = new Dictionary<string, string>();
				return _metadata;
			}
		}

		/// <summary>
		/// Gets or sets the local path to the file as it would be installed under normal installation. This path is
		/// typically expected to include both relative and sub-path. 
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// If the file is an assembly (dll, exe), the version metadata may contain it's version as defined in the
		/// actual assembly. 
		/// </summary>
		public string Version { get; set; }

		/// <summary>
		/// Gets or sets the md5 hash of the file
		/// </summary>
		public string MD5Hash { get; set; }

		/// <summary>
		/// Gets or sets whether the file is compressed.
		/// </summary>
		public bool? IsCompressed { get; set; }

		/// <summary>
		/// Gets or sets the size of the file when compressed
		/// </summary>
		public long? SizeCompressed { get; set; }

		/// <summary>
		/// Gets or sets the size of the file after decompression
		/// </summary>
		public long? SizeUncompressed { get; set; }

		/// <summary>
		/// Returns the compressed or uncompressed size based on the value of the IsCompressed property value; null if neither size are known.
		/// </summary>
		public long? Size
		{
			// When IsCompressed is null or false, the uncompressed size is used.
			get
			{
				return IsCompressed == true ? SizeCompressed : SizeUncompressed;
			}
		}

		private static readonly string[] KnownKeys = new string [] { "Name", "Version", "MD5Hash", "IsCompressed", "SizeCompressed", "SizeUncompressed" };

		/// <summary>
		/// XmlConvert.VerifyName throws on an invalid name, so any exception here means "not
		/// valid".
		/// </summary>
		private static bool IsValidXmlName (string key)
		{
			try
			{
				XmlConvert.VerifyName (key);
				return true;
			}
			catch { }

			return false;
		}
	}
}
