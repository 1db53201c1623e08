using Ixmeno.Serialization;
using Ixmeno.Graphics;
using Ixmeno.TreeData;
using Ixmeno.Graphics.Text;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Geometry;

namespace Ixmeno.Gui
{
	/// <summary>
	/// Contains appearance settings for controls.
	/// </summary>
	[AutoSerializable, DeserializeOnce]
	public class GuiAppearanceSettings
	{
		/// <summary>
		/// The picture to use for the top left border.
		/// </summary>
		[Serial] public IPicture BorderTL;

		/// <summary>
		/// The picture to use for the top border.
		/// </summary>
		[Serial] public IPicture BorderTop;

		/// <summary>
		/// The picture to use for the top right border.
		/// </summary>
		[Serial] public IPicture BorderTR;

		/// <summary>
		/// The picture to use for the left border.
		/// </summary>
		[Serial] public IPicture BorderLeft;

		/// <summary>
		/// The picture to use for the center.
		/// </summary>
		[Serial] public IPicture Center;

		/// <summary>
		/// The picture to use for the right border.
		/// </summary>
		[Serial] public IPicture BorderRight;

		/// <summary>
		/// The picture to use for the bottom left border.
		/// </summary>
		[Serial] public IPicture BorderBL;

		/// <summary>
		/// The picture to use for the bottom border.
		/// </summary>
		[Serial] public IPicture BorderBottom;

		/// <summary>
		/// The picture to use for the bottom right border.
		/// </summary>
		[Serial] public IPicture BorderBR;
	}
}
