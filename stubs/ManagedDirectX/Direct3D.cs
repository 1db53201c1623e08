// Stand-in for Managed DirectX 1.1 Direct3D (Microsoft.DirectX.Direct3D): a renderer that draws nothing.
// Every state and draw call is accepted; vertex, index and texture memory is real and locks return it;
// one adapter reports the desktop's display mode; the Check* queries succeed. Only the members the
// project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public enum Format { Unknown = 0, R5G6B5 = 23, A8R8G8B8 = 21, X8R8G8B8 = 22, Dxt3 = 0x33545844 }
	public enum DepthFormat { D16 = 80, D24S8 = 75 }
	public enum DeviceType { Hardware = 1 }
	[Flags] public enum CreateFlags { MultiThreaded = 4, SoftwareVertexProcessing = 32, HardwareVertexProcessing = 64 }
	[Flags] public enum Usage { None = 0, RenderTarget = 1, DepthStencil = 2, WriteOnly = 8, Dynamic = 512 }
	public enum Pool { Default, Managed, SystemMemory, Scratch }
	[Flags] public enum LockFlags { None = 0, Discard = 0x2000 }
	[Flags] public enum VertexFormats { Position = 2, Normal = 16, Diffuse = 64, Texture1 = 256 }
	public enum PrimitiveType { LineList = 2, TriangleList = 4 }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2, Stencil = 4 }
	public enum ResourceType { Surface = 1 }
	public enum MultiSampleType { None = 0, TwoSamples = 2, FourSamples = 4, EightSamples = 8 }
	public enum PresentInterval { One = 1, Immediate = unchecked((int)0x80000000) }
	public enum PresentFlag { None = 0 }
	public enum SwapEffect { Discard = 1, Copy = 3 }
	public enum LightType { Point = 1, Spot, Directional }
	public enum Blend { Zero = 1, One, SourceAlpha = 5, InvSourceAlpha, DestinationColor = 9 }
	public enum BlendOperation { Add = 1, Subtract, RevSubtract }
	[Flags] public enum ColorWriteEnable { Red = 1, Green = 2, Blue = 4 }
	public enum Compare { Less = 2, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
	public enum StencilOperation { Keep = 1, Replace = 3 }
	public enum TextureFilter { Point = 1, Linear }
	public enum TextureAddress { Wrap = 1 }
	public enum ShadeMode { Gouraud = 2 }
	public enum TextureArgument { Current = 1, TextureColor }
	public enum TextureOperation { Modulate = 4 }
	public enum TextureTransform { Count2 = 2 }

	public class DeviceLostException : DirectXException
	{
		public DeviceLostException() : base("The device has been lost.") {}
	}

	public class DeviceNotResetException : DirectXException
	{
		public DeviceNotResetException() : base("The device has not been reset.") {}
	}

	public struct DisplayMode
	{
		public int Width, Height, RefreshRate;
		public Format Format;
	}

	public class AdapterDetails
	{
		public string Description { get { return "Stand-in adapter (draws nothing)"; } }
		public Version DriverVersion { get { return new Version(1, 1); } }
	}

	/// <summary>
	/// The one adapter: the primary screen, whose mode is also the only one listed.
	/// </summary>
	public class AdapterInformation
	{
		public DisplayMode CurrentDisplayMode
		{
			get
			{
				DisplayMode m = new DisplayMode();
				m.Width = Screen.PrimaryScreen.Bounds.Width;
				m.Height = Screen.PrimaryScreen.Bounds.Height;
				// This is fixed at 60, whereas the real adapter reports the monitor's actual
				// refresh rate.
				m.RefreshRate = 60;
				m.Format = Screen.PrimaryScreen.BitsPerPixel == 16 ? Format.R5G6B5 : Format.X8R8G8B8;
				return m;
			}
		}

		/// <summary>
		/// Only the current desktop mode is listed here, whereas the real adapter lists every mode
		/// the driver supports.
		/// </summary>
		public IEnumerable SupportedDisplayModes { get { return new DisplayMode[] { CurrentDisplayMode }; } }

		public AdapterDetails Information { get { return new AdapterDetails(); } }
	}

	public class AdapterListCollection
	{
		/// <summary>
		/// Any index gives the primary screen here; the real collection holds one entry per display
		/// adapter.
		/// </summary>
		public AdapterInformation this[int index] { get { return new AdapterInformation(); } }
	}

	public struct RasterCaps
	{
		public bool SupportsScissorTest { get { return true; } }
	}

	public struct DeviceCaps
	{
		public bool SupportsHardwareTransformAndLight { get { return true; } }
	}

	public struct Caps
	{
		public RasterCaps RasterCaps { get { return new RasterCaps(); } }
		public DeviceCaps DeviceCaps { get { return new DeviceCaps(); } }
		/// <summary>
		/// These limits are fixed values here, whereas the real caps come from the driver and
		/// differ between cards.
		/// </summary>
		public int MaxActiveLights { get { return 8; } }
		public float MaxPointSize { get { return 64; } }
	}

	public static class Manager
	{
		public static AdapterListCollection Adapters { get { return new AdapterListCollection(); } }

		public static Caps GetDeviceCaps(int adapter, DeviceType type) { return new Caps(); }

		/// <summary>
		/// This check and the other Check* queries always succeed here; the real Manager asks the
		/// driver and returns false for combinations the driver does not support.
		/// </summary>
		public static bool CheckDeviceType(int adapter, DeviceType type, Format displayFormat, Format backBufferFormat, bool windowed) { return true; }

		public static bool CheckDeviceFormat(int adapter, DeviceType type, Format adapterFormat, Usage usage, ResourceType resourceType, DepthFormat checkFormat) { return true; }

		public static bool CheckDepthStencilMatch(int adapter, DeviceType type, Format adapterFormat, Format renderTargetFormat, DepthFormat depthStencilFormat) { return true; }

		public static bool CheckDeviceMultiSampleType(int adapter, DeviceType type, Format surfaceFormat, bool windowed, MultiSampleType multiSampleType, out int result, out int qualityLevels)
		{
			result = 0;
			qualityLevels = 1;
			return true;
		}
	}

	public class PresentParameters
	{
		public DepthFormat AutoDepthStencilFormat;
		public int BackBufferCount, BackBufferWidth, BackBufferHeight, FullScreenRefreshRateInHz, MultiSampleQuality;
		public Format BackBufferFormat;
		public IntPtr DeviceWindowHandle;
		public bool EnableAutoDepthStencil, ForceNoMultiThreadedFlag, Windowed;
		public MultiSampleType MultiSample;
		public PresentInterval PresentationInterval;
		public PresentFlag PresentFlag;
		public SwapEffect SwapEffect;
	}

	/// <summary>
	/// A resource; those with contents own unmanaged memory, freed by Dispose (also from a finalizer).
	/// </summary>
	public class Resource : IDisposable
	{
		private IntPtr data;
		private int bytes;

		protected void allocate(int bytes)
		{
			this.bytes = bytes;
			data = Marshal.AllocHGlobal(Math.Max(bytes, 1));
			unsafe
			{
				for(byte* p = (byte*)data, end = p + bytes; p < end; p++)
				{
					*p = 0;
				}
			}
		}

		protected unsafe GraphicsStream lockAt(int offset, int size)
		{
			if(data == IntPtr.Zero)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			return new GraphicsStream((byte*)data + offset, size == 0 ? bytes - offset : size);
		}

		~Resource()
		{
			Dispose();
		}

		public void Dispose()
		{
			if(data != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(data);
				data = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}
	}

	public class BaseTexture : Resource {}

	public struct SurfaceDescription
	{
		public int Width, Height;
	}

	/// <summary>
	/// 32-bit ARGB pixels, row after row (Dxt3 is kept as ARGB too); only level 0 is stored.
	/// </summary>
	public class Texture : BaseTexture
	{
		private SurfaceDescription desc;

		public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
		{
			desc.Width = width;
			desc.Height = height;
			allocate(width * height * 4);
		}

		public Texture(Device device, Bitmap image, Usage usage, Pool pool) : this(device, image, 0) {}

		internal Texture(Device device, Bitmap image, int colorKey) : this(device, image.Width, image.Height, 1, Usage.None, Format.A8R8G8B8, Pool.Managed)
		{
			Rectangle r = new Rectangle(0, 0, image.Width, image.Height);
			System.Drawing.Imaging.BitmapData bd = image.LockBits(r, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			int[] row = new int[image.Width];
			using(GraphicsStream gs = lockAt(0, 0))
			{
				for(int y = 0; y < image.Height; y++)
				{
					Marshal.Copy(bd.Scan0 + y * bd.Stride, row, 0, row.Length);
					for(int x = 0; x < row.Length; x++)
					{
						// The colour key (0 means none) becomes transparent black.
						if(colorKey != 0 && row[x] == colorKey)
						{
							row[x] = 0;
						}
					}
					unsafe
					{
						Marshal.Copy(row, 0, (IntPtr)gs.InternalDataPointer + y * row.Length * 4, row.Length);
					}
				}
			}
			image.UnlockBits(bd);
		}

		/// <summary>
		/// The level is ignored here; the real texture reports each mip level at half the size of
		/// the one above, down to 1.
		/// </summary>
		public SurfaceDescription GetLevelDescription(int level) { return desc; }

		public Surface GetSurfaceLevel(int level) { return new Surface(); }

		/// <summary>
		/// The pitch here is exactly width times four, whereas the real lock may return a wider,
		/// padded pitch, so rows must be stepped by pitch rather than by width.
		/// </summary>
		public GraphicsStream LockRectangle(int level, LockFlags flags, out int pitch)
		{
			pitch = desc.Width * 4;
			return lockAt(0, 0);
		}

		public void UnlockRectangle(int level) {}
	}

	/// <summary>
	/// A surface; one made from a bitmap keeps it, so it can be saved.
	/// </summary>
	public class Surface : Resource
	{
		internal Bitmap image;

		internal Surface() {}

		public Surface(Device device, Bitmap image, Pool pool)
		{
			this.image = image;
		}
	}

	public class VertexBuffer : Resource
	{
		public VertexBuffer(Type vertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
		{
			allocate(numVerts * Marshal.SizeOf(vertexType));
		}

		public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags) { return lockAt(offsetToLock, sizeToLock); }

		public void Unlock() {}
	}

	public class IndexBuffer : Resource
	{
		public IndexBuffer(Type indexType, int numIndices, Device device, Usage usage, Pool pool)
		{
			allocate(numIndices * Marshal.SizeOf(indexType));
		}

		public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags) { return lockAt(offsetToLock, sizeToLock); }

		public void Unlock() {}
	}

	public class SwapChain : Resource
	{
		public SwapChain(Device device, PresentParameters presentationParameters) {}
	}

	public struct ColorValue
	{
		public float Red, Green, Blue, Alpha;

		public ColorValue(int red, int green, int blue, int alpha)
		{
			Red = red / 255f; Green = green / 255f; Blue = blue / 255f; Alpha = alpha / 255f;
		}
	}

	public class Light
	{
		public LightType Type { get; set; }
		public ColorValue DiffuseColor { get; set; }
		public Vector3 Direction { get; set; }
		public Vector3 Position { get; set; }
		public float Range { get; set; }
		public float Attenuation0 { get; set; }
		public float Attenuation1 { get; set; }
		public float Attenuation2 { get; set; }
		public float InnerConeAngle { get; set; }
		public float OuterConeAngle { get; set; }
		public float Falloff { get; set; }
		public bool Enabled { get; set; }

		public void Update() {}
	}

	public class LightsCollection
	{
		private List<Light> lights = new List<Light>();

		public Light this[int index]
		{
			get
			{
				while(lights.Count <= index)
				{
					lights.Add(new Light());
				}
				return lights[index];
			}
		}
	}

	public class Transforms
	{
		public Matrix World { get; set; }
		public Matrix View { get; set; }
		public Matrix Projection { get; set; }
		public Matrix Texture0 { get; set; }
	}

	public class RenderStates
	{
		public bool Lighting { get; set; }
		public bool ZBufferEnable { get; set; }
		public bool ZBufferWriteEnable { get; set; }
		public bool StencilEnable { get; set; }
		public bool AlphaTestEnable { get; set; }
		public bool AlphaBlendEnable { get; set; }
		public bool ScissorTestEnable { get; set; }
		public bool PointSpriteEnable { get; set; }
		public bool LastPixel { get; set; }
		public int AmbientColor { get; set; }
		public int ReferenceStencil { get; set; }
		public int StencilWriteMask { get; set; }
		public int StencilMask { get; set; }
		public int ReferenceAlpha { get; set; }
		public float PointSizeMax { get; set; }
		public Blend SourceBlend { get; set; }
		public Blend DestinationBlend { get; set; }
		public BlendOperation BlendOperation { get; set; }
		public ColorWriteEnable ColorWriteEnable { get; set; }
		public Compare ZBufferFunction { get; set; }
		public Compare StencilFunction { get; set; }
		public Compare AlphaFunction { get; set; }
		public StencilOperation StencilPass { get; set; }
		public ShadeMode ShadeMode { get; set; }
	}

	public class Sampler
	{
		public TextureFilter MinFilter { get; set; }
		public TextureFilter MagFilter { get; set; }
		public TextureAddress AddressU { get; set; }
		public TextureAddress AddressV { get; set; }
		public TextureAddress AddressW { get; set; }
	}

	public class SamplerStateManagerCollection
	{
		private Sampler[] samplers = { new Sampler(), new Sampler(), new Sampler(), new Sampler() };

		public Sampler this[int index] { get { return samplers[index]; } }
	}

	public class TextureState
	{
		public TextureArgument AlphaArgument1 { get; set; }
		public TextureArgument AlphaArgument2 { get; set; }
		public TextureOperation AlphaOperation { get; set; }
		public TextureTransform TextureTransform { get; set; }
	}

	public class TextureStateManagerCollection
	{
		private TextureState[] states = { new TextureState(), new TextureState(), new TextureState(), new TextureState() };

		public TextureState this[int index] { get { return states[index]; } }
	}

	public struct Viewport
	{
		public int X, Y, Width, Height;
		public float MinZ, MaxZ;
	}

	public struct Material
	{
		public Color Ambient;
	}

	/// <summary>
	/// Keeps the state it is given and draws nothing. Reset raises DeviceLost, then DeviceReset.
	/// </summary>
	public sealed class Device : IDisposable
	{
		private PresentParameters presentParameters;
		private Surface[] renderTargets = { new Surface(), null, null, null };

		public event EventHandler DeviceReset;
		public event EventHandler DeviceLost;
		public event EventHandler Disposing;

		public Device(int adapter, DeviceType deviceType, IntPtr renderWindowHandle, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
		{
			presentParameters = presentationParameters[0];
			DepthStencilSurface = new Surface();
		}

		public Caps DeviceCaps { get { return new Caps(); } }
		public LightsCollection Lights { get; } = new LightsCollection();
		public Transforms Transform { get; } = new Transforms();
		public RenderStates RenderState { get; } = new RenderStates();
		public SamplerStateManagerCollection SamplerState { get; } = new SamplerStateManagerCollection();
		public TextureStateManagerCollection TextureState { get; } = new TextureStateManagerCollection();
		public Surface DepthStencilSurface { get; set; }
		public Rectangle ScissorRectangle { get; set; }
		public Viewport Viewport { get; set; }
		public VertexFormats VertexFormat { get; set; }
		public Material Material { get; set; }
		public IndexBuffer Indices { get; set; }

		public Surface GetRenderTarget(int renderTargetIndex) { return renderTargets[renderTargetIndex]; }

		public void SetRenderTarget(int renderTargetIndex, Surface renderTarget) { renderTargets[renderTargetIndex] = renderTarget; }

		public Surface CreateDepthStencilSurface(int width, int height, DepthFormat format, MultiSampleType multiSample, int multiSampleQuality, bool discard) { return new Surface(); }

		public void SetTexture(int stage, BaseTexture texture) {}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) {}

		public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData) {}

		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) {}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount) {}

		public void BeginScene() {}

		public void EndScene() {}

		public void Present() {}

		public void Clear(ClearFlags flags, int color, float zdepth, int stencil) {}

		public void Clear(ClearFlags flags, int color, float zdepth, int stencil, Rectangle[] regions) {}

		/// <summary>
		/// This leaves the surface untouched, whereas the real call copies the front buffer's
		/// pixels into it.
		/// </summary>
		public void GetFrontBufferData(int swapChain, Surface buffer) {}

		/// <summary>
		/// This never throws; the real call throws DeviceLostException or DeviceNotResetException
		/// while the device is lost or awaits Reset.
		/// </summary>
		public void TestCooperativeLevel() {}

		public void Reset(params PresentParameters[] presentationParameters)
		{
			DeviceLost?.Invoke(this, EventArgs.Empty);
			presentParameters = presentationParameters[0];
			renderTargets[0] = new Surface();
			DepthStencilSurface = new Surface();
			DeviceReset?.Invoke(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			Disposing?.Invoke(this, EventArgs.Empty);
		}
	}
}
