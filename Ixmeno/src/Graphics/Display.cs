namespace Ixmeno.Graphics {
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	
	using Ixmeno.TreeData;
	using Ixmeno.Geometry.Dim2;
	using Ixmeno.Geometry.Dim3;
	using Ixmeno.Serialization;
	using Vector = Ixmeno.Geometry.Dim3.Vector;
	
	
	/// <summary>Encapsulates the resources and techniques to manage and draw to a rendering surface.</summary>
	public abstract class Display : Factories.ITextureFactory, IGenericSerializer, IGenericDeserializer, ITreeDeserializer, IXmlDeserializer, IDisposable {
		#region Constructors & Destructors
		/// <summary>Initializes a new instance of <see cref="Display">Display</see>.</summary>
		protected Display() { this.curState.dis=this; }
		/// <summary>Disposes any used resources and finalizes this instance of <see cref="Display">Display</see>.</summary>
		public virtual void Dispose() { }
		#endregion
		#region Drawing Operations
		/// <summary>Draws a set of triangles to the <see cref="Display">display</see> using the current <see cref="Display.State">state</see>.</summary>
		/// <param name="tris">The triangles to draw.</param>
		public void Draw(TriBuffer tris) { this.Draw(tris,0,tris.Size); }
		/// <summary>Draws a set of quads to the <see cref="Display">display</see> using the current <see cref="Display.State">state</see>.</summary>
		/// <param name="quads">The quads to draw.</param>
		public void Draw(QuadBuffer quads) { this.Draw(quads,0,quads.Size); }
		/// <summary>Draws an object to the <see cref="Display">display</see> using the current <see cref="Display.State">state</see>.</summary>
		/// <param name="obj">The object to draw.</param>
		public void Draw(IRenderable obj) { obj.Draw(this); }
		#region Abstract
		/// <summary>Draws a <see cref="Seg">segment</see> to the <see cref="Display">display</see> using the current <see cref="Display.State">state</see>.</summary>
		/// <param name="seg">The segment to draw.</param>
		public abstract void Draw(Seg seg);
		/// <summary>Draws a <see cref="Tri">triangle</see> to the <see cref="Display">display</see> using the current <see cref="Display.State">state</see>.</summary>
		/// <param name="tri">The triangle to draw.</param>
		public abstract void Draw(Tri tri);
		/// <summary>Draws a <see cref="Quad">quad</see> to the <see cref="Display">display</see> using the current <see cref="Display.State">state</see>.</summary>
		/// <param name="quad">The quad to draw.</param>
		public abstract void Draw(Quad quad);
		/// <summary>Draws a set of triangles from a <see cref="TriBuffer">triangle buffer</see> to the <see cref="Display">display</see> using the current <see cref="Display.State">state</see>.</summary>
		/// <param name="tris">The triangle buffer containing the triangles.</param>
		/// <param name="start">The first triangle index to draw.</param>
		/// <param name="count">The amount of triangles to draw from the buffer.</param>
		public abstract void Draw(TriBuffer tris, int start, int count);
		/// <summary>Draws a set of quads from a <see cref="QuadBuffer">quad buffer</see> to the <see cref="Display">display</see> using the current <see cref="Display.State">state</see>.</summary>
		/// <param name="quads">The quad buffer containing the quads.</param>
		/// <param name="start">The first quad index to draw.</param>
		/// <param name="count">The amount of quads to draw from the buffer.</param>
		public abstract void Draw(QuadBuffer quads, int start, int count);
		#endregion
		#endregion
		#region Device Operations
		#region Concrete
		/// <summary>Resets the color, depth, and stencil buffers of the <see cref="Display">display</see> to their default values.</summary>
		public void Clear() { this.Clear(Color.Black,1.0f,0); }
		/// <summary>Resets the color buffer of the <see cref="Display">display</see> to its default value.</summary>
		public void ClearColorBuffer() { this.ClearColorBuffer(Color.Black); }
		/// <summary>Resets the depth buffer of the <see cref="Display">display</see> to its default value.</summary>
		public void ClearDepthBuffer() { this.ClearDepthBuffer(1.0f); }
		/// <summary>Resets the stencil buffer of the <see cref="Display">display</see> to its default value.</summary>
		public void ClearStencilBuffer() { this.ClearStencilBuffer(0); }
		#endregion
		#region Abstract
		/// <summary>Gets a value indicating wether the <see cref="Display">display</see> is in a valid state to draw directly to it.</summary>
		/// <value>A value indicating wether the <see cref="Display">display</see> is in a valid state to draw directly to it.</value>
		/// <remarks>If <c>CanRender</c> is false, then <see cref="BeginFrame">BeginFrame</see> and any drawing that happens will not be reflected on the actual display.</remarks>
		public abstract bool CanRender { get; }
		/// <summary>Clears the <see cref="Display">display's</see> buffers to the specified default values.</summary>
		/// <param name="backBufferColor">The new color value of the color buffer.</param>
		/// <param name="zBufferDepth">The new depth value of the depth buffer.</param>
		/// <param name="stencilValue">The new value of the stencil buffer.</param>
		public abstract void Clear(IntColor backBufferColor, float zBufferDepth, int stencilValue);
		/// <summary>Resets the color buffer of the <see cref="Display">display</see> to the specified value.</summary>
		/// <param name="colorValue">The value to clear the color buffer to.</param>
		public abstract void ClearColorBuffer(IntColor colorValue);
		/// <summary>Resets the depth buffer of the <see cref="Display">display</see> to the specified value.</summary>
		/// <param name="depthValue">The value to clear the depth buffer to.</param>
		public abstract void ClearDepthBuffer(float depthValue);
		/// <summary>Resets the stencil buffer of the <see cref="Display">display</see> to the specified value.</summary>
		/// <param name="stencilValue">The value to clear the stencil buffer to.</param>
		public abstract void ClearStencilBuffer(int stencilValue);
		#endregion
		#endregion
		#region Resource Creation
		#region Implementations
		Texture Factories.ITextureFactory.Create(string filename) { return this.CreateTexture(filename); }
		/// <summary>Creates a texture with the specified filename.</summary>
		/// <param name="filename">The filename of the texture.</param>
		public Texture CreateTexture(string filename) { return this.CreateTexture(filename,Texture.DefaultColorKey,false,false); }
		Texture Factories.ITextureFactory.Create(string filename, IntColor colorKey, bool processAlpha, bool compressed) { return this.CreateTexture(filename,colorKey,processAlpha,compressed); }
		Texture Factories.ITextureFactory.Create(Size size) { return this.CreateTexture(size); }
		/// <summary>Creates a texture with the specified size.</summary>
		/// <param name="size">The size of the texture.</param>
		public Texture CreateTexture(Size size) { return this.CreateTexture(size,false); }
		Texture Factories.ITextureFactory.Create(Size size, bool compressed) { return this.CreateTexture(size,compressed); }
		Texture Factories.ITextureFactory.Create(Bitmap bmp) { return this.CreateTexture(bmp); }
		/// <summary>Creates a texture from the specified bitmap.</summary>
		/// <param name="bmp">The bitmap to use for the texture.</param>
		public Texture CreateTexture(Bitmap bmp) { return this.CreateTexture(bmp,Texture.DefaultColorKey,false,false); }
		/// <summary>
		/// The colorKey argument is passed on as given,
		/// like the string overload above.
		/// </summary>
		Texture Factories.ITextureFactory.Create(Bitmap bmp, IntColor colorKey, bool processAlpha, bool compressed) { return this.CreateTexture(bmp,colorKey,processAlpha,compressed); }
		#endregion
		#region Abstracts
		/// <summary>Creates a texture with the specified properties.</summary>
		/// <remarks>All subsequent calls to create a texture that have the same filename, color key, and compression parameter will return the same texture.</remarks>
		/// <param name="filename">The filename of the texture.</param>
		/// <param name="colorKey">The color in the texture which specifies fully transparent color values.</param>
		/// <param name="processAlpha">Sets whether or not subsequent loads of the same file will pre-process the alpha color of the bitmap.</param>
		/// <param name="compressed">Sets whether or not subsequent loads of the same file will compress the texture.</param>
		public abstract Texture CreateTexture(string filename, IntColor colorKey, bool processAlpha, bool compressed);
		/// <summary>Creates a texture with the specified size and properties.</summary>
		/// <param name="size">The size of the texture.</param>
		/// <param name="compressed">Wether or not the texture will be compressed.</param>
		public abstract Texture CreateTexture(Size size, bool compressed);
		/// <summary>Creates a texture from the specified bitmap.</summary>
		/// <param name="bmp">The bitmap to create the texture from.</param>
		/// <param name="colorKey">The color in the texture which specifies fully transparent color values.</param>
		/// <param name="processAlpha">Whether or not the texture will pre-process the alpha color of the bitmap.</param>
		/// <param name="compressed">Whether or not the texture will be compressed.</param>
		public abstract Texture CreateTexture(Bitmap bmp, IntColor colorKey, bool processAlpha, bool compressed);
		/// <summary>Creates a renderable surface to the <see cref="Display">display</see>, using a format appropriate to use the surface as a render target and apply textures to it.</summary>
		/// <param name="size">The size of the surface to create.</param>
		public abstract RenderTarget CreateRenderTarget(Size size);
		/// <summary>Creates a <see cref="TriBuffer">triangle buffer</see>.</summary>
		/// <param name="size">The amount of triangles to hold in the buffer.</param>
		public abstract TriBuffer CreateTriBuffer(int size);
		/// <summary>Creates a <see cref="QuadBuffer">quad buffer</see>.</summary>
		/// <param name="size">The amount of quads to hold in the buffer.</param>
		public abstract QuadBuffer CreateQuadBuffer(int size);
		#endregion
		#endregion
		#region Graphics Management
		#region Concrete
		/// <summary>Saves a screenshot of the <see cref="Display">display</see> to a file with the requested filename. Since the format of the file is determined by the extension of the given filename, if no extension is present, then the format is automatically determined to be PNG.</summary>
		/// <param name="format">The format string to add a number to. No extension is required, but may be present and will specify the filename format.</param>
		/// <returns>The fully qualified filename of the newly saved screenshot.</returns>
		public string SaveNumberedScreenShot(string format) {
			// Tries format with 0, 1, 2 and so on until no file of that name exists, so the first
			// free number is used; with a format that has no placeholder and an existing file this
			// never returns.
			for (int i = 0; ; ++i) {
				string filename = string.Format(format,i);
				if (!System.IO.File.Exists(filename)) {
					this.SaveScreenShot(filename);
					return filename;
				}
			}
		}
		#endregion
		#region Abstract
		/// <summary>Indicates wether or not the display is currently in window or fullscreen mode.</summary>
		/// <value>If true, the display is in window mode, false otherwise.</value>
		public abstract bool Windowed { get; set; }
		/// <summary>Gets or sets whether or not the display should antialias objects that are rendered.</summary>
		/// <value>Whether or not the display should antialias rendered objects.</value>
		public abstract AntialiasMode AntialiasMode { get; set; }
		/// <summary>Gets or sets the mode with which the display runs in fullscreen.</summary>
		/// <value>The mode of the display</value>
		public abstract ScreenMode FullscreenMode { get; set; }
		/// <summary>Gets or sets whether or not the display is waiting until the vertical sync to draw.</summary>
		/// <value>Whether or not the display is waiting until the vertical sync to draw.</value>
		public abstract bool VerticalSync { get; set; }
		/// <summary>Gets or sets the dimensions of the display.</summary>
		/// <value>The size of the display.</value>
		public abstract Size ScreenSize { get; set; }
		#endregion
		#endregion
		#region Graphics Operations
		#region Abstract
		/// <summary>Begins rendering a frame.</summary>
		public abstract void BeginFrame();
		/// <summary>Requests that the current frame finishes rendering.</summary>
		public abstract void EndFrame();
		/// <summary>Saves a screenshot of the <see cref="Display">display</see> to a file with the requested filename. Since the format of the file is determined by the extension of the given filename, if no extension is present, then the format is automatically determined to be PNG.</summary>
		/// <param name="filename">The name of the file to save a screenshot to.</param>
		/// <returns>The fully qualified filename of the newly saved screenshot.</returns>
		public abstract string SaveScreenShot(string filename);
		/// <summary>Applies transformations to the specified point as determined by the current <see cref="Matrix">transformation matrices</see>.</summary>
		/// <param name="v">The untransformed point.</param>
		/// <returns>The transformed point.</returns>
		public virtual Vector TransformVector(Vector v) {
			// The mapping needs the current transforms and screen size, so it refuses to run
			// unless the display can render.
			if (this.CanRender) {
				// The world, view and projection transforms are combined in that order into one
				// matrix; the same order must be kept in UntransformVector for the two to invert
				// each other.
				Matrix m = Matrix.Identity;
				m = m.AddTransform(this.State.WorldTransform);
				m = m.AddTransform(this.State.ViewTransform);
				m = m.AddTransform(this.State.ProjectionTransform);
				Vector n = m.TransformVector(v);
				// Maps normalized device coordinates from -1..1 to pixels; with a width of 800, x
				// = 0 becomes (0+1)*400 = 400, the screen centre.
				n.X = (n.X+1d)*(this.ScreenSize.Width/2);
				// Y is negated because screen rows grow downward; with a height of 600, y = 1
				// becomes (-1+1)*300 = 0, the top row.
				n.Y = (-n.Y+1d)*(this.ScreenSize.Height/2);
				return n;
			} else throw new InvalidOperationException("Cannot transform vectors when the renderer is not in a renderable state.");
		}
		/// <summary>Applies untransformations to the specified point as determined by the current <see cref="Matrix">transformation matrices</see>.</summary>
		/// <param name="v">The transformed point.</param>
		/// <returns>The untransformed point.</returns>
		public virtual Vector UntransformVector(Vector v) {
			if (this.CanRender) {
				// Reverses the pixel mapping of TransformVector; with a width of 800, x = 400
				// gives 400/400-1 = 0. The halved size is an integer division, so an odd size
				// loses half a pixel.
				v.X = v.X/(this.ScreenSize.Width/2)-1.0;
				// Undoes the y flip; with a height of 600, y = 0 gives -(0/300-1) = 1.
				v.Y = -(v.Y/(this.ScreenSize.Height/2)-1.0);
				Matrix m = Matrix.Identity;
				m = m.AddTransform(this.State.WorldTransform);
				m = m.AddTransform(this.State.ViewTransform);
				m = m.AddTransform(this.State.ProjectionTransform);
				return m.UntransformVector(v);
			} else throw new InvalidOperationException("Cannot untransform vectors when the renderer is not in a renderable state.");
		}
		#endregion
		#endregion
		#region Misc Graphics Management
		#region Abstract
		/// <summary>Gets the size of the <see cref="Display">display</see>.</summary>
		/// <value>The size of the display.</value>
		public abstract Size AdapterSize { get; }
		/// <summary>Gets the current <see cref="ScreenMode">screenmode</see> of the adapter.</summary>
		/// <value>The adapter's screenmode.</value>
		public abstract ScreenMode AdapterMode { get; }
		/// <summary>Gets an array of available <see cref="T:Ixmeno.Graphics.Screenmode">screenmodes</see> for the <see cref="Display">display</see>.</summary>
		public abstract ScreenMode[] GetAvailableModes();
		/// <summary>Gets the index of the adapter the <see cref="Display">display</see> uses.</summary>
		/// <value>The adapter index.</value>
		public abstract int Adapter { get; }
		#endregion
		#endregion
		#region Misc Graphics Debugging
		#region Abstract
		/// <summary>Gets the amount of triangles that have been drawn since the last call to <see cref="BeginFrame">BeginFrame</see>.</summary>
		/// <value>The triangle count.</value>
		public abstract int TriangleCount { get; }
		/// <summary>Gets a default orthogonal projection that the display is set up for.</summary>
		/// <value>The default orthogonal projection.</value>
		/// <remarks>This default projection can be retrieved to provide a consistent setup relative to the screen size for orthogonal functions rather than having to recreate it every time it's needed.</remarks>
		public abstract Matrix DefaultOrthogonalProjection { get; }
		/// <summary>Gets a string that the <see cref="Display">display</see> would like to display in the top-left corner of the screen.</summary>
		/// <returns>The debug text.</returns>
		public abstract string GetDebugText();
		#endregion
		#endregion
		#region Events
		#region Concrete
		/// <summary>Raises the <see cref="Display.ModeChanged">ModeChanged</see> event.</summary>
		protected virtual void invokeModeChanged() { if (ModeChanged!=null) ModeChanged(this,EventArgs.Empty); }
		/// <summary>Raises the <see cref="Display.FrameBeginning">FrameBeginning</see> event.</summary>
		protected virtual void invokeFrameBeginning() { if (FrameBeginning!=null) FrameBeginning(this,EventArgs.Empty); }
		/// <summary>Raises the <see cref="Display.FrameBegun">FrameBegun</see> event.</summary>
		protected virtual void invokeFrameBegun() { if (FrameBegun!=null) FrameBegun(this,EventArgs.Empty); }
		/// <summary>Raises the <see cref="Display.FrameEnding">FrameEnding</see> event.</summary>
		protected virtual void invokeFrameEnding() { if (FrameEnding!=null) FrameEnding(this,EventArgs.Empty); }
		/// <summary>Raises the <see cref="Display.FrameEnded">FrameEnded</see> event.</summary>
		protected virtual void invokeFrameEnded() { if (FrameEnded!=null) FrameEnded(this,EventArgs.Empty); }
		#endregion
		#region Abstract
		/// <summary>Gets the amount of ambient lights the <see cref="Display">display</see> can use.</summary>
		/// <remarks>If too many lights are enabled, the display may be forced to shut off unnecessary lights.</remarks>
		/// <value>The max amount of lights the display can use.</value>
		public abstract int MaxLights { get; }
		/// <summary>Occurs when the <see cref="Display">display's</see> screenmode changes.</summary>
		public event EventHandler<EventArgs> ModeChanged;
		/// <summary>Occurs when the <see cref="Display">display's</see> <see cref="BeginFrame">BeginFrame</see> method is called.</summary>
		public event EventHandler<EventArgs> FrameBeginning;
		/// <summary>Occurs when the <see cref="Display">display's</see> back instance of yet-to-be-rendered data has been flipped into the render queue.</summary>
		public event EventHandler<EventArgs> FrameBegun;
		/// <summary>Occurs when the <see cref="Display">display's</see> <see cref="EndFrame">EndFrame</see> method is called.</summary>
		public event EventHandler<EventArgs> FrameEnding;
		/// <summary>Occurs when the <see cref="Display">display</see> has finished rendering the current scene.</summary>
		public event EventHandler<EventArgs> FrameEnded;
		#endregion
		#endregion
		#region State
		#region Implementations
		/// <summary>Gets or sets the <see cref="Display">display's</see> current <see cref="RenderState">state</see>.</summary>
		/// <value>The display's current state.</value>
		public RenderState State {
			get { return this.curState; }
			set {
				// The old state is detached and the new one attached, so only the current state
				// refers back to this display; a state can then tell whether its changes must be
				// reported.
				RenderState oldValue = this.curState;
				this.curState = value;
				oldValue.dis = null;
				this.curState.dis = this;
				// Only properties that differ raise onStateChanged, so assigning an equal state
				// costs nothing for these properties.
				if (oldValue.Texture!=this.curState.Texture)
					this.onStateChanged(RenderStateProperty.Texture);
				if (oldValue.TextureMode!=this.curState.TextureMode)
					this.onStateChanged(RenderStateProperty.TextureMode);
				if (oldValue.LightEnable!=this.curState.LightEnable)
					this.onStateChanged(RenderStateProperty.LightEnable);
				if (oldValue.AmbientLightColor!=this.curState.AmbientLightColor)
					this.onStateChanged(RenderStateProperty.AmbientLightColor);
				if (oldValue.WorldTransform!=this.curState.WorldTransform)
					this.onStateChanged(RenderStateProperty.WorldTransform);
				if (oldValue.ViewTransform!=this.curState.ViewTransform)
					this.onStateChanged(RenderStateProperty.ViewTransform);
				if (oldValue.ProjectionTransform!=this.curState.ProjectionTransform)
					this.onStateChanged(RenderStateProperty.ProjectionTransform);
				if (oldValue.Clipper!=this.curState.Clipper)
					this.onStateChanged(RenderStateProperty.Clipper);
				if (oldValue.RenderTarget!=this.curState.RenderTarget)
					this.onStateChanged(RenderStateProperty.RenderTarget);
				if (oldValue.TargetBlendMode!=this.curState.TargetBlendMode)
					this.onStateChanged(RenderStateProperty.TargetBlendMode);
				if (oldValue.ColorWritingEnable!=this.curState.ColorWritingEnable)
					this.onStateChanged(RenderStateProperty.ColorWritingEnable);
				if (oldValue.DepthWritingEnable!=this.curState.DepthWritingEnable)
					this.onStateChanged(RenderStateProperty.DepthWritingEnable);
				if (oldValue.DepthTestingEnable!=this.curState.DepthTestingEnable)
					this.onStateChanged(RenderStateProperty.DepthTestingEnable);
				if (oldValue.StencilWritingEnable!=this.curState.StencilWritingEnable)
					this.onStateChanged(RenderStateProperty.StencilWritingEnable);
				if (oldValue.StencilTestingEnable!=this.curState.StencilTestingEnable)
					this.onStateChanged(RenderStateProperty.StencilTestingEnable);
				if (oldValue.StencilReference!=this.curState.StencilReference)
					this.onStateChanged(RenderStateProperty.StencilReference);
				if (oldValue.StencilComparison!=this.curState.StencilComparison)
					this.onStateChanged(RenderStateProperty.StencilComparison);
				if (oldValue.StencilWriteMask!=this.curState.StencilWriteMask)
					this.onStateChanged(RenderStateProperty.StencilWriteMask);
				if (oldValue.StencilTestMask!=this.curState.StencilTestMask)
					this.onStateChanged(RenderStateProperty.StencilTestMask);
				// Lights are always reported for every index of the new state; when the old state
				// held more lights, the extra indices are reported as null so they get switched
				// off.
				if (oldValue.Lights.Count>this.curState.Lights.Count) {
					for (int i = 0; i<this.curState.Lights.Count; i++)
						this.onLightChanged(i,this.curState.Lights[i]);
					for (int i = this.curState.Lights.Count; i<oldValue.Lights.Count; i++)
						this.onLightChanged(i,null);
				} else {
					for (int i = 0; i<this.curState.Lights.Count; i++)
						this.onLightChanged(i,this.curState.Lights[i]);
				}
			}
		}
		#endregion
		#region Concretes
		/// <summary>Pushes the <see cref="Display">display's</see> current <see cref="RenderState">state</see> and then assigns its <see cref="State">state</see> to a copy of itself.</summary>
		public void PushState() {
			// The current state object goes onto the stack unchanged and a clone becomes current,
			// so later edits never touch the pushed state; nothing is reported because the clone
			// matches it.
			RenderState oldState = this.curState;
			this.curState = this.curState.Clone();
			oldState.dis = null;
			this.curState.dis = this;
			this.stateStack.Push(oldState);
		}
		/// <summary>Pushes the <see cref="Display">display's</see> current <see cref="RenderState">state</see> and then assigns its <see cref="State">state</see> to the given <see cref="RenderState">state</see>.</summary>
		/// <param name="rs">The new <see cref="RenderState">state</see> of the <see cref="Display">display</see>.</param>
		public void PushState(RenderState rs) {
			// The current state is pushed before the assignment, since the State setter detaches
			// it and reports the differences to rs.
			this.stateStack.Push(this.curState);
			this.State = rs;
		}
		private Stack<RenderState> stateStack = new Stack<RenderState>();
		private RenderState curState = new RenderState();
		/// <summary>Pops the <see cref="Display">display's</see> rendering <see cref="RenderState">state</see> and applies it to the <see cref="Display">display</see>.</summary>
		/// <returns>RenderState.</returns>
		public RenderState PopState() {
			// An empty stack means PopState was called more often than PushState.
			if (this.stateStack.Count==0)
				throw new InvalidOperationException("Too many calls to PopState().");
			// Returns the state being left, so the caller can reuse it after it has been detached
			// from the display.
			RenderState ret = this.State;
			this.State = this.stateStack.Pop();
			return ret;
		}
		#endregion
		#region Abstracts
		/// <summary>Applies customized processes to the <see cref="Display">display</see> when a render state has changed in it.</summary>
		/// <param name="changedProperty">The <see cref="RenderStateProperty">property</see> that changed.</param>
		protected internal abstract void onStateChanged(RenderStateProperty changedProperty);
		/// <summary>Applies customized processes to the <see cref="Display">display</see> when a light has changed in it.</summary>
		/// <param name="index">The index that was changed.</param>
		/// <param name="light">The light at that index.</param>
		protected internal abstract void onLightChanged(int index, Light light);
		#endregion
		#endregion
		#region Serialization
		#region ISerializer Members
		/// <summary>Determines whether the specified type is a <see cref="Texture">Texture</see>.</summary>
		/// <param name="s">The <see cref="Serializer">serializer</see> class.</param>
		/// <param name="type">The type to check.</param>
		/// <returns>True if the type is <see cref="Texture">Texture</see>, false otherwise.</returns>
		public bool CanSerialize(Serializer s, Type type) {
			return type==typeof(Texture);
		}
		/// <summary>Instruct the <see cref="Serializer">serializer</see> to serialize a <see cref="Texture">Texture</see> object to the specified <see cref="SerialWriter">stream</see>.</summary>
		/// <param name="s">The <see cref="Serializer">serializer</see> class.</param>
		/// <param name="stream">The <see cref="AbstractStream">stream</see> to write serialized data to.</param>
		/// <param name="obj">The object to serialize.</param>
		/// <param name="progressTracker">The progress tracker reporting the serialization process.</param>
		public void Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker) {
			Texture tex = (Texture)obj;
			// A null texture is written as an empty path with default settings, so it reads back
			// as a texture created from "".
			string file = tex!=null?(string)tex.FilePath:"";
			Color colorKey = tex!=null?(Color)tex.ColorKey:Color.Transparent;
			bool processAlpha = tex!=null?tex.AlphaProcessed:false;
			bool compressed = tex!=null?tex.Compressed:false;
			// A texture without a file path cannot be recreated on load, so serialization is
			// refused.
			if (file==null)
				throw new SerializeException("Cannot serialize the path of a Texture that was not originally created from a file.");
			// The field names and their order here must match the reads in the stream Deserialize
			// below.
			s.GenericSerialize(stream,"File",file);
			s.GenericSerialize(stream,"ColorKey",colorKey);
			s.GenericSerialize(stream,"ProcessAlpha",processAlpha);
			s.GenericSerialize(stream,"Compressed",compressed);
		}
		/// <summary>Determines whether the specified type is a <see cref="Texture">Texture</see>.</summary>
		/// <param name="s">The <see cref="Serializer">serializer</see> class.</param>
		/// <param name="type">The type to check.</param>
		/// <returns>True if the type is <see cref="Texture">Texture</see>, false otherwise.</returns>
		public bool CanDeserialize(Serializer s, Type type) { return type==typeof(Texture); }
		/// <summary>Instruct the <see cref="Serializer">serializer</see> to deserialize a <see cref="Texture">Texture</see> from the specified <see cref="SerialReader">stream</see>.</summary>
		/// <param name="s">The <see cref="Serializer">serializer</see> class.</param>
		/// <param name="stream">The <see cref="AbstractStream">stream</see> to read serialized data from.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="progressTracker">The progress tracker reporting the serialization process.</param>
		/// <returns>The deserialized object.</returns>
		public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker) {
			string file = s.GenericDeserialize<string>(stream,"File");
			Color colorKey = s.GenericDeserialize<Color>(stream,"ColorKey");
			bool processAlpha = s.GenericDeserialize<bool>(stream,"ProcessAlpha");
			bool compressed = s.GenericDeserialize<bool>(stream,"Compressed");
			// A stored path is made absolute before the texture is created; a missing path falls
			// back to an empty filename.
			if (file!=null) return this.CreateTexture(new AbsolutePath(file),colorKey,processAlpha,compressed);
			else return this.CreateTexture("",colorKey,processAlpha,compressed);
		}
		#endregion
		#region IXmlSerializer Members
		/// <summary>Instruct the <see cref="Serializer">serializer</see> to deserialize a <see cref="Texture">Texture</see> from an XML node.</summary>
		/// <param name="s">The <see cref="Serializer">serializer</see> class.</param>
		/// <param name="node">The XML <see cref="XmlNode">node</see> to deserialize from.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="progressTracker">The progress tracker reporting the serialization process.</param>
		/// <returns>The deserialized object.</returns>
		public object Deserialize(Serializer s, System.Xml.XmlNode node, Type type, ProgressTracker progressTracker) {
			AbsolutePath file = null;
			Color colorKey = Texture.DefaultColorKey;
			bool processAlpha = false;
			bool compressed = false;
			// A single child node is taken as the short form holding only the file path; otherwise
			// each setting is read from its own child and missing ones keep their defaults.
			if (node.ChildNodes.Count==1) {
				string lit = s.XmlDeserialize<string>(node);
				// An empty literal means no file, so the texture is then created from an empty
				// filename.
				if (lit!="")
					file = s.XmlDeserialize<AbsolutePath>(node);
			} else {
				System.Xml.XmlNode fileNode = node.SelectSingleNode("File");
				if (fileNode!=null) {
					string lit = s.XmlDeserialize<string>(fileNode);
					if (lit!="")
						file = s.XmlDeserialize<AbsolutePath>(fileNode);
				}
				fileNode = node.SelectSingleNode("ColorKey");
				if (fileNode!=null)
					colorKey = s.XmlDeserialize<Color>(fileNode);
				fileNode = node.SelectSingleNode("ProcessAlpha");
				if (fileNode!=null)
					processAlpha = s.XmlDeserialize<bool>(fileNode);
				fileNode = node.SelectSingleNode("Compressed");
				if (fileNode!=null)
					compressed = s.XmlDeserialize<bool>(fileNode);
			}
			if (file!=null)
				return this.CreateTexture(file,colorKey,processAlpha,compressed);
			else return this.CreateTexture("",colorKey,processAlpha,compressed);
		}
		#endregion
		#region ITreeDeserializer Members
		/// <summary>Instruct the <see cref="Serializer">serializer</see> to deserialize a <see cref="Texture">Texture</see> from an <see cref="INode">object tree node</see>.</summary>
		/// <param name="s">The <see cref="Serializer">serializer</see> class.</param>
		/// <param name="node">The <see cref="INode">object tree node</see> to deserialize from.</param>
		/// <param name="type">The type to deserialize.</param>
		/// <param name="progressTracker">The progress tracker reporting the serialization process.</param>
		/// <returns>The deserialized object.</returns>
		public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker) {
			AbsolutePath file = null;
			Color colorKey = Texture.DefaultColorKey;
			bool processAlpha = false;
			bool compressed = false;
			// A Field node is the short form holding only the path; any other node must be a
			// Group, otherwise the cast throws.
			if (node is Field) {
				string lit = s.TreeDeserialize<string>(node);
				if (lit!="")
					file = s.TreeDeserialize<AbsolutePath>(node);
			} else {
				Group gr = (Group)node;
				// Each setting is optional and keeps its default when its entry is absent.
				if (gr.Contains("File")) {
					string lit = s.TreeDeserialize<string>(gr["File"]);
					if (lit!="")
						file = s.TreeDeserialize<AbsolutePath>(gr["File"]);
				}
				if (gr.Contains("ColorKey"))
					colorKey = s.TreeDeserialize<Color>(gr["ColorKey"]);
				if (gr.Contains("ProcessAlpha"))
					processAlpha = s.TreeDeserialize<bool>(gr["ProcessAlpha"]);
				if (gr.Contains("Compressed"))
					compressed = s.TreeDeserialize<bool>(gr["Compressed"]);
			}
			if (file!=null)
				return this.CreateTexture(file,colorKey,processAlpha,compressed);
			else return this.CreateTexture("",colorKey,processAlpha,compressed);
		}
		#endregion
		#endregion
	}
}
