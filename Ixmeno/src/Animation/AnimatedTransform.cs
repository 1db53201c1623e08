namespace Ixmeno.Animation
{
    /// <summary>
    /// An AnimatedTransform.
    /// </summary>
    public class AnimatedTransform
    {
        // ================================
        // PRIVATE VARIABLES
        // ================================

        private AnimatrixList anim;
        /// <summary>
        /// The animatrix list is evaluated relative to this time, not to absolute time.
        /// </summary>
        private int startTime;

        // ================================
        // CONSTRUCTORS
        // ================================

        /// <summary>
        /// Creates a new AnimatedTransform using the given animatrix list.
        /// </summary>
        /// <param name="anim">An AnimatrixList defining the transformations.</param>
        /// <param name="startTime">The time the animation starts.</param>
        public AnimatedTransform(AnimatrixList anim, int startTime)
        {
            // Neither argument is checked. A null list makes GetMatrix throw
            // NullReferenceException.
            this.anim = anim;
            this.startTime = startTime;
        }

        // ================================
        // PUBLIC METHODS
        // ================================

        /// <summary>
        /// Changes the starting time of the animation.
        /// </summary>
        /// <param name="time">The new starting time.</param>
        public void Reset(int time)
        {
            // Only the start moves. The list is kept and is evaluated from the new start.
            startTime = time;
        }

        // ================================
        // PUBLIC PROPERTIES
        // ================================

        /// <summary>
        /// Gets the matrix corresponding to the transformation the animation is
        /// currently displaying.
        /// </summary>
        /// <param name="time">The time along the animation.</param>
        public Graphics.Matrix GetMatrix(int time)
        {
            // Compute receives the elapsed time: startTime 1000 and time 1250 give 250. Times
            // before the start pass through as negative values.
            return anim.Compute(time - startTime);
        }

        /// <summary>
        /// Gets or sets the animatrix list of this AnimatedTransform.
        /// </summary>
        public AnimatrixList AnimatrixList
        {
            get
            {
                return anim;
            }

            set
            {
                // Swapping the list keeps startTime, so the new list is evaluated from the old
                // start.
                this.anim = value;
            }
        }

        /// <summary>
        /// Gets or sets the animation’s start time.
        /// </summary>
        public int StartTime
        {
            get
            {
                return this.startTime;
            }

            set
            {
                this.startTime = value;
            }
        }
    }
}
