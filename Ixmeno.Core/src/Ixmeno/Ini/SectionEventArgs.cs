/*
 * Carries one Section to event handlers: the constructor stores it, and the read-only Section
 * property returns it.
 */
using System;
using System.Windows.Forms;

namespace Ixmeno.Ini
{
    public class SectionEventArgs : EventArgs
	{
        private Section section;

        public SectionEventArgs(Section section)
		{
            this.section = section;
        }

        public Section Section
		{
            get { return section; }
        }
    } // SectionEventArgs
}
