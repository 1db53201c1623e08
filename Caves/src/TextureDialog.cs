/*
 * Lets the user pick a texture by name from the Common or Level library, preview it in a
 * scrollable view, and, while area tolerance is enabled, see a magenta polygon traced from it
 * along with its size, area and vertex count. The constructor builds the control tree once through
 * createGui, and initialize later resets the filter, tolerance and source before rebuilding the
 * list. Source, filter, selection and tolerance events feed updateTextureList and updateTexture,
 * which fill tex and texPoly for the draw pass. SetGame must be called before initialize, because
 * the list is read from game.Textures. OKAY and CANCEL both pop the controller state, and OKAY
 * then raises OkayClickedCallback.
 */
using System;
using System.Linq;

using Ixmeno;
using Ixmeno.TreeData;
using Ixmeno.Application;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Input;
using Ixmeno.Gui;

namespace Caves
{
	namespace Editor
	{
		/// <summary>
		/// A GuiMaster whose base receives the app's display, mouse, keyboard, clock, cursor
		/// manager and Squawker, and whose single Root is the box built in createGui.
		/// </summary>
		internal class TextureDialog : GuiMaster
		{
			App app;

			/// <summary>
			/// Null until SetGame runs. updateTextureList, updateTexture and the import handler all
			/// dereference it.
			/// </summary>
			Game.Game game;

			/// <summary>
			/// Settings tree node. Every control, including the list buttons created later in
			/// updateTextureList, deserializes its base settings from a named entry here ("Box",
			/// "Button", "ListButton" and so on).
			/// </summary>
			INode node;

			/// <summary>
			/// The texture for the current selection, fetched through GetTemporaryTexture. When it
			/// is null, adjustScrollbars hides both scrollbars and drawTexture only clears the
			/// view.
			/// </summary>
			Texture tex;
			/// <summary>
			/// Traced outline of tex. updateTexture rebuilds it, and drawTexture reads it, only
			/// while enableAreaTolerence is true.
			/// </summary>
			Polygon texPoly;

			Box root;
			#region Bottom Box
				Box bottomBox;
					Box bottomMiddleBox;
						Button okay;
						Button cancel;
			#endregion
			#region Texture Display
				Box viewBox;
				CheckButton showOutline;
					/// <summary>
					/// Holds the vertical scrollbar plus a 24-pixel filler. Vertical scrolling is
					/// shown or hidden by toggling this box, so the filler is hidden along with the
					/// bar.
					/// </summary>
					Box vScrollBox;
						VerticalScrollbar vScrollbar;
						HorizontalScrollbar hScrollbar;
					Box view; // texture is rendered here
			#endregion

			#region Texture Source Selector
				Label texLabel;
				Box sourceBox;
					Label sourcelabel;
					/// <summary>
					/// The dropper opens sourceList, and the Source property reads which of its two
					/// buttons is selected.
					/// </summary>
					ListDropper sourceDropper;
						ListBox sourceList;
							ListButton sourceCommon;
							ListButton sourceLevel;
						//end of sourceList


				InputButton texFilter;
				Label texInfo;
				Box tolerenceBox;
					Label tolerenceLabel;
					/// <summary>
					/// Runs from 0 to 250 and starts at 25. Its value is handed to MakePolygon as
					/// the area tolerance.
					/// </summary>
					HorizontalScrollbar tolerence;
				/// <summary>
				/// Created hidden. onSourceChanged shows it only while the Level source is
				/// selected.
				/// </summary>
				Box importExportBox;
					Button import;
					Button export;
			#endregion

				ListBox texList;
				/// <summary>
				/// Both file dialogs get the same starting directory and the same PNG/BMP/JPEG
				/// filter in the constructor.
				/// </summary>
				System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
				System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();

				/// <summary>
				/// Decides whether updateTexture traces a polygon, whether drawTexture draws the
				/// outline, and whether the info label shows area and vertex lines.
				/// </summary>
				bool enableAreaTolerence = true;

			// constructors/initializers
			public TextureDialog(App app, INode node, Editor editor)
                : base(
						app.Display,
						app.Mouse,
						app.Keyboard,
						app.Clock,
						app.CursorManager,
						app.Squawker,
						app)
			{
				this.app = app;
				this.node = node;
				// createGui reads this.app, so app must be assigned before this call.
				this.createGui(node, editor);

				ofd.InitialDirectory = (string)new AbsolutePath(Constants.DefaultTextureImportPath);
				ofd.Filter = "PNG (*.png)|*.png|BMP (*.bmp)|*.bmp|JPEG (*.jpg)|*.jpg";

				sfd.InitialDirectory = (string)new AbsolutePath(Constants.DefaultTextureImportPath);
				sfd.Filter = "PNG (*.png)|*.png|BMP (*.bmp)|*.bmp|JPEG (*.jpg)|*.jpg";
			}
				private void createGui(INode node, Editor editor)
				{
					// Each control below is first built from settings deserialized out of node,
					// and its object initializer then overrides layout, size and text.
					var sr = app.Serializer;

					// The outer 702x502 box is centered and lays its children out by docking. All
					// other controls hang off it.
					this.root = new Box
						( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") )
						{
							PositionMode = PositionMode.Center,
							Size = new System.Drawing.Size(702, 502),
							LayoutMode = LayoutMode.Dock,
							BorderPadding = new BorderPadding(4, 4, 4, 4),
							ControlPadding = new ControlPadding(4, 4),
						};
						// Registers the box as the GuiMaster's root so the base draw and input
						// passes reach the whole tree.
						base.Root = root;

					this.bottomBox = new Box
						( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") )
						{
							DockMode = DockMode.Bottom,
							Size = new System.Drawing.Size(0, 55), // height 55
							DrawFlags = DrawFlags.NoBackground,
							LayoutMode = LayoutMode.FlowRight,
							BorderPadding = new BorderPadding(0, 4, 0, 0) // top 4
						};
						root.Add(bottomBox);

					this.bottomMiddleBox = new Box
						( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") )
						{
							PositionMode = PositionMode.Center,
							Size = new System.Drawing.Size(204, 50),
							DrawFlags = DrawFlags.None,
							LayoutMode = LayoutMode.Dock
						};
						bottomBox.Add(bottomMiddleBox);

						// Return is the hotkey for OKAY and Back is the hotkey for CANCEL.
						this.okay = new Button
							( app.Display, sr.TreeDeserialize<Button.ButtonSettings>(node, "Button") )
							{
								DockMode = DockMode.Left,
								Size = new System.Drawing.Size(100, 0),
								Text = "OKAY",
								Hotkey = Key.Return,
							};
							this.okay.Clicked += onOkayClicked;
							bottomMiddleBox.Add(okay);

						this.cancel = new Button
							( app.Display, sr.TreeDeserialize<Button.ButtonSettings>(node, "Button") )
							{
								DockMode = DockMode.Right,
								Size = new System.Drawing.Size(100, 0),
								Text = "CANCEL",
								Hotkey = Key.Back,
							};
							this.cancel.Clicked += onCancelClicked;
							bottomMiddleBox.Add(cancel);


					this.viewBox = new Box
						( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") )
						{
							DockMode = DockMode.Left,
							Size = new System.Drawing.Size(400, 0),
							LayoutMode = LayoutMode.Dock,
							BorderPadding = new BorderPadding(0, 0, 4, 0),
							DrawFlags = DrawFlags.Attract,
						};
						root.Add(viewBox);

					this.showOutline = new CheckButton
							( app.Display, sr.TreeDeserialize<CheckButton.CheckButtonSettings>(node, "CheckButton") )
							{
								DockMode = DockMode.Bottom,
								Size = new System.Drawing.Size(0, 32),
								Text = "Show polygon outline.",
								Selected = true,
								DrawFlags = DrawFlags.None,
							};
							viewBox.Add(showOutline);

						this.vScrollBox = new Box
							( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") )
							{
								DockMode = DockMode.Right,
								Size = new System.Drawing.Size(24, 0), // same as scrollbar size
								LayoutMode = LayoutMode.Dock,
								DrawFlags = DrawFlags.None,
							};
							viewBox.Add(vScrollBox);

							// This 24-high spacer matches the horizontal scrollbar's height, so
							// the vertical bar stops above it rather than overlapping the corner.
							vScrollBox.Add(
								new Control
									( sr.TreeDeserialize<Control.ControlSettings>(node, "Control") )
									{
										DockMode = DockMode.Bottom,
										Size = new System.Drawing.Size(0, 24),// same as scrollbar size
										DrawFlags = DrawFlags.None,
									}
							);

							this.vScrollbar = new VerticalScrollbar
								( app.Display, sr.TreeDeserialize<Scrollbar.ScrollbarSettings>(node, "VerticalScrollbar") )
								{
									DockMode = DockMode.Fill,
								};
								vScrollBox.Add(vScrollbar);

							this.hScrollbar = new HorizontalScrollbar
								( app.Display, sr.TreeDeserialize<Scrollbar.ScrollbarSettings>(node, "HorizontalScrollbar") )
								{
									DockMode = DockMode.Bottom,
									Size = new System.Drawing.Size(0, 24),
								};
								viewBox.Add(hScrollbar);

							// Has no frame and no background, because drawTexture paints the
							// texture itself, clipped to this box's inner rectangle.
							this.view = new Box
								( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") )
								{
									DockMode = DockMode.Fill,
									DrawFlags = DrawFlags.NoFrame
											  | DrawFlags.NoBackground
											  | DrawFlags.Dock,
								};
								viewBox.Add(view);

					this.texLabel = new Label
						( app.Display, sr.TreeDeserialize<Label.LabelSettings>(node, "Label") )
						{
							DockMode = DockMode.Top,
							Size = new System.Drawing.Size(0, 24),
							Text = "Select or type in a texture file:",
						};
						root.Add(texLabel);

					this.sourceBox = new Box
						( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") )
						{
							DockMode = DockMode.Top,
							Size = new System.Drawing.Size(0, 24),
							LayoutMode = LayoutMode.Dock,
							DrawFlags = DrawFlags.None,
						};
						root.Add(sourceBox);

						this.sourcelabel = new Label
							( app.Display, sr.TreeDeserialize<Label.LabelSettings>(node, "Label") )
							{
								DockMode = DockMode.Left,
								Size = new System.Drawing.Size(150, 0),
								Text = "Texture Source Library:",
							};
							sourceBox.Add(sourcelabel);

						this.sourceDropper = new ListDropper
							( app.Display, sr.TreeDeserialize<DropButton.DropButtonSettings>(node, "ListDropper") )
							{
								DockMode = DockMode.Fill,
							};
							sourceBox.Add(sourceDropper);

							// The list is registered as a drop target and becomes the dropper's
							// target. Changing its selection runs onSourceChanged.
							this.sourceList = new ListBox
								( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") ) 
								{
									AutoSize = true,
								};
								this.AddDropTarget(sourceList);
								this.sourceDropper.Target = sourceList;
								this.sourceList.SelectedChildrenChanged += onSourceChanged;

								this.sourceCommon = new ListButton
									( app.Display, sr.TreeDeserialize<Button.ButtonSettings>(node, "ListButton") )
									{
										Size = new System.Drawing.Size(0, 24),
										Text = "Common",
									};
									sourceList.Add(sourceCommon);

								this.sourceLevel = new ListButton
									( app.Display, sr.TreeDeserialize<Button.ButtonSettings>(node, "ListButton") )
									{
										Size = new System.Drawing.Size(0, 24),
										Text = "Level",
									};
									sourceList.Add(sourceLevel);

					// Starts focused. Every text change rebuilds the texture list through
					// onFilterChanged.
					this.texFilter = new InputButton
						( app.Display, sr.TreeDeserialize<InputButton.InputButtonSettings>(node, "InputButton") )
						{
							DockMode = DockMode.Top,
							Size = new System.Drawing.Size(0, 32),
							AutoFocus = false,
							Focused = true,
							// '/' is the next-texture key, and no texture name holds one.
							CharFilter = CharFilters.Filename,
						};
						this.texFilter.TextChanged += onFilterChanged;
						root.Add(texFilter);

					this.texInfo = new Label
						( app.Display, sr.TreeDeserialize<Label.LabelSettings>(node, "Label") )
						{
							DockMode = DockMode.Bottom,
							Size = new System.Drawing.Size(0, 48),
						};
						root.Add(texInfo);

					this.tolerenceBox = new Box
						( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") )
						{
							DockMode = DockMode.Bottom,
							Size = new System.Drawing.Size(0, 24),
							LayoutMode = LayoutMode.Dock,
							DrawFlags = DrawFlags.None,
						};
						this.root.Add(tolerenceBox);

						this.tolerenceLabel = new Label
							( app.Display, sr.TreeDeserialize<Label.LabelSettings>(node, "Label") )
							{
								DockMode = DockMode.Left,
								Size = new System.Drawing.Size(125, 0),
								Text = "Area Tolerence:",
							};
							this.tolerenceBox.Add(tolerenceLabel);

						this.tolerence = new HorizontalScrollbar
							( app.Display, sr.TreeDeserialize<Scrollbar.ScrollbarSettings>(node, "HorizontalScrollbar") )
							{
								DockMode = DockMode.Fill,
								MinValue = 0,
								MaxValue = 250,
								Value = 25,
								ShowText = true,
							};
							// Every tolerance change retraces the polygon through updateTexture.
							this.tolerence.ValueChanged += onTolerenceChanged;
							this.tolerenceBox.Add(tolerence);

					this.importExportBox = new Box
						(app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box"))
						{
							DockMode = DockMode.Bottom,
							Size = new System.Drawing.Size(0, 24),
							LayoutMode = LayoutMode.Dock,
							DrawFlags = DrawFlags.None,
							Visible = false,
						};
						this.root.Add(importExportBox);

						import = new Button
							(app.Display, sr.TreeDeserialize<Button.ButtonSettings>(node, "Button"))
							{
								DockMode = DockMode.Left,
								Size = new System.Drawing.Size(100, 0),
								Text = "Import",
							};
							importExportBox.Add(import);
							import.Clicked += onImportClicked;

						export = new Button
							(app.Display, sr.TreeDeserialize<Button.ButtonSettings>(node, "Button"))
							{
								DockMode = DockMode.Left,
								Size = new System.Drawing.Size(100, 0),
								Text = "Export",
							};
							importExportBox.Add(export);
							export.Clicked += onExportClicked;





					// The texture list is added to the root last and fills the remaining space.
					// Changing its selection reloads tex through onSelectedChanged.
					this.texList = new ListBox
						( app.Display, sr.TreeDeserialize<Box.BoxSettings>(node, "Box") ) 
						{
							DockMode = DockMode.Fill,
						};
						this.texList.SelectedChildrenChanged += onSelectedChanged;
						this.root.Add(texList);
				}


			// accessors/mutators
				public void SetGame(Caves.Game.Game game)
				{
					this.game = game;
				}

				public EventHandler<EventArgs> OkayClickedCallback { get; set; }

				/// <summary>
				/// Works on the list button text, which updateTextureList sets to the file name
				/// only, without directories.
				/// </summary>
				public string Texture
				{
					get
					{
						// Returns the first selected entry's text, or null when nothing is
						// selected.
						if (texList.SelectedChildren.Count > 0)
						{
							return texList.SelectedChildren[0].Text;
						}
						else
						{
							return null;
						}
					}

					set
					{
						// Selects the first entry whose text matches exactly. If none matches, the
						// current selection stays as it is.
						foreach (SelectableButton sp in this.texList)
						{
							if (sp.Text == value)
							{
								sp.Selected = true;
								break;
							}
						}
					}
				}

				/// <summary>
				/// Reads and writes the tolerance scrollbar's value directly.
				/// </summary>
				public int AreaTolerence
				{
					get
					{
						return this.tolerence.Value;
					}

					set
					{
						this.tolerence.Value = value;
					}
				}


				public bool EnableAreaTolerence
				{
					// default is true
					get
					{
						return this.enableAreaTolerence;
					}

					set
					{
						// The setter also hides or shows the outline checkbox and the tolerance
						// row, then calls updateTexture so the info text and polygon match the new
						// mode.
						this.enableAreaTolerence = value;

						// visibility
						this.showOutline.Visible = value;
						this.tolerenceBox.Visible = value;

						// additional update
						this.updateTexture();
					}
				}


				/// <summary>
				/// Common is checked before Level. The getter throws when neither is selected, and
				/// the setter throws for any other enum value.
				/// </summary>
				public Caves.Game.Textures.TextureSource Source
				{
					get
					{
						if (sourceCommon.Selected)
						{
							return Game.Textures.TextureSource.Common;
						}
						else if (sourceLevel.Selected)
						{
							return Game.Textures.TextureSource.Level;
						}
						else
						{
							throw new Exception("No texture source selected.");
						}
					}

					set
					{
						switch (value)
						{
							case Game.Textures.TextureSource.Common:
								sourceCommon.Selected = true;
								break;

							case Game.Textures.TextureSource.Level:
								sourceLevel.Selected = true;
								break;

							default:
								throw new Exception("Unknown TextureSource '" + value + "'.");
						}
					}
				}


			// methods
				protected override void initialize(Controller con)
				{
					// Puts the dialog back to its defaults each time it runs: an empty list, an
					// empty filter, tolerance 25 and the Common source.
					base.initialize(con);

					texList.Clear();
					// The filter is cleared before updateTextureList, and an empty string's
					// IndexOf is 0 for every name, so the rebuilt list keeps every texture.
					texFilter.Text = "";
					this.tolerence.Value = 25;
					this.Source = Game.Textures.TextureSource.Common;

					updateTextureList();
				}

				protected override void draw(Controller con, StateMethodInvoker drawParent)
				{
					// The parent is drawn first. The scrollbar ranges are then fixed before the
					// base draws the controls, and the texture is drawn last so it sits over the
					// view box.
					drawParent();

					// adjust scrollbar ranges
					this.adjustScrollbars();

					// default
					base.draw(con, drawParent);

					// draw texture while in the view
					this.drawTexture();
				}

				/// <summary>
				/// Each axis scrolls only by how much the texture is larger than the view, split
				/// evenly around 0. A value of 0 centers the texture.
				/// </summary>
				private void adjustScrollbars()
				{
					if (tex == null)
					{
						this.hScrollbar.MinValue = 0;
						this.hScrollbar.MaxValue = 0;
						this.vScrollbar.MinValue = 0;
						this.vScrollbar.MaxValue = 0;
						this.hScrollbar.Visible = false;
						this.vScrollBox.Visible = false;
						return;
					}

					// determine large the scroll ranges ought to be
					int hRange;
					int vRange;


					// horizontal
					hRange =   tex.Size.Width 
							 - this.view.AbsoluteInnerPosition.Width;
					if (hRange > 0)
					{
						hScrollbar.MinValue = 0 - hRange/2;
						hScrollbar.MaxValue = hRange/2;
						hScrollbar.Visible = true;
					}
					else
					{
						hScrollbar.MinValue = 0;
						hScrollbar.MaxValue = 0;
						hScrollbar.Visible = false;
					}


					// vertical
					vRange =   tex.Size.Height
							 - this.view.AbsoluteInnerPosition.Height;
					// Same rule as the horizontal axis, except that vScrollBox is hidden or shown
					// rather than the bar itself.
					if (vRange > 0)
					{
						vScrollbar.MinValue = 0 - vRange/2;
						vScrollbar.MaxValue = vRange/2;
						vScrollBox.Visible = true;
					}
					else
					{
						vScrollbar.MinValue = 0;
						vScrollbar.MaxValue = 0;
						vScrollBox.Visible = false;
					}
				}

				private void drawTexture()
				{
					// Pushes the display state, then sets an orthogonal projection and clips to
					// the view's inner rectangle, so the clear and the quad stay inside the view.
					// PopState restores the previous state.
					IntRect cr = view.AbsoluteInnerPosition;
					app.Display.PushState();
					{
						app.Display.State.ProjectionTransform = app.Display.DefaultOrthogonalProjection;
						app.Display.State.Clipper = cr;

						// background
						app.Display.Clear();

						if (tex != null)
						{
							// texture quad
							Rect texQuad = new Rect();
								texQuad.Size = (Vector)tex.Size;
								// The quad is centered on the view, minus the scroll values. With
								// the 600-in-380 example at value 110, the center moves 110 left,
								// and the right edge lands at center+190, the view's right edge.
								texQuad.Center = new Vector (
													cr.Center.X - hScrollbar.Value,
													cr.Center.Y - vScrollbar.Value
													);

							// draw
							app.Display.State.SetToPicture(tex);
							app.Display.Draw(new Quad(texQuad, System.Drawing.Color.White, tex.SourceRect));

							// texture outline
							if (enableAreaTolerence 
								&& this.showOutline.Selected)
							{
								//outline
								foreach (var seg in this.texPoly.Edges)
								{
									// Polygon points are offset by the quad's Point1 so they land
									// on the drawn texture.
									Vert v1 = new Vert (
										seg.Point1 + texQuad.Point1,
										System.Drawing.Color.Magenta,
										Vector.Empty);
									Vert v2 = new Vert (
										seg.Point2 + texQuad.Point1,
										System.Drawing.Color.Magenta,
										Vector.Empty);

									Seg line = new Seg(v1, v2);
									app.Display.State.SetToPicture(null); // was blocking out the texture
									app.Display.Draw(line);
								}
							}
						} // end if (tex != null)
					}
					app.Display.PopState();
				}


				protected override void input(Controller con, StateMethodInvoker inputParent)
                {
                    // Keyboard shortcuts are handled after the base input pass, and only while
                    // some texture is selected.
                    base.input(con, inputParent);

					// switch texture
					if (texList.SelectedChildren.Count > 0)
					{
						if (app.Keyboard.KeyWasPressed(Key.ForwardSlash))
						{
							// go to next texture
							int index = this.texList.IndexOf(texList.SelectedChildren[0]);
							index++;
							// Wraps to the start. With 5 entries, index 4 becomes 5 % 5 = 0.
							index = index % this.texList.Count;

							this.texList[index].Selected = true;
							this.texList.ScrollTo(this.texList[index]);
						}
						else if (app.Keyboard.KeyWasPressed(Key.PageDown))
						{
							// go to previous texture
							int index = this.texList.IndexOf(this.texList.SelectedChildren[0]);
							index = index - 1;
							// Wraps to the end. With 5 entries, index 0 becomes -1 and is reset to
							// 4.
							if (index < 0)
							{
								index = this.texList.Count - 1;
							}

							texList[index].Selected = true;
							texList.ScrollTo(texList[index]);
						}
					}
					//end if (texList.SelectedChildren.Count > 0)


					// switch area tolerence
					if (app.Keyboard.KeyWasPressed(Key.UpArrow))
					{
						// The Up arrow lowers the tolerance by one and the Down arrow raises it by
						// one.
						this.tolerence.Value--;
					}
					else if (app.Keyboard.KeyWasPressed(Key.DownArrow))
					{
						this.tolerence.Value++;
					}
				}


				private void updateTextureList()
				{
					var sr = app.Serializer;
					// A case-insensitive substring match, so the filter "ROCK" keeps
					// "rock_01.png". The query is lazy and is enumerated only in the foreach,
					// after the list is cleared.
					var names =  game.Textures.GetTextureNames(Source)
								.Where(name => name.IndexOf(texFilter.Text,
															StringComparison.InvariantCultureIgnoreCase) >= 0);

					//first clear previous texture list
					texList.Clear();

					//fill new texture list
					foreach (var name in names)
					{
						ListButton lb = new ListButton
							( app.Display, sr.TreeDeserialize<Button.ButtonSettings>(node, "ListButton") )
							{
								// GetFileName strips directories, so the entries, and the
								// TextureKey later built from them, hold the file name only.
								Size = new System.Drawing.Size(0, 24),
								Text = System.IO.Path.GetFileName(name),
							};
						texList.Add(lb);
					}

					// and select the top
					if (texList.Count > 0)
					{
						// Selects the first entry, if any, so a texture is loaded without the user
						// having to click one.
						texList[0].Selected = true;
						texList.ScrollTo(texList[0]);
					}
				}


				private void updateTexture()
				{
					if (texList.SelectedChildren.Count > 0)
					{
						// The key is made from the selected file name and the currently selected
						// source.
						tex = game.Textures.GetTemporaryTexture(new Caves.Game.Textures.TextureKey(
                                texList.SelectedChildren[0].Text, Source)); // file, source
						if (enableAreaTolerence)
						{
							// Traces the polygon with the current tolerance and a fixed 1d second
							// parameter. Its area and vertex count go into the three-line info
							// text.
							this.texPoly = Game.Textures.TextureManager
										   .MakePolygon(
													tex,
													this.tolerence.Value,
													1d
													);

							this.texInfo.Text = "Size: " + tex.Size.Width + " x " + tex.Size.Height + "\n"
												+ "Area: " + texPoly.Area + "\n"
												+ "Vertices: " + texPoly.Points.Count;
						}
						else
						{
							this.texInfo.Text = "Size: " + tex.Size.Width + " x " + tex.Size.Height + "\n";
						}

						// Enabled only when a texture is loaded, so OKAY and Export are never
						// available without tex.
						okay.Enabled = true;
						export.Enabled = true;

						// reset scrollbars as well
						this.hScrollbar.Value = 0;
						this.vScrollbar.Value = 0;
					}
					else
					{
						tex = null;
						texPoly = null;
						this.texInfo.Text = "no texture selected";

						okay.Enabled = false;
						export.Enabled = false;
					}
				}


				//Event Handlers
				private void onOkayClicked(object sender, EventArgs e)
		        {
		            // Pops the state before raising the callback. The callback can still read
		            // Texture, Source and AreaTolerence, because the controls are untouched.
		            app.Controller.PopState();

					if(OkayClickedCallback != null)
		            {
                        OkayClickedCallback(this, EventArgs.Empty);
		            }
		        }

		        private void onCancelClicked(object sender, EventArgs e)
		        {
		            app.Controller.PopState();
		        }

				private void onSourceChanged(object sender, EventArgs e)
				{
					// set Import/Export visbility
					importExportBox.Visible = (Source == Game.Textures.TextureSource.Level);

					updateTextureList();
				}

                private void onFilterChanged(object sender, EventArgs e)
                {
                    updateTextureList();
                }
                private void onSelectedChanged(object sender, EventArgs e)
				{
					updateTexture();
				}
				private void onTolerenceChanged(object sender, EventArgs e)
				{
					updateTexture();
				}

				private void onImportClicked(object sender, EventArgs e)
				{
					var dr = this.ofd.ShowDialog();
					// Called after the file dialog whatever the user chose.
					app.RestoreWorkingDirectory();
					if (dr == System.Windows.Forms.DialogResult.OK)
					{
						var path = new AbsolutePath(this.ofd.FileName);
						// The import returns the texture's name. The list is rebuilt before
						// Texture selects it, and if the current filter hides that name, the top
						// entry stays selected.
						var name = game.Textures.ImportLevelTexture(path.Filename, path);
						updateTextureList();
						this.Texture = name;
					}
				}

				private void onExportClicked(object sender, EventArgs e)
				{
					// The save dialog suggests the selected texture's name. Export is enabled only
					// while tex is loaded.
					this.sfd.FileName = Texture;
					var dr = this.sfd.ShowDialog();
					app.RestoreWorkingDirectory();

					if (dr == System.Windows.Forms.DialogResult.OK )
					{
						var path = new AbsolutePath(this.sfd.FileName);
						// The bitmap made from tex is saved to the chosen path and disposed by the
						// using block.
						using(var bitmap = tex.ToBitmap())
						{
							bitmap.Save((string)path);
						}
					}
				}
		}
	}
}
