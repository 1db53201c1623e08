using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Ixmeno.Graphics;
using Ixmeno.Serialization;
using Ixmeno.Weak;
using Ixmeno.TreeData;

namespace Ixmeno.Factories
{
	/// <summary>
	/// Represents a texture factory.
	/// </summary>
	public class TextureFactory : ITextureFactory, IGenericSerializer, IGenericDeserializer, ITreeDeserializer, IXmlDeserializer
	{
		Display dis;

		/// <summary>
		/// Weak references let unused textures be collected; dead entries are pruned whenever Find
		/// or Remove runs.
		/// </summary>
		List<WeakReference<Texture>> images = new List<WeakReference<Texture>>();

		/// <summary>
		/// Initializes a new instance of the TextureFactory class.
		/// </summary>
		/// <param name="dis"></param>
		public TextureFactory(Display dis)
		{
			this.dis = dis;
		}

		/// <summary>
		/// Creates a new texture.
		/// </summary>
		/// <param name="filename">Path of the texture's file.</param>
		/// <returns>A new texture.</returns>
		public Texture Create(string filename)
		{
			return this.Create(filename, (IntColor)Texture.DefaultColorKey, false, false);
		}

		/// <summary>
		/// Creates a new texture.
		/// </summary>
		/// <param name="filename">Path of the texture's file.</param>
		/// <param name="colorKey">Color to process as transparent.</param>
		/// <param name="processAlpha">Whether or not to process alpha information.</param>
		/// <param name="compressed">Whether or not the texture should be compressed (done automatically)</param>
		/// <returns>A new texture.</returns>
		public Texture Create(string filename, IntColor colorKey, bool processAlpha, bool compressed)
		{
			// Null or empty filenames yield null instead of a texture; the deserializers rely on
			// this for an empty texture.
			if (filename == "" || filename == null)
				return null;

			// Reuse applies only when path, colour key, alpha processing and compression all
			// match; a texture differing in any of them is loaded anew.
			Texture texture = this.Find(filename, colorKey, processAlpha, compressed);

			if (texture != null)
				return texture;

			texture = dis.CreateTexture(filename, colorKey, processAlpha, compressed);

			// Only file-based textures are stored, so only they can be found and reused later.
			this.Store(texture);

			return texture;
		}

		/// <summary>
		/// Creates an empty texture.
		/// </summary>
		/// <param name="size">Dimensions of the texture.</param>
		/// <returns>A new, empty texture.</returns>
		public Texture Create(Size size)
		{
			return this.Create(size, false);
		}

		/// <summary>
		/// Creates an empty texture.
		/// </summary>
		/// <param name="size">Dimensions of the texture.</param>
		/// <param name="compressed">Whether or not the texture should be compressed.</param>
		/// <returns>A new, empty texture.</returns>
		public Texture Create(Size size, bool compressed)
		{
			// not stored in the factory as empty textures are not stored
			// they act much like shallow copies
			return dis.CreateTexture(size, compressed);
		}

		/// <summary>
		/// Creates a texture from a Bitmap object.
		/// </summary>
		/// <param name="bmp">The Bitmap to create the texture from.</param>
		/// <returns>A new, valued texture.</returns>
		public Texture Create(Bitmap bmp)
		{
			return this.Create(bmp, (IntColor)Texture.DefaultColorKey, false, false);
		}

		/// <summary>
		/// Creates a texture from a Bitmap object.
		/// </summary>
		/// <param name="bmp">The Bitmap to create the texture from.</param>
		/// <param name="colorKey">Color to treat as transparent.</param>
		/// <param name="processAlpha">Whether or not to process alpha.</param>
		/// <param name="compressed">Whether or not to compress the texture.</param>
		/// <returns>A new, valued texture.</returns>
		public Texture Create(Bitmap bmp, IntColor colorKey, bool processAlpha, bool compressed)
		{
			// not stored since it's not a file based texture
			// sometimes filebased textures are given a reference to a bitmap
			// but then the texture is not stored but returned directly
			return dis.CreateTexture(bmp, colorKey, processAlpha, compressed);
		}

		/// <summary>
		/// Stores the specified texture.
		/// </summary>
		/// <param name="tex">Texture to store.</param>
		public void Store(Texture tex)
		{
			// The reference does not track resurrection, so an entry dies as soon as the texture
			// is finalised.
			WeakReference<Texture> weakReference = new WeakReference<Texture>(tex, false);

			this.images.Add(weakReference);
		}

		/// <summary>
		/// Removes the specified texture.
		/// </summary>
		/// <param name="tex">Texture to remove.</param>
		public void Remove(Texture tex)
		{
			List<Weak.WeakReference<Texture>> removeMe = new List<WeakReference<Texture>>();

			foreach (Weak.WeakReference<Texture> img in this.images)
			{
				// Dead entries are removed along with the given texture, keeping the list from
				// holding collected textures.
				if (!img.IsAlive || img.Target == tex)
					removeMe.Add(img);
			}

			// Removal happens in a second pass because the list cannot be changed while it is
			// being enumerated.
			foreach (Weak.WeakReference<Texture> img in removeMe)
				this.images.Remove(img);

		} // Remove

		/// <summary>
		/// Returns a texture that has the specified file.
		/// </summary>
		/// <param name="filename">File path of the needed texture.</param>
		/// <returns>A texture matching the arguments.</returns>
		public Texture Find(string filename)
		{
			Texture tex = null;

			List<Weak.WeakReference<Texture>> removeMe = new List<WeakReference<Texture>>();

			// The filename is turned into an absolute path so that different spellings of the same
			// file match.
			AbsolutePath path = new AbsolutePath(filename);
			foreach (Weak.WeakReference<Texture> img in this.images)
			{
				Texture temp = img.Target;
				if (temp != null)
				{
					// Only the first live match is kept, but the loop still runs to the end so
					// every dead entry is gathered for removal.
					if (tex == null && temp.FilePath == path)
						tex = temp;
				}
				else
					removeMe.Add(img);

			}

			// Dead references are removed only after enumeration, since changing the list during
			// the loop would throw.
			foreach (Weak.WeakReference<Texture> img in removeMe)
				this.images.Remove(img);

			return tex;
		}

		/// <summary>
		/// Returns a texture that has all the specified characteristics.
		/// </summary>
		/// <param name="filename">File path of the needed texture.</param>
		/// <param name="colorKey">ColorKey used in the texture.</param>
		/// <param name="alphaProcessed">Whether of not alpha is processed.</param>
		/// <param name="compressed">Whether or not the texture is compressed.</param>
		/// <returns>A texture matching the arguments.</returns>
		public Texture Find(string filename, IntColor colorKey, bool alphaProcessed, bool compressed)
		{
			Texture tex = null;
			List<Weak.WeakReference<Texture>> removeMe = new List<WeakReference<Texture>>();

			AbsolutePath path = new AbsolutePath(filename);
			foreach (Weak.WeakReference<Texture> img in this.images)
			{
				Texture temp = img.Target;
				if (temp != null)
				{
					// Unlike the filename-only overload, a match here must also agree on colour
					// key, alpha and compression.
					if (tex == null && temp.FilePath == path
						&& temp.ColorKey == colorKey
						&& temp.AlphaProcessed == alphaProcessed
						&& temp.Compressed == compressed)
						tex = temp;
				}
				else
					removeMe.Add(img);
			}

			foreach (Weak.WeakReference<Texture> img in removeMe)
				this.images.Remove(img);

			return tex;
		}

		#region Serialization

		/// <summary>
		/// Determines whether or not this serializer can serialize the specified object type.
		/// </summary>
		/// <param name="type">The type to check for serialization support.</param>
		public bool CanSerialize(Serializer s, System.Type type)
		{
			// Subclasses of Texture are accepted for writing, while reading only accepts Texture
			// itself.
			return type == typeof(Texture) || type.IsSubclassOf(typeof(Texture));
		}

		/// <summary>
		/// Serializes the specified object to the specified output stream.
		/// </summary>
		/// <param name="stream">Stream to serialize to.</param>
		/// <param name="obj">Object to serialize.</param>
		public void Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker)
		{
			Texture tex = (Texture)obj;
			// A null texture is written as an empty filename with default settings, which reads
			// back as an empty texture.
			string filename = tex != null ? (string)tex.FilePath : "";
			Color colorKey = tex != null ? (Color)tex.ColorKey : Color.Transparent;
			bool processAlpha = tex != null ? tex.AlphaProcessed : false;
			bool compressed = tex != null ? tex.Compressed : false;

			// A texture not created from a file has no path and cannot be rebuilt from its written
			// form.
			if (filename == null)
				throw new SerializeException("Cannot serialize the path of a Texture that was not originally created from a file.");

			// Fields are written in this order and Deserialize reads them back in the same order.
			s.GenericSerialize(stream, "File", filename);
			s.GenericSerialize(stream, "ColorKey", colorKey);
			s.GenericSerialize(stream, "ProcessAlpha", processAlpha);
			s.GenericSerialize(stream, "Compressed", compressed);
		}

		/// <summary>
		/// Determines whether or not this deserializer can deserialize the specified object type.
		/// </summary>
		/// <param name="type">The type to check for deserialization support.</param>
		public bool CanDeserialize(Serializer s, System.Type type)
		{
			return (type == typeof(Texture));
		}

		/// <summary>
		/// Deserializes the object from the specified input stream using binary deserialization.
		/// </summary>
		/// <param name="stream">Stream to deserialize from.</param>
		/// <param name="type">Type of the object to deserialize.</param>
		/// <returns>The object to deserialize.</returns>
		public object Deserialize(Serializer s, SerialReader stream, System.Type type, ProgressTracker progressTracker)
		{
			string filename = s.GenericDeserialize<string>(stream, "File");

			Color colorKey = s.GenericDeserialize<Color>(stream, "ColorKey");
			bool processAlpha = s.GenericDeserialize<bool>(stream, "ProcessAlpha");
			bool compressed = s.GenericDeserialize<bool>(stream, "Compressed");
			// A read filename is made absolute before creating, so it matches cached textures
			// stored under absolute paths.
			if (filename != null && filename != "")
			{
				AbsolutePath path = new AbsolutePath(filename);
				return this.Create((string)path, colorKey, processAlpha, compressed);
			}
			return this.Create("", colorKey, processAlpha, compressed);
			
		}

		/// <summary>
		/// Deserializes the object from the specified XML node.
		/// </summary>
		/// <param name="node">XmlNode to deserialize.</param>
		/// <param name="type">Type of the object to deserialize.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object Deserialize(Serializer s, XmlNode node, System.Type type, ProgressTracker progressTracker)
		{
			AbsolutePath filename = null;

			Color colorKey = Texture.DefaultColorKey;
			bool processAlpha = false;
			bool compressed = false;

			// A single child is taken as the short form holding just the filename; any other shape
			// is read as named fields, each optional with defaults.
			if (node.ChildNodes.Count == 1)
			{
				string temp = s.XmlDeserialize<string>(node);

				// An empty string stays a null filename, leading to the empty-texture path below.
				if (temp != "")
					filename = s.XmlDeserialize<AbsolutePath>(node);
			}
			else
			{
				XmlNode name = node.SelectSingleNode("File");
				if (name != null)
				{
					string temp = s.XmlDeserialize<string>(name);

					if (temp != "")
						filename = s.XmlDeserialize<AbsolutePath>(name);
				}

				name = node.SelectSingleNode("ColorKey");
				if (name != null)
					colorKey = s.XmlDeserialize<Color>(name);

				name = node.SelectSingleNode("ProcessAlpha");
				if (name != null)
					processAlpha = s.XmlDeserialize<bool>(name);

				name = node.SelectSingleNode("Compressed");
				if (name != null)
					compressed = s.XmlDeserialize<bool>(name);

			}

			if (filename != null)
				return this.Create(filename, colorKey, processAlpha, compressed);

			// Empty texture
			return this.Create("", colorKey, processAlpha, compressed);
		}

		/// <summary>
		/// Deserializes the object from the specified tree node.
		/// </summary>
		/// <param name="node">Node to deserialize.</param>
		/// <param name="type">Type of the object to deserialize.</param>
		/// <returns>Returns the deserialized object.</returns>
		public object Deserialize(Serializer s, INode node, System.Type type, ProgressTracker progressTracker)
		{
			AbsolutePath filename = null;

			Color colorKey = Texture.DefaultColorKey;
			bool processAlpha = false;
			bool compressed = false;

			// A field holds only the filename; anything else is assumed to be a group, and the
			// cast throws if it is not.
			if (node is Field)
			{
				string temp = s.TreeDeserialize<string>(node);

				// An empty string leaves filename null so the result is the empty texture.
				if (temp != "")
					filename = s.TreeDeserialize<AbsolutePath>(node);
			}
			else
			{
				Group group = (Group)node;
				if (group.Contains("File"))
				{
					string temp = s.TreeDeserialize<string>(group["File"]);

					if (temp != "")
						filename = s.TreeDeserialize<AbsolutePath>(group["File"]);
				}

				if (group.Contains("ColorKey"))
					colorKey = s.TreeDeserialize<Color>(group["ColorKey"]);

				if (group.Contains("ProcessAlpha"))
					processAlpha = s.TreeDeserialize<bool>(group["ProcessAlpha"]);

				if (group.Contains("Compressed"))
					compressed = s.TreeDeserialize<bool>(group["Compressed"]);

			}

			if (filename != null)
				return this.Create(filename, colorKey, processAlpha, compressed);

			// empty texture
			return this.Create("", colorKey, processAlpha, compressed);
		}

		#endregion Serialization

	}

}
