using Ixmeno.Graphics;

namespace Ixmeno.Gui
{
	/// <summary>
	/// A drop button whose target is a list: the button shows the text of the selected item, and
	/// the list closes once an item is picked.
	/// </summary>
	public class ListDropper<TItem, TList> : DropButton<TList>
		where TItem : SelectableButton
		where TList : ListBox<TItem>
	{
		public ListDropper(Display dis, DropButton.DropButtonSettings settings)
			: base(dis, settings) { }

		protected override void onOldTargetRemoved(TList oldTarget)
		{
			base.onOldTargetRemoved(oldTarget);
			oldTarget.SelectedChildrenChanged -= onSelectedChildrenChanged;
		}

		protected override void onNewTargetAdded(TList newTarget)
		{
			base.onNewTargetAdded(newTarget);
			newTarget.SelectedChildrenChanged += onSelectedChildrenChanged;
			showSelected();
		}

		private void onSelectedChildrenChanged(object sender, PropertyChangedEventArgs e)
		{
			showSelected();
			Target.Visible = false;
		}

		private void showSelected()
		{
			Text = Target.SelectedChildren.Count > 0 ? Target.SelectedChildren[0].Text : "";
		}
	}

	/// <summary>
	/// A drop-down list of plain selectable buttons.
	/// </summary>
	public class ListDropper : ListDropper<SelectableButton, ListBox>
	{
		public ListDropper(Display dis, DropButton.DropButtonSettings settings)
			: base(dis, settings) { }
	}
}
