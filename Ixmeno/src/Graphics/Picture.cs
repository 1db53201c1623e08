using System;
using System.Drawing;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics.Text;
using Ixmeno.Serialization;
using System.Xml;
using Ixmeno.TreeData;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// Stores rendering parameters for drawing onto the Display.
	/// </summary>
	[AutoSerializable]
	public struct Picture : IPicture
	{
		/// <summary>
		/// The texture to be drawn, or null for none.
		/// </summary>
		[Serial] public Texture Texture;

		/// <summary>
		/// How the texture should be filtered when it is scaled.
		/// </summary>
		[Serial] public TextureMode TextureMode;

		/// <summary>
		/// The color to "mask" the picture's texture.
		/// </summary>
		[Serial] public IntColor Color;

		/// <summary>
		/// The size to draw the texture on the display.
		/// </summary>
		[Serial] public Vector Size;

		/// <summary>
		/// The portion of the texture to draw on the screen.
		/// </summary>
		[Serial] public Rect Source;

		/// <summary></summary>
		/// <param name="texture"></param>
		/// <param name="textureMode"></param>
		/// <param name="color"></param>
		/// <param name="size"></param>
		/// <param name="source"></param>
		public Picture(Texture texture, TextureMode textureMode, IntColor color, Vector size, Rect source)
		{
			this.Texture = texture;
			this.TextureMode = textureMode;
			this.Color = color;
			this.Size = size;
			this.Source = source;
		}

		/// <summary></summary>
		/// <param name="texture"></param>
		public Picture(Texture texture)
		{
			this.Texture = texture;
			TextureMode = TextureMode.Point;
			// White leaves the texture's colors unchanged when it masks them.
			this.Color = (IntColor)System.Drawing.Color.White;
			if (this.Texture != null)
			{
				this.Size = this.Texture.Size;
				this.Source = this.Texture.SourceRect;
			}
			else
			{
				this.Size = Vector.Empty;
				this.Source = Rect.Empty;
			}
		}

		/// <summary>
		/// Constructs a Picture from an XmlNode.
		/// </summary>
		/// <param name="s"></param>
		/// <param name="node"></param>
		/// <param name="progressTracker"></param>
		public Picture(Serializer s, XmlNode node, ProgressTracker progressTracker)
		{
			// Each member may be left out, and a default is used for it: no texture, Point
			// filtering, the texture's own size and source rectangle.
			var el = node.SelectSingleNode("Texture");
			if (el != null)
				Texture = s.XmlDeserialize<Texture>(el);
			else Texture = null;
			el = node.SelectSingleNode("TextureMode");
			if (el != null)
				TextureMode = s.XmlDeserialize<TextureMode>(el);
			else TextureMode = TextureMode.Point;
			el = node.SelectSingleNode("Color");
			// With no Color and no Texture the picture is fully transparent; with a texture but no
			// Color it is white, so the texture shows as it is.
			if (el != null)
				this.Color = (IntColor)s.XmlDeserialize<System.Drawing.Color>(el);
			else if (node.SelectSingleNode("Texture") == null)
				this.Color = (IntColor)System.Drawing.Color.Transparent;
			else this.Color = (IntColor)System.Drawing.Color.White;
			el = node.SelectSingleNode("Size");
			if (el != null)
				Size = s.XmlDeserialize<Vector>(el);
			else if (Texture != null)
				Size = Texture.Size;
			else Size = Vector.Empty;
			el = node.SelectSingleNode("Source");
			if (el != null)
				Source = s.XmlDeserialize<Rect>(el);
			else if (Texture != null)
				Source = Texture.SourceRect;
			else Source = Rect.Empty;
		}

		/// <summary>
		/// Constructs a Picture from a TreeDataNode.
		/// </summary>
		/// <param name="s"></param>
		/// <param name="node"></param>
		/// <param name="progressTracker"></param>
		public Picture(Serializer s, INode node, ProgressTracker progressTracker)
		{
			var group = node as Group;
			// A tree node that is not a Group cannot hold the members, so it is rejected along
			// with its path.
			if (group == null)
				throw new DeserializeException(
					"Cannot to read Picture from non-Group node"
					+ " at path \"" + node.FullPath + "\".");

			if (group.Contains("Texture"))
				Texture = s.TreeDeserialize<Texture>(group["Texture"]);
			else Texture = null;
			if (group.Contains("TextureMode"))
				TextureMode = s.TreeDeserialize<TextureMode>(group["TextureMode"]);
			else TextureMode = TextureMode.Point;
			if (group.Contains("Color"))
				this.Color = (IntColor)s.TreeDeserialize<System.Drawing.Color>(group["Color"]);
			else if (!group.Contains("Texture"))
				this.Color = (IntColor)System.Drawing.Color.Transparent;
			else this.Color = (IntColor)System.Drawing.Color.White;
			if (group.Contains("Size"))
				Size = s.TreeDeserialize<Vector>(group["Size"]);
			else if (Texture != null)
				Size = Texture.Size;
			else Size = Vector.Empty;
			if (group.Contains("Source"))
				Source = s.TreeDeserialize<Rect>(group["Source"]);
			else if (Texture != null)
				Source = Texture.SourceRect;
			else Source = Rect.Empty;
		}

		#region Implementation of IPicture

		Texture IPicture.Texture
		{
			get { return Texture; }
		}
		TextureMode IPicture.TextureMode
		{
			get { return TextureMode; }
		}
		/// <summary>
		/// The color to "mask" the picture's texture.
		/// </summary>
		IntColor IPicture.Color
		{
			get { return Color; }
		}
		/// <summary>
		/// The size to draw the texture on the display.
		/// </summary>
		Vector IPicture.Size
		{
			get { return Size; }
		}
		/// <summary>
		/// The portion of the texture to draw on the screen.
		/// </summary>
		Rect IPicture.Source
		{
			get { return Source; }
		}
		#endregion
	}
}
