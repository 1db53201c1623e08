using Ixmeno.Serialization;
using Ixmeno.Graphics;
using Ixmeno.TreeData;
using Ixmeno.Graphics.Text;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Geometry;

namespace Ixmeno.Gui
{
	/// <summary>
	/// Contains settings for the GuiSystem's border.
	/// </summary>
	[AutoSerializable, DeserializeOnce]
	public class GuiBorderSettings
	{
		/// <summary>
		/// The size of the left border.
		/// </summary>
		[Serial]
		public int SizeLeft;

		/// <summary>
		/// The size of the right border.
		/// </summary>
		[Serial]
		public int SizeRight;

		/// <summary>
		/// The size of the top border.
		/// </summary>
		[Serial]
		public int SizeTop;

		/// <summary>
		/// The size of the bottom border.
		/// </summary>
		[Serial]
		public int SizeBottom;
	}
}
