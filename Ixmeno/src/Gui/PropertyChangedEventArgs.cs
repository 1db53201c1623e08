/*
 * Event data recording which source raised a property change.
 */
using System;

namespace Ixmeno.Gui
{
    public class PropertyChangedEventArgs : EventArgs
    {
        private PropertyChangedSource source;

        public PropertyChangedEventArgs(PropertyChangedSource source) { this.source = source; }

        public PropertyChangedSource Source { get { return source; } }
    }
}
