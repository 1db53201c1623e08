/*
 * Renderer-side access to a Direct3D texture, its allocated size, and unlocking.
 */
using Microsoft.DirectX.Direct3D;

namespace Ixmeno.Graphics
{
	internal interface IWin32Texture
	{
		void prepareForRendering();

		Microsoft.DirectX.Direct3D.Texture getTexture();

		System.Drawing.Size getTextureSize();
	}
}
