using Ixmeno.Serialization;
using Ixmeno.Graphics;
using Ixmeno.TreeData;
using Ixmeno.Graphics.Text;
using Ixmeno.Geometry.Dim2;
using System.Drawing;
using Ixmeno.Geometry;

namespace Ixmeno.Gui
{
	/// <summary>
	/// Contains text settings for controls.
	/// </summary>
	[DeserializeOnce, AutoSerializable]
	public class GuiTextSettings
	{
		/// <summary>
		/// The FontRenderer the control will use to display its text.
		/// </summary>
		[Serial] public FontRenderer Font;

		/// <summary>
		/// The color to display the text in.
		/// </summary>
		[Serial] public Color Color;

		/// <summary>
		/// For displaying a special colored background behind the text.
		/// </summary>
		[Serial] public Color BackColor;

		/// <summary>
		/// The X scale of each character.
		/// </summary>
		[Serial] public float XScale;

		/// <summary>
		/// The Y scale of each character.
		/// </summary>
		[Serial] public float YScale;

		/// <summary>
		/// The horizontal alignment of the text.
		/// </summary>
		[Serial] public HAlignment HAlignment;

		/// <summary>
		/// The vertical alignment of the text.
		/// </summary>
		[Serial] public VAlignment VAlignment;

		/// <summary>
		/// Whether the text should wrap.
		/// </summary>
		[Serial] public bool Wrap;

		/// <summary>
		/// Whether the text should have the given FontRenderer's italic parameter.
		/// </summary>
		[Serial] public bool Italics;

		/// <summary>
		/// Whether the text should have the given FontRenderer's underlined parameter.
		/// </summary>
		[Serial] public bool Underlined;

		/// <summary>
		/// Whether the text should resize itself depending on the control's size.
		/// </summary>
		[Serial] public bool AutoScale;

		/// <summary>
		/// The Ratio between the X and Y scale of the characters when AutoScale is true.
		/// </summary>
		[Serial] public float XYRatio;
	}
}
