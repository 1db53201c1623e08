/*
 * Wraps the selectable object an event refers to; it is fixed at construction.
 */
namespace Ixmeno.Gui
{
	public class SelectionEventArgs : System.EventArgs
	{
		private ISelectable obj;

		public SelectionEventArgs(ISelectable obj)
		{
			this.obj = obj;
		}

		public ISelectable Object
		{
			get { return obj; }
		}
	}
}
