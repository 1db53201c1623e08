using System;
using System.Drawing;
using Ixmeno.Audio;
using Ixmeno.Cursors;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Input;
using Ixmeno.Time;

namespace Ixmeno.Gui
{
	/// <summary>
	/// Anything that takes input and draws inside a GUI tree.
	/// </summary>
	public interface IGui
	{
		IParent Parent { get; set; }
		/// <summary>True when the last input pass claimed the input.</summary>
		bool Reacted { get; }
		void Input(Vector scale, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, double volume);
		void Draw(Vector scale, Display dis, Clock clock);
	}

	/// <summary>
	/// Holds children: gives their coordinate origin and client state, and tells whether a child
	/// above another one has reacted.
	/// </summary>
	public interface IParent
	{
		Point ChildOffset { get; }
		State ClientState { get; }
		bool CheckChildReacted(IGui stop);
	}

	/// <summary>
	/// A child that a layout can place.
	/// </summary>
	public interface IArrangeable
	{
		event EventHandler<PropertyChangedEventArgs> PositionChanged;
		event EventHandler<PropertyChangedEventArgs> VisibleChanged;
		IntRect Position { get; set; }
		IntRect AbsolutePosition { get; }
		bool Visible { get; }
		DockMode DockMode { get; }
		void DoPosition(IntRect bounds);
	}

	public interface IAutoSizeable
	{
		bool AutoSize { get; set; }
		Size MinSize { get; set; }
		Size MaxSize { get; set; }
		IntRect Bounds { get; set; }
		void DoAutoSize();
	}

	/// <summary>
	/// A target that a drop button shows, hides and places.
	/// </summary>
	public interface IDroppable
	{
		bool Visible { get; set; }
		IntRect Position { get; set; }
		IntRect AutoHideZone { get; }
	}

	public interface IToolTip
	{
		void SetTipTarget(Control target);
	}

	public interface IGuiRenderer
	{
		void DrawTile(Display dis, IntRect pos, IPicture pic, IGui gui);
		void DrawPicture(Display dis, IntRect pos, IPicture pic, IGui gui);
		void DrawText(Vector scale, Display dis, TextRenderer tr, GuiTextSettings textAppearance, IntRect pos, IGui gui);
		void Clip(Display dis, IntRect pos, IGui gui);
	}

	public interface ISelectable
	{
		ISelector Selector { get; set; }
	}

	/// <summary>
	/// Keeps the selection of its ISelectable members.
	/// </summary>
	public interface ISelector
	{
		bool GetSelected(ISelectable obj);
		bool SetSelected(ISelectable obj, bool value);
		void SubscribeSelectionChanged(ISelectable obj, EventHandler<SelectionEventArgs> handler);
		void UnsubscribeSelectionChanged(ISelectable obj, EventHandler<SelectionEventArgs> handler);
	}

	/// <summary>Marks drop buttons for AutoMenu, which sets their Target by reflection.</summary>
	public interface IDropButton
	{
	}

	/// <summary>Marks boxes for AutoMenu, which adds their children by reflection.</summary>
	public interface IBox
	{
	}

	/// <summary>Marks grids.</summary>
	public interface IGrid
	{
	}
}
