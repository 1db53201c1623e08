/*
 * Drives a Direct3D device for one window and exposes it through the Display drawing API. Single
 * triangles and quads are written straight into a dynamic vertex buffer (plus an index buffer when
 * index buffers are in use). That buffer stays locked between flushes and is drawn as one batch
 * when it fills, before any render-state change, before line or prebuilt-buffer draws, and at
 * frame end. BeginFrame and EndFrame bracket drawing through canRender, and deviceReady tracks
 * device loss. Display settings are staged in new* fields and applied by a full device reset at
 * the next BeginFrame, after which reinitSettings replays the whole inherited State onto the
 * device.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Ixmeno;
using Ixmeno.Windows;
using Ixmeno.Geometry.Dim2;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Ixmeno.Graphics
{
    /// <summary>
    /// Every Draw and Clear throws InvalidOperationException outside a BeginFrame/EndFrame pair.
    /// While the device is lost they return without drawing, so callers need no loss handling of
    /// their own.
    /// </summary>
    public class Win32Display : Display
    {        
        // Max number of triangles in a vertex buffer before it should be flushed to the display
        private const int maxTriangles = 24;


        // This is used to override the fullscreen mode to keep it from actually switching the window to fullscreen.
        // This is used when you don't want to switch to fullscreen mode, but want to maintain the resolution of a
        // fullscreen device.
        private bool noFullScreen;

        /// <summary>
        /// Created in the constructor and disposed by Dispose. Textures, render targets and swap
        /// chains are handed this device directly, and the Device property lets other classes of
        /// the library reach it.
        /// </summary>
        private Microsoft.DirectX.Direct3D.Device dev;
        /// <summary>
        /// The window whose handle the device presents to. Its Windowed, Size, Location and
        /// WindowState are driven by reset and read back in BeginFrame and onWindowResized.
        /// </summary>
        private Ixmeno.Windows.Win32BaseWindow window;
        /// <summary>
        /// Filled once by GetModes in the constructor. testDisplayMode searches it, the
        /// constructor's fallback takes its first entry, and GetAvailableModes hands out copies so
        /// callers cannot alter it.
        /// </summary>
        private ScreenMode[] screenModes;
        /// <summary>
        /// Index into the Direct3D adapter list, used for every capability, mode and format query.
        /// </summary>
        private int adapter;

        /// <summary>
        /// The device's own back buffer and depth surface, captured after creation and after each
        /// reset. setRenderTarget(null) rebinds them, and reset releases them before Device.Reset.
        /// </summary>
        private Microsoft.DirectX.Direct3D.Surface normalRenderTarget;
        private Microsoft.DirectX.Direct3D.Surface normalDepthTarget;

        /// <summary>
        /// Hardware caps read before the device exists, used to choose vertex processing and
        /// scissor support.
        /// </summary>
        private Microsoft.DirectX.Direct3D.Caps caps;
        /// <summary>
        /// Selects indexed or non-indexed batching in Draw(Quad), Draw(QuadBuffer) and flush, and
        /// decides whether indexBuffer and indexStream exist at all. Internal so the buffer classes
        /// can read it.
        /// </summary>
        internal bool supportsIndexBuffers;
        /// <summary>
        /// When false, setClipper emulates clipping with a reduced viewport and an adjusted
        /// projection instead of a scissor rectangle.
        /// </summary>
        private bool supportsScissors;
        /// <summary>
        /// Set by testCompatibility: true selects a D24S8 depth-stencil surface, false selects D16,
        /// and stencil clears are then skipped.
        /// </summary>
        private bool supportsStencil;

        /// <summary>
        /// True only while reset() runs. It makes the DeviceReset event's afterReset a no-op, and
        /// it stops onWindowResized from recording sizes that reset itself applies to the window.
        /// </summary>
        private bool resetting;
        /// <summary>
        /// True between BeginFrame and EndFrame. It is set even when the device is lost, so draws
        /// in that frame are accepted and quietly dropped.
        /// </summary>
        private bool canRender;

        /// <summary>
        /// Each setting is a pair: the plain field holds what the device currently uses, and the
        /// new* field holds what was last requested through the public properties. needReset
        /// compares the pairs, and BeginFrame copies new* over the plain fields before resetting.
        /// </summary>
        private bool windowed;
        private bool newWindowed;
        private ScreenMode fullscreenMode;
        private ScreenMode newFullscreenMode;
        private bool verticalSync;
        private bool newVerticalSync;
        /// <summary>
        /// Last windowed placement of a non-maximized window, restored by reset when returning to
        /// windowed mode.
        /// </summary>
        private Point windowLoc;
        private Size windowSize;
        /// <summary>
        /// Updated by onWindowResized. Once it differs from windowSize, the next BeginFrame resets
        /// the device so the back buffer matches the new window size.
        /// </summary>
        private Size newWindowSize;

        private AntialiasMode antialiasMode;
        private AntialiasMode newAntialiasMode;

        /// <summary>
        /// Refreshed each BeginFrame while windowed, so reset can restore a maximized window as
        /// maximized.
        /// </summary>
        private bool windowMaximized;

        /// <summary>
        /// Recomputed by reinitSettings from ScreenSize, so it follows every reset.
        /// </summary>
        private Matrix defaultOrthogonalProjection;

        /// <summary>
        /// Triangles submitted in the frame in progress, with a line counted as one. BeginFrame
        /// moves it into lastTriangleCount, which TriangleCount and GetDebugText report, then
        /// zeroes it.
        /// </summary>
        private int triangleCount;
        private int lastTriangleCount;

        /// <summary>
        /// Mirrors of what was last sent to the device, cleared to null by reinitSettings before
        /// State is replayed. setClipper reads curRenderTarget, and the projection and clipper
        /// setters read each other's values.
        /// </summary>
        private IWin32Texture curTexture;
        private TextureMode? curTextureMode;
        private VertexBuffer curVertexBuffer;
        private IndexBuffer curIndexBuffer;
        private Matrix curWorldTransform;
        private Microsoft.DirectX.Matrix? curTexTransform;
        private Matrix curViewTransform;
        private Matrix curProjectionTransform;
        private Win32RenderTarget curRenderTarget;
        private TargetBlendMode? curTargetBlendMode;
        private IntRect? curClipper;


        /// <summary>
        /// Batch storage of maxTriangles*3 vertices in the default pool. It is recreated by reset
        /// because default-pool resources cannot survive Device.Reset.
        /// </summary>
        private VertexBuffer vertexBuffer;
        private IndexBuffer indexBuffer;
        /// <summary>
        /// Open lock on the whole batch buffer. Draw(Tri) and Draw(Quad) write through its raw
        /// pointer, so it must be locked whenever the device is ready and no flush is in progress.
        /// </summary>
        private GraphicsStream vertexStream;
        private GraphicsStream indexStream;
        /// <summary>
        /// Fill level of the batch. numVertices is the next write position in Vert units, and
        /// numTriangles is the number of triangles queued for flush.
        /// </summary>
        private int numVertices;
        private int numTriangles;


        /// <summary>
        /// Cleared by handleLostDevice when the device is lost and set again only after a
        /// successful reset there. While it is false, drawing, clearing, flushing, BeginScene and
        /// Present are all skipped.
        /// </summary>
        bool deviceReady; //whether the digital graphics device is ready for rendering or not
        /// <summary>
        /// Pixel format of adapter 0's display mode at construction. It is the back-buffer format
        /// for windowed presentation and for extra swap chains, and the format tested by windowed
        /// testCompatibility.
        /// </summary>
        private Format desktopFormat;

        #region constructors
        /// <summary>
        /// Steps must stay in this order. testCompatibility sets supportsStencil, which
        /// createPresentParameters needs. The default surfaces must be captured before
        /// initSettings, whose setRenderTarget(null) rebinds them. The batch buffers are locked
        /// last, so the display starts with an empty, writable batch.
        /// </summary>
        public Win32Display(Ixmeno.Windows.Win32BaseWindow window, bool windowed,
                            ScreenMode fullscreenMode, bool verticalSync,
                            AntialiasMode antialiasMode, int adapter, bool noFullScreen)
        {
            // The device starts usable, and only handleLostDevice changes this afterwards.
            deviceReady = true;

            // Store desktop format

            this.desktopFormat = Microsoft.DirectX.Direct3D.Manager.Adapters[0].CurrentDisplayMode.Format;

            // Store parameters

            this.windowed = windowed;
            // Starting each new* equal to its current value keeps needReset false, so the first
            // BeginFrame does not reset the device.
            this.newWindowed = windowed;

            this.antialiasMode = antialiasMode;
            this.newAntialiasMode = antialiasMode;
            
            this.fullscreenMode = fullscreenMode;
            this.newFullscreenMode = fullscreenMode;

            this.verticalSync = verticalSync;
            this.newVerticalSync = verticalSync;

            this.noFullScreen = noFullScreen;
            
            this.adapter = adapter;
            // Listed before the compatibility test, because fullscreen testing searches this list
            // and the fallback below takes its first entry.
            this.screenModes = GetModes(adapter);

            //Perform windowed check, if failing then do the full screen check
            //  This catches situations where the desktop mode is not known by
            //  the adapter.
            try
            {
                // Throws ArgumentException when the requested windowed or fullscreen setup fails
                // any of the Direct3D format checks.
                testCompatibility();
            }
            catch (ArgumentException)
            {
                // Fallback: fullscreen in the first listed mode with vertical sync off, tested
                // again. A second failure leaves the constructor with that exception, and an empty
                // mode list makes screenModes[0] throw.
                this.windowed = false;
                newWindowed = this.windowed;
                this.fullscreenMode = screenModes[0];
                newFullscreenMode = this.fullscreenMode;
                this.verticalSync = false;
                newVerticalSync = false;

                testCompatibility();
            }
            

            // Prepare window

            this.window = window;
            // Matches the window to the mode actually chosen, which differs from the argument
            // after the fallback.
            window.Windowed = this.windowed;

            windowLoc = window.Location;
            windowSize = window.Size;
            newWindowSize = window.Size;

            // Only a Win32Window exposes a Form whose WindowState can be read, so other window
            // types start as not maximized.
            if (window is Ixmeno.Windows.Win32Window)
                windowMaximized = ((window as Ixmeno.Windows.Win32Window).Form.WindowState == FormWindowState.Maximized);
            else
                windowMaximized = false;

            // Keeps newWindowSize in step with user resizes, so BeginFrame can detect that the
            // back buffer needs resizing.
            window.Resized += new EventHandler<EventArgs>(onWindowResized);

            // In real fullscreen, sizes the window to the mode before the device is created on it.
            setWindowSize();

            // Create device

            PresentParameters pp = createPresentParameters();

            caps = Microsoft.DirectX.Direct3D.Manager.GetDeviceCaps(adapter, DeviceType.Hardware);
            supportsIndexBuffers = false;
            // Decides between scissor clipping and viewport emulation in setClipper, and the
            // ScissorTestEnable state in reinitSettings.
            supportsScissors = (caps.RasterCaps.SupportsScissorTest);
            
            // Always multithreaded. Vertex processing runs in hardware when the card reports
            // hardware transform and lighting, and in software otherwise.
            dev = new Microsoft.DirectX.Direct3D.Device(adapter, DeviceType.Hardware, window.Handle,
                                                        CreateFlags.MultiThreaded | ((caps.DeviceCaps.SupportsHardwareTransformAndLight) ?
                                                                                                    CreateFlags.HardwareVertexProcessing :
                                                                                                    CreateFlags.SoftwareVertexProcessing),
                                                        pp);

            // DeviceReset reaches afterReset, which restores state after resets that reset() did
            // not start. DeviceLost goes to beforeReset, which currently does nothing.
            dev.DeviceReset += new EventHandler(onAfterReset);
            dev.DeviceLost += new EventHandler(onBeforeReset);

            // Captured immediately, before any render-target switch can replace surface 0.
            normalRenderTarget = dev.GetRenderTarget(0);
            normalDepthTarget = dev.DepthStencilSurface;

            // Initial settings

            initSettings();

            // Create dynamic vertex and index buffers for flushing single triangles

            vertexBuffer = new VertexBuffer(typeof(Vert), maxTriangles * 3,
                                            dev, Usage.Dynamic | Usage.WriteOnly,
                                            VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse | VertexFormats.Texture1,
                                            Pool.Default);

            // Holds three ints per triangle, enough for maxTriangles triangles in either triangle
            // or quad layout.
            if (supportsIndexBuffers)
            {
                indexBuffer = new IndexBuffer(typeof(int), maxTriangles * 3,
                                              dev, Usage.Dynamic | Usage.WriteOnly,
                                              Pool.Default);
            }

            // Offset 0 and size 0 lock the whole buffer, and Discard drops old contents. The
            // stream stays open until flush or reset.
            vertexStream = vertexBuffer.Lock(0, 0, LockFlags.Discard);

            if (supportsIndexBuffers)
            {
                indexStream = indexBuffer.Lock(0, 0, LockFlags.Discard);
            }

            // The batch is empty and the write position is at vertex 0.
            numVertices = 0;
            numTriangles = 0;
        }
        #endregion

        #region destructor
        /// <summary>
        /// Disposes the device if the owner never called Dispose.
        /// </summary>
        ~Win32Display()
        {
            Dispose();
        }
        #endregion

        #region methods

        #region protected overrides

        /// <summary>
        /// Releases only the device. GC.SuppressFinalize stops the finalizer from running Dispose a
        /// second time.
        /// </summary>
        public override void Dispose()
        {
            if (dev != null)
                dev.Dispose();

            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// A line cannot join the triangle batch, so pending triangles are flushed first to keep
        /// drawing order. The streams are then unbound and the two endpoints drawn straight from a
        /// managed array. The line adds one to the frame's triangle count.
        /// </summary>
        public override void Draw(Seg seg)
        {
            if (canRender)
            {
                if (deviceReady)
                {
                    flush();

                    if (curTexture != null)
                        curTexture.prepareForRendering();

                    // Unbinding stream 0 and the indices leaves DrawUserPrimitives to read only
                    // the array given to it.
                    setInputStreams(null, null);
                    dev.DrawUserPrimitives(PrimitiveType.LineList, 1, new Vert[] { seg.V1, seg.V2 });

                    triangleCount++;
                }
            }
            else
            {
                throw new System.InvalidOperationException("Cannot draw when the display is not in a renderable state.");
            }
        }

        /// <summary>
        /// Copies the three vertices into the locked batch at numVertices, plus three indices when
        /// indexed. The batch is drawn later by flush, so the current state must not change before
        /// then without a flush, and onStateChanged guarantees that.
        /// </summary>
        public override unsafe void Draw(Tri tri)
        {
            if (canRender)
            {
                if (deviceReady)
                {
                    // Flushes when one more triangle would pass maxTriangles. With 24 already
                    // queued, 24 + 1 > 24 draws the batch first, and this triangle then goes in at
                    // vertex 0.
                    if (numTriangles + 1 > maxTriangles)
                    {
                        flush();
                    }

                    ((Tri*)((Vert*)vertexStream.InternalDataPointer + numVertices))[0] = tri;

                    // Indices for this triangle start at int offset numTriangles*3 and point at
                    // the vertices just written. For example, with 4 triangles and 12 vertices
                    // queued, ints 12 to 14 become 12, 13, 14.
                    if (supportsIndexBuffers)
                    {
                        int* iPtr = ((int*)indexStream.InternalDataPointer + numTriangles * 3);
                        *(TriIndices*)iPtr = new TriIndices(numVertices);
                    }

                    // A Tri fills three Vert slots, because the pointer was cast to Tri* at the
                    // current vertex position.
                    numVertices += 3;
                    numTriangles += 1;

                    triangleCount++;
                }
            }
            else
            {
                throw new System.InvalidOperationException("Cannot draw when the display is not in a renderable state.");
            }
        }
        /// <summary>
        /// Needs room for two triangles, so it flushes when numTriangles + 2 exceeds maxTriangles.
        /// For example, 23 queued triangles trigger a flush. In both layouts a full batch holds 12
        /// quads: 48 vertices indexed or 72 vertices non-indexed, within the 72-vertex buffer.
        /// </summary>
        public override unsafe void Draw(Quad quad)
        {
            if (canRender)
            {
                if (deviceReady)
                {
                    if (numTriangles + 2 > maxTriangles)
                    {
                        flush();
                    }

                    // Indexed quads store their 4 vertices once and reuse two of them through 6
                    // indices. The non-indexed branch writes 6 vertices as two separate triangles.
                    if (supportsIndexBuffers)
                    {
                        *(Quad*)((Vert*)vertexStream.InternalDataPointer + numVertices) = quad;

                        // Indices go at int offset numTriangles*3 and refer to the quad's first
                        // vertex. For example, with numVertices 8 and numTriangles 4, ints 12 to
                        // 17 receive 8, 9, 10, 9, 11, 10.
                        int* iPtr = ((int*)indexStream.InternalDataPointer + numTriangles * 3);
                        *(QuadIndices*)iPtr = new QuadIndices(numVertices);
                        
                        numVertices += 4;
                        numTriangles += 2;

                        triangleCount += 2;
                    }
                    else
                    {
                        *(QuadTris*)((Vert*)vertexStream.InternalDataPointer + numVertices) = new QuadTris(quad);

                        // QuadTris expands the quad into V1 V2 V3 and V2 V4 V3, so 6 vertices are
                        // written for 2 triangles.
                        numVertices += 6;
                        numTriangles += 2;

                        triangleCount += 2;
                    }
                }
            }
            else
            {
                throw new System.InvalidOperationException("Cannot draw when the display is not in a renderable state.");
            }
        }

        /// <summary>
        /// Draws triangles from a prebuilt buffer without copying them into the batch. A count of 0
        /// returns before the flush, so nothing changes. The cast accepts only Win32TriBuffer and
        /// throws on any other TriBuffer. Triangle start begins at vertex start*3: start 2 with
        /// count 5 reads vertices 6 to 20.
        /// </summary>
        public override void Draw(TriBuffer tris, int start, int count)
        {
            if (canRender)
            {
                if (deviceReady)
                {
                    if (count == 0)
                        return;

                    // Pending batched triangles were submitted earlier, so they must reach the
                    // device before this buffer's triangles.
                    flush();

                    Win32TriBuffer triBuffer = (Win32TriBuffer)tris;

                    triBuffer.prepareForRendering();

                    if (curTexture != null)
                        curTexture.prepareForRendering();

                    setInputStreams(triBuffer.getVertexBuffer(), null);
                    dev.DrawPrimitives(PrimitiveType.TriangleList, start * 3, count);

                    triangleCount += count;
                }
            }
            else
            {
                throw new System.InvalidOperationException("Cannot draw when the display is not in a renderable state.");
            }
        }
        /// <summary>
        /// Same pattern as the triangle-buffer draw, using the index layout of the quad buffer's
        /// own mode. Indexed: for start 3 and count 2, vertices 12 to 19 are used, from index 18,
        /// giving 4 triangles. Non-indexed quads take 6 vertices each, so the same call starts at
        /// vertex 18.
        /// </summary>
        public override void Draw(QuadBuffer quads, int start, int count)
        {
            if (canRender)
            {
                if (deviceReady)
                {
                    if (count == 0)
                        return;

                    flush();

                    Win32QuadBuffer quadBuffer = (Win32QuadBuffer)quads;

                    quadBuffer.prepareForRendering();

                    if (curTexture != null)
                        curTexture.prepareForRendering();

                    setInputStreams(quadBuffer.getVertexBuffer(), quadBuffer.getIndexBuffer());
                    if (supportsIndexBuffers)
                        dev.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, start * 4, count * 4, start * 6, count * 2);
                    else
                        dev.DrawPrimitives(PrimitiveType.TriangleList, start * 6, count * 2);

                    triangleCount += count * 2;
                }
            }
            else
            {
                throw new System.InvalidOperationException("Cannot draw when the display is not in a renderable state.");
            }
        }

        
        /// <summary>
        /// Every resource factory below binds the new object to this display's device, so these
        /// objects belong to this device.
        /// </summary>
        public override Texture CreateTexture(Size size, bool compressed)
        {
            return new Win32Texture(size, compressed, dev);
        }
        /// <summary>
        /// An empty filename returns null instead of a texture.
        /// </summary>
        public override Texture CreateTexture(string filename, IntColor colorKey, bool processAlpha, bool compressed)
        {
            if (filename != "")
                return new Win32Texture(new AbsolutePath(filename), colorKey, processAlpha, compressed, dev);
            else
                return null;
        }
        public override Texture CreateTexture(Bitmap bmp, IntColor colorKey, bool processAlpha, bool compressed)
        {
            return new Win32Texture(bmp, colorKey, processAlpha, compressed, dev);
        }

        public override RenderTarget CreateRenderTarget(Size size)
        {
            return new Win32RenderTarget(size, dev);
        }


        /// <summary>
        /// Buffer classes receive this display instead of the bare device, so they can read
        /// supportsIndexBuffers and the Device property.
        /// </summary>
        public override TriBuffer CreateTriBuffer(int size)
        {
            return new Win32TriBuffer(size, this);
        }
        public override QuadBuffer CreateQuadBuffer(int size)
        {
            return new Win32QuadBuffer(size, this);
        }


        /// <summary>
        /// Order matters. The device-loss check can reset the device. Pending settings are applied
        /// next, before the window placement is saved, so a reset's window changes are what get
        /// recorded. BeginScene starts the scene last. canRender is set even when the device is not
        /// ready, so drawing calls in a lost frame are accepted and dropped.
        /// </summary>
        public override void BeginFrame()
        {
            if (canRender)
            {
                throw new System.InvalidOperationException("The current frame has already begun.");
            }

            invokeFrameBeginning();

            // Sets deviceReady from the device's cooperative level, and recreates everything when
            // the device can be reset again.
            handleLostDevice();

            if (deviceReady)
            {
                // Update variables

                if (window.Windowed)
                    windowMaximized = (window.WindowState == FormWindowState.Maximized);

                // Reset the device (if necessary)

                if (needReset())
                {
                    windowed = newWindowed;
                    antialiasMode = newAntialiasMode;
                    fullscreenMode = newFullscreenMode;
                    verticalSync = newVerticalSync;
                    windowSize = newWindowSize;

                    reset();
                }

                // Only a normal-sized window is recorded, so returning from fullscreen or
                // un-maximizing restores the last normal bounds. Setting newWindowSize too keeps
                // this frame from counting as a pending resize.
                if (windowed && !windowMaximized)
                {
                    windowLoc = window.Location;
                    windowSize = window.Size;
                    newWindowSize = window.Size;
                }

                dev.BeginScene();

                // The finished frame's count becomes the reported statistic, and counting restarts
                // for this frame.
                lastTriangleCount = triangleCount;
                triangleCount = 0;
            }
            
            canRender = true;

            invokeFrameBegun();
        }


        /// <summary>
        /// canRender is cleared before the final flush. flush does not check it, so queued
        /// triangles still reach this scene before EndScene and Present.
        /// </summary>
        public override void EndFrame()
        {
            if (!canRender)
            {
                throw new System.InvalidOperationException("The current frame has either not begun or has already ended.");
            }

            invokeFrameEnding();

            canRender = false;

            if (deviceReady)
            {
                flush();

                // A device lost during present is left for the next BeginFrame, where
                // handleLostDevice detects the loss. Any other failure propagates to the caller.
                try
                {
                    dev.EndScene();
                    dev.Present();
                }
                catch (DeviceLostException)
                {
                    //Ignore, let the device handle things itself
                }
                catch (Exception)
                {
                    throw;
                }
                
            }

            invokeFrameEnded();
        }


        /// <summary>
        /// Color and depth are always cleared, and stencil only when the depth surface has stencil
        /// bits. A non-empty State.Clipper limits the clear to that rectangle, converted to a
        /// Rectangle. An empty clipper clears the whole target.
        /// </summary>
        public override void Clear(IntColor backBufferColor, float zBufferDepth, int stencilValue)
        {
            if (canRender)
            {
                if (deviceReady)
                {
                    if (State.Clipper != IntRect.Empty)
                    {
                        dev.Clear(ClearFlags.Target | ClearFlags.ZBuffer | (supportsStencil ? ClearFlags.Stencil : 0),
                                  (int)backBufferColor, zBufferDepth, stencilValue,
                                  new Rectangle[] { State.Clipper});
                    }
                    else
                    {
                        dev.Clear(ClearFlags.Target | ClearFlags.ZBuffer | (supportsStencil ? ClearFlags.Stencil : 0),
                                  (int)backBufferColor, zBufferDepth, stencilValue);
                    }
                }
            }
            else
            {
                throw new System.InvalidOperationException("Cannot clear when the display is not in a renderable state.");
            }
        }
        /// <summary>
        /// Clears color only, within the same clipper rule. The depth and stencil arguments are
        /// ignored because only ClearFlags.Target is passed.
        /// </summary>
        public override void ClearColorBuffer(IntColor backBufferColor)
        {
            if (canRender)
            {
                if (deviceReady)
                {
                    if (State.Clipper != IntRect.Empty)
                    {
                        dev.Clear(ClearFlags.Target,
                                  (int)backBufferColor, 0, 0,
                                  new Rectangle[] { State.Clipper });
                    }
                    else
                    {
                        dev.Clear(ClearFlags.Target,
                                  (int)backBufferColor, 0, 0);
                    }
                }
            }
            else
            {
                throw new System.InvalidOperationException("Cannot clear when the display is not in a renderable state.");
            }
        }
        /// <summary>
        /// Clears depth only. The color argument is ignored because only ClearFlags.ZBuffer is
        /// passed.
        /// </summary>
        public override void ClearDepthBuffer(float zBufferDepth)
        {
            if (canRender)
            {
                if (deviceReady)
                {
                    if (State.Clipper != IntRect.Empty)
                    {
                        dev.Clear(ClearFlags.ZBuffer,
                                  0, zBufferDepth, 0,
                                  new Rectangle[] { State.Clipper });
                    }
                    else
                    {
                        dev.Clear(ClearFlags.ZBuffer,
                                  0, zBufferDepth, 0);
                    }
                }
            }
            else
            {
                throw new System.InvalidOperationException("Cannot clear when the display is not in a renderable state.");
            }
        }
        /// <summary>
        /// Returns without clearing when the depth surface has no stencil bits, as well as when the
        /// device is lost.
        /// </summary>
        public override void ClearStencilBuffer(int stencilValue)
        {
            if (canRender)
            {
                if (deviceReady && supportsStencil)
                {
                    if (State.Clipper != IntRect.Empty)
                    {
                        dev.Clear(ClearFlags.Stencil,
                                  0, 0, stencilValue,
                                  new Rectangle[] { State.Clipper});
                    }
                    else
                    {
                        dev.Clear(ClearFlags.Stencil,
                                  0, 0, stencilValue);
                    }
                }
                
            }
            else
            {
                throw new System.InvalidOperationException("Cannot clear when the display is not in a renderable state.");
            }
        }

        
        /// <summary>
        /// Captures the front buffer into a scratch surface the size of the primary screen. It then
        /// saves the region at the window's client origin in screen coordinates, sized to
        /// window.Size, as a BMP. ".bmp" is appended unless the name already ends with it in any
        /// case: "shot" becomes "shot.bmp" and "A.BMP" stays. The name actually written is
        /// returned.
        /// </summary>
        public override string SaveScreenShot(string filename)
        {
            Bitmap image = new Bitmap(AdapterSize.Width,AdapterSize.Height);
            Surface targetSurface
             = new Surface(dev, image, Pool.Scratch);
            dev.GetFrontBufferData(0, targetSurface);

            IntRect screenSize = new IntRect();
            screenSize.Location = window.ClientToScreen(new Point(0, 0));
            screenSize.Size = window.Size;

            filename = filename.ToLower().EndsWith(".bmp") ? filename : filename + ".bmp";

            SurfaceLoader.Save(filename, ImageFileFormat.Bmp, targetSurface, screenSize);
            return filename;
        }

        #endregion

        #region to be used by friend classes only

        /// <summary>
        /// Raw device for other classes of this library that draw or allocate resources on it.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Device Device
        {
            get { return dev; }
        }

        public Win32BaseWindow Window
        {
            get { return window; }
        }

        #endregion

        #region public overrides
        /// <summary>
        /// Like the three properties after it, this stages a request: the value is stored in the
        /// new* field and applied by the reset at the next BeginFrame. The getter returns the
        /// request, so it can differ from the mode currently in use.
        /// </summary>
        public override bool Windowed
        {
            get { return newWindowed; }
            set { newWindowed = value; }
        }

        public override AntialiasMode AntialiasMode
        {
            get { return newAntialiasMode; }
            set { newAntialiasMode = value; }
        }

        public override ScreenMode FullscreenMode
        {
            get { return newFullscreenMode; }
            set { newFullscreenMode = value; }
        }

        public override bool VerticalSync
        {
            get { return newVerticalSync; }
            set { newVerticalSync = value; }
        }

        /// <summary>
        /// The getter reports the live window size when the device is windowed, and the pending
        /// fullscreen mode's size otherwise. The setter resizes the window when windowed, which
        /// Resized turns into a reset. In fullscreen it edits the pending mode in place, since
        /// ScreenMode is a struct field, and needReset then sees the difference.
        /// </summary>
        public override Size ScreenSize
        {
            get
            {
                return windowed ? window.Size : new Size(newFullscreenMode.Width, newFullscreenMode.Height);
            }
            set
            {
                if (windowed)
                    window.Size = value;
                else
                {
                    newFullscreenMode.Width = value.Width;
                    newFullscreenMode.Height = value.Height;
                }
            }
        }
        /// <summary>
        /// Always the primary screen's bounds, whatever adapter is in use.
        /// </summary>
        public override Size AdapterSize
        {
            get
            {
                return Screen.PrimaryScreen.Bounds.Size;
            }
		}

		/// <summary>
		/// Windowed, combines the window size with the adapter's current desktop depth, which is -1
		/// for formats other than R5G6B5 and X8R8G8B8. Fullscreen returns the active mode, not a
		/// pending one.
		/// </summary>
		public override ScreenMode AdapterMode
		{
			get
			{
				if (windowed)
				{
					ScreenMode mode;
					mode.Width = ScreenSize.Width;
					mode.Height = ScreenSize.Height;
					mode.ColorDepth = formatToDepth(Microsoft.DirectX.Direct3D.Manager.Adapters[adapter].CurrentDisplayMode.Format);
					return mode;
				}
				else
					return fullscreenMode;
			}
		}

		/// <summary>
		/// A copy, so callers cannot change the list that testDisplayMode checks against.
		/// </summary>
		public override ScreenMode[] GetAvailableModes()
		{
			return (ScreenMode[])screenModes.Clone();
		}

        public override int Adapter
        {
            get { return adapter; }
        }


        /// <summary>
        /// Reports the previous completed frame, because the running count is reset in BeginFrame.
        /// </summary>
        public override int TriangleCount
        {
            get { return lastTriangleCount; }
        }

        /// <summary>
        /// Reports the class name, the adapter description and driver version, windowed or
        /// fullscreen, the AdapterMode, and the last frame's triangle count, one item per line.
        /// </summary>
        public override string GetDebugText()
        {
            StringBuilder sb = new StringBuilder("");
            ScreenMode mode = AdapterMode;
            sb.Append(GetType().Name + "\n");
            sb.Append("  " + Microsoft.DirectX.Direct3D.Manager.Adapters[adapter].Information.Description + " (" +
                      Microsoft.DirectX.Direct3D.Manager.Adapters[adapter].Information.DriverVersion + ")\n");
            sb.Append(windowed ? "  Windowed\n" : "  Full Screen\n");
            sb.Append("  " + mode + "\n");
            sb.Append("  triangles: " + lastTriangleCount + "\n");
            return sb.ToString();
        }

        public override bool CanRender
        {
            get { return canRender; }
        }

        public override Matrix DefaultOrthogonalProjection
        {
            get { return defaultOrthogonalProjection; }
        }


        /// <summary>
        /// onLightChanged checks light indices against this limit.
        /// </summary>
        public override int MaxLights
        {
            get { return dev.DeviceCaps.MaxActiveLights; }
        }

        #endregion

        #region public statics

        /// <summary>
        /// Converts each supported display mode to width, height and color depth. Formats other
        /// than the two recognized ones map to -1 and are dropped. ScreenMode has only those three
        /// fields, so modes that differ only in refresh rate collapse into one entry: 1024x768
        /// 32-bit at 60 Hz and 75 Hz gives a single mode. The list is sorted by ScreenMode's own
        /// ordering.
        /// </summary>
        public static ScreenMode[] GetModes(int adapter)
        {
            List<ScreenMode> modes = new List<ScreenMode> ();

            foreach (DisplayMode mode in Microsoft.DirectX.Direct3D.Manager.Adapters[adapter].SupportedDisplayModes)
            {
                ScreenMode myMode;
                myMode.Width = mode.Width;
                myMode.Height = mode.Height;
                myMode.ColorDepth = formatToDepth(mode.Format);
                if (myMode.ColorDepth > 0 && !modes.Contains(myMode))
                    modes.Add(myMode);
            }

            //do not compare refresh rates in the sort
            modes.Sort();

            return modes.ToArray();
        }

        #endregion

        #region to be used by friend classes only
        /// <summary>
        /// Builds an extra windowed swap chain for another window on this device. It uses the
        /// window's size, the desktop format and a D16 depth surface, with no multisampling,
        /// immediate presentation and Copy swap. The caller owns it and passes it back to
        /// destroySwapChain.
        /// </summary>
        internal SwapChain createSwapChain(Win32BaseWindow win)
        {
            PresentParameters pp = new PresentParameters();

            pp.AutoDepthStencilFormat = DepthFormat.D16;
            pp.BackBufferCount = 1;
            pp.BackBufferFormat = desktopFormat;
            pp.BackBufferWidth = win.Size.Width;
            pp.BackBufferHeight = win.Size.Height;
            pp.DeviceWindowHandle = win.Handle;
            pp.EnableAutoDepthStencil = true;
            pp.ForceNoMultiThreadedFlag = true;
            pp.FullScreenRefreshRateInHz = 0;
            pp.MultiSample = Microsoft.DirectX.Direct3D.MultiSampleType.None;
            pp.MultiSampleQuality = 0;
            pp.PresentationInterval = PresentInterval.Immediate;
            pp.PresentFlag = Microsoft.DirectX.Direct3D.PresentFlag.None;
            pp.SwapEffect = Microsoft.DirectX.Direct3D.SwapEffect.Copy;
            pp.Windowed = true;

            return new SwapChain(dev, pp);
        }
        internal void destroySwapChain(Microsoft.DirectX.Direct3D.SwapChain sc)
        {
            sc.Dispose();
        }
        #endregion

        /// <summary>
        /// True when any staged setting differs from the one in use. BeginFrame uses it to decide
        /// whether to reset.
        /// </summary>
        private bool needReset()
        {
            return windowed != newWindowed || antialiasMode != newAntialiasMode || fullscreenMode != newFullscreenMode ||
                   verticalSync != newVerticalSync || windowSize != newWindowSize;
        }

        #region protected overrides

        /// <summary>
        /// Flushes first, so triangles already queued are drawn with the state they were queued
        /// under. Then only the changed property is pushed to the device. A property with no case
        /// here is flushed and otherwise ignored. Lights arrive through onLightChanged instead.
        /// </summary>
        protected override void onStateChanged(RenderStateProperty changedProperty)
        {
            flush();

            switch (changedProperty)
            {
                case RenderStateProperty.Texture:
                    setTexture(State.Texture);
                    break;
                case RenderStateProperty.TextureMode:
                    setTextureMode(State.TextureMode);
                    break;
                case RenderStateProperty.LightEnable:
                    setLightEnable(State.LightEnable);
                    break;
                case RenderStateProperty.AmbientLightColor:
                    setAmbientLightColor(State.AmbientLightColor);
                    break;
                case RenderStateProperty.WorldTransform:
                    setWorldTransform(State.WorldTransform);
                    break;
                case RenderStateProperty.ViewTransform:
                    setViewTransform(State.ViewTransform);
                    break;
                case RenderStateProperty.ProjectionTransform:
                    setProjectionTransform(State.ProjectionTransform);
                    break;
                case RenderStateProperty.Clipper:
                    setClipper(State.Clipper);
                    break;
                case RenderStateProperty.RenderTarget:
                    setRenderTarget(State.RenderTarget);
                    break;
                case RenderStateProperty.TargetBlendMode:
                    setTargetBlendMode(State.TargetBlendMode);
                    break;
                case RenderStateProperty.ColorWritingEnable:
                    setColorWritingEnable(State.ColorWritingEnable);
                    break;
                case RenderStateProperty.DepthWritingEnable:
                    setDepthWritingEnable(State.DepthWritingEnable);
                    break;
                case RenderStateProperty.DepthTestingEnable:
                    setDepthTestingEnable(State.DepthTestingEnable);
                    break;
                case RenderStateProperty.StencilWritingEnable:
                    setStencilWritingEnable(State.StencilWritingEnable);
                    break;
                case RenderStateProperty.StencilTestingEnable:
                    setStencilTestingEnable(State.StencilTestingEnable);
                    break;
                case RenderStateProperty.StencilReference:
                    setStencilReference(State.StencilReference);
                    break;
                case RenderStateProperty.StencilComparison:
                    setStencilComparison(State.StencilComparison);
                    break;
                case RenderStateProperty.StencilWriteMask:
                    setStencilWriteMask(State.StencilWriteMask);
                    break;
                case RenderStateProperty.StencilTestMask:
                    setStencilTestMask(State.StencilTestMask);
                    break;
            }
        }
        /// <summary>
        /// A null light disables its slot, and an index past MaxLights is then ignored. Setting a
        /// light at an index of MaxLights or higher throws. Each known light type fills the device
        /// light, commits it with Update, and enables it. A Light of any other subclass changes
        /// nothing. The light's Attenuation1 to 3 go to the device's Attenuation0 to 2, the
        /// constant, linear and quadratic terms.
        /// </summary>
        protected override void onLightChanged(int index, Light light)
        {

            if (light != null)
            {
                if (index >= MaxLights)
                    throw new ApplicationException("The current display device supports no more than " + MaxLights + " lights.");

                if (light is Light.Directional)
                {
                    Light.Directional dLight = (Light.Directional)light;

                    dev.Lights[index].Type = LightType.Directional;
                    dev.Lights[index].DiffuseColor = new ColorValue((int)dLight.Color.R, (int)dLight.Color.G, (int)dLight.Color.B, (int)dLight.Color.A);
                    dev.Lights[index].Direction = new Microsoft.DirectX.Vector3((float)dLight.Direction.X, (float)dLight.Direction.Y, (float)dLight.Direction.Z);
                    dev.Lights[index].Update();
                    dev.Lights[index].Enabled = true;
                }
                else if (light is Light.Point)
                {
                    Light.Point pLight = (Light.Point)light;

                    dev.Lights[index].Type = LightType.Point;
                    dev.Lights[index].DiffuseColor = new ColorValue((int)pLight.Color.R, (int)pLight.Color.G, (int)pLight.Color.B, (int)pLight.Color.A);
                    dev.Lights[index].Position = new Microsoft.DirectX.Vector3((float)pLight.Position.X, (float)pLight.Position.Y, (float)pLight.Position.Z);
                    
                    dev.Lights[index].Range = (float)pLight.Range;
                    dev.Lights[index].Attenuation0 = (float)pLight.Attenuation1;
                    dev.Lights[index].Attenuation1 = (float)pLight.Attenuation2;
                    dev.Lights[index].Attenuation2 = (float)pLight.Attenuation3;
                    dev.Lights[index].Update();
                    dev.Lights[index].Enabled = true;
                }
                else if (light is Light.Spot)
                {
                    Light.Spot sLight = (Light.Spot)light;

                    dev.Lights[index].Type = LightType.Spot;
                    dev.Lights[index].DiffuseColor = new ColorValue((int)sLight.Color.R, (int)sLight.Color.G, (int)sLight.Color.B, (int)sLight.Color.A);
                    dev.Lights[index].Position = new Microsoft.DirectX.Vector3((float)sLight.Position.X, (float)sLight.Position.Y, (float)sLight.Position.Z);
                    dev.Lights[index].Direction = new Microsoft.DirectX.Vector3((float)sLight.Direction.X, (float)sLight.Direction.Y, (float)sLight.Direction.Z);

                    dev.Lights[index].Range = (float)sLight.Range;
                    dev.Lights[index].Attenuation0 = (float)sLight.Attenuation1;
                    dev.Lights[index].Attenuation1 = (float)sLight.Attenuation2;
                    dev.Lights[index].Attenuation2 = (float)sLight.Attenuation3;
                    dev.Lights[index].InnerConeAngle = (float)sLight.InnerConeAngle;
                    dev.Lights[index].OuterConeAngle = (float)sLight.OuterConeAngle;
                    dev.Lights[index].Falloff = (float)sLight.Falloff;
                    dev.Lights[index].Update();
                    dev.Lights[index].Enabled = true;
                }
            }
            else
            {
                if (index < MaxLights)
                    dev.Lights[index].Enabled = false;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Does nothing while the device is lost or the batch is empty. The buffers must be
        /// unlocked before the device can read them. After drawing, counts go back to zero and both
        /// buffers are relocked with Discard, so the next writes go to fresh memory without waiting
        /// for the draw to finish.
        /// </summary>
        private void flush()
        {
            if (deviceReady)
            {
                if (numTriangles == 0)
                    return;

                if (curTexture != null)
                    curTexture.prepareForRendering();
                vertexStream.Dispose();
                vertexBuffer.Unlock();
                if (supportsIndexBuffers)
                {
                    indexStream.Dispose();
                    indexBuffer.Unlock();
                }

                setInputStreams(vertexBuffer, indexBuffer);
                // Indexed draws cover vertices 0 to numVertices−1. Non-indexed draws read 3
                // consecutive vertices per triangle from vertex 0.
                if (supportsIndexBuffers)
                    dev.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVertices, 0, numTriangles);
                else
                    dev.DrawPrimitives(PrimitiveType.TriangleList, 0, numTriangles);

                numTriangles = 0;
                numVertices = 0;

                vertexStream = vertexBuffer.Lock(0, 0, LockFlags.Discard);
                if (supportsIndexBuffers)
                    indexStream = indexBuffer.Lock(0, 0, LockFlags.Discard);
            }
                                    
        }

        /// <summary>
        /// Any non-null texture must implement IWin32Texture, or the cast throws. The texture
        /// transform divides coordinates by slightly less than the texture size: for a 256x128
        /// texture it scales by 1/255.99 and 1/127.99, so 128 on the X axis maps to about 0.5.
        /// Without a texture the scale is 1, so coordinates pass through unchanged. curTexture is
        /// what Draw and flush prepare before drawing.
        /// </summary>
        private void setTexture(Texture texture)
        {
            if (texture != null)
            {
                IWin32Texture iwt = (IWin32Texture)texture;
                dev.SetTexture(0, iwt.getTexture());
                curTexture = iwt;


                Size textureSize = iwt.getTextureSize();
                Vector refactor = new Vector(1.0 / (textureSize.Width - .01), 1.0 / (textureSize.Height - .01));
                Microsoft.DirectX.Matrix texTransform = Microsoft.DirectX.Matrix.Scaling((float)refactor.X, (float)refactor.Y, 0);
                texTransform.M31 = 0;
                texTransform.M32 = 0;

                dev.Transform.Texture0 = texTransform;
                curTexTransform = texTransform;
            }
            else
            {
                dev.SetTexture(0, null);

                curTexture = null;


                Vector refactor = new Vector(1, 1);
                Microsoft.DirectX.Matrix texTransform = Microsoft.DirectX.Matrix.Scaling((float)refactor.X, (float)refactor.Y, 0);
                texTransform.M31 = 0;
                texTransform.M32 = 0;

                dev.Transform.Texture0 = texTransform;
                curTexTransform = texTransform;
            }
        }

        /// <summary>
        /// Pointy selects point sampling and Smooth selects linear filtering, for both minification
        /// and magnification. Any other value throws NotImplementedException before curTextureMode
        /// is recorded.
        /// </summary>
        private void setTextureMode(TextureMode textureMode)
        {
            switch (textureMode)
            {
                case TextureMode.Pointy:
                    dev.SamplerState[0].MinFilter = TextureFilter.Point;
                    dev.SamplerState[0].MagFilter = TextureFilter.Point;
                    break;

                case TextureMode.Smooth:
                    dev.SamplerState[0].MinFilter = TextureFilter.Linear;
                    dev.SamplerState[0].MagFilter = TextureFilter.Linear;
                    break;

                default:
                    throw new System.NotImplementedException("Unknown texture mode '" + textureMode + "'.");
            }

            curTextureMode = textureMode;
        }

        private void setLightEnable(bool lightEnable)
        {
            dev.RenderState.Lighting = lightEnable;
        }

        private void setAmbientLightColor(IntColor ambientLightColor)
        {
            dev.RenderState.AmbientColor = (int)ambientLightColor;
        }

        /// <summary>
        /// Ixmeno matrices are converted with hgmToDxm before reaching the device, and this also
        /// applies to the view transform below.
        /// </summary>
        private void setWorldTransform(Matrix worldTransform)
        {
            dev.Transform.World = hgmToDxm(worldTransform);
            curWorldTransform = worldTransform;
        }

        private void setViewTransform(Matrix viewTransform)
        {
            dev.Transform.View = hgmToDxm(viewTransform);
            curViewTransform = viewTransform;
        }

        /// <summary>
        /// With scissor support, or with no clipper, the projection is used as given. Otherwise the
        /// clipper origin is translated to 0 and scaled by screen size over clipper size, then
        /// multiplied with the projection. The unmodified matrix is always kept in
        /// curProjectionTransform, so setClipper can rebuild from it.
        /// </summary>
        private void setProjectionTransform(Matrix projectionTransform)
        {
            if (supportsScissors || curClipper == null || curClipper == IntRect.Empty)
            {
                dev.Transform.Projection = hgmToDxm(projectionTransform);
            }
            else
            {
                Size displaySize = ScreenSize;
                dev.Transform.Projection = Microsoft.DirectX.Matrix.Translation(-curClipper.Value.X, -curClipper.Value.Y, 0) *
                                      Microsoft.DirectX.Matrix.Scaling(displaySize.Width / curClipper.Value.Width,
                                                              displaySize.Height / curClipper.Value.Height, 1) *
                                      hgmToDxm(projectionTransform);
            }
            
            curProjectionTransform = projectionTransform;
        }

        /// <summary>
        /// An empty clipper means the whole current target, the screen or the bound render target.
        /// Any other clipper is reduced with FindIntersection to the part inside that target.
        /// Because the bounds depend on curRenderTarget, setRenderTarget must update that field
        /// before calling this.
        /// </summary>
        private void setClipper(IntRect clipper)
        {
            curClipper = clipper;

            IntRect clippingRect;
            if (clipper == IntRect.Empty)
            {
                if (curRenderTarget == null)
                    clippingRect = new IntRect(0, 0, ScreenSize.Width, ScreenSize.Height);
                else
                    clippingRect = new IntRect(0, 0, curRenderTarget.Size.Width, curRenderTarget.Size.Height);
            }
            else
            {
                IntRect bounds;
                if (curRenderTarget == null)
                    bounds = new IntRect(new Point(0, 0), ScreenSize);
                else
                    bounds = new IntRect(new Point(0, 0), curRenderTarget.Size);
                
                clippingRect = bounds.FindIntersection(clipper);
            }
            

            // The scissor path only sets the rectangle. The other path shrinks the viewport to the
            // rectangle and rebuilds the projection, so the full view maps onto the smaller
            // viewport.
            if (supportsScissors)
            {
                dev.ScissorRectangle = clippingRect;
            }
            else
            {
                Viewport vp = new Viewport();
                vp.X = clippingRect.X;
                vp.Y = clippingRect.Y;
                vp.Width = clippingRect.Width;
                vp.Height = clippingRect.Height;
                vp.MinZ = 0;
                vp.MaxZ = 1;
                dev.Viewport = vp;

                //Set the projection matrix accordingly
                if (!supportsScissors && clippingRect.Area != 0)
                {
                    SizeF viewSize = (SizeF)ScreenSize;
                    // Pan and zoom in normalized device units. On an 800x600 screen, a rectangle
                    // with Left 100, Right 300, Top 0 and Bottom 300 gives xPan
                    // (800−100−300)/2/400 = 0.5, yPan −(600−0−300)/2/300 = −0.5, xZoom 800/200 = 4
                    // and yZoom 600/300 = 2.
                    float xPan = ((viewSize.Width - clippingRect.Left - clippingRect.Right) / 2f) / (viewSize.Width / 2f);
					float yPan = -((viewSize.Height - clippingRect.Top - clippingRect.Bottom) / 2f) / (viewSize.Height / 2f);

                    float xZoom = viewSize.Width / clippingRect.Width;
                    float yZoom = viewSize.Height / clippingRect.Height;

                    dev.Transform.Projection = hgmToDxm(curProjectionTransform) *
                                               Microsoft.DirectX.Matrix.Translation(xPan, yPan, 0) *
                                               Microsoft.DirectX.Matrix.Scaling(xZoom, yZoom, 1);
                }
                else //Unable to compute
                {
                    // Reached for a zero-area rectangle, which avoids dividing by a zero width or
                    // height.
                    dev.Transform.Projection = hgmToDxm(curProjectionTransform);
                }
            }
        }

        /// <summary>
        /// Binding changes the target size that viewport and clipper depend on, so the whole State
        /// is pushed to the device again in both branches. StencilComparison has no separate call
        /// because setStencilTestingEnable reads it from State. curRenderTarget is assigned first
        /// because setClipper reads it. A non-null target must be a Win32RenderTarget, or the cast
        /// throws.
        /// </summary>
        private void setRenderTarget(RenderTarget renderTarget)
        {
            Win32RenderTarget wRenderTarget = (Win32RenderTarget)renderTarget;

            curRenderTarget = wRenderTarget;

            if (wRenderTarget != null)
            {
                // Surface level 0 of the target's texture becomes render target 0, paired with the
                // target's own depth surface.
                dev.SetRenderTarget(0, wRenderTarget.getTexture().GetSurfaceLevel(0));
                dev.DepthStencilSurface = wRenderTarget.getDepthSurface();

                Viewport vp = new Viewport();
                vp.X = 0;
                vp.Y = 0;
                vp.Width = wRenderTarget.Size.Width;
                vp.Height = wRenderTarget.Size.Height;
                vp.MinZ = 0;
                vp.MaxZ = 1;
                dev.Viewport = vp;

                //Re-establish state

                setTexture(State.Texture);
                setTextureMode(State.TextureMode);
                setLightEnable(State.LightEnable);
                setAmbientLightColor(State.AmbientLightColor);
                setWorldTransform(State.WorldTransform);
                setViewTransform(State.ViewTransform);
                setProjectionTransform(State.ProjectionTransform);
                setClipper(State.Clipper);
                setTargetBlendMode(State.TargetBlendMode);
                setColorWritingEnable(State.ColorWritingEnable);
                setDepthWritingEnable(State.DepthWritingEnable);
                setDepthTestingEnable(State.DepthTestingEnable);
                setStencilWritingEnable(State.StencilWritingEnable);
                setStencilTestingEnable(State.StencilTestingEnable);
                setStencilReference(State.StencilReference);
                setStencilWriteMask(State.StencilWriteMask);
                setStencilTestMask(State.StencilTestMask);

                for (int i = 0; i < State.Lights.Count; i++)
                    onLightChanged(i, State.Lights[i]);
            }
            else
            {
                // Inside a frame, the scene is ended before the default back buffer is rebound and
                // begun again after. Outside a frame, including during construction and reset,
                // neither call is made.
                if (canRender)
                    dev.EndScene();

                dev.SetRenderTarget(0, normalRenderTarget);
                dev.DepthStencilSurface = normalDepthTarget;

                Viewport vp = new Viewport();
                vp.X = 0;
                vp.Y = 0;
                vp.Width = ScreenSize.Width;
                vp.Height = ScreenSize.Height;
                vp.MinZ = 0;
                vp.MaxZ = 1;
                dev.Viewport = vp;

                if (canRender)
                    dev.BeginScene();

                //Re-establish state

                setTexture(State.Texture);
                setTextureMode(State.TextureMode);
                setLightEnable(State.LightEnable);
                setAmbientLightColor(State.AmbientLightColor);
                setWorldTransform(State.WorldTransform);
                setViewTransform(State.ViewTransform);
                setProjectionTransform(State.ProjectionTransform);
                setClipper(State.Clipper);
                setTargetBlendMode(State.TargetBlendMode);
                setColorWritingEnable(State.ColorWritingEnable);
                setDepthWritingEnable(State.DepthWritingEnable);
                setDepthTestingEnable(State.DepthTestingEnable);
                setStencilWritingEnable(State.StencilWritingEnable);
                setStencilTestingEnable(State.StencilTestingEnable);
                setStencilReference(State.StencilReference);
                setStencilWriteMask(State.StencilWriteMask);
                setStencilTestMask(State.StencilTestMask);

                for (int i = 0; i < State.Lights.Count; i++)
                    onLightChanged(i, State.Lights[i]);
            }
        }

        /// <summary>
        /// Blend formulas, with S the source color and D the destination color. Opaque computes S·a
        /// + D·(1−a) with the source alpha a. Transparent writes S unchanged. Lighten computes S +
        /// D. Multiply uses RevSubtract, giving D − S. Difference gives S − D. Invert gives S·D.
        /// Any other value is recorded but leaves the device's blend state unchanged.
        /// </summary>
        private void setTargetBlendMode(TargetBlendMode mode)
        {
            curTargetBlendMode = mode;
            switch (mode)
            {
                case TargetBlendMode.Opaque:
                    dev.RenderState.SourceBlend = Blend.SourceAlpha;
                    dev.RenderState.DestinationBlend = Blend.InvSourceAlpha;
                    dev.RenderState.BlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Add;
                    break;
                case TargetBlendMode.Transparent:
                    dev.RenderState.SourceBlend = Blend.One;
                    dev.RenderState.DestinationBlend = Blend.Zero;
                    dev.RenderState.BlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Add;
                    break;
                case TargetBlendMode.Lighten:
                    dev.RenderState.SourceBlend = Blend.One;
                    dev.RenderState.DestinationBlend = Blend.One;
                    dev.RenderState.BlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Add;
                    break;

                case TargetBlendMode.Multiply:
                    dev.RenderState.SourceBlend = Blend.One;
                    dev.RenderState.DestinationBlend = Blend.One;
                    dev.RenderState.BlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.RevSubtract;
                    break;

                case TargetBlendMode.Difference:
                    dev.RenderState.SourceBlend = Blend.One;
                    dev.RenderState.DestinationBlend = Blend.One;
                    dev.RenderState.BlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Subtract;
                    break;

                case TargetBlendMode.Invert:
                    dev.RenderState.SourceBlend = Blend.DestinationColor;
                    dev.RenderState.DestinationBlend = Blend.Zero;
                    dev.RenderState.BlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Add;
                    break;
            }
        }
        /// <summary>
        /// Enabling writes red, green and blue only, so the alpha channel of the target is never
        /// written. Disabling masks all channels.
        /// </summary>
        private void setColorWritingEnable(bool enable)
        {
            if (enable)
            {
                dev.RenderState.ColorWriteEnable = ColorWriteEnable.Red | ColorWriteEnable.Green | ColorWriteEnable.Blue;
            }
            else
            {
                dev.RenderState.ColorWriteEnable = 0;
            }
        }
		private void setDepthWritingEnable(bool enable)
        {
            dev.RenderState.ZBufferWriteEnable = enable;
        }
		/// <summary>
		/// Disabling uses the Always comparison, so no pixel is rejected. Depth writes stay under
		/// setDepthWritingEnable's separate control.
		/// </summary>
		private void setDepthTestingEnable(bool enable)
        {
            if(enable)
                dev.RenderState.ZBufferFunction=Compare.LessEqual;
            else
                dev.RenderState.ZBufferFunction=Compare.Always;
        }
		/// <summary>
		/// On a passing stencil test, Replace stores the stencil reference value and Keep leaves
		/// the stored value unchanged.
		/// </summary>
		private void setStencilWritingEnable(bool enable)
        {
            if (enable)
                dev.RenderState.StencilPass =  StencilOperation.Replace;
            else
                dev.RenderState.StencilPass =  StencilOperation.Keep;

        }
        /// <summary>
        /// When enabled, the test uses State's comparison. When disabled, Always lets every pixel
        /// pass.
        /// </summary>
        private void setStencilTestingEnable(bool stencilTestingEnable)
        {
            if (stencilTestingEnable)
                dev.RenderState.StencilFunction = getStencilFunction(State.StencilComparison);
            else
                dev.RenderState.StencilFunction = Compare.Always;
        }
		private void setStencilReference(int stencilReference)
        {
                              
            dev.RenderState.ReferenceStencil=stencilReference;

        }
		/// <summary>
		/// Sets the device's stencil function directly from the given comparison.
		/// </summary>
		private void setStencilComparison(StencilComparison stencilComparison)
        {
            dev.RenderState.StencilFunction = getStencilFunction(stencilComparison);

        }
		/// <summary>
		/// Masks limit which stencil bits are written here, and which bits are compared in
		/// setStencilTestMask.
		/// </summary>
		private void setStencilWriteMask(int mask)
        {
                       
            dev.RenderState.StencilWriteMask=mask;

        }
		private void setStencilTestMask(int mask)
        {

            dev.RenderState.StencilMask=mask;

        }

        /// <summary>
        /// Binds stream 0 and the index buffer, either of which may be null. Null is passed for
        /// user-primitive draws and for non-indexed batches.
        /// </summary>
        private void setInputStreams(Microsoft.DirectX.Direct3D.VertexBuffer vertexBuffer, Microsoft.DirectX.Direct3D.IndexBuffer indexBuffer)
        {
            curVertexBuffer = vertexBuffer;
            curIndexBuffer = indexBuffer;

            dev.SetStreamSource(0, vertexBuffer, 0);
            dev.Indices = indexBuffer;
		}

        /// <summary>
        /// Default-pool buffers, their open streams and the cached surfaces must all be released
        /// before Device.Reset. When both the target setting and the window are fullscreen, the
        /// device is reset once before the window is resized and again after. resetting stays true
        /// throughout, so the DeviceReset event and window Resized events do nothing. The explicit
        /// afterReset at the end replays state once the new buffers exist.
        /// </summary>
        private void reset()
        {
            beforeReset();
            resetting = true;

            vertexStream.Dispose();
            vertexBuffer.Dispose();

            if(supportsIndexBuffers)
            {
                indexStream.Dispose();
                indexBuffer.Dispose();
            }

            // The cached default surfaces hold references that would make Device.Reset fail.
            normalRenderTarget.Dispose();
            normalDepthTarget.Dispose();

            // Checked again because the staged mode may differ. It also recomputes
            // supportsStencil, which the new present parameters depend on.
            testCompatibility();

            PresentParameters pp = createPresentParameters();

            if (!windowed && !window.Windowed)
            {
                dev.Reset(new PresentParameters[] { pp });
            }

            if (!windowed)
            {
                window.WindowState = FormWindowState.Normal;
                window.Size = new Size(fullscreenMode.Width, fullscreenMode.Height);
            }
            
            dev.Reset(new PresentParameters[] { pp });

            // The window's mode flag is updated only after the reset succeeds.
            window.Windowed = windowed;

            if (windowed)
            {
                window.Location = windowLoc;
                window.Size = windowSize;
                window.WindowState = windowMaximized ? FormWindowState.Maximized : FormWindowState.Normal;
            }
            else
            {
                window.WindowState = FormWindowState.Normal;
            }

            // Recaptured because the reset replaced the back-buffer and depth surfaces.
            normalRenderTarget = dev.GetRenderTarget(0);
            normalDepthTarget = dev.DepthStencilSurface;


            vertexBuffer = new VertexBuffer(typeof(Vert), maxTriangles * 3,
                                            dev, Usage.Dynamic | Usage.WriteOnly,
                                            VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse | VertexFormats.Texture1,
                                            Pool.Default);

            if(supportsIndexBuffers)
            {
                indexBuffer = new IndexBuffer(typeof(int), maxTriangles * 3,
                                              dev, Usage.Dynamic | Usage.WriteOnly,
                                              Pool.Default);
            }

            vertexStream = vertexBuffer.Lock(0, 0, LockFlags.Discard);

            if (supportsIndexBuffers)
            {
                indexStream = indexBuffer.Lock(0, 0, LockFlags.Discard);
            }

            // Cleared before afterReset, so reinitSettings and ModeChanged actually run.
            resetting = false;
            afterReset();
        }

        /// <summary>
        /// In real fullscreen, sizes the window to the mode. With noFullScreen,
        /// createPresentParameters resizes the window instead.
        /// </summary>
        private void setWindowSize()
        {
            if (!windowed && !noFullScreen)
            {
                window.Size = new Size(fullscreenMode.Width, fullscreenMode.Height);
            }
        }
        /// <summary>
        /// Uses D24S8 depth when stencil is supported and D16 otherwise, in all three branches.
        /// Windowed uses the desktop format at the saved window size. Real fullscreen uses the
        /// format for the mode's depth (16 gives R5G6B5, 32 gives X8R8G8B8) and the mode's highest
        /// refresh rate. noFullScreen presents windowed at the mode's size in the desktop format.
        /// Vertical sync chooses a present interval of One, otherwise Immediate.
        /// </summary>
        private PresentParameters createPresentParameters()
        {
            PresentParameters pp = new PresentParameters();

            if (windowed)
            {
                pp.AutoDepthStencilFormat = supportsStencil ? DepthFormat.D24S8 : DepthFormat.D16;
                pp.BackBufferCount = 1;
                pp.BackBufferFormat = desktopFormat;
                pp.BackBufferWidth = windowSize.Width;
                pp.BackBufferHeight = windowSize.Height;
                pp.DeviceWindowHandle = window.Handle;
                pp.EnableAutoDepthStencil = true;
                pp.ForceNoMultiThreadedFlag = true;
                pp.FullScreenRefreshRateInHz = 0;
                pp.MultiSample = Microsoft.DirectX.Direct3D.MultiSampleType.None;
                pp.MultiSampleQuality = 0;
                pp.PresentationInterval = verticalSync ? PresentInterval.One : PresentInterval.Immediate;
                pp.PresentFlag = Microsoft.DirectX.Direct3D.PresentFlag.None;
                pp.SwapEffect = SwapEffect.Discard;
                pp.Windowed = true;
            }
            else
            {
                if (!noFullScreen)
                {
                    pp.AutoDepthStencilFormat = supportsStencil ? DepthFormat.D24S8 : DepthFormat.D16;
                    pp.BackBufferCount = 1;
                    pp.BackBufferFormat = depthToFormat(fullscreenMode.ColorDepth);
                    pp.BackBufferWidth = fullscreenMode.Width;
                    pp.BackBufferHeight = fullscreenMode.Height;
                    pp.DeviceWindowHandle = window.Handle;
                    pp.EnableAutoDepthStencil = true;
                    pp.ForceNoMultiThreadedFlag = true;
                    pp.FullScreenRefreshRateInHz = pickBestRefreshRate(fullscreenMode);
                    pp.MultiSample = Microsoft.DirectX.Direct3D.MultiSampleType.None;
                    pp.MultiSampleQuality = 0;
                    pp.PresentationInterval = verticalSync ? PresentInterval.One : PresentInterval.Immediate;
                    pp.PresentFlag = Microsoft.DirectX.Direct3D.PresentFlag.None;
                    pp.SwapEffect = SwapEffect.Discard;
                    pp.Windowed = false;
                }
                else
                {
                    // Resizing here means every present-parameter build in noFullScreen mode also
                    // fits the window to the mode.
                    window.Size = new Size(fullscreenMode.Width, fullscreenMode.Height);

                    pp.AutoDepthStencilFormat = supportsStencil ? DepthFormat.D24S8 : DepthFormat.D16;
                    pp.BackBufferCount = 1;
                    pp.BackBufferFormat = desktopFormat;
                    pp.BackBufferWidth = fullscreenMode.Width;
                    pp.BackBufferHeight = fullscreenMode.Height;
                    pp.DeviceWindowHandle = window.Handle;
                    pp.EnableAutoDepthStencil = true;
                    pp.ForceNoMultiThreadedFlag = true;
                    pp.FullScreenRefreshRateInHz = 0;
                    pp.MultiSample = Microsoft.DirectX.Direct3D.MultiSampleType.None;
                    pp.MultiSampleQuality = 0;
                    pp.PresentationInterval = verticalSync ? PresentInterval.One : PresentInterval.Immediate;
                    pp.PresentFlag = Microsoft.DirectX.Direct3D.PresentFlag.None;
                    pp.SwapEffect = SwapEffect.Discard;
                    pp.Windowed = true;
                }
            }

            //Check antialias mode before assigning
            int qualityLevels, qualityParam;
            // Multisampling is requested only if it is not None and the adapter accepts it for
            // this back-buffer format and windowed flag. Otherwise the None set above stays.
            // Quality is the reported value minus one, so a report of 4 gives quality 3.
            if (antialiasMode != AntialiasMode.None && Microsoft.DirectX.Direct3D.Manager.CheckDeviceMultiSampleType(adapter, DeviceType.Hardware,
                                             pp.BackBufferFormat, pp.Windowed, aaModeToMsType(antialiasMode), out qualityLevels, out qualityParam))
            {
                pp.MultiSample = aaModeToMsType(antialiasMode);
                pp.MultiSampleQuality = qualityParam - 1;
            }

            return pp;
        }

        /// <summary>
        /// Picks the highest refresh rate among adapter modes with the same width, height and
        /// depth. For 60, 75 and 85 Hz entries it returns 85. With no match it returns 0, which
        /// Direct3D treats as the default rate.
        /// </summary>
        private int pickBestRefreshRate(ScreenMode mode)
        {
            int rate = 0;
            foreach (DisplayMode displayMode in Microsoft.DirectX.Direct3D.Manager.Adapters[adapter].SupportedDisplayModes)
            {
                if (displayMode.Width == mode.Width && displayMode.Height == mode.Height && formatToDepth(displayMode.Format) == mode.ColorDepth &&
                    displayMode.RefreshRate > rate)
                    rate = displayMode.RefreshRate;
            }
            return rate;
        }

        /// <summary>
        /// Checks to see if the current display mode is available on the current adapter for Direct3D,
        /// and throws an exception if not.
        /// </summary>
        private void testCompatibility()
        {
            // Windowed checks the desktop format as both display and back-buffer format. It
            // prefers a D24S8 depth-stencil surface and falls back to D16 with stencil disabled,
            // throwing if neither works. Fullscreen does the same with the mode's format, after
            // confirming the mode is in the adapter's list.
            if (windowed)
            {
                if (!Microsoft.DirectX.Direct3D.Manager.CheckDeviceType(adapter, DeviceType.Hardware, desktopFormat, desktopFormat, windowed))
                {
                    throw new ArgumentException("Hardware device type not supported in windowed mode.");
                }
                else if (!Microsoft.DirectX.Direct3D.Manager.CheckDeviceFormat(adapter, DeviceType.Hardware, desktopFormat, Usage.DepthStencil,
                                                                 ResourceType.Surface, DepthFormat.D24S8) ||
                         !Microsoft.DirectX.Direct3D.Manager.CheckDepthStencilMatch(adapter, DeviceType.Hardware, desktopFormat,
                                                                      desktopFormat, DepthFormat.D24S8))
                {
                    if (!Microsoft.DirectX.Direct3D.Manager.CheckDeviceFormat(adapter, DeviceType.Hardware, desktopFormat, Usage.DepthStencil,
                                                                ResourceType.Surface, DepthFormat.D16) ||
                        !Microsoft.DirectX.Direct3D.Manager.CheckDepthStencilMatch(adapter, DeviceType.Hardware, desktopFormat,
                                                                     desktopFormat, DepthFormat.D16))
                    {
                        throw new ArgumentException("Depth format \"D16\" not supported in windowed mode.");
                    }

                supportsStencil = false;
                }
                else
                {
                    supportsStencil = true;
                }

                if (supportsStencil && !Microsoft.DirectX.Direct3D.Manager.CheckDepthStencilMatch(adapter, DeviceType.Hardware, desktopFormat, desktopFormat, DepthFormat.D24S8))
                {
                    throw new ArgumentException("Depth format \"D24S8\" does not match the desktop format.");
                }
            }
            else
            {
                testDisplayMode();

                // Because testDisplayMode accepts only listed modes, whose depths are 16 or 32,
                // depthToFormat never returns Unknown here.
                if (!Microsoft.DirectX.Direct3D.Manager.CheckDeviceType(adapter, DeviceType.Hardware, depthToFormat(fullscreenMode.ColorDepth),
                                                          depthToFormat(fullscreenMode.ColorDepth), windowed))
                {
                    throw new ArgumentException("Hardware device type not supported in fullscreen mode with format '" + fullscreenMode + "'.");
                }
                else if (!Microsoft.DirectX.Direct3D.Manager.CheckDeviceFormat(adapter, DeviceType.Hardware, depthToFormat(fullscreenMode.ColorDepth),
                                                             Usage.DepthStencil, ResourceType.Surface, DepthFormat.D24S8) ||
                         !Microsoft.DirectX.Direct3D.Manager.CheckDepthStencilMatch(adapter, DeviceType.Hardware, depthToFormat(fullscreenMode.ColorDepth),
                                                                  depthToFormat(fullscreenMode.ColorDepth), DepthFormat.D24S8))
                {
                    if (!Microsoft.DirectX.Direct3D.Manager.CheckDeviceFormat(adapter, DeviceType.Hardware, depthToFormat(fullscreenMode.ColorDepth),
                                                                Usage.DepthStencil, ResourceType.Surface, DepthFormat.D16) ||
                        !Microsoft.DirectX.Direct3D.Manager.CheckDepthStencilMatch(adapter, DeviceType.Hardware, depthToFormat(fullscreenMode.ColorDepth),
                                                                     depthToFormat(fullscreenMode.ColorDepth), DepthFormat.D16))
                    {
                        throw new ArgumentException("Depth format 'D16' not supported in fullscreen mode with format '" + fullscreenMode + "'.");
                    }

                    supportsStencil = false;
                }
                else
                {
                    supportsStencil = true;
                }
            }
        }

        /// <summary>
        /// Checks to see if the current display mode is available on the current
        /// adapter, and throws an exception if not.
        /// </summary>
        private void testDisplayMode()
        {
            // Linear search with ScreenMode equality on width, height and color depth.
            foreach (ScreenMode sm in screenModes)
            {
                if (sm.Equals(fullscreenMode))
                {
                    return;
                }
            }

            throw new ArgumentException("Fullscreen mode '" + fullscreenMode + "' is not available.");
        }

        /// <summary>
        /// Performs initial settings after the device has been created for the first time.
        /// 
        /// The reinitSettings() method will be called after every Direct3D device reset.
        /// </summary>
        private void initSettings()
        {
            // First-time setup is the same as after a reset.
            reinitSettings();
        }

        /// <summary>
        /// Puts the device into the library's baseline state, then pushes every State property on
        /// top. Alpha testing with GreaterEqual against 0 passes every pixel. Texture alpha is
        /// modulated with the vertex alpha. Stencil is always enabled, and the stencil setters
        /// below control whether it has any effect.
        /// </summary>
        private void reinitSettings()
        {
            dev.RenderState.Lighting = false;
            dev.RenderState.ShadeMode = ShadeMode.Gouraud;

            Material material = dev.Material;
            material.Ambient = System.Drawing.Color.White;
            dev.Material = material;

            dev.SamplerState[0].AddressU = TextureAddress.Wrap;
            dev.SamplerState[0].AddressV = TextureAddress.Wrap;
            dev.SamplerState[0].AddressW = TextureAddress.Wrap;

            dev.RenderState.AlphaTestEnable = true;
            dev.RenderState.AlphaFunction = Compare.GreaterEqual;
            dev.RenderState.ReferenceAlpha = 0;
            
            dev.RenderState.AlphaBlendEnable = true;
            dev.RenderState.SourceBlend = Blend.SourceAlpha;
            dev.RenderState.DestinationBlend = Blend.InvSourceAlpha;

            dev.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
            dev.TextureState[0].AlphaArgument2 = TextureArgument.Current;
            dev.TextureState[0].AlphaOperation = TextureOperation.Modulate;

            dev.RenderState.ZBufferEnable = true;
            dev.RenderState.ZBufferFunction = Compare.LessEqual;
            dev.RenderState.ZBufferWriteEnable = true;
          
            dev.RenderState.StencilEnable = true;
            dev.RenderState.StencilPass = StencilOperation.Replace;
            dev.RenderState.StencilFunction = Compare.Always;

            dev.RenderState.ScissorTestEnable = supportsScissors;

            dev.RenderState.PointSpriteEnable = true;
            // The point sprite size limit is the device's reported maximum point size.
            dev.RenderState.PointSizeMax = dev.DeviceCaps.MaxPointSize;

            // Draw end points of lines

            dev.RenderState.LastPixel = true;

            // Turns on texture transform for texture 0?

            dev.TextureState[0].TextureTransform = TextureTransform.Count2;

            // Set up the viewport to take up the entire back buffer

            Viewport vp = new Viewport();
            vp.X = 0;
            vp.Y = 0;
            vp.Width = ScreenSize.Width;
            vp.Height = ScreenSize.Height;
            vp.MinZ = 0;
            vp.MaxZ = 1;
            // The viewport starts as the full screen size. setRenderTarget and setClipper narrow
            // it later when needed.
            dev.Viewport = vp;

            // Set up texture vertex format

            dev.VertexFormat = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse | VertexFormats.Texture1;

            // Compute matrices

            defaultOrthogonalProjection = Matrix.ProjectionOrthogonal(ScreenSize.Width, ScreenSize.Height, 1);

            // Initialize state variables

            curTexture = null;
            // Clearing the mirrors first means every value below is sent to the device as new.
            curTextureMode = null;
            curVertexBuffer = null;
            curIndexBuffer = null;
            curWorldTransform = null;
            curTexTransform = null;
            curViewTransform = null;
            curProjectionTransform = null;
            curRenderTarget = null;
            curTargetBlendMode = null;
            curClipper = null;

            // Inform the state of our changes and read that state in again

            setTexture          (State.Texture);
            setTextureMode      (State.TextureMode);
            setLightEnable      (State.LightEnable);
            setAmbientLightColor(State.AmbientLightColor);
            setWorldTransform   (State.WorldTransform);
            setViewTransform    (State.ViewTransform);
            setProjectionTransform(State.ProjectionTransform);
            setClipper          (State.Clipper);
            // With a null State.RenderTarget this rebinds normalRenderTarget, so the default
            // surfaces must be captured before this method runs.
            setRenderTarget     (State.RenderTarget);
            setTargetBlendMode  (State.TargetBlendMode);
            setColorWritingEnable(State.ColorWritingEnable);
            setDepthWritingEnable(State.DepthWritingEnable);
            setDepthTestingEnable(State.DepthTestingEnable);
            setStencilWritingEnable(State.StencilWritingEnable);
            setStencilTestingEnable(State.StencilTestingEnable);
            setStencilReference(State.StencilReference);
            setStencilWriteMask(State.StencilWriteMask);
            setStencilTestMask(State.StencilTestMask);

            // Replays every light slot, disabling empty ones that are within MaxLights.
            for (int i = 0; i < State.Lights.Count; i++)
                onLightChanged(i, State.Lights[i]);
        }

        /// <summary>
        /// A device that is lost but not yet resettable suppresses painting and marks it not ready.
        /// When it can be reset, the device is rebuilt at once and painting resumes. This is the
        /// only place after construction that sets deviceReady back to true.
        /// </summary>
        private void handleLostDevice()
        {
            try
            {
                dev.TestCooperativeLevel();
            }
            catch (DeviceLostException)
            {
                window.SuppressPaint = true;
                deviceReady = false;
            }
            catch (DeviceNotResetException)
            {
                reset();
                window.SuppressPaint = false;
                deviceReady = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the scissor rectangle and subtracts twice its origin from its size: (10, 20, 100,
        /// 200) becomes (10, 20, 80, 160). Returns Empty when the result equals the full screen
        /// rectangle.
        /// </summary>
        private IntRect getDevClipper()
        {
            IntRect rect = (IntRect)dev.ScissorRectangle;
            rect.Width -= 2 * rect.X;
            rect.Height -= 2 * rect.Y;

            if (rect == new IntRect(0, 0, ScreenSize.Width, ScreenSize.Height))
                return IntRect.Empty;

            return rect;
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Called for DeviceLost events and at the start of reset, and currently does nothing.
        /// </summary>
        private void beforeReset()
        {
        }


        private void onBeforeReset(object sender, EventArgs e)
        {
            beforeReset();
        }

        /// <summary>
        /// Runs only outside reset(): for the device's own DeviceReset event, or for the final call
        /// in reset(). It replays state, recaptures the default surfaces and raises ModeChanged.
        /// </summary>
        private void afterReset()
        {
            if (!resetting)
            {
                reinitSettings();

                normalRenderTarget = dev.GetRenderTarget(0);
                normalDepthTarget = dev.DepthStencilSurface;

                invokeModeChanged();
            }
        }

        private void onAfterReset(object sender, EventArgs e)
        {
            afterReset();
        }

        /// <summary>
        /// When a user resizes a window in windowed mode, save off the new window size for switch-overs
        /// back from window mode to fullscreen mode.
        /// </summary>
        private void onWindowResized(object sender, EventArgs e)
        {
            // Ignored during reset, and while fullscreen, so sizes set by the display itself are
            // never saved as the user's windowed size.
            if (!resetting)
            {
                if (window.Windowed)
                {
                    newWindowSize = window.Size;
                    windowLoc = window.Location;
                }
            }
        }
        #endregion
        #endregion

        #region static methods
        /// <summary>
        /// Maps six comparisons. Always, Never and any other value throw.
        /// </summary>
        internal static StencilComparison getStencilComparison(Compare func)
        {
            switch (func)
            {
                case Compare.GreaterEqual:
                    return StencilComparison.GreaterOrEqual;
                case Compare.Greater:
                    return StencilComparison.Greater;
                case Compare.Equal:
                    return StencilComparison.Equal;
                case Compare.LessEqual:
                    return StencilComparison.LessOrEqual;
                case Compare.Less:
                    return StencilComparison.Less;
                case Compare.NotEqual:
                    return StencilComparison.NotEqual;
            }

            throw new Exception("Cannot convert Compare function '"+func+"' to a StencilComparison.");
        }
        /// <summary>
        /// Inverse of getStencilComparison over the same six values. Anything else throws.
        /// </summary>
        internal static Compare getStencilFunction(StencilComparison sc)
        {
            switch (sc)
            {
                case StencilComparison.GreaterOrEqual:
                    return Compare.GreaterEqual;
                case StencilComparison.Greater:
                    return Compare.Greater;
                case StencilComparison.Equal:
                    return Compare.Equal;
                case StencilComparison.LessOrEqual:
                    return Compare.LessEqual;
                case StencilComparison.Less:
                    return Compare.Less;
                case StencilComparison.NotEqual:
                    return Compare.NotEqual;
            }
            throw new Exception("Cannot convert StencilComparison '" + sc + "' to a stencil Compare function.");
        }
		
        /// <summary>
        /// Only 16 and 32 bits have a format. Any other depth gives Unknown.
        /// </summary>
        internal static Format depthToFormat(int depth)
        {
            switch (depth)
            {
                case 16: return Format.R5G6B5;
                case 32: return Format.X8R8G8B8;
                default: return Format.Unknown;
            }
        }

        /// <summary>
        /// Formats other than the two known ones return -1, which GetModes uses to drop those
        /// modes.
        /// </summary>
        internal static int formatToDepth(Format format)
        {
            switch (format)
            {
                case Format.R5G6B5:
                    return 16;
                case Format.X8R8G8B8:
                    return 32;

                default:
                    return -1;
            }
        }

        /// <summary>
        /// The Ixmeno matrix is stored transposed relative to Direct3D. Ixmeno's XY goes to
        /// M21, so each Ixmeno row becomes a Direct3D column.
        /// </summary>
        internal static Microsoft.DirectX.Matrix hgmToDxm(Matrix m)
        {
            // Ixmeno entries XW, YW and ZW land in M41, M42 and M43, the fourth row of the
            // Direct3D matrix.
            Microsoft.DirectX.Matrix dxm = new Microsoft.DirectX.Matrix();
            dxm.M11 = (float)m.XX;
            dxm.M21 = (float)m.XY;
            dxm.M31 = (float)m.XZ;
            dxm.M41 = (float)m.XW;

            dxm.M12 = (float)m.YX;
            dxm.M22 = (float)m.YY;
            dxm.M32 = (float)m.YZ;
            dxm.M42 = (float)m.YW;

            dxm.M13 = (float)m.ZX;
            dxm.M23 = (float)m.ZY;
            dxm.M33 = (float)m.ZZ;
            dxm.M43 = (float)m.ZW;

            dxm.M14 = (float)m.WX;
            dxm.M24 = (float)m.WY;
            dxm.M34 = (float)m.WZ;
            dxm.M44 = (float)m.WW;
            return dxm;
        }

        /// <summary>
        /// Inverse of hgmToDxm, reading each Direct3D column back as the labeled row. The forward
        /// conversion already rounded the values to float.
        /// </summary>
        internal static Matrix dxmToHgm(Microsoft.DirectX.Matrix m)
        {
            return new Matrix(m.M11, m.M21, m.M31, m.M41, //X
                              m.M12, m.M22, m.M32, m.M42, //Y
                              m.M13, m.M23, m.M33, m.M43, //Z
                              m.M14, m.M24, m.M34, m.M44);//W
        }

        /// <summary>
        /// Maps None, 2, 4 and 8 samples. Any other mode throws.
        /// </summary>
        internal static MultiSampleType aaModeToMsType(AntialiasMode aaMode)
        {
            switch (aaMode)
            {
                case AntialiasMode.None:
                    return MultiSampleType.None;
                case AntialiasMode.X2:
                    return MultiSampleType.TwoSamples;
                case AntialiasMode.X4:
                    return MultiSampleType.FourSamples;
                case AntialiasMode.X8:
                    return MultiSampleType.EightSamples;
            }
            throw new Exception("Cannot convert AntialiasMode to MultisampleType.");
        }
        #endregion

        #region helper structures
        /// <summary>
        /// Its memory layout is six consecutive Verts, so Draw(Quad) stores it with one pointer
        /// write. The two triangles, V1 V2 V3 and V2 V4 V3, share the V2–V3 edge.
        /// </summary>
        private struct QuadTris
        {
            public Tri Tri1;
            public Tri Tri2;
            public QuadTris(Quad quad)
            {
                Tri1.V1 = quad.V1;
                Tri1.V2 = quad.V2;
                Tri1.V3 = quad.V3;

                Tri2.V1 = quad.V2;
                Tri2.V2 = quad.V4;
                Tri2.V3 = quad.V3;
            }
        }
        /// <summary>
        /// Fixed buffer of six ints written through an int pointer in one assignment. For base 8 it
        /// holds 8, 9, 10, 9, 11, 10, the same two triangles as QuadTris.
        /// </summary>
        private unsafe struct QuadIndices
        {
            public fixed int indices[6];
            public QuadIndices(int b) { indices[0] = b; indices[1] = b + 1; indices[2] = b + 2; indices[3] = b + 1; indices[4] = b + 3; indices[5] = b + 2; }
        };
        /// <summary>
        /// Three consecutive indices from the base vertex: base 12 gives 12, 13, 14.
        /// </summary>
        private unsafe struct TriIndices
        {
            public fixed int indices[3];
            public TriIndices(int b) { indices[0] = b; indices[1] = b + 1; indices[2] = b + 2; }
        };
        #endregion
    }
}
