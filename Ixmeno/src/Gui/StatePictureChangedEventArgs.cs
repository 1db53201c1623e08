/*
 * Property change event data that also carries the State involved.
 */
namespace Ixmeno.Gui
{
    public class StatePictureChangedEventArgs : PropertyChangedEventArgs
    {
        private State state;
        public StatePictureChangedEventArgs(PropertyChangedSource source, State state) : base(source) { this.state = state; }

        public State State { get { return state; } }
    }
}
