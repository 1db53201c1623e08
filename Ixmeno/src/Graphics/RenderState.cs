using System;
using System.Collections.Generic;
using System.Linq;
using Ixmeno.Serialization;

namespace Ixmeno.Graphics
{
    /// <summary>
    /// Arguments passed when the state is changed
    /// </summary>
    public class RenderStateChangedEventArgs : EventArgs
    {
        private RenderStateProperty changedProperty;

        public RenderStateChangedEventArgs(RenderStateProperty changedProperty)
        {
            this.changedProperty = changedProperty;
        }
        public RenderStateProperty ChangedProperty { get { return this.changedProperty; } }
    }
    /// <summary>
    /// The drawing state. Each setter tells the attached display only when a value actually
    /// changes, so redundant sets cost nothing.
    /// </summary>
    public class RenderState : ICloneable
    {
        /// <summary>
        /// Set only by the owning display. While it is null, changes are only stored and no
        /// notifications are sent.
        /// </summary>
        internal Display dis = null;

        private IntColor ambientLightColor = new IntColor(0, 0, 0);
        private Texture texture = null;
        private TextureMode textureMode;
        private Matrix worldTransform = Matrix.Identity;
        private Matrix viewTransform = Matrix.Identity;
        private Matrix projectionTransform = Matrix.Identity;
        private Geometry.Dim2.IntRect clipper = Geometry.Dim2.IntRect.Empty;
        private bool lightEnable = false;
        private RenderTarget renderTarget = null;
        private TargetBlendMode targetBlendMode;
        private bool colorWritingEnable = true;
        private bool depthWritingEnable = true;
        private bool depthTestingEnable = true;
        private bool stencilWritingEnable = false;
        private bool stencilTestingEnable = false;
        private int stencilReference = 0;
        private StencilComparison stencilComparison;
        /// <summary>
        /// All bits are set, so by default every stencil bit is written and tested.
        /// </summary>
        private int stencilWriteMask = unchecked((int)0xFFFFFFFF);
        private int stencilTestMask = unchecked((int)0xFFFFFFFF);
        private List<Light> lights = new List<Light>();

        public override bool Equals(object obj)
        {
            return (obj is RenderState) && Equals(obj as RenderState);
        }
        /// <summary>
        /// Lights are not compared, so two states that differ only in their lights are equal.
        /// </summary>
        public bool Equals(RenderState rs)
        {
            return rs.texture == this.texture &&
                rs.textureMode == this.textureMode &&
                rs.lightEnable == this.lightEnable &&
                rs.ambientLightColor == this.ambientLightColor &&
                rs.worldTransform.Equals(this.worldTransform) &&
                rs.viewTransform.Equals(this.viewTransform) &&
                rs.projectionTransform.Equals(this.projectionTransform) &&
                rs.clipper.Equals(this.clipper) &&
                rs.renderTarget == this.renderTarget &&
                rs.targetBlendMode == this.targetBlendMode &&
                rs.colorWritingEnable == this.colorWritingEnable &&
                rs.depthWritingEnable == this.depthWritingEnable &&
                rs.depthTestingEnable == this.depthTestingEnable &&
                rs.stencilWritingEnable == this.stencilWritingEnable &&
                rs.stencilTestingEnable == this.stencilTestingEnable &&
                rs.stencilReference == this.stencilReference &&
                rs.stencilComparison == this.stencilComparison &&
                rs.stencilWriteMask == this.stencilWriteMask &&
                rs.stencilTestMask == this.stencilTestMask;
        }
        /// <summary>
        /// This uses reference identity, so it does not agree with Equals. States that are equal
        /// may hash differently, which affects their use as dictionary keys.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }
        /// <summary>
        /// The copy is detached, with dis left null, so changing it does not notify any display.
        /// Its lights list is a new list that holds the same light objects.
        /// </summary>
        public RenderState Clone()
        {
            RenderState result = new RenderState();
            result.texture = this.texture;
            result.textureMode = this.textureMode;
            result.lightEnable = this.lightEnable;
            result.ambientLightColor = this.ambientLightColor;
            result.worldTransform = this.worldTransform;
            result.viewTransform = this.viewTransform;
            result.projectionTransform = this.projectionTransform;
            result.clipper = this.clipper;
            result.renderTarget = this.renderTarget;
            result.targetBlendMode = this.targetBlendMode;
            result.colorWritingEnable = this.colorWritingEnable;
            result.depthWritingEnable = this.depthWritingEnable;
            result.depthTestingEnable = this.depthTestingEnable;
            result.stencilWritingEnable = this.stencilWritingEnable;
            result.stencilTestingEnable = this.stencilTestingEnable;
            result.stencilReference = this.stencilReference;
            result.stencilComparison = this.stencilComparison;
            result.stencilWriteMask = this.stencilWriteMask;
            result.stencilTestMask = this.stencilTestMask;
            result.lights.AddRange(this.lights);
            return result;
        }
        /// <summary>
        /// Finds the intersection of the current clipper with the passed rectangle, and sets the clipper to the result
        /// </summary>
        /// <param name="newClipper">The rectangle to find the intersection with</param>
        /// <returns>The new clipper after it is set</returns>
        public Geometry.Dim2.IntRect IntersectClippers(Geometry.Dim2.IntRect newClipper)
        {
            if (this.Clipper != Geometry.Dim2.IntRect.Empty)
                return this.Clipper = this.Clipper.FindIntersection(newClipper);
            else
                return this.Clipper = newClipper;
        }
        /// <summary>
        /// The texture to draw, all drawing operations use the texture
        /// </summary>
        public Texture Texture
        {
            get { return this.texture; }
            set
            {
                if (this.texture != value)
                {
                    this.texture = value;
                    callOnStateChanged(RenderStateProperty.Texture);
                }
            }
        }
        /// <summary>
        /// The texture mode to use with the texture
        /// </summary>
        public TextureMode TextureMode
        {
            get { return this.textureMode; }
            set
            {
                if (this.textureMode != value)
                {
                    this.textureMode = value;
                    callOnStateChanged(RenderStateProperty.TextureMode);
                }
            }
        }
        /// <summary>
        /// Gets or sets whether lighting is enabled
        /// </summary>
        public bool LightEnable
        {
            get { return this.lightEnable; }
            set
            {
                if (this.lightEnable != value)
                {
                    this.lightEnable = value;
                    callOnStateChanged(RenderStateProperty.LightEnable);
                }
            }
        }
        /// <summary>
        /// Ambient lighting color
        /// </summary>
        public IntColor AmbientLightColor
        {
            get { return this.ambientLightColor; }
            set
            {
                if (this.ambientLightColor != value)
                {
                    this.ambientLightColor = value;
                    callOnStateChanged(RenderStateProperty.AmbientLightColor);
                }
            }
        }
        /// <summary>
        /// Gets or sets the world transformation matrix
        /// </summary>
        public Matrix WorldTransform
        {
            get { return this.worldTransform; }
            set
            {
                // Matrices are compared with the inequality operator, so setting an equal value
                // does not notify the display.
                if (this.worldTransform != value)
                {
                    this.worldTransform = value;
                    callOnStateChanged(RenderStateProperty.WorldTransform);
                }
            }
        }
        /// <summary>
        /// Gets or sets the view transformation matrix
        /// </summary>
        public Matrix ViewTransform
        {
            get { return this.viewTransform; }
            set
            {
                if (this.viewTransform != value)
                {
                    this.viewTransform = value;
                    callOnStateChanged(RenderStateProperty.ViewTransform);
                }
            }
        }
        /// <summary>
        /// Gets or sets the projection transformation matrix
        /// </summary>
        public Matrix ProjectionTransform
        {
            get { return this.projectionTransform; }
            set
            {
                if (this.projectionTransform != value)
                {
                    this.projectionTransform = value;
                    callOnStateChanged(RenderStateProperty.ProjectionTransform);
                }
            }
        }
        /// <summary>
        /// The bounding rectangle of the screen, all drawing operations are subject to this limit
        /// </summary>
        public Geometry.Dim2.IntRect Clipper
        {
            get { return this.clipper; }
            set
            {
                if (this.clipper != value)
                {
                    this.clipper = value;
                    callOnStateChanged(RenderStateProperty.Clipper);
                }
            }
        }
        /// <summary>
        /// The target to draw into
        /// </summary>
        public RenderTarget RenderTarget
        {
            get { return this.renderTarget; }
            set
            {
                if (this.renderTarget != value)
                {
                    this.renderTarget = value;
                    callOnStateChanged(RenderStateProperty.RenderTarget);
                }
            }
        }
        /// <summary>
        /// The blending mode to use when drawing into the target
        /// </summary>
        public TargetBlendMode TargetBlendMode
        {
            get { return this.targetBlendMode; }
            set
            {
                if (this.targetBlendMode != value)
                {
                    this.targetBlendMode = value;
                    callOnStateChanged(RenderStateProperty.TargetBlendMode);
                }
            }
        }
        /// <summary>
        /// Gets or sets whether to write the color during drawing operations
        /// </summary>
        public bool ColorWritingEnable
        {
            get { return this.colorWritingEnable; }
            set
            {
                if (this.colorWritingEnable != value)
                {
                    this.colorWritingEnable = value;
                    callOnStateChanged(RenderStateProperty.ColorWritingEnable);
                }
            }
        }
        /// <summary>
        /// Gets or sets whether to write depth positions during drawing operations
        /// </summary>
        public bool DepthWritingEnable
        {
            get { return this.depthWritingEnable; }
            set
            {
                if (this.depthWritingEnable != value)
                {
                    this.depthWritingEnable = value;
                    callOnStateChanged(RenderStateProperty.DepthWritingEnable);
                }
            }
        }
        /// <summary>
        /// Gets or sets whether to test depth positions during drawing operations
        /// </summary>
        public bool DepthTestingEnable
        {
            get { return this.depthTestingEnable; }
            set
            {
                if (this.depthTestingEnable != value)
                {
                    this.depthTestingEnable = value;
                    callOnStateChanged(RenderStateProperty.DepthTestingEnable);
                }
            }
        }
        /// <summary>
        /// Gets or sets whether to write to the stencil buffer during drawing operations
        /// </summary>
        public bool StencilWritingEnable
        {
            get { return this.stencilWritingEnable; }
            set
            {
                if (this.stencilWritingEnable != value)
                {
                    this.stencilWritingEnable = value;
                    callOnStateChanged(RenderStateProperty.StencilWritingEnable);
                }
            }
        }
        /// <summary>
        /// Gets or sets whether to test the stencil buffer during drawing operations
        /// </summary>
        public bool StencilTestingEnable
        {
            get { return this.stencilTestingEnable; }
            set
            {
                if (this.stencilTestingEnable != value)
                {
                    this.stencilTestingEnable = value;
                    callOnStateChanged(RenderStateProperty.StencilTestingEnable);
                }
            }
        }
        /// <summary>
        /// Gets or sets the reference value to be written to the stencil buffer and to test against
        /// </summary>
        public int StencilReference
        {
            get { return this.stencilReference; }
            set
            {
                if (this.stencilReference != value)
                {
                    this.stencilReference = value;
                    callOnStateChanged(RenderStateProperty.StencilReference);
                }
            }
        }
        /// <summary>
        /// Gets or sets the type of comparison to use for stencil testing
        /// </summary>
        public StencilComparison StencilComparison
        {
            get { return this.stencilComparison; }
            set
            {
                if (this.stencilComparison != value)
                {
                    this.stencilComparison = value;
                    callOnStateChanged(RenderStateProperty.StencilComparison);
                }
            }
        }
        /// <summary>
        /// Gets or sets the write mask, which determines which full bits of the integers to write to. 1 is writing to, 0 is no writing to.
        /// The bits to write to determines the resulting value of the stencil buffer
        /// </summary>
        public int StencilWriteMask
        {
            get { return this.stencilWriteMask; }
            set
            {
                if (this.stencilWriteMask != value)
                {
                    this.stencilWriteMask = value;
                    callOnStateChanged(RenderStateProperty.StencilWriteMask);
                }
            }
        }
        /// <summary>
        /// Gets or sets the test mask, which determines which full bits of the integers to test. 1 is comparing to, 0 is no testing to.
        /// The bits to test against determines if a fragment is written at all in the stencil test passes or fails
        /// </summary>
        public int StencilTestMask
        {
            get { return this.stencilTestMask; }
            set
            {
                if (this.stencilTestMask != value)
                {
                    this.stencilTestMask = value;
                    callOnStateChanged(RenderStateProperty.StencilTestMask);
                }
            }
        }
        /// <summary>
        /// Sets the texture and texture mode based on the specified Picture
        /// </summary>
        /// <param name="pic">The picture to set this state to</param>
        public void SetToPicture(IPicture pic)
        {
            if (pic != null)
            {
                this.Texture = pic.Texture;
                this.TextureMode = pic.TextureMode;
            }
            else
            {
                this.Texture = null;
                this.TextureMode = TextureMode.Point;
            }
        }
        /// <summary>
        /// Returns a read-only list of lights
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Light> Lights
        {
            get { return this.lights.AsReadOnly(); }
        }
        /// <summary>
        /// Adds a light at the end of the list
        /// </summary>
        /// <param name="light">The light to add</param>
        public void AddLight(Light light)
        {
            if (this.dis != null)
                this.dis.onLightChanged(this.lights.Count, light);
            this.lights.Add(light);
        }
        /// <summary>
        /// Clears the list of lights
        /// </summary>
        public void ClearLights()
        {
            if (this.dis != null)
                for (int a = 0; a < this.lights.Count; a++)
                    this.dis.onLightChanged(a, null);
            this.lights.Clear();
        }
        /// <summary>
        /// Everything else keeps its field defaults. Only the projection comes from the display,
        /// and the new state is not attached to it.
        /// </summary>
        public static RenderState FromDefault(Display dis)
        {
            return new RenderState() { ProjectionTransform = dis.DefaultOrthogonalProjection };
        }
        private void callOnStateChanged(RenderStateProperty changedProperty)
        {
            if (this.dis != null)
                this.dis.onStateChanged(changedProperty);
        }
    }
}
