/*
 * Builds a dialog of labelled rows over the app's display and moves option values between it and
 * app.Settings and app.Display. The constructor builds every control once from settings read out
 * of node. initialize loads the values in force each time the dialog is shown, and only
 * onOkayClicked writes them back before popping the state. CANCEL pops the state without writing,
 * so edits are dropped and replaced on the next open. The modes array and the modeList items share
 * indices, which is how a selected item is turned back into a ScreenMode.
 */
using System;
using System.Linq;

using Ixmeno.TreeData;
using Ixmeno.Application;
using Ixmeno.Input;
using Ixmeno.Gui;
using Ixmeno.Graphics;

namespace Caves
{
	namespace Gui
	{
		/// <summary>
		/// Edits the game options kept in Settings: volumes, scroll speed, soft shadows and
		/// lighting detail, and the display's full-screen mode. OKAY stores the shown values in
		/// app.Settings and app.Display, CANCEL drops them.
		/// </summary>
		internal class OptionsDialog : GuiMaster
		{
			/// <summary>
			/// app supplies the display, input devices, serializer, settings and state controller.
			/// node is the tree every control's settings are deserialized from, under keys such as
			/// "Box", "Button", "Label" and "ListDropper".
			/// </summary>
			App app;
			INode node;

			/// <summary>
			/// The indentation mirrors nesting: okay and cancel go into bottomBox, and the Low,
			/// Medium and High buttons go into lightingList.
			/// </summary>
			Box root;
				HorizontalScrollbar sfxVolume;
				HorizontalScrollbar musicVolume;
				HorizontalScrollbar speechVolume;
				HorizontalScrollbar scrollSpeed;
				CheckButton softShadowsSingle;
				CheckButton softShadowsCoOp;
				CheckButton superHQ2PShadows;
				ListBox lightingList;
					ListButton lightingLow;
					ListButton lightingMed;
					ListButton lightingHigh;
				ListBox modeList;
					/// <summary>
					/// modes[i] is the mode for modeList item i. Both are filled in one loop in the
					/// same order and nothing else is added to modeList, which initialize and
					/// onOkayClicked rely on.
					/// </summary>
					ScreenMode[] modes;
				Box bottomBox;
					Button okay;
					Button cancel;

			// constructors/initializers
			public OptionsDialog(App app, INode node)
				: base(
						app.Display,
						app.Mouse,
						app.Keyboard,
						app.Clock,
						app.CursorManager,
						app.Squawker,
						app)
			{
				// Both fields are set before createGui, which reads them for every control it
				// builds.
				this.app = app;
				this.node = node;
				this.createGui();
			}
				private void createGui()
				{
					var sr = app.Serializer;

					this.root = new Box
						( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") )
						{
							PositionMode = PositionMode.Center,
							Size = new System.Drawing.Size(402, 338),
							LayoutMode = LayoutMode.Dock,
							BorderPadding = new BorderPadding(4, 4, 4, 4),
							ControlPadding = new ControlPadding(4, 4),
						};
						base.Root = root;

					this.bottomBox = new Box
						( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") )
						{
							DockMode = DockMode.Bottom,
							Size = new System.Drawing.Size(0, 50),
							LayoutMode = LayoutMode.Dock,
							DrawFlags = DrawFlags.None,
						};
						root.Add(bottomBox);

						this.okay = new Button
							( app.Display, sr.TreeDeserialize<Button.ButtonSettings>(node, "Button") )
							{
								DockMode = DockMode.Left,
								Size = new System.Drawing.Size(100, 0),
								Text = "OKAY",
								Hotkey = Key.Return,
							};
							this.okay.Clicked += onOkayClicked;
							bottomBox.Add(okay);

						this.cancel = new Button
							( app.Display, sr.TreeDeserialize<Button.ButtonSettings>(node, "Button") )
							{
								DockMode = DockMode.Right,
								Size = new System.Drawing.Size(100, 0),
								Text = "CANCEL",
								Hotkey = Key.Back,
							};
							this.cancel.Clicked += (s, e) => app.Controller.PopState();
							bottomBox.Add(cancel);

					// rows from the top, in this order
					this.sfxVolume = addSlider("Effects Volume:");
					this.musicVolume = addSlider("Music Volume:");
					this.speechVolume = addSlider("Speech Volume:");
					this.scrollSpeed = addSlider("Scroll Speed:");
					this.softShadowsSingle = addCheck("Soft shadows (single player)");
					this.softShadowsCoOp = addCheck("Soft shadows (co-op)");
					this.superHQ2PShadows = addCheck("High quality co-op shadows");

					this.lightingList = addList("Lighting Detail:");
						this.lightingLow = addListButton(lightingList, "Low");
						this.lightingMed = addListButton(lightingList, "Medium");
						this.lightingHigh = addListButton(lightingList, "High");

					this.modeList = addList("Full Screen Mode:");
						// Only the display's modes the game can use, each its own list item.
						this.modes = app.Display.GetAvailableModes().Where(m => m.Width >= Constants.MinResolutionWidth
							&& m.Height >= Constants.MinResolutionHeight && m.ColorDepth >= Constants.MinResolutionDepth).ToArray();
						// Each item shows the mode's ToString text, but the text is never read
						// back: a selection is mapped to its mode by index alone.
						foreach (ScreenMode m in modes)
							addListButton(modeList, m.ToString());
				}

				/// <summary>A row with a dropper that pops out the returned list, as in TextureDialog.</summary>
				private ListBox addList(string text)
				{
					var sr = app.Serializer;
					Box row = addRow(text);
						ListDropper dropper = new ListDropper
							( app.Display, sr.TreeDeserialize<DropButton.DropButtonSettings>(node, "ListDropper") )
							{
								DockMode = DockMode.Fill,
							};
							row.Add(dropper);

							ListBox list = new ListBox
								( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") )
								{
									AutoSize = true,
								};
								// The ListBox is not placed in the row. It is registered with the
								// dialog as a drop target and handed to the dropper as its Target.
								this.AddDropTarget(list);
								dropper.Target = list;
					return list;
				}

				/// <summary>
				/// Every row is 24 high, docked at the top of root, with a 150-wide label on its
				/// left; the caller fills the rest of the row with its control.
				/// </summary>
				private Box addRow(string text)
				{
					var sr = app.Serializer;
					Box row = new Box
						( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") )
						{
							DockMode = DockMode.Top,
							Size = new System.Drawing.Size(0, 24),
							LayoutMode = LayoutMode.Dock,
							DrawFlags = DrawFlags.None,
						};
						root.Add(row);

						row.Add(new Label
							( app.Display, sr.TreeDeserialize<Label.LabelSettings>(node, "Label") )
							{
								DockMode = DockMode.Left,
								Size = new System.Drawing.Size(150, 0),
								Text = text,
							});
					return row;
				}

				/// <summary>
				/// Every slider, scroll speed included, takes the range Constants.MinVolume to
				/// Constants.MaxVolume and shows its value as text.
				/// </summary>
				private HorizontalScrollbar addSlider(string text)
				{
					HorizontalScrollbar bar = new HorizontalScrollbar
						( app.Display, app.Serializer.TreeDeserialize<Scrollbar.ScrollbarSettings>(node, "HorizontalScrollbar") )
						{
							DockMode = DockMode.Fill,
							MinValue = Constants.MinVolume,
							MaxValue = Constants.MaxVolume,
							ShowText = true,
						};
					addRow(text).Add(bar);
					return bar;
				}

				/// <summary>
				/// A check row is the button itself, docked straight into root with its own text
				/// and no separate label row.
				/// </summary>
				private CheckButton addCheck(string text)
				{
					CheckButton check = new CheckButton
						( app.Display, app.Serializer.TreeDeserialize<CheckButton.CheckButtonSettings>(node, "CheckButton") )
						{
							DockMode = DockMode.Top,
							Size = new System.Drawing.Size(0, 24),
							Text = text,
							DrawFlags = DrawFlags.None,
						};
					root.Add(check);
					return check;
				}

				/// <summary>
				/// Adds a 24-high item to the given list and returns it, so callers can select it
				/// directly.
				/// </summary>
				private ListButton addListButton(ListBox list, string text)
				{
					ListButton lb = new ListButton
						( app.Display, app.Serializer.TreeDeserialize<Button.ButtonSettings>(node, "ListButton") )
						{
							Size = new System.Drawing.Size(0, 24),
							Text = text,
						};
					list.Add(lb);
					return lb;
				}


			// methods
				protected override void initialize(Controller con)
				{
					base.initialize(con);

					// Each time the dialog opens it shows the values currently in force.
					Settings s = app.Settings;
					sfxVolume.Value = s.SfxVolume;
					musicVolume.Value = s.MusicVolume;
					speechVolume.Value = s.SpeechVolume;
					scrollSpeed.Value = s.ScrollSpeed;
					softShadowsSingle.Selected = s.SoftShadowsSingle;
					softShadowsCoOp.Selected = s.SoftShadowsCoOp;
					superHQ2PShadows.Selected = s.SuperHQ2PShadowsChanged;
					// Any LightingDetail other than Low or High selects Medium, which matches the
					// fallback in onOkayClicked.
					switch (s.LightingDetail)
					{
						case Settings.LightingDetailSetting.Low: lightingLow.Selected = true; break;
						case Settings.LightingDetailSetting.High: lightingHigh.Selected = true; break;
						default: lightingMed.Selected = true; break;
					}
					// The mode in force, or none when the display's list lacks it.
					int i = Array.IndexOf(modes, app.Display.FullscreenMode);
					// Array.IndexOf compares with Equals. For example, if the current mode was
					// filtered out for being below the minimum resolution, i is -1 and no item is
					// selected; OKAY then leaves FullscreenMode as it was.
					if (i >= 0)
						modeList[i].Selected = true;
					else
						modeList.SelectNone();
				}

				protected override void draw(Controller con, StateMethodInvoker drawParent)
				{
					// The state this dialog was opened over stays visible beneath it.
					drawParent();
					base.draw(con, drawParent);
				}

				private void onOkayClicked(object sender, EventArgs e)
				{
					Settings s = app.Settings;
					s.SfxVolume = sfxVolume.Value;
					s.MusicVolume = musicVolume.Value;
					s.SpeechVolume = speechVolume.Value;
					s.ScrollSpeed = scrollSpeed.Value;
					s.SoftShadowsSingle = softShadowsSingle.Selected;
					s.SoftShadowsCoOp = softShadowsCoOp.Selected;
					s.SuperHQ2PShadowsChanged = superHQ2PShadows.Selected;
					// Low and High are tested first, so Medium is stored both when it is selected
					// and when no lighting item is selected.
					if (lightingLow.Selected)
						s.LightingDetail = Settings.LightingDetailSetting.Low;
					else if (lightingHigh.Selected)
						s.LightingDetail = Settings.LightingDetailSetting.High;
					else
						s.LightingDetail = Settings.LightingDetailSetting.Med;
					// With no mode selected, FullscreenMode is left unchanged; otherwise the
					// item's index in modeList picks the matching entry of modes.
					if (modeList.SelectedChildren.Count > 0)
						app.Display.FullscreenMode = modes[modeList.IndexOf(modeList.SelectedChildren[0])];

					// The state is popped only after every value has been stored.
					app.Controller.PopState();
				}
		}
	}
}
