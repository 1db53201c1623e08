using System;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Ixmeno.Weak;

namespace Ixmeno.Graphics
{
	/// <summary>
	/// A direct3d specific render target.
	/// </summary>
	public class Win32RenderTarget : RenderTarget, IWin32Texture
	{
		//Microsoft Properties
		protected Device dev;
		protected Microsoft.DirectX.Direct3D.Texture texture;
		protected Microsoft.DirectX.Direct3D.Surface depthSurface;
		
		//sizes
		protected Size size;
		protected Size textureSize;

		//event handlers
		private EventHandler beforeResetHandler;
		private EventHandler afterResetHandler;
		private EventHandler disposingHandler;

		//target should be set automatically
		internal Win32RenderTarget(){}

		//constructor
		internal Win32RenderTarget(Size size, Device dev)
		{
			//initialize the device, size, and the texture
			initRenderTarget(size, dev);

			//create the depth surface
			createDepthSurface();
		}

		/// <summary>
		/// Finalizer calls Dispose, so Dispose must tolerate running on the finalizer thread.
		/// </summary>
		~Win32RenderTarget()
		{
			//make sure surfaces are destroyed when setting to garbage
			Dispose();
		}

		public override void Dispose()
		{
			destroyDepthSurface();
			destroyRenderTarget();

			// Suppressed after releasing resources so a later finalizer does not release them
			// twice.
			System.GC.SuppressFinalize(this);

			//release event handlers
			dev.DeviceLost -= beforeResetHandler;
			dev.DeviceReset -= afterResetHandler;
			dev.Disposing -= disposingHandler;
		}

		public override Size Size
		{
			get
			{
				return size;
			}
		}

		//explicit interface implementation
		Microsoft.DirectX.Direct3D.Texture IWin32Texture.getTexture()
		{
			return getTexture();
		}

		//internal get functions
		internal Microsoft.DirectX.Direct3D.Texture getTexture()
		{
			//check for failure to create render target
			if(texture == null)
			{
				//if the render target was somehow not created, do that now...
				createRenderTarget();
			}

			return texture;
		}

		internal Microsoft.DirectX.Direct3D.Surface getDepthSurface()
		{
			//check for failure to create depth surface
			if(depthSurface == null)
			{
				//if the depth surface was somehow not created, do that now...
				createDepthSurface();
			}

			return depthSurface;
		}

		//explicit interface implementation
		Size IWin32Texture.getTextureSize()
		{
			return textureSize;
		}

		//explicit interface implementation
		void IWin32Texture.prepareForRendering()
		{
			//this will handle incorrect render target usage gracefully
			getTexture();
			getDepthSurface();
		}

		//used for rounding up each render target dimension
		private int makePow2(int x)
		{
			int n = 1;

			while(n < x)
				n *= 2;

			return n;
		}
		
		internal void initRenderTarget(Size size, Device dev)
		{
			/*
				Save dimensions.
			*/
			this.size = size;
			// The texture is padded to power-of-two sizes while Size keeps the requested size; a
			// 640x480 target uses a 1024x512 texture.
			textureSize.Width  = makePow2(size.Width);
			textureSize.Height = makePow2(size.Height);


			/*
				Save device.
			*/
			this.dev = dev;


			/*
				Setup event handlers.
			*/
			dev.DeviceLost += beforeResetHandler = (EventHandler)new WeakEventHandler(new EventHandler(onBeforeReset));
			// Weak wrappers let the device events fire without keeping this target alive, so the
			// finalizer can still run.
			dev.DeviceReset += afterResetHandler = (EventHandler)new WeakEventHandler(new EventHandler(onAfterReset));
			dev.Disposing += disposingHandler = (EventHandler)new WeakEventHandler(new EventHandler(onDisposing));


			/*
				Create renderTarget texture.
			*/
			createRenderTarget();
		}

		internal void createRenderTarget()
		{
			// Pool.Default resources do not survive a device reset, which is why onBeforeReset
			// disposes them.
			texture = new Microsoft.DirectX.Direct3D.Texture(dev, textureSize.Width, textureSize.Height, 1, Usage.RenderTarget, Format.A8R8G8B8, Pool.Default);
		}

		private void createDepthSurface()
		{
			// Depth surface matches the padded texture size, not the requested size.
			depthSurface = dev.CreateDepthStencilSurface(textureSize.Width, textureSize.Height, DepthFormat.D24S8, MultiSampleType.None, 0, false);
		}

		internal void destroyRenderTarget()
		{
			if(texture != null)
			{
				texture.Dispose();
				texture = null;
			}
		}

		internal void destroyDepthSurface()
		{
			if(depthSurface != null)
			{
				depthSurface.Dispose();
				depthSurface = null;
			}
		}

		private void onBeforeReset(object sender, EventArgs e)
		{
			destroyDepthSurface();
			destroyRenderTarget();
		}

		private void onAfterReset(object sender, EventArgs e)
		{
			//checks will initialize final two on first use
			texture	= null;
			depthSurface	= null;
		}

		private void onDisposing(object sender, EventArgs e)
		{
		}
	}
}
