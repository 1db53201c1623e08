/*
 * Edits a Caves level: the class builds a menu bar, two toolbars and a property panel generated by
 * reflection, then on each input tick it refreshes button states, runs its registered refresh
 * handlers, handles hotkeys and mouse drags, and draws the level with selection overlays on top.
 * Selection is shared state: selectedObjects, or selectedGame for level properties, is read and
 * written by the property rows, the mouse tools and the menu commands alike. Edits first call
 * addUndoPoint, which pushes a marker onto game.Vcr and clears the redo Vcr; undo and redo replay
 * actions until they cross such a marker. Levels are saved by the game itself, while object
 * libraries use their own binary header of version, textures and zip flag ahead of a tree-format
 * body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Ixmeno;
using Ixmeno.Application;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Gui;
using Ixmeno.Input;
using Ixmeno.Serialization;
using Ixmeno.TreeData;
using Ixmeno.Vcr;
using Caves.Game;
using Caves.Game.Backgrounds;
using Caves.Game.Characters;
using Caves.Game.Pins;
using Caves.Game.Polyjects;
using Caves.Game.Textures;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using ColorDialog = System.Windows.Forms.ColorDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Size = System.Drawing.Size;
using Color = System.Drawing.Color;

namespace Caves.Editor
{
    /// <summary>
    /// Edits one game at a time; SetGame must run before the first input or draw tick, since both
    /// dereference game and the constructor does not set it.
    /// </summary>
    class Editor : GuiMaster
    {
        /// <summary>
        /// Owning application; supplies display, input devices, settings, dialogs and the
        /// controller used to push states or exit.
        /// </summary>
        App app;
        /// <summary>
        /// Level being edited, assigned only through SetGame.
        /// </summary>
        Game.Game game;

        /// <summary>
        /// Unsaved-changes flag: set by every undo point, undo and redo, cleared by SetGame and
        /// save; drives the asterisk after the file name and the save prompt.
        /// </summary>
        bool changes;
        /// <summary>
        /// Texture for the centroid and rotation-pivot markers, loaded in the constructor.
        /// </summary>
        IPicture dotPic;

        /// <summary>
        /// Non-null only while the level's own properties are shown; onLevelPropsClicked sets it,
        /// and box selection or Select All clear it.
        /// </summary>
        Game.Game selectedGame;
        /// <summary>
        /// Current selection in the order objects were picked; First and Last in the nail, hinge
        /// and property code depend on this order.
        /// </summary>
        List<IGameObject> selectedObjects = new List<IGameObject>();
        /// <summary>
        /// Yields the selected level first, then the selected objects; property rows search this
        /// sequence for the first object whose exact type matches.
        /// </summary>
        IEnumerable<object> selectedObjectsAndGame
        {
            get
            {
                if (selectedGame != null) yield return selectedGame;
                foreach (var obj in selectedObjects) yield return obj;
            }
        }
        /// <summary>
        /// Lazy filter over selectedObjects using is, so subclasses match too; it is re-run on
        /// every enumeration, so Count and First each see the list as it is at that moment.
        /// </summary>
        IEnumerable<Polyject> selectedPolyjects
        {
            get
            {
                foreach (var obj in selectedObjects)
                {
                    if (obj is Polyject)
                        yield return (Polyject)obj;
                }
            }
        }
        IEnumerable<Character> selectedCharacters
        {
            get
            {
                foreach (var obj in selectedObjects)
                {
                    if (obj is Character)
                        yield return (Character)obj;
                }
            }
        }
        IEnumerable<Background> selectedBackgrounds
        {
            get
            {
                foreach (var obj in selectedObjects)
                {
                    if (obj is Background)
                        yield return (Background)obj;
                }
            }
        }
        /// <summary>
        /// Selected pins; drawPinLines uses the same type test to draw their links.
        /// </summary>
        IEnumerable<Pin> selectedPins
        {
            get
            {
                foreach (var obj in selectedObjects)
                {
                    if (obj is Pin)
                        yield return (Pin)obj;
                }
            }
        }
        /// <summary>
        /// Screen-space drag rectangle, kept with its anchor at the press point and a size that may
        /// be negative; null when no box select is active.
        /// </summary>
        Rect? selectRect = null;
        /// <summary>
        /// Pause state saved by whichever drag starts (select, move or rotate) and restored when it
        /// ends, so the game stays paused while dragging.
        /// </summary>
        bool wasPaused = false;
        /// <summary>
        /// Clipboard of detached clones made by Copy; Paste clones them again, so one copy can be
        /// pasted many times.
        /// </summary>
        List<IGameObject> copiedObjects = new List<IGameObject>();
        /// <summary>
        /// Mouse position in screen pixels at the last move tick; non-null marks a move drag in
        /// progress.
        /// </summary>
        Vector? moveLoc = null;
        /// <summary>
        /// Object grabbed by the move drag; whether it is selected decides if the whole selection
        /// moves or just this object.
        /// </summary>
        IGameObject moveObj = null;
        /// <summary>
        /// Mouse position in screen pixels at the last rotate tick; non-null marks a rotate drag in
        /// progress.
        /// </summary>
        Vector? rotLoc = null;
        IGameObject rotObj = null;
        /// <summary>
        /// Pivot in game coordinates, fixed for a whole rotate drag; drawRotPoint maps it to screen
        /// space.
        /// </summary>
        Vector? rotCenter = null;

        /// <summary>
        /// Refresh callbacks run every input tick in the order added: type-visibility and
        /// per-property handlers from createPropertyControls first, then the panel-wide handler
        /// added at the end of createGui.
        /// </summary>
        List<EventHandler> onInputHandlers = new List<EventHandler>();

        /// <summary>
        /// Set by an undo-marker action when a Vcr replays it; the undo and redo loops watch it to
        /// stop at step boundaries.
        /// </summary>
        bool undone;

        /// <summary>
        /// Level file dialogs; their filters and start folders are set in the constructor.
        /// </summary>
        OpenFileDialog ofd = new OpenFileDialog();
        SaveFileDialog sfd = new SaveFileDialog();
        /// <summary>
        /// Object-library dialogs used by Import and Export.
        /// </summary>
        OpenFileDialog pjofd = new OpenFileDialog();
        SaveFileDialog pjsfd = new SaveFileDialog();

        /// <summary>
        /// One color dialog shared by every color property row.
        /// </summary>
        ColorDialog colorDialog = new ColorDialog();

        /// <summary>
        /// True for the current tick while a numeric property field has focus; it blocks the Delete
        /// hotkey and the comma and period frame keys so typing does not trigger them. input resets
        /// it each tick.
        /// </summary>
        bool propInputFocused = false;

        Box root;
        Box menuBar;
        Label filename;
        Box padBox;
        Box rightBox;
        Box topBox;
        Label tooltip;
        DropButton fileMenuDropper;
        Box fileMenuBox;
        Button newLevel;
        Button openLevel;
        Button saveLevel;
        Button saveLevelAs;
        Button options;
        Button exit;
        DropButton editMenuDropper;
        Box editMenuBox;
        Button undo;
        Button redo;
        Button copy;
        Button cut;
        Button paste;
        Button selectAll;
        Button selectNone;
        Button delete;
        DropButton viewMenuDropper;
        Box viewMenuBox;
        CheckButton charactersPOVs;
        DropButton objMenuDropper;
        Box objMenuBox;
        Button newPj;
        Button newChar;
        Button newBg;
        Button newNail;
        Button newHinge;
        Button import;
        Button export;
        DropButton levelMenuDropper;
        Box levelMenuBox;
        Button test;
        Button levelProps;
        DropButton filtersMenuDropper;
        Box filtersMenuBox;
        CheckButton dimFiltered;
        CheckButton pjFilter;
        CheckButton charFilter;
        CheckButton bgFilter;
        CheckButton pinFilter;
        ListBox pauseResumeToolbar;
        SelectableButton resume;
        SelectableButton pause;
        ListBox basicToolBar;
        SelectableButton selectTool;
        SelectableButton moveTool;
        SelectableButton rotateTool;
        Box properties;
        ListDropper propType;
        ListBox propTypeList;
        DropButton propBasic;
        Box propBasicBox;
        DropButton propResources;
        Box propResourcesBox;
        DropButton propFlags;
        Box propFlagsBox;
        DropButton propPhysics;
        Box propPhysicsBox;
        DropButton propLight;
        Box propLightBox;
        DropButton propInfo;
        Box propInfoBox;
        Box propPjTexBox;
        Label propPjTexLabel;
        Button propPjTexButton;
        Box propBgTexBox;
        Label propBgTexLabel;
        Button propBgTexButton;

        /// <summary>
        /// Builds the whole GUI from the settings node and prepares the file dialogs; game stays
        /// unset until SetGame.
        /// </summary>
        public Editor(App app, INode node)
            : base(app.Display, app.Mouse, app.Keyboard, app.Clock, app.CursorManager, app.Squawker, app)
        {
            this.app = app;
            createGui(node);

            // The dot texture is looked up in the same folder as the file behind node.
            string dotFilePath = Path.Combine(node.FileRoot.FilePath.Directory, "dot.png");
            dotPic = app.TextureFactory.Create(dotFilePath);

            // Level dialogs start in the levels folder and object dialogs in the objects folder.
            ofd.InitialDirectory = (string)new AbsolutePath(Constants.LevelsPath);
            ofd.Filter = "Caves Level File (*.lvl)|*.lvl";
            sfd.InitialDirectory = (string)new AbsolutePath(Constants.LevelsPath);
            sfd.Filter = "Caves Level File (*.lvl)|*.lvl";
            pjofd.InitialDirectory = (string)new AbsolutePath(Constants.ObjectsPath);
            pjofd.Filter = "Caves Objects File (*.objs)|*.objs";
            pjsfd.InitialDirectory = (string)new AbsolutePath(Constants.ObjectsPath);
            pjsfd.Filter = "Caves Objects File (*.objs)|*.objs";
        }

        /// <summary>
        /// Every widget takes its look from a named entry of node (Box, Label, ListButton,
        /// MenuDropButton and others) and then overrides layout fields in its initializer. Each
        /// menu is a DropButton whose Target box is registered with AddDropTarget. Menu buttons are
        /// wired to the on*Clicked handlers, which handleHotkeys also calls directly.
        /// </summary>
        void createGui(INode node)
        {
            Serializer s = app.Serializer;

            // The root and padBox are input-transparent and not drawn, so clicks outside real
            // controls are not taken by the GUI and handleMouseInput can act on the level.
            Root = root = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                PositionMode = PositionMode.Arranged,
                LayoutMode = LayoutMode.Linear,
                InputTransparent = true,
                DrawFlags = DrawFlags.None
            };

            // Menu bar, 25 pixels high, docked along the top.
            root.Add(menuBar = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                DockMode = DockMode.Top,
                Size = new Size(0, 25),
                LayoutMode = LayoutMode.Linear,
                DrawFlags = DrawFlags.Border | DrawFlags.Texture
            });
            // File name label at the right of the menu bar; input rewrites its text every tick.
            menuBar.Add(filename = new Label(app.Display, s.TreeDeserialize<Label.LabelSettings>(node, "Label"))
            {
                DockMode = DockMode.Right,
                Size = new Size(150, 0),
                DrawFlags = DrawFlags.All
            });

            root.Add(padBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                DockMode = DockMode.Fill,
                LayoutMode = LayoutMode.Linear,
                InputTransparent = true,
                DrawFlags = DrawFlags.None,
                BorderPadding = new BorderPadding(4),
                ControlPadding = new ControlPadding(4, 4)
            });
            // Right column, 252 pixels wide, that holds the type dropdown and the property panel.
            padBox.Add(rightBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                DockMode = DockMode.Right,
                Size = new Size(252, 0),
                InputTransparent = true,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Linear,
                ControlPadding = new ControlPadding(0, 4)
            });
            // Top strip, 34 pixels high, for the pause/resume and tool toolbars.
            padBox.Add(topBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                DockMode = DockMode.Top,
                Size = new Size(0, 34),
                InputTransparent = true,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Linear,
                ControlPadding = new ControlPadding(4, 0)
            });
            // Shared tooltip label docked at the bottom; controls point their ToolTip at it, and
            // it is input-transparent so it never blocks clicks.
            padBox.Add(tooltip = new Label(app.Display, s.TreeDeserialize<Label.LabelSettings>(node, "Label"))
            {
                DockMode = DockMode.Bottom,
                Size = new Size(500, 500),
                InputTransparent = true
            });
            // Tooltip text is anchored bottom-left and wraps, so long tips grow upward from the
            // bottom edge.
            tooltip.TextRenderer.HAlignment = HAlignment.Left;
            tooltip.TextRenderer.VAlignment = VAlignment.Bottom;
            tooltip.TextRenderer.Wrap = true;

            // Menus pop their box at the click position and hide it when an item is clicked;
            // Filters and View set TargetClickedHide false so several checkboxes can be toggled in
            // one visit.
            menuBar.Add(fileMenuDropper = new DropButton(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "MenuDropButton"))
            {
                DockMode = DockMode.Left,
                Size = new Size(64, 0),
                DrawFlags = DrawFlags.Texture,
                Text = "File",
                TargetPositionMode = DropTargetPositionMode.ClickedPositionOnceVisible,
                TargetClickedHide = true
            });
            fileMenuDropper.Target = fileMenuBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(100, 0),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge
            };
            AddDropTarget(fileMenuBox);
            fileMenuBox.Add(newLevel = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " New... ",
                ToolTip = tooltip,
                ToolTipText = "Creates a new, empty level. (Ctrl-N)",
                DrawFlags = DrawFlags.Texture
            });
            // Menu click handlers are also called from handleHotkeys, with the matching button as
            // sender.
            newLevel.Clicked += onNewClicked;
            fileMenuBox.Add(openLevel = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Open...",
                ToolTip = tooltip,
                ToolTipText = "Opens an existing level. (Ctrl-O)",
                DrawFlags = DrawFlags.Texture
            });
            openLevel.Clicked += onOpenClicked;
            fileMenuBox.Add(saveLevel = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Save",
                ToolTip = tooltip,
                ToolTipText = "Saves the level, overwriting the current file. (Ctrl-S)",
                DrawFlags = DrawFlags.Texture
            });
            saveLevel.Clicked += onSaveClicked;
            fileMenuBox.Add(saveLevelAs = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Save As...",
                ToolTip = tooltip,
                ToolTipText = "Saves the level using a new level name.",
                DrawFlags = DrawFlags.Texture
            });
            saveLevelAs.Clicked += onSaveAsClicked;
            // A one-pixel static Control serves as a separator between item groups.
            fileMenuBox.Add(new Control(s.TreeDeserialize<Control.ControlSettings>(node, "Control"))
            {
                Size = new Size(0, 1),
                Static = true
            });
            fileMenuBox.Add(options = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Options",
                ToolTip = tooltip,
                ToolTipText = "Opens the game options dialog.",
                DrawFlags = DrawFlags.Texture
            });
            options.Clicked += onOptionsClicked;
            fileMenuBox.Add(new Control(s.TreeDeserialize<Control.ControlSettings>(node, "Control"))
            {
                Size = new Size(0, 1),
                Static = true
            });
            fileMenuBox.Add(exit = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Exit",
                ToolTip = tooltip,
                ToolTipText = "Exits the map editor and returns to the main menu. (Ctrl-Shift-X)",
                DrawFlags = DrawFlags.Texture
            });
            exit.Clicked += onExitClicked;

            // edit drop down
            menuBar.Add(editMenuDropper = new DropButton(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "MenuDropButton"))
            {
                DockMode = DockMode.Left,
                Size = new Size(64, 0),
                DrawFlags = DrawFlags.Texture,
                Text = "Edit",
                TargetPositionMode = DropTargetPositionMode.ClickedPositionOnceVisible,
                TargetClickedHide = true
            });
            editMenuDropper.Target = editMenuBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(100, 0),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge
            };
            AddDropTarget(editMenuBox);
            editMenuBox.Add(undo = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Undo",
                ToolTip = tooltip,
                ToolTipText = "Undoes the latest action. (Ctrl-Z)",
                DrawFlags = DrawFlags.Texture
            });
            undo.Clicked += onUndoClicked;
            editMenuBox.Add(redo = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Redo",
                ToolTip = tooltip,
                ToolTipText = "Redoes the latest undone action. (Ctrl-Y or Ctrl-Shift-Z)",
                DrawFlags = DrawFlags.Texture
            });
            redo.Clicked += onRedoClicked;
            editMenuBox.Add(new Control(s.TreeDeserialize<Control.ControlSettings>(node, "Control"))
            {
                Size = new Size(0, 1),
                Static = true
            });
            editMenuBox.Add(copy = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Copy",
                ToolTip = tooltip,
                ToolTipText = "Copies the selected object(s) for pasting. (Ctrl-C)",
                DrawFlags = DrawFlags.Texture
            });
            copy.Clicked += onCopyClicked;
            editMenuBox.Add(cut = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Cut",
                ToolTip = tooltip,
                ToolTipText = "Copies the selected object(s) for pasting and removes them. (Ctrl-X)",
                DrawFlags = DrawFlags.Texture
            });
            cut.Clicked += onCutClicked;
            editMenuBox.Add(paste = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Paste",
                ToolTip = tooltip,
                ToolTipText = "Pastes the copied object(s) onto the level. (Ctrl-V)",
                DrawFlags = DrawFlags.Texture
            });
            paste.Clicked += onPasteClicked;
            editMenuBox.Add(new Control(s.TreeDeserialize<Control.ControlSettings>(node, "Control"))
            {
                Size = new Size(0, 1),
                Static = true
            });
            editMenuBox.Add(selectAll = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Select All",
                ToolTip = tooltip,
                ToolTipText = "Selects all objects in the level. (Ctrl-A)",
                DrawFlags = DrawFlags.Texture
            });
            selectAll.Clicked += onSelectAllClicked;
            editMenuBox.Add(selectNone = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Select None",
                ToolTip = tooltip,
                ToolTipText = "Deselects any selected objects. (Ctrl-D)",
                DrawFlags = DrawFlags.Texture
            });
            selectNone.Clicked += onSelectNoneClicked;
            editMenuBox.Add(new Control(s.TreeDeserialize<Control.ControlSettings>(node, "Control"))
            {
                Size = new Size(0, 1),
                Static = true
            });
            editMenuBox.Add(delete = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Delete",
                ToolTip = tooltip,
                ToolTipText = "Deletes the selected objects. (DELETE)",
                DrawFlags = DrawFlags.Texture
            });
            delete.Clicked += onDeleteClicked;

            // objects drop down
            menuBar.Add(objMenuDropper = new DropButton(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "MenuDropButton"))
            {
                DockMode = DockMode.Left,
                Size = new Size(74, 0),
                DrawFlags = DrawFlags.Texture,
                Text = "Objects",
                TargetPositionMode = DropTargetPositionMode.ClickedPositionOnceVisible,
                TargetClickedHide = true
            });
            objMenuDropper.Target = objMenuBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(120, 0),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge
            };
            AddDropTarget(objMenuBox);
            objMenuBox.Add(newPj = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " New Polyject...",
                ToolTip = tooltip,
                ToolTipText = "Creates a new polyject. (Ctrl-Shift-P)",
                DrawFlags = DrawFlags.Texture
            });
            newPj.Clicked += onNewPjClicked;
            objMenuBox.Add(newChar = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " New Character...",
                ToolTip = tooltip,
                ToolTipText = "Creates a new playable character. (Ctrl-Shift-C)",
                DrawFlags = DrawFlags.Texture
            });
            newChar.Clicked += onNewCharClicked;
            objMenuBox.Add(newBg = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " New Background...",
                ToolTip = tooltip,
                ToolTipText = "Creates a new background image. (Ctrl-Shift-B)",
                DrawFlags = DrawFlags.Texture
            });
            newBg.Clicked += onNewBgClicked;
            objMenuBox.Add(new Control(s.TreeDeserialize<Control.ControlSettings>(node, "Control"))
            {
                Size = new Size(0, 1),
                Static = true
            });
            objMenuBox.Add(newNail = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " New Nail",
                ToolTip = tooltip,
                ToolTipText = "Nails the selected polyjects to the background such that they can rotate around the nail but cannot move. (Ctrl-Shift-N)",
                DrawFlags = DrawFlags.Texture
            });
            newNail.Clicked += onNewNailClicked;
            objMenuBox.Add(newHinge = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " New Hinge",
                ToolTip = tooltip,
                ToolTipText = "Hinges the selected polyjects together such that they move as a single unit but can rotate independantly around the hinge. (Ctrl-Shift-H)",
                DrawFlags = DrawFlags.Texture
            });
            newHinge.Clicked += onNewHingeClicked;
            objMenuBox.Add(new Control(s.TreeDeserialize<Control.ControlSettings>(node, "Control"))
            {
                Size = new Size(0, 1),
                Static = true
            });
            objMenuBox.Add(import = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Import...",
                ToolTip = tooltip,
                ToolTipText = "Imports an object from the object library. (Ctrl-I)",
                DrawFlags = DrawFlags.Texture
            });
            import.Clicked += onImportClicked;
            objMenuBox.Add(export = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Export...",
                ToolTip = tooltip,
                ToolTipText = "Exports the selected objects to the object library. (Ctrl-E)",
                DrawFlags = DrawFlags.Texture
            });
            export.Clicked += onExportClicked;

            // level drop down
            menuBar.Add(levelMenuDropper = new DropButton(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "MenuDropButton"))
            {
                DockMode = DockMode.Left,
                Size = new Size(64, 0),
                DrawFlags = DrawFlags.Texture,
                Text = "Level",
                TargetPositionMode = DropTargetPositionMode.ClickedPositionOnceVisible,
                TargetClickedHide = true
            });
            levelMenuDropper.Target = levelMenuBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(100, 0),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge
            };
            AddDropTarget(levelMenuBox);
            levelMenuBox.Add(test = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Test",
                ToolTip = tooltip,
                ToolTipText = "Closes the map editor and starts the level. (F5)",
                DrawFlags = DrawFlags.Texture
            });
            test.Clicked += onTestClicked;
            levelMenuBox.Add(new Control(s.TreeDeserialize<Control.ControlSettings>(node, "Control"))
            {
                Size = new Size(0, 1),
                Static = true
            });
            levelMenuBox.Add(levelProps = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = " Properties",
                ToolTip = tooltip,
                ToolTipText = "Opens the level properties box. (Ctrl-P)",
                DrawFlags = DrawFlags.Texture
            });
            levelProps.Clicked += onLevelPropsClicked;

            // filters drop down
            menuBar.Add(filtersMenuDropper = new DropButton(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "MenuDropButton"))
            {
                DockMode = DockMode.Left,
                Size = new Size(64, 0),
                DrawFlags = DrawFlags.Texture,
                Text = "Filters",
                TargetPositionMode = DropTargetPositionMode.ClickedPositionOnceVisible,
                TargetClickedHide = false
            });
            filtersMenuDropper.Target = filtersMenuBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(160, 0),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge
            };
            AddDropTarget(filtersMenuBox);
            filtersMenuBox.Add(dimFiltered = new CheckButton(app.Display, s.TreeDeserialize<CheckButton.CheckButtonSettings>(node, "CheckButton"))
            {
                Size = new Size(0, 24),
                Text = " Dim Filtered",
                ToolTip = tooltip,
                ToolTipText = "Visually dims any filtered out objects. (Ctrl-Shift-F)",
                DrawFlags = DrawFlags.Texture,
                Selected = app.Settings.Editor.DimFiltered
            });
            // Filter and view checkboxes start from app.Settings.Editor and write back on every
            // change, so the stored setting always matches the checkbox.
            dimFiltered.SelectedChanged += (c, e) => app.Settings.Editor.DimFiltered = dimFiltered.Selected;
            filtersMenuBox.Add(new Control(s.TreeDeserialize<Control.ControlSettings>(node, "Control"))
            {
                Size = new Size(0, 1),
                Static = true
            });
            filtersMenuBox.Add(pjFilter = new CheckButton(app.Display, s.TreeDeserialize<CheckButton.CheckButtonSettings>(node, "CheckButton"))
            {
                Size = new Size(0, 24),
                Text = " Polyjects",
                ToolTip = tooltip,
                ToolTipText = "Allows selection and editing of polyjects. (Ctrl-Shift-Alt-P)",
                DrawFlags = DrawFlags.Texture,
                Selected = app.Settings.Editor.PjFilter
            });
            // Filter flags decide which object types checkNotFiltered lets the user select and
            // edit.
            pjFilter.SelectedChanged += (c, e) => app.Settings.Editor.PjFilter = pjFilter.Selected;
            filtersMenuBox.Add(charFilter = new CheckButton(app.Display, s.TreeDeserialize<CheckButton.CheckButtonSettings>(node, "CheckButton"))
            {
                Size = new Size(0, 24),
                Text = " Characters",
                ToolTip = tooltip,
                ToolTipText = "Allows selection and editing of characters. (Ctrl-Shift-Alt-C)",
                DrawFlags = DrawFlags.Texture,
                Selected = app.Settings.Editor.CharFilter
            });
            charFilter.SelectedChanged += (c, e) => app.Settings.Editor.CharFilter = charFilter.Selected;
            filtersMenuBox.Add(pinFilter = new CheckButton(app.Display, s.TreeDeserialize<CheckButton.CheckButtonSettings>(node, "CheckButton"))
            {
                Size = new Size(0, 24),
                Text = " Nails & Hinges",
                ToolTip = tooltip,
                ToolTipText = "Allows selection and editing of nails, joints, and hinges. (Ctrl-Shift-Alt-B)",
                DrawFlags = DrawFlags.Texture,
                Selected = app.Settings.Editor.PinFilter
            });
            pinFilter.SelectedChanged += (c, e) => app.Settings.Editor.PinFilter = pinFilter.Selected;
            filtersMenuBox.Add(bgFilter = new CheckButton(app.Display, s.TreeDeserialize<CheckButton.CheckButtonSettings>(node, "CheckButton"))
            {
                Size = new Size(0, 24),
                Text = " Backgrounds",
                ToolTip = tooltip,
                ToolTipText = "Allows selection and editing of backgrounds. (Ctrl-Shift-Alt-B)",
                DrawFlags = DrawFlags.Texture,
                Selected = app.Settings.Editor.BgFilter
            });
            bgFilter.SelectedChanged += (c, e) => app.Settings.Editor.BgFilter = bgFilter.Selected;

            // view drop down
            menuBar.Add(viewMenuDropper = new DropButton(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "MenuDropButton"))
            {
                DockMode = DockMode.Left,
                Size = new Size(64, 0),
                DrawFlags = DrawFlags.Texture,
                Text = "View",
                TargetPositionMode = DropTargetPositionMode.ClickedPositionOnceVisible,
                TargetClickedHide = false
            });
            viewMenuDropper.Target = viewMenuBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(130, 0),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge
            };
            AddDropTarget(viewMenuBox);
            viewMenuBox.Add(charactersPOVs = new CheckButton(app.Display, s.TreeDeserialize<CheckButton.CheckButtonSettings>(node, "CheckButton"))
            {
                Size = new Size(0, 24),
                Text = " Character P.O.V.",
                ToolTip = tooltip,
                ToolTipText = "When selected, shadows and lighting will be drawn from the selected character's point of view. (Ctrl-Shift-V)",
                DrawFlags = DrawFlags.Texture,
                Selected = app.Settings.Editor.CharactersPOVs
            });
            charactersPOVs.SelectedChanged += (c, e) => app.Settings.Editor.CharactersPOVs = charactersPOVs.Selected;

            // MinSelected and MaxSelected of 1 keep exactly one of pause or resume selected; input
            // also overwrites both from game.Paused every tick.
            topBox.Add(pauseResumeToolbar = new ListBox(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                DockMode = DockMode.Left,
                PositionMode = PositionMode.Absolute,
                Size = new Size(34, 34),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Fill,
                MinSelected = 1,
                MaxSelected = 1,
            });
            // Resume starts out selected.
            pauseResumeToolbar.Add(resume = new ListButton(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "Button"))
            {
                Size = new Size(32, 32),
                Selected = true,
                ToolTip = tooltip,
                ToolTipText = "Resumes the level simulation. (PAUSE)",
            });
            resume.SetAllPictures(app.Display.CreateTexture(@"Data\Gui\resume.png"));
            resume.Clicked += onResumeClicked;
            pauseResumeToolbar.Add(pause = new ListButton(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "Button"))
            {
                Size = new Size(32, 32),
                ToolTip = tooltip,
                ToolTipText = "Pauses the level simulation. (PAUSE)",
            });
            pause.SetAllPictures(app.Display.CreateTexture(@"Data\Gui\pause.png"));
            pause.Clicked += onPauseClicked;
            
            // Tool bar with exactly one tool selected at a time; handleMouseInput reads which one
            // to map the mouse buttons.
            topBox.Add(basicToolBar = new ListBox(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                DockMode = DockMode.Left,
                PositionMode = PositionMode.Absolute,
                Size = new Size(34, 34),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Fill,
                MinSelected = 1,
                MaxSelected = 1,
            });
            // Select tool is the default tool.
            basicToolBar.Add(selectTool = new ListButton(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "Button"))
            {
                Size = new Size(32, 32),
                Selected = true,
                ToolTip = tooltip,
                ToolTipText = "SELECT TOOL - Allows you to select objects by clicking on them or dragging a box around them. (Ctrl-Alt-S) Hold down Ctrl to select background objects.",
            });
            selectTool.SetAllPictures(app.Display.CreateTexture(@"Data\Gui\select.png"));
            basicToolBar.Add(moveTool = new ListButton(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "Button"))
            {
                Size = new Size(32, 32),
                ToolTip = tooltip,
                ToolTipText = "MOVE TOOL - Allows you to move objects by clicking and dragging them. (Ctrl-Alt-M)",
            });
            moveTool.SetAllPictures(app.Display.CreateTexture(@"Data\Gui\move.png"));
            basicToolBar.Add(rotateTool = new ListButton(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "Button"))
            {
                Size = new Size(32, 32),
                ToolTip = tooltip,
                ToolTipText = "ROTATE TOOL - Allows you to rotate objects by clicking and dragging them. (Ctrl-Alt-R)",
            });
            rotateTool.SetAllPictures(app.Display.CreateTexture(@"Data\Gui\rotate.png"));

            // property controls
            rightBox.Add(propType = new ListDropper(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "DropButton"))
            {
                DockMode = DockMode.Top,
                Size = new Size(0, 24)
            });
            // Scrollable, auto-sized column holding six collapsible sections, each a DropButton
            // header followed by its Box target.
            rightBox.Add(properties = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                DockMode = DockMode.Left,
                PositionMode = PositionMode.Arranged,
                Size = new Size(252, 2),
                MinSize = new Size(252, 2),
                AutoSize = true,
                AutoScrollbars = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge
            });
            // The type list is registered as a drop target like the menu boxes.
            AddDropTarget(propTypeList = new ListBox(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                AutoSize = true
            });
            propType.Target = propTypeList;
            // Section headers keep their boxes inline in the column; a box's Visible state is the
            // section's open or closed state.
            properties.Add(propBasic = new DropButton(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "MenuDropButton"))
            {
                Size = new Size(0, 18),
                DrawFlags = DrawFlags.Texture,
                Text = "Basic",
                TargetPositionMode = DropTargetPositionMode.ClickedPositionAlways,
                AutoHide = false,
                HideTargetWhenDisabled = false
            });
            properties.Add(propBasicBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(250, 1000),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge,
                DrawFlags = DrawFlags.None
            });
            propBasic.Target = propBasicBox;
            // Open state comes from settings and is written back whenever the box is shown or
            // hidden.
            propBasicBox.Visible = app.Settings.Editor.PropBasicOpen;
            propBasicBox.VisibleChanged += (c, e) => app.Settings.Editor.PropBasicOpen = propBasicBox.Visible;

            properties.Add(propResources = new DropButton(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "MenuDropButton"))
            {
                Size = new Size(0, 18),
                DrawFlags = DrawFlags.Texture,
                Text = "Resources",
                TargetPositionMode = DropTargetPositionMode.ClickedPositionAlways,
                AutoHide = false,
                HideTargetWhenDisabled = false
            });
            properties.Add(propResourcesBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(250, 1000),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge,
                DrawFlags = DrawFlags.None
            });
            propResources.Target = propResourcesBox;
            propResourcesBox.Visible = app.Settings.Editor.PropResourcesOpen;
            propResourcesBox.VisibleChanged += (c, e) => app.Settings.Editor.PropResourcesOpen = propResourcesBox.Visible;

            properties.Add(propFlags = new DropButton(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "MenuDropButton"))
            {
                Size = new Size(0, 18),
                DrawFlags = DrawFlags.Texture,
                Text = "Flags",
                TargetPositionMode = DropTargetPositionMode.ClickedPositionAlways,
                AutoHide = false,
                HideTargetWhenDisabled = false
            });
            properties.Add(propFlagsBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(250, 1000),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge,
                DrawFlags = DrawFlags.None
            });
            propFlags.Target = propFlagsBox;
            propFlagsBox.Visible = app.Settings.Editor.PropFlagsOpen;
            propFlagsBox.VisibleChanged += (c, e) => app.Settings.Editor.PropFlagsOpen = propFlagsBox.Visible;

            properties.Add(propPhysics = new DropButton(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "MenuDropButton"))
            {
                Size = new Size(0, 18),
                DrawFlags = DrawFlags.Texture,
                Text = "Physics",
                TargetPositionMode = DropTargetPositionMode.ClickedPositionAlways,
                AutoHide = false,
                HideTargetWhenDisabled = false
            });
            properties.Add(propPhysicsBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(250, 1000),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge,
                DrawFlags = DrawFlags.None
            });
            propPhysics.Target = propPhysicsBox;
            propPhysicsBox.Visible = app.Settings.Editor.PropPhysicsOpen;
            propPhysicsBox.VisibleChanged += (c, e) => app.Settings.Editor.PropPhysicsOpen = propPhysicsBox.Visible;

            properties.Add(propLight = new DropButton(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "MenuDropButton"))
            {
                Size = new Size(0, 18),
                DrawFlags = DrawFlags.Texture,
                Text = "Light",
                TargetPositionMode = DropTargetPositionMode.ClickedPositionAlways,
                AutoHide = false,
                HideTargetWhenDisabled = false
            });
            properties.Add(propLightBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(250, 1000),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge,
                DrawFlags = DrawFlags.None
            });
            propLight.Target = propLightBox;
            propLightBox.Visible = app.Settings.Editor.PropLightOpen;
            propLightBox.VisibleChanged += (c, e) => app.Settings.Editor.PropLightOpen = propLightBox.Visible;

            properties.Add(propInfo = new DropButton(app.Display, s.TreeDeserialize<DropButton.DropButtonSettings>(node, "MenuDropButton"))
            {
                Size = new Size(0, 18),
                DrawFlags = DrawFlags.Texture,
                Text = "Info",
                TargetPositionMode = DropTargetPositionMode.ClickedPositionAlways,
                AutoHide = false,
                HideTargetWhenDisabled = false
            });
            properties.Add(propInfoBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(250, 1000),
                AutoSize = true,
                LayoutMode = LayoutMode.Linear,
                LayoutStretchedMode = LayoutStretchedMode.Edge,
                DrawFlags = DrawFlags.None
            });
            propInfo.Target = propInfoBox;
            propInfoBox.Visible = app.Settings.Editor.PropInfoOpen;
            propInfoBox.VisibleChanged += (c, e) => app.Settings.Editor.PropInfoOpen = propInfoBox.Visible;

            // texture controls
            propResourcesBox.Add(propPjTexBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(0, 24),
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Linear,
                ToolTip = tooltip,
                ToolTipText = "Click on this button to change the polyject's texture and/or area tolerence."
            });
            propPjTexBox.Add(propPjTexLabel = new Label(app.Display, s.TreeDeserialize<Label.LabelSettings>(node, "Label"))
            {
                DockMode = DockMode.Left,
                Size = new Size(100, 0),
                Text = "Texture:"
            });
            propPjTexBox.Add(propPjTexButton = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "Button"))
            {
                DockMode = DockMode.Fill,
                Size = new Size(100, 0)
            });
            // Opens the shared texture dialog as a pushed state, preloaded with the first selected
            // polyject's texture and area tolerence. The callback runs later, when OK is clicked,
            // and applies the chosen key to every polyject selected at that moment under a single
            // undo point.
            propPjTexButton.Clicked += (c,e) =>
            {
                app.Assets.PjDialog.SetGame(game);
                app.Controller.PushState(app.Assets.PjDialog);
                var pj = selectedPolyjects.First();
                app.Assets.PjDialog.Source = pj.TextureInfoKey.Texture.Source;
                app.Assets.PjDialog.Texture = pj.TextureInfoKey.Texture.Name;
                app.Assets.PjDialog.AreaTolerence = pj.TextureInfoKey.AreaTolerence;
                app.Assets.PjDialog.EnableAreaTolerence = true;
                app.Assets.PjDialog.OkayClickedCallback = (p,r) =>
                {
                    addUndoPoint();
                    foreach (var sObj in selectedPolyjects)
                    {
                        // A fresh key is built for each polyject from the dialog's current
                        // texture, source and tolerence.
                        var tik = new TextureInfoKey(app.Assets.PjDialog.Texture, 
                            app.Assets.PjDialog.Source, app.Assets.PjDialog.AreaTolerence);
                        sObj.SetTexture(tik);
                    }
                };
            };

            // Background texture row; shown only while the Background type is chosen and a
            // background is selected.
            propResourcesBox.Add(propBgTexBox = new Box(app.Display, s.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(0, 24),
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Linear,
                ToolTip = tooltip,
                ToolTipText = "Click on this button to change the background's texture."
            });
            propBgTexBox.Add(propBgTexLabel = new Label(app.Display, s.TreeDeserialize<Label.LabelSettings>(node, "Label"))
            {
                DockMode = DockMode.Left,
                Size = new Size(100, 0),
                Text = "Texture:"
            });
            propBgTexBox.Add(propBgTexButton = new Button(app.Display, s.TreeDeserialize<Button.ButtonSettings>(node, "Button"))
            {
                DockMode = DockMode.Fill,
                Size = new Size(100, 0)
            });
            // Same flow as the polyject texture button, but with area tolerence turned off and a
            // plain TextureKey applied to each selected background.
            propBgTexButton.Clicked += (c, e) =>
            {
                app.Assets.PjDialog.SetGame(game);
                app.Controller.PushState(app.Assets.PjDialog);
                var bg = selectedBackgrounds.First();
                app.Assets.PjDialog.Source = bg.TextureKey.Source;
                app.Assets.PjDialog.Texture = bg.TextureKey.Name;
                app.Assets.PjDialog.EnableAreaTolerence = false;
                app.Assets.PjDialog.OkayClickedCallback = (p, r) =>
                {
                    addUndoPoint();
                    foreach (var sObj in selectedBackgrounds)
                    {
                        var tik = new TextureKey(app.Assets.PjDialog.Texture,
                            app.Assets.PjDialog.Source);
                        sObj.SetTexture(tik);
                    }
                };
            };

            // Property sets are built for the level itself and five object types; the Polyject and
            // Background type buttons are kept so the texture rows can check which type is shown.
            createPropertyControls(s, node, typeof(Game.Game), "Level");
            var pjTypeItem = createPropertyControls(s, node, typeof(Polyject), "Polyject");
            createPropertyControls(s, node, typeof(Character), "Character");
            var bgTypeItem = createPropertyControls(s, node, typeof(Background), "Background");
            createPropertyControls(s, node, typeof(Nail), "Nail");
            createPropertyControls(s, node, typeof(Hinge), "Hinge");

            // Added last, so it runs after every type and property handler and sees this tick's
            // row visibility: a section header shows only if its box has a visible row, and the
            // type dropdown only if some type is present.
            onInputHandlers.Add((c, e) =>
                {
                    propType.Visible = hasVisibleControls(propTypeList);
                    propBasic.Visible = hasVisibleControls(propBasicBox);
                    propResources.Visible = hasVisibleControls(propResourcesBox);
                    propFlags.Visible = hasVisibleControls(propFlagsBox);
                    propPhysics.Visible = hasVisibleControls(propPhysicsBox);
                    propLight.Visible = hasVisibleControls(propLightBox);
                    propInfo.Visible = hasVisibleControls(propInfoBox);
                    properties.Visible = hasVisibleControlsRecursive(properties);
                    if (propType.Visible)
                    {
                        // When no type is chosen, or the chosen type has left the selection, the
                        // first visible type is picked; property rows read typeItem.Selected
                        // earlier in the same tick, so they follow the new choice on the next
                        // tick.
                        if (propTypeList.SelectedChildren.Count == 0)
                            (propTypeList.First(
                                (SelectableButton btn) => { return btn.Visible; })).Selected = true;
                        else if (!propTypeList.SelectedChildren[0].Visible)
                            (propTypeList.First(
                                (SelectableButton btn) => { return btn.Visible; })).Selected = true;
                    }
                    // The button shows the texture name and tolerence, e.g. a texture named rock
                    // with tolerence 0.5 reads "rock (0.5)".
                    if (pjTypeItem.Selected && !selectedPolyjects.IsEmpty())
                    {
                        propPjTexBox.Visible = true;
                        var pj = selectedPolyjects.First();
                        propPjTexButton.Text = pj.TextureInfoKey.Texture.Name + " (" +
                                               pj.TextureInfoKey.AreaTolerence + ")";
                    }
                    else
                        propPjTexBox.Visible = false;
                    if (bgTypeItem.Selected && !selectedBackgrounds.IsEmpty())
                    {
                        propBgTexBox.Visible = true;
                        var bg = selectedBackgrounds.First();
                        propBgTexButton.Text = bg.TextureKey.Name;
                    }
                    else
                        propBgTexBox.Visible = false;
                });
        }

        /// <summary>
        /// True if any direct child Control is visible; nested boxes are not looked into.
        /// </summary>
        bool hasVisibleControls(Box box)
        {
            foreach (var child in box)
            {
                if (child is Control && ((Control)child).Visible)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Looks into nested boxes: a box counts only if it is visible and holds a visible control
        /// somewhere inside, while other controls count when visible. Used to hide the whole panel
        /// when every section is empty.
        /// </summary>
        bool hasVisibleControlsRecursive(Box box)
        {
            foreach (var child in box)
            {
                if (child is Box)
                {
                    if (((Box)child).Visible && hasVisibleControlsRecursive((Box)child))
                        return true;
                }
                else if (child is Control && ((Control)child).Visible)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Same direct-child test for a ListBox, used on the type list.
        /// </summary>
        bool hasVisibleControls(ListBox box)
        {
            foreach (var child in box)
            {
                if (child is Control && ((Control)child).Visible)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Adds a type button to propTypeList and one row per public instance property marked with
        /// EditableAttribute, choosing the row kind by the declared property type: double, Angle
        /// and int share the numeric row, bool gets a checkbox and IntColor a color button. An
        /// attributed property of any other type throws while the GUI is built. Returns the type
        /// button.
        /// </summary>
        ListButton createPropertyControls(Serializer ser, INode node, Type objType, string name)
        {
            var typeItem = new ListButton(app.Display, ser.TreeDeserialize<Button.ButtonSettings>(node, "ListButton"))
            {
                Size = new Size(0, 24),
                Text = name
            };
            propTypeList.Add(typeItem);
            // The type button is visible only while the selection or selected level holds an
            // object of exactly objType; subclasses do not count, unlike in the
            // selectedPolyjects-style filters.
            onInputHandlers.Add((c, e) => typeItem.Visible = !selectedObjectsAndGame.IsEmpty(
                (obj) => { return obj.GetType() == objType; }));

            foreach (var prop in objType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Inherited attributes count too, since the lookup passes true.
                var attrs = prop.GetCustomAttributes(typeof(EditableAttribute), true);
                for (int i = 0; i < attrs.Length; ++i)
                {
                    var attrObj = attrs[i];
                    if (prop.PropertyType == typeof(double))
                    {
                        createNumericPropertyControl(ser, node, objType, typeItem, prop,
                            (EditableAttribute)attrObj);
                        // break keeps a single row per property even if the attribute occurs more
                        // than once.
                        break;
                    }
                    else if (prop.PropertyType == typeof(Angle))
                    {
                        createNumericPropertyControl(ser, node, objType, typeItem, prop,
                            (EditableAttribute)attrObj);
                        break;
                    }
                    else if (prop.PropertyType == typeof(int))
                    {
                        createNumericPropertyControl(ser, node, objType, typeItem, prop,
                            (EditableAttribute)attrObj);
                        break;
                    }
                    else if (prop.PropertyType == typeof(bool))
                    {
                        createBooleanPropertyControl(ser, node, objType, typeItem, prop,
                            (EditableAttribute)attrObj);
                        break;
                    }
                    else if (prop.PropertyType == typeof(IntColor))
                    {
                        createColorPropertyControl(ser, node, objType, typeItem, prop,
                            (EditableAttribute)attrObj);
                        break;
                    }
                    else
                        throw new Exception("Unable to create controls for property type '" + prop.PropertyType.Name + "'.");
                }
            }

            return typeItem;
        }

        /// <summary>
        /// Builds a row with a label, a text field and "-"/"+" buttons; Angle values are shown and
        /// entered in degrees. Read-only properties hide the buttons and disable the field. The row
        /// refreshes every tick from the first matching selected object, while edits write one
        /// value to all matching selected objects.
        /// </summary>
        void createNumericPropertyControl(Serializer ser, INode node, Type objType, ListButton typeItem, 
            PropertyInfo prop, EditableAttribute attr)
        {
            // Guards TextChanged while the refresh handler writes the field, so showing a value
            // does not write it back or add an undo point.
            bool updating = false;
            var box = new Box(app.Display, ser.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(0, 24),
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Linear,
                ToolTip = tooltip,
                ToolTipText = attr.Tooltip
            };
            // The row goes into the section given by the attribute's group.
            getPropBox(attr.Group).Add(box);
            var label = new Label(app.Display, ser.TreeDeserialize<Label.LabelSettings>(node, "Label"))
            {
                DockMode = DockMode.Left,
                Size = new Size(100, 0),
                Text = attr.Name + ":"
            };
            box.Add(label);
            var more = new Button(app.Display, ser.TreeDeserialize<Button.ButtonSettings>(node,
                "Button"))
            {
                DockMode = DockMode.Right,
                Size = new Size(24, 0),
                Text = "+",
                Visible = prop.CanWrite
            };
            box.Add(more);
            var less = new Button(app.Display, ser.TreeDeserialize<Button.ButtonSettings>(node,
                "Button"))
            {
                DockMode = DockMode.Right,
                Size = new Size(24, 0),
                Text = "-",
                Visible = prop.CanWrite
            };
            box.Add(less);
            var input = new InputButton(app.Display, ser.TreeDeserialize<InputButton.InputButtonSettings>(node,
                "InputButton"))
            {
                DockMode = DockMode.Fill,
                Size = new Size(100, 0),
                Enabled = prop.CanWrite
            };
            box.Add(input);
            // Matches the exact runtime type only, so for example a Hinge row never edits a Nail.
            var typeMatch = new Func<object, bool>((obj) => { return obj.GetType() == objType; });
            onInputHandlers.Add((c,e) =>
                {
                    if (typeItem.Selected && !selectedObjectsAndGame.IsEmpty(typeMatch))
                    {
                        updating = true;
                        var obj = selectedObjectsAndGame.First(typeMatch);
                        var value = prop.GetValue(obj, null);
                        double valueDbl;
                        if (value is double)
                            valueDbl = (double)value;
                        else if (value is Angle)
                            valueDbl = ((Angle)value).ToDegrees();
                        else if (value is int)
                            valueDbl = (int)value;
                        else
                            throw new Exception("Unable to handle property type '" + 
                                value.GetType().Name + "'.");
                        box.Visible = true;
                        // A focused field is left alone so typing is not overwritten, and the tick
                        // is flagged through propInputFocused instead. Unfocused values print with
                        // six decimals, e.g. 12.5 shows as 12.500000.
                        if (!input.Focused)
                            input.Text = valueDbl.ToString("0.000000");
                        else
                            propInputFocused = true;
                        // "-" is disabled at or below MinValue and "+" at or above MaxValue.
                        if (valueDbl > attr.MinValue)
                            less.Enabled = true;
                        else
                            less.Enabled = false;
                        if (valueDbl < attr.MaxValue)
                            more.Enabled = true;
                        else
                            more.Enabled = false;
                        updating = false;
                    }
                    else
                        box.Visible = false;
                });
            // Gaining focus clears the field so typing starts from empty text.
            input.FocusedChanged += (c, e) => { if (input.Focused) input.Text = ""; };
            // Every edit that parses is clamped, converted and written at once with its own undo
            // point; typing 45 into a field with range 0 to 30 writes 4 after the first key and 30
            // after the second. Text that does not parse is ignored.
            input.TextChanged += (c,e) =>
            {
                if (updating) return;
                double number;
                if (double.TryParse(input.Text, out number))
                {
                    if (number < attr.MinValue)
                        number = attr.MinValue;
                    else if (number > attr.MaxValue)
                        number = attr.MaxValue;
                    // int properties truncate toward zero, so 2.9 is stored as 2; Angle properties
                    // take the number as degrees.
                    object newValue;
                    if (prop.PropertyType == typeof(double))
                        newValue = number;
                    else if (prop.PropertyType == typeof(Angle))
                        newValue = Angle.FromDegrees(number);
                    else if (prop.PropertyType == typeof(int))
                        newValue = (int)number;
                    else
                        throw new Exception("Unable to handle property type '" +
                                prop.PropertyType.Name + "'.");
                    addUndoPoint();
                    foreach (var sObj in selectedObjectsAndGame.Where(typeMatch))
                        prop.SetValue(sObj, newValue, null);
                }
            };
            // Steps down by attr.Fraction from the first matching object's value and clamps, e.g.
            // value 0.5 with Fraction 1 and MinValue 0 gives 0; that single result is written to
            // every matching selected object.
            less.Clicked += (c,e) =>
            {
                var obj = selectedObjectsAndGame.First(typeMatch);
                var value = prop.GetValue(obj, null);
                double valueDbl;
                if (value is double)
                    valueDbl = (double)value;
                else if (value is Angle)
                    valueDbl = ((Angle)value).ToDegrees();
                else if (value is int)
                    valueDbl = (int)value;
                else
                    throw new Exception("Unable to handle property type '" +
                        value.GetType().Name + "'.");
                valueDbl -= attr.Fraction;
                if (valueDbl < attr.MinValue)
                    valueDbl = attr.MinValue;
                else if (valueDbl > attr.MaxValue)
                    valueDbl = attr.MaxValue;
                if (prop.PropertyType == typeof(double))
                    value = valueDbl;
                else if (prop.PropertyType == typeof(Angle))
                    value = Angle.FromDegrees(valueDbl);
                else if (prop.PropertyType == typeof(int))
                    value = (int)valueDbl;
                else
                    throw new Exception("Unable to handle property type '" +
                        prop.PropertyType.Name + "'.");
                addUndoPoint();
                foreach (var sObj in selectedObjectsAndGame.Where(typeMatch))
                    prop.SetValue(sObj, value, null);
            };
            // Mirrors the "-" button: steps up by attr.Fraction, clamps to the range and writes
            // the result to all matching selected objects.
            more.Clicked += (c,e) =>
            {
                var obj = selectedObjectsAndGame.First(typeMatch);
                var value = prop.GetValue(obj, null);
                double valueDbl;
                if (value is double)
                    valueDbl = (double)value;
                else if (value is Angle)
                    valueDbl = ((Angle)value).ToDegrees();
                else if (value is int)
                    valueDbl = (int)value;
                else
                    throw new Exception("Unable to handle property type '" +
                        value.GetType().Name + "'.");
                valueDbl += attr.Fraction;
                if (valueDbl < attr.MinValue)
                    valueDbl = attr.MinValue;
                else if (valueDbl > attr.MaxValue)
                    valueDbl = attr.MaxValue;
                if (prop.PropertyType == typeof(double))
                    value = valueDbl;
                else if (prop.PropertyType == typeof(Angle))
                    value = Angle.FromDegrees(valueDbl);
                else if (prop.PropertyType == typeof(int))
                    value = (int)valueDbl;
                else
                    throw new Exception("Unable to handle property type '" +
                        prop.PropertyType.Name + "'.");
                addUndoPoint();
                foreach (var sObj in selectedObjectsAndGame.Where(typeMatch))
                    prop.SetValue(sObj, value, null);
            };
        }

        /// <summary>
        /// The label stays empty and the checkbox carries the attribute name. The refresh handler
        /// mirrors the first matching object's value with updating set, so the mirror does not
        /// count as an edit; a user toggle writes to every matching selected object under one undo
        /// point.
        /// </summary>
        void createBooleanPropertyControl(Serializer ser, INode node, Type objType, ListButton typeItem,
            PropertyInfo prop, EditableAttribute attr)
        {
            bool updating = false;
            var box = new Box(app.Display, ser.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(0, 24),
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Linear,
                ToolTip = tooltip,
                ToolTipText = attr.Tooltip
            };
            getPropBox(attr.Group).Add(box);
            var label = new Label(app.Display, ser.TreeDeserialize<Label.LabelSettings>(node, "Label"))
            {
                DockMode = DockMode.Left,
                Size = new Size(100, 0),
                Text = ""
            };
            box.Add(label);
            var check = new CheckButton(app.Display, ser.TreeDeserialize<CheckButton.CheckButtonSettings>(node,
                "CheckButton"))
            {
                DockMode = DockMode.Fill,
                Text = attr.Name
            };
            box.Add(check);
            
            var typeMatch = new Func<object, bool>((obj) => { return obj.GetType() == objType; });
            onInputHandlers.Add((c, e) =>
            {
                if (typeItem.Selected && !selectedObjectsAndGame.IsEmpty(typeMatch))
                {
                    updating = true;
                    var obj = selectedObjectsAndGame.First(typeMatch);
                    var value = (bool)prop.GetValue(obj, null);
                    box.Visible = true;
                    check.Selected = value;
                    updating = false;
                }
                else
                    box.Visible = false;
            });
            check.SelectedChanged += (c,e) =>
            {
                if (updating) return;
                addUndoPoint();
                foreach (var sObj in selectedObjectsAndGame.Where(typeMatch))
                    prop.SetValue(sObj, check.Selected, null);
            };
        }

        /// <summary>
        /// The button face shows the first matching object's color as a flat picture every tick.
        /// Clicking opens the WinForms color dialog modally; on OK the chosen color is cast to
        /// IntColor and written to every matching selected object.
        /// </summary>
        void createColorPropertyControl(Serializer ser, INode node, Type objType, ListButton typeItem,
            PropertyInfo prop, EditableAttribute attr)
        {
            var box = new Box(app.Display, ser.TreeDeserialize<Box.BoxSettings>(node, "Box"))
            {
                Size = new Size(0, 24),
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Linear,
                ToolTip = tooltip,
                ToolTipText = attr.Tooltip
            };
            getPropBox(attr.Group).Add(box);
            var label = new Label(app.Display, ser.TreeDeserialize<Label.LabelSettings>(node, "Label"))
            {
                DockMode = DockMode.Left,
                Size = new Size(100, 0),
                Text = attr.Name + ":"
            };
            box.Add(label);
            var btn = new Button(app.Display, ser.TreeDeserialize<Button.ButtonSettings>(node,
                "Button"))
            {
                DockMode = DockMode.Fill,
                Text = ""
            };
            box.Add(btn);
            var typeMatch = new Func<object, bool>((obj) => { return obj.GetType() == objType; });
            onInputHandlers.Add((c, e) =>
            {
                if (typeItem.Selected && !selectedObjectsAndGame.IsEmpty(typeMatch))
                {
                    var obj = selectedObjectsAndGame.First(typeMatch);
                    var value = (IntColor)prop.GetValue(obj, null);
                    box.Visible = true;
                    btn.SetAllPictures(new Picture { Color = value });
                }
                else
                    box.Visible = false;
            });
            btn.Clicked += (c, e) =>
            {
                if (colorDialog.ShowDialog() == DialogResult.OK)
                {
                    addUndoPoint();
                    foreach (var sObj in selectedObjectsAndGame.Where(typeMatch))
                        prop.SetValue(sObj, (IntColor)colorDialog.Color, null);
                }
            };
        }
        
        /// <summary>
        /// Maps an attribute's group to the box its row goes in. Rows in group None go straight
        /// into the panel, and because sections were added earlier they land after the Info
        /// section. Unknown values throw.
        /// </summary>
        Box getPropBox(PropertyGroup group)
        {
            switch (group)
            {
                case PropertyGroup.None:
                    return properties;
                case PropertyGroup.Basic:
                    return propBasicBox;
                case PropertyGroup.Resources:
                    return propResourcesBox;
                case PropertyGroup.Flags:
                    return propFlagsBox;
                case PropertyGroup.Physics:
                    return propPhysicsBox;
                case PropertyGroup.Light:
                    return propLightBox;
                case PropertyGroup.Info:
                    return propInfoBox;
                default:
                    throw new Exception("Unknown PropertyGroup '" + group + "'.");
            }
        }

        /// <summary>
        /// Switches the editor to game and resets the unsaved flag and the selection; copiedObjects
        /// is kept, which is why paste handles objects from another game.
        /// </summary>
        public void SetGame(Game.Game game)
        {
            this.game = game;
            // The redo Vcr gets the same action limit as the undo Vcr.
            game.Vcr.LinkedVcr.MaxActions = game.Vcr.MaxActions;
            
            changes = false;
            selectedObjects.Clear();
            selectedGame = null;
        }

        /// <summary>
        /// True when the POV view is on and at least one character is selected; draw and
        /// getViewpoints use the same test.
        /// </summary>
        public bool UsingCharacterPOV
        {
            get
            {
                return charactersPOVs.Selected && !selectedCharacters.IsEmpty();
            }
        }

        /// <summary>
        /// Draws in passes, each inside its own display state push and pop: the level first, then
        /// the overlays in screen coordinates under the default orthogonal projection, and last the
        /// GUI through base.draw so widgets cover the level.
        /// </summary>
        protected override void draw(Controller con, StateMethodInvoker drawParent)
        {
            app.Display.PushState();
            // In POV mode lighting is enabled, each selected character gets a white light, and the
            // view centres on the first selected character.
            if (charactersPOVs.Selected && !selectedCharacters.IsEmpty())
            {
                app.Display.State.LightEnable = true;
                foreach (var ch in selectedCharacters)
                    game.AddCharacterLight(ch, Color.White);
                game.ViewCenter = selectedCharacters.First().Rect.Center;
            }
            game.DrawView(true, game.ViewCenter, getDrawFilterSettings(), getViewpoints(), null, new Tri());
            app.Display.PopState();
            app.Display.PushState();
            app.Display.State.ProjectionTransform = app.Display.DefaultOrthogonalProjection;
            drawSelectionBoxes();
            drawPinLines();
            drawSelectRect();
            drawRotPoint();
            app.Display.PopState();
            base.draw(con, drawParent);
        }
        /// <summary>
        /// The four filter flags reach the draw only while Dim Filtered is on; otherwise a default
        /// FilterSettings is passed.
        /// </summary>
        FilterSettings getDrawFilterSettings()
        {
            if (dimFiltered.Selected)
                return new FilterSettings(
                    pjFilter.Selected,
                    charFilter.Selected,
                    bgFilter.Selected,
                    pinFilter.Selected);
            else
                return new FilterSettings();
        }
        /// <summary>
        /// One viewpoint per selected character at its interpolated location; null when POV mode
        /// does not apply.
        /// </summary>
        Game.Game.Viewpoint[] getViewpoints()
        {
            if (charactersPOVs.Selected && !selectedCharacters.IsEmpty())
            {
                var viewpoints = new List<Game.Game.Viewpoint>();
                foreach (var ch in selectedCharacters)
                    viewpoints.Add(new Game.Game.Viewpoint(ch.InterpolatedLocation, 1d));
                return viewpoints.ToArray();
            }
            else
                return null;
        }

        /// <summary>
        /// Each selected object gets a light gray outline of its bounding rectangle and an 8-pixel
        /// dot at its centroid, both mapped from game to screen coordinates.
        /// </summary>
        void drawSelectionBoxes()
        {
            foreach (var obj in selectedObjects)
            {
                drawRect(game.TransformToScreen(game.ViewCenter, obj.BoundingRect), Color.LightGray);
                drawDot(game.TransformToScreen(game.ViewCenter, obj.Centroid), 8d, Color.LightGray);
            }
        }
        /// <summary>
        /// Draws white links between pins and polyjects: a selected pin links to the centroid of
        /// each of its polyjects, and a selected polyject links to each pin that holds it.
        /// </summary>
        void drawPinLines()
        {
            foreach (var obj in selectedObjects)
            {
                if (obj is Pin)
                {
                    var pin = (Pin)obj;
                    foreach (var pj in pin.Polyjects)
                    {
                        var v1 = new Vert(
                            game.TransformToScreen(game.ViewCenter, pj.Polygon.Centroid), Color.White, Vector.Empty);
                        var v2 = new Vert(
                            game.TransformToScreen(game.ViewCenter, pin.Location), Color.White, Vector.Empty);
                        // Clearing the picture makes the segment draw untextured.
                        app.Display.State.SetToPicture(null);
                        app.Display.Draw(new Seg(v1, v2));
                    }
                }
                else if (obj is Polyject)
                {
                    var pj = (Polyject)obj;
                    foreach (var pin in game.Pins.GetPins(pj))
                    {
                        var v1 = new Vert(
                            game.TransformToScreen(game.ViewCenter, pj.Polygon.Centroid), Color.White, Vector.Empty);
                        var v2 = new Vert(
                            game.TransformToScreen(game.ViewCenter, pin.Location), Color.White, Vector.Empty);
                        app.Display.State.SetToPicture(null);
                        app.Display.Draw(new Seg(v1, v2));
                    }
                }
            }
        }
        /// <summary>
        /// selectRect is already in screen space, so it is drawn without a transform.
        /// </summary>
        void drawSelectRect()
        {
            if (selectRect != null)
                drawRect(selectRect.Value, Color.White);
        }
        /// <summary>
        /// A 16-pixel dot marks the pivot while a rotate drag is active.
        /// </summary>
        void drawRotPoint()
        {
            if (rotCenter != null)
                drawDot(game.TransformToScreen(game.ViewCenter, rotCenter.Value), 16d, Color.White);
        }
        /// <summary>
        /// Draws the outline edge by edge in the order 1-2-4-3, which treats points 1 and 4, and 2
        /// and 3, as opposite corners.
        /// </summary>
        void drawRect(Rect r, IntColor c)
        {
            var v1 = new Vert(r.Point1, c, Vector.Empty);
            var v2 = new Vert(r.Point2, c, Vector.Empty);
            var v3 = new Vert(r.Point3, c, Vector.Empty);
            var v4 = new Vert(r.Point4, c, Vector.Empty);
            app.Display.State.SetToPicture(null);
            app.Display.Draw(new Seg(v1, v2));
            app.Display.Draw(new Seg(v2, v4));
            app.Display.Draw(new Seg(v4, v3));
            app.Display.Draw(new Seg(v3, v1));
        }
        /// <summary>
        /// A square of size pixels centred on loc, textured with the dot picture.
        /// </summary>
        void drawDot(Vector loc, double size, IntColor c)
        {
            var r = new Rect();
            r.Size = new Vector(size, size);
            r.Center = loc;
            app.Display.State.SetToPicture(dotPic);
            app.Display.Draw(new Quad(r, Color.White, dotPic.Source));
        }
        
        /// <summary>
        /// Order matters here: stale selections are pruned before anything reads them, menu states
        /// and property rows are refreshed before the GUI handles clicks, and level mouse tools run
        /// only when no GUI child reacted.
        /// </summary>
        protected override void input(Controller con, StateMethodInvoker inputParent)
        {
            // Undo, cut or delete can remove selected objects from the game, so they are dropped
            // first.
            pruneSelected();
            if (game.Filepath != null)
                filename.Text = game.Filepath.Filename;
            else
                filename.Text = "[new level]";
            // An asterisk marks unsaved changes, e.g. "level.lvl*".
            if (changes)
                filename.Text += "*";
            
            // Plain Save needs a known file path; without one only Save As applies.
            saveLevel.Enabled = game.Filepath != null;
            undo.Enabled = game.Vcr.ActionCount > 0;
            redo.Enabled = game.Vcr.LinkedVcr.ActionCount > 0;
            copy.Enabled = selectedObjects.Count > 0;
            cut.Enabled = selectedObjects.Count > 0;
            paste.Enabled = copiedObjects.Count > 0;
            // Select All is enabled only while some selectable object is still unselected;
            // checkNotFiltered treats selected objects as selectable even when filtered out.
            selectAll.Enabled = selectedObjects.Count(checkNotFiltered) < game.AllObjects.Count(checkNotFiltered);
            selectNone.Enabled = selectedObjects.Count > 0;
            delete.Enabled = selectedObjects.Count > 0;
            resume.Selected = !game.Paused;
            pause.Selected = game.Paused;
            export.Enabled = selectedObjects.Count > 0;
            // Level Properties is disabled while the level itself is already selected.
            levelProps.Enabled = selectedGame == null;

            // Nail needs exactly one selected polyject and Hinge exactly two, matching the checks
            // in their handlers.
            newNail.Enabled = selectedPolyjects.Count() == 1;
            newHinge.Enabled = selectedPolyjects.Count() == 2;
            // Reset before the handlers run so a focused numeric field can set it again for this
            // tick.
            propInputFocused = false;
            foreach (var ev in onInputHandlers) ev(this, EventArgs.Empty);

            // Cleared every tick before the GUI handles input, so the tooltip shows text only when
            // a control sets it during base.input.
            tooltip.Text = "";
            base.input(con, inputParent);
            // Selected characters take WASD input, so they can be driven inside the editor.
            foreach (var ch in selectedCharacters)
                ch.Input(app.WASDCharacterController);
            game.ScrollView();

            handleHotkeys();
            // Mouse tools act on the level only if no GUI control took the input this tick.
            if (!checkChildReacted(null))
                handleMouseInput();

            // While paused, period steps one frame forward by unpausing just around game.Update,
            // and comma steps one frame back; both are off while a numeric field has focus.
            if (game.Paused && !propInputFocused)
            {
                if (app.Keyboard.KeyWasPressed(Key.Period))
                {
                    game.Paused = false;
                    game.Update();
                    game.Paused = true;
                }
                else if (app.Keyboard.KeyWasPressed(Key.Comma))
                    game.ReverseFrame();
            }
        }

        /// <summary>
        /// Drops selected objects the game no longer contains. Dead entries are collected first,
        /// because removing from selectedObjects while a foreach runs over it would throw.
        /// selectedGame is left untouched.
        /// </summary>
        void pruneSelected()
        {
            var deadObjs = new List<IGameObject>();
            foreach (var obj in selectedObjects)
            {
                if (!game.ContainsObject(obj))
                    deadObjs.Add(obj);
            }

            foreach (var deadObj in deadObjs)
                selectedObjects.Remove(deadObj);
        }

        /// <summary>
        /// Each tool puts its own drag on the left button and the other two on middle and right:
        /// select tool left select, middle move, right rotate; move tool left move, middle rotate,
        /// right select; rotate tool left rotate, middle move, right select. Every drag starts on
        /// press, continues while held and active, and ends on the first tick after release.
        /// </summary>
        void handleMouseInput()
        {
            if (selectTool.Selected)
            {
                if (app.Mouse.ButtonWasPressed(MouseButton.Left))
                    selectStart();
                else if (selectRect != null && app.Mouse.ButtonIsDown(MouseButton.Left))
                    selectContinue();
                else if (selectRect != null)
                    selectEnd();
                
                if (app.Mouse.ButtonWasPressed(MouseButton.Middle))
                    moveStart();
                else if (moveLoc != null && app.Mouse.ButtonIsDown(MouseButton.Middle))
                    moveContinue();
                else if (moveLoc != null)
                    moveEnd();

                if (app.Mouse.ButtonWasPressed(MouseButton.Right))
                    rotateStart();
                else if (rotLoc != null && app.Mouse.ButtonIsDown(MouseButton.Right))
                    rotateContinue();
                else if (rotLoc != null)
                    rotateEnd();
            }
            else if (moveTool.Selected)
            {
                if (app.Mouse.ButtonWasPressed(MouseButton.Left))
                    moveStart();
                else if (moveLoc != null && app.Mouse.ButtonIsDown(MouseButton.Left))
                    moveContinue();
                else if (moveLoc != null)
                    moveEnd();

                if (app.Mouse.ButtonWasPressed(MouseButton.Middle))
                    rotateStart();
                else if (rotLoc != null && app.Mouse.ButtonIsDown(MouseButton.Middle))
                    rotateContinue();
                else if (rotLoc != null)
                    rotateEnd();

                if (app.Mouse.ButtonWasPressed(MouseButton.Right))
                    selectStart();
                else if (selectRect != null && app.Mouse.ButtonIsDown(MouseButton.Right))
                    selectContinue();
                else if (selectRect != null)
                    selectEnd();
            }
            else if (rotateTool.Selected)
            {
                if (app.Mouse.ButtonWasPressed(MouseButton.Left))
                    rotateStart();
                else if (rotLoc != null && app.Mouse.ButtonIsDown(MouseButton.Left))
                    rotateContinue();
                else if (rotLoc != null)
                    rotateEnd();

                if (app.Mouse.ButtonWasPressed(MouseButton.Middle))
                    moveStart();
                else if (moveLoc != null && app.Mouse.ButtonIsDown(MouseButton.Middle))
                    moveContinue();
                else if (moveLoc != null)
                    moveEnd();

                if (app.Mouse.ButtonWasPressed(MouseButton.Right))
                    selectStart();
                else if (selectRect != null && app.Mouse.ButtonIsDown(MouseButton.Right))
                    selectContinue();
                else if (selectRect != null)
                    selectEnd();
            }
        }

        /// <summary>
        /// One else-if chain, so at most one shortcut runs per tick and the earlier entry wins when
        /// two combinations match together. Most entries call the same handler as the matching menu
        /// button.
        /// </summary>
        void handleHotkeys()
        {
            // ctrl-n: new level
            if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.N }))
            {
                onNewClicked(newLevel, EventArgs.Empty);
            }
            // ctrl-o: open level
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.O }))
            {
                onOpenClicked(openLevel, EventArgs.Empty);
            }
            // ctrl-s: save level
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.S }))
            {
                onSaveClicked(saveLevel, EventArgs.Empty);
            }
            // ctrl-shift-x: exit level
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftShift, Key.X }))
            {
                onExitClicked(exit, EventArgs.Empty);
            }
            // ctrl-z: undo
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.Z }))
            {
                onUndoClicked(undo, EventArgs.Empty);
            }
            // ctrl-y: redo
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.Y }))
            {
                onRedoClicked(redo, EventArgs.Empty);
            }
            // ctrl-shift-z: redo
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftShift, Key.Z }))
            {
                onRedoClicked(redo, EventArgs.Empty);
            }
            // ctrl-c: copy
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.C }))
            {
                onCopyClicked(copy, EventArgs.Empty);
            }
            // ctrl-x: cut
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.X }))
            {
                onCutClicked(cut, EventArgs.Empty);
            }
            // ctrl-v: paste
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.V }))
            {
                onPasteClicked(paste, EventArgs.Empty);
            }
            // ctrl-a: select all
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.A }))
            {
                onSelectAllClicked(selectAll, EventArgs.Empty);
            }
            // ctrl-d: select none
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.D }))
            {
                onSelectNoneClicked(selectNone, EventArgs.Empty);
            }
            // del: delete, unless it is pressed in a focused numeric field
            else if (!propInputFocused && app.Keyboard.KeysWerePressed(new Key[] { Key.Delete }))
            {
                onDeleteClicked(delete, EventArgs.Empty);
            }
            // ctrl-shift-v: characters perpsectives
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftShift, Key.V }))
            {
                charactersPOVs.Selected = !charactersPOVs.Selected;
            }
            // ctrl-shift-p: new polyject
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftShift, Key.P }))
            {
                onNewPjClicked(newPj, EventArgs.Empty);
            }
            // ctrl-shift-c: new character
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftShift, Key.C }))
            {
                onNewCharClicked(newChar, EventArgs.Empty);
            }
            // ctrl-shift-b: new background
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftShift, Key.B }))
            {
                onNewBgClicked(newBg, EventArgs.Empty);
            }
            // ctrl-shift-n: new nail
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftShift, Key.N }))
            {
                onNewNailClicked(newNail, EventArgs.Empty);
            }
            // ctrl-shift-h: new hinge
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftShift, Key.H }))
            {
                onNewHingeClicked(newHinge, EventArgs.Empty);
            }
            // ctrl-i: import
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.I }))
            {
                onImportClicked(import, EventArgs.Empty);
            }
            // ctrl-e: export
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.E }))
            {
                onExportClicked(export, EventArgs.Empty);
            }
            // f5: test level
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.F5 }))
            {
                onTestClicked(test, EventArgs.Empty);
            }
            // ctrl-shift-f: dim filtered
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftShift, Key.F }))
            {
                dimFiltered.Selected = !dimFiltered.Selected;
            }
            // ctrl-shift-alt-p: polyject filter
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftShift, Key.LeftAlt, Key.P }))
            {
                pjFilter.Selected = !pjFilter.Selected;
            }
            // ctrl-shift-alt-c: character filter
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftShift, Key.LeftAlt, Key.C }))
            {
                charFilter.Selected = !charFilter.Selected;
            }
            // ctrl-shift-alt-b: background filter
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftShift, Key.LeftAlt, Key.B }))
            {
                bgFilter.Selected = !bgFilter.Selected;
            }
            // pause: pause
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.Pause }) && !game.Paused)
            {
                onPauseClicked(pause, EventArgs.Empty);
            }
            // pause: resume
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.Pause }) && game.Paused)
            {
                onResumeClicked(resume, EventArgs.Empty);
            }
            // ctrl-p: level properties
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.P }))
            {
                onLevelPropsClicked(levelProps, EventArgs.Empty);
            }

            // ctrl-alt-s: select tool
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftAlt, Key.S }))
            {
                selectTool.Selected = true;
            }
            // ctrl-alt-m: move tool
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftAlt, Key.M }))
            {
                moveTool.Selected = true;
            }
            // ctrl-alt-r: rotate tool
            else if (app.Keyboard.KeysWerePressed(new Key[] { Key.LeftControl, Key.LeftAlt, Key.R }))
            {
                rotateTool.Selected = true;
            }
        }

        /// <summary>
        /// Holding comma, outside a focused numeric field, rewinds Game.Game.ReverseSpeedFactor
        /// frames per update instead of running the parent update.
        /// </summary>
        protected override void update(Controller con, StateMethodInvoker updateParent)
        {
            if (!propInputFocused && app.Keyboard.KeyIsDown(Key.Comma))
            {
                for (int i = 0; i < Game.Game.ReverseSpeedFactor; ++i) game.ReverseFrame();
            }
            else
                updateParent();
            
            base.update(con, updateParent);
        }

        /// <summary>
        /// Always cancels the controller's exit request and routes it through onExitClicked, so
        /// closing goes through the unsaved-changes prompt and exits only from there.
        /// </summary>
        protected override void requestExit(Controller con, ref bool cancel, RequestExitInvoker requestParentExit)
        {
            cancel = true;
            onExitClicked(null, EventArgs.Empty);
        }
        
        /// <summary>
        /// Marks a step boundary before an edit: pushes a marker onto game.Vcr, clears the redo Vcr
        /// because a new edit ends the redo history, and flags unsaved changes.
        /// </summary>
        void addUndoPoint()
        {
            addUndoPoint(game.Vcr);
            game.Vcr.LinkedVcr.Clear();

            changes = true;
        }
        /// <summary>
        /// When replayed, the marker action changes nothing in the level; it sets undone so the
        /// undo and redo loops know a boundary was crossed, and pushes a matching marker onto
        /// vcr.LinkedVcr so the step can be replayed the other way as one unit.
        /// </summary>
        void addUndoPoint(Vcr vcr)
        {
            vcr.AddActionLast(new VcrAction((c) =>
            {
                undone = true;
                addUndoPoint(vcr.LinkedVcr);
            }));
        }

        /// <summary>
        /// Hands a game loaded from file to app.StartEditor rather than calling SetGame on this
        /// editor.
        /// </summary>
        void load(AbsolutePath file)
        {
            app.StartEditor(Game.Game.LoadFromFile(app, file));
        }
        /// <summary>
        /// Writes the level to file and clears the unsaved flag; the file path stays as the game
        /// holds it.
        /// </summary>
        void save(AbsolutePath file)
        {
            game.SaveToFile(file);
            changes = false;
        }
        /// <summary>
        /// Reads an object library: an Int16 version, then for Development2 a texture block, then a
        /// bool zip flag and a tree-format text body with optional Polyjects, Characters,
        /// Backgrounds and Pins sections. Development1 files have no texture block, and any other
        /// version throws ApplicationException. Returns polyjects, characters, backgrounds and pins
        /// in that order.
        /// </summary>
        IEnumerable<IGameObject> loadObjects(AbsolutePath file)
        {
            // Empty arrays stand for absent sections, so a missing section adds nothing to the
            // result.
            var pjs = new Polyject[0];
            var chars = new Character[0];
            var bgs = new Background[0];
            var pins = new Pin[0];

            var fileStream = new FileStream((string)file, FileMode.Open);
            var reader = new BinaryReader(fileStream);
            var saveVersion = (ExportSaveVersion)reader.ReadInt16();

            switch (saveVersion)
            {
                case ExportSaveVersion.Development2:
                    {
                        // A per-call serializer copy carries custom deserializers bound to this
                        // game; the polyject and pin deserializers share renamedPjs so pins can
                        // follow polyjects whose identifiers change on load.
                        var lSerializer = new Serializer(app.Serializer);
                        var renamedPjs = new Dictionary<int, int>();
                        lSerializer.RegisterCustomDeserializer(new Game.Polyjects.PolyjectDeserializer(game, renamedPjs));
                        lSerializer.RegisterCustomDeserializer(new Game.Characters.CharacterDeserializer(game));
                        lSerializer.RegisterCustomDeserializer(new Game.Backgrounds.BackgroundDeserializer(game));
                        lSerializer.RegisterCustomDeserializer(new Game.Pins.PinDeserializer(game, renamedPjs));

                        // Each texture is a name string followed by image data read straight from
                        // the file stream; ImportLevelTexture may store it under another name, and
                        // only changed names go into texTransfer.
                        int texCount = reader.ReadInt32();
                        var texTransfer = new Dictionary<string, string>();
                        for (int i = 0; i < texCount; ++i)
                        {
                            var origName = reader.ReadString();
                            var tex = TextureManager.LoadTextureFromStream(app.Display, fileStream);
                            var newName = game.Textures.ImportLevelTexture(origName, tex);
                            if (origName != newName)
                                texTransfer.Add(origName, newName);
                        }

                        var unzip = reader.ReadBoolean();
                        GZipStream zip = null;
                        StreamReader txtReader;
                        if (unzip)
                        {
                            // The whole gzip body is inflated into a MemoryStream in 1024-byte
                            // chunks before the tree is parsed from that copy.
                            zip = new GZipStream(fileStream, CompressionMode.Decompress);
                            var decompressedStream = new MemoryStream();
                            byte[] buffer = new byte[1024];
                            int count;
                            while ((count = zip.Read(buffer, 0, buffer.Length)) > 0)
                                decompressedStream.Write(buffer, 0, count);
                            decompressedStream.Position = 0;
                            txtReader = new StreamReader(decompressedStream);
                        }
                        else
                            txtReader = new StreamReader(fileStream);
                        var tree = new TreeFile(txtReader);

                        if (tree.Contains("Polyjects"))
                            pjs = lSerializer.TreeDeserialize<Polyject[]>(tree, "Polyjects");
                        if (tree.Contains("Characters"))
                            chars = lSerializer.TreeDeserialize<Character[]>(tree, "Characters");
                        if (tree.Contains("Backgrounds"))
                            bgs = lSerializer.TreeDeserialize<Background[]>(tree, "Backgrounds");
                        if (tree.Contains("Pins"))
                            pins = lSerializer.TreeDeserialize<Pin[]>(tree, "Pins");

                        if (zip != null)
                            zip.Close();

                        // correct all levels textures if needed
                        foreach (var pj in pjs)
                        {
                            // Level-sourced textures renamed on import get new keys with their
                            // area tolerence kept; a polyject using level texture a.png that was
                            // stored as a2.png is switched to a2.png.
                            var texname = pj.TextureInfoKey.Texture.Name;
                            if (pj.TextureInfoKey.Texture.Source == TextureSource.Level &&
                                texTransfer.ContainsKey(texname))
                            {
                                var key = new TextureInfoKey(texTransfer[texname], 
                                    pj.TextureInfoKey.Texture.Source, 
                                    pj.TextureInfoKey.AreaTolerence);

                                pj.SetTexture(key);
                            }
                        }
                        // Backgrounds get the same renaming for their level textures.
                        foreach (var bg in bgs)
                            if (bg.TextureKey.Source == TextureSource.Level && texTransfer.ContainsKey(bg.TextureKey.Name))
                                bg.SetTexture(new TextureKey(texTransfer[bg.TextureKey.Name], TextureSource.Level));

                        break;
                    }
                // Older layout: same body and deserializers, with no texture block before the zip
                // flag, so no renaming applies.
                case ExportSaveVersion.Development1:
                    {
                        var lSerializer = new Serializer(app.Serializer);
                        var renamedPjs = new Dictionary<int, int>();
                        lSerializer.RegisterCustomDeserializer(new Game.Polyjects.PolyjectDeserializer(game, renamedPjs));
                        lSerializer.RegisterCustomDeserializer(new Game.Characters.CharacterDeserializer(game));
                        lSerializer.RegisterCustomDeserializer(new Game.Backgrounds.BackgroundDeserializer(game));
                        lSerializer.RegisterCustomDeserializer(new Game.Pins.PinDeserializer(game, renamedPjs));

                        var unzip = reader.ReadBoolean();
                        GZipStream zip = null;
                        StreamReader txtReader;
                        if (unzip)
                        {
                            zip = new GZipStream(fileStream, CompressionMode.Decompress);
                            var decompressedStream = new MemoryStream();
                            byte[] buffer = new byte[1024];
                            int count;
                            while ((count = zip.Read(buffer, 0, buffer.Length)) > 0)
                                decompressedStream.Write(buffer, 0, count);
                            decompressedStream.Position = 0;
                            txtReader = new StreamReader(decompressedStream);
                        }
                        else
                            txtReader = new StreamReader(fileStream);
                        var tree = new TreeFile(txtReader);

                        if (tree.Contains("Polyjects"))
                            pjs = lSerializer.TreeDeserialize<Polyject[]>(tree, "Polyjects");
                        if (tree.Contains("Characters"))
                            chars = lSerializer.TreeDeserialize<Character[]>(tree, "Characters");
                        if (tree.Contains("Backgrounds"))
                            bgs = lSerializer.TreeDeserialize<Background[]>(tree, "Backgrounds");
                        if (tree.Contains("Pins"))
                            pins = lSerializer.TreeDeserialize<Pin[]>(tree, "Pins");

                        if (zip != null)
                            zip.Close();

                        break;
                    }
                default:
                    throw new ApplicationException("Unsupported level save version '" + saveVersion.ToString() + "'.");
            }
            // The file stream is closed after either supported version.
            fileStream.Close();

            var objects = new List<IGameObject>();
            objects.AddRange(pjs);
            objects.AddRange(chars);
            objects.AddRange(bgs);
            objects.AddRange(pins);
            return objects;
        }
        /// <summary>
        /// Writes the library layout that loadObjects reads: the Development2 version, the level
        /// textures used by the objects, the zip flag, then the four object lists as a tree. The
        /// zip flag is fixed at true, so the body is always gzip-compressed and the Normal
        /// formatting step is skipped.
        /// </summary>
        void saveObjects(IEnumerable<IGameObject> objects, AbsolutePath file)
        {
            bool zip = true;
            var fileStream = new FileStream(pjsfd.FileName, FileMode.Create);
            var writer = new BinaryWriter(fileStream);

            writer.Write((short)ExportSaveVersion.Development2);
            writer.Flush();

            // Only textures whose source is the level are embedded; each is written as its name
            // followed by its image.
            var allTexNames = TextureManager.GetLevelTextures(objects);
            writer.Write(allTexNames.Count);
            foreach (var name in allTexNames)
            {
                writer.Write(name);
                writer.Flush();
                var tex = game.Textures.GetTexture(new TextureKey(name, TextureSource.Level));
                // Names ending in .jpg, in any letter case, are saved as JPEG and all others as
                // PNG.
                TextureManager.SaveTextureToStream(tex, fileStream, name.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) ?
                               System.Drawing.Imaging.ImageFormat.Jpeg : System.Drawing.Imaging.ImageFormat.Png);
            }

            writer.Write(zip);
            writer.Flush();

            TextWriter txtStream;
            GZipStream zipStream = null;
            if (zip)
            {
                // leaveOpen true keeps fileStream open when the gzip stream closes; fileStream is
                // closed on its own below.
                zipStream = new GZipStream(fileStream, CompressionMode.Compress, true);
                txtStream = new StreamWriter(zipStream);
            }
            else
                txtStream = new StreamWriter(fileStream);

            // Objects are split by type into the four lists that become the tree's sections.
            var pjs = new List<Polyject>();
            foreach (var obj in objects.Where((obj) => { return obj is Polyject; }))
                pjs.Add((Polyject)obj);

            var chars = new List<Character>();
            foreach (var obj in objects.Where((obj) => { return obj is Character; }))
                chars.Add((Character)obj);

            var bgs = new List<Background>();
            foreach (var obj in objects.Where((obj) => { return obj is Background; }))
                bgs.Add((Background)obj);

            var pins = new List<Pin>();
            foreach (var obj in objects.Where((obj) => { return obj is Pin; }))
                pins.Add((Pin)obj);

            var tree = new TreeFile();
            app.Serializer.TreeSerialize(tree, "Polyjects", pjs);
            app.Serializer.TreeSerialize(tree, "Characters", chars);
            app.Serializer.TreeSerialize(tree, "Backgrounds", bgs);
            app.Serializer.TreeSerialize(tree, "Pins", pins);
            if (!zip)
                tree.Format(Formatters.Normal);
            tree.WriteTo(txtStream);

            // The text writer is flushed before the gzip stream closes so all buffered text is
            // compressed into the file.
            txtStream.Flush();
            if (zipStream != null)
                zipStream.Close();

            fileStream.Close();

            // Resets the controller's update timing once the synchronous write is done.
            app.Controller.ResetUpdateTiming();
        }
        /// <summary>
        /// True when obj may be selected or edited: selected objects always pass, and others pass
        /// when their type's filter checkbox is on. Types outside the four known kinds throw.
        /// </summary>
        bool checkNotFiltered(IGameObject obj)
        {
            if (selectedObjects.Contains(obj))
                return true;
            if (obj is Polyject)
                return pjFilter.Selected;
            else if (obj is Character)
                return charFilter.Selected;
            else if (obj is Background)
                return bgFilter.Selected;
            else if (obj is Pin)
                return pinFilter.Selected;
            else
                throw new Exception("Unknown object type '" + obj.GetType().Name + "'.");
        }

        /// <summary>
        /// Pauses the game for the drag, keeping the old state, and anchors a zero-size rectangle
        /// at the mouse.
        /// </summary>
        void selectStart()
        {
            wasPaused = game.Paused;
            game.Paused = true;
            selectRect = new Rect(app.Mouse.Location, Vector.Empty);
        }
        /// <summary>
        /// Recomputes the selection every tick from the current rectangle, so the selection follows
        /// the drag live.
        /// </summary>
        void selectContinue()
        {
            var rect = selectRect.Value;
            // Stored with signed size so the anchor stays at the press point; dragging from
            // (100,100) to (60,130) gives size (-40,30).
            rect.Size = app.Mouse.Location - selectRect.Value.Location;
            selectRect = rect;
            // A local copy with negative width or height has its edges swapped before it is mapped
            // to game space for the query.
            if (rect.Width < 0.0)
            {
                var tmpRight = rect.Left;
                rect.Left = rect.Right;
                rect.Right = tmpRight;
            }
            if (rect.Height < 0.0)
            {
                var tmpTop = rect.Top;
                rect.Top = rect.Bottom;
                rect.Bottom = tmpTop;
            }
            rect = game.TransformToGame(game.ViewCenter, rect);
            bool ctrl = app.Keyboard.KeyIsDown(Key.LeftControl);
            // Polyjects must intersect by their actual polygon; other objects count as soon as
            // FindIntersectsWith returns them.
            var newSelected = game.FindIntersectsWith(rect).Where((obj) =>
                {
                    if (obj is Polyject)
                        return ((Polyject)obj).Polygon.IntersectsWith(rect);
                    else
                        return true;
                }).Where((obj) => { return checkNotFiltered(obj); });
            // Shift adds to the selection; otherwise the selection becomes just what the box
            // covers. newSelected is lazy, so in the replace case Clear runs before
            // checkNotFiltered reads the list, and earlier picks get no filter exemption.
            if (app.Keyboard.KeyIsDown(Key.LeftShift))
            {
                foreach (var newObj in newSelected)
                {
                    if (!selectedObjects.Contains(newObj))
                        selectedObjects.Add(newObj);
                }
            }
            else
            {
                selectedObjects.Clear();
                selectedObjects.AddRange(newSelected);
            }
            // Box selection leaves the level-properties view.
            selectedGame = null;
        }
        /// <summary>
        /// Restores the pause state from before the drag and ends box selection.
        /// </summary>
        void selectEnd()
        {
            game.Paused = wasPaused;
            selectRect = null;
        }
        /// <summary>
        /// Looks for objects under the cursor, testing polyjects by their polygon. The loop stops
        /// at the first hit that is already selected; with no selected hit, the last hit is
        /// grabbed. Each hit visited adds an undo point. With no hit, moveLoc stays null and no
        /// drag starts.
        /// </summary>
        void moveStart()
        {
            wasPaused = game.Paused;
            game.Paused = true;
            var gameMouseLoc = game.TransformToGame(game.ViewCenter, app.Mouse.Location);
            var found = game.FindContains(gameMouseLoc).Where((obj) =>
                {
                    if (obj is Polyject)
                        return ((Polyject)obj).Polygon.Contains(gameMouseLoc);
                    else
                        return true;
                }).Where((obj) => { return checkNotFiltered(obj); });
            foreach (var obj in found)
            {
                moveLoc = app.Mouse.Location;
                moveObj = obj;
                addUndoPoint();
                if (selectedObjects.Contains(obj))
                    break;
            }
        }
        /// <summary>
        /// The delta since the last tick is turned from screen pixels into game units, so the
        /// object keeps up with the cursor.
        /// </summary>
        void moveContinue()
        {
            var delta = game.TransformToGame(game.ViewCenter, app.Mouse.Location) - game.TransformToGame(game.ViewCenter, moveLoc.Value);
            moveLoc = app.Mouse.Location;
            // Dragging a selected object moves the whole selection; dragging an unselected one
            // moves it alone and leaves the selection unchanged.
            if (selectedObjects.Contains(moveObj))
            {
                foreach (var obj in selectedObjects)
                    obj.Translate(delta);
            }
            else
                moveObj.Translate(delta);
        }
        /// <summary>
        /// Restores the pause state and clears the move drag.
        /// </summary>
        void moveEnd()
        {
            game.Paused = wasPaused;
            moveLoc = null;
            moveObj = null;
        }
        /// <summary>
        /// Uses the same hit search as moveStart; the pivot is the selection's centre when the
        /// grabbed object is selected, otherwise that object's own centroid.
        /// </summary>
        void rotateStart()
        {
            wasPaused = game.Paused;
            game.Paused = true;
            var gameMouseLoc = game.TransformToGame(game.ViewCenter, app.Mouse.Location);
            var found = game.FindContains(gameMouseLoc).Where((obj) =>
                {
                    if (obj is Polyject)
                        return ((Polyject)obj).Polygon.Contains(gameMouseLoc);
                    else
                        return true;
                }).Where((obj) => { return checkNotFiltered(obj); });
            foreach (var obj in found)
            {
                rotLoc = app.Mouse.Location;
                rotObj = obj;
                rotCenter = centerOf(rotObj, selectedObjects);
                addUndoPoint();
                if (selectedObjects.Contains(obj))
                    break;
            }
        }
        /// <summary>
        /// Turns by the change in direction from the pivot to the cursor since the last tick, taken
        /// as previous minus current, around the pivot that stays fixed for the whole drag.
        /// </summary>
        void rotateContinue()
        {
            var rot1 = rotCenter.Value.DirectionTo(game.TransformToGame(game.ViewCenter, rotLoc.Value));
            var rot2 = rotCenter.Value.DirectionTo(game.TransformToGame(game.ViewCenter, app.Mouse.Location));
            var delta = rot1 - rot2;
            rotLoc = app.Mouse.Location;
            // As with moving, a selected grab rotates every selected object and an unselected grab
            // rotates only itself.
            if (selectedObjects.Contains(rotObj))
            {
                foreach (var obj in selectedObjects)
                    obj.RotateAround(rotCenter.Value, delta);
            }
            else
                rotObj.RotateAround(rotCenter.Value, delta);
        }
        /// <summary>
        /// Restores the pause state and clears the rotate drag and its pivot.
        /// </summary>
        void rotateEnd()
        {
            game.Paused = wasPaused;
            rotLoc = null;
            rotObj = null;
            rotCenter = null;
        }
        /// <summary>
        /// With targetObj null and a non-empty list, or with targetObj in the list, returns
        /// Vector.CenterOf of all centroids; otherwise returns targetObj's own centroid. Two
        /// centroids (0,0) and (10,4) give (5,2).
        /// </summary>
        Vector centerOf(IGameObject targetObj, IEnumerable<IGameObject> objects)
        {
            if (objects != null && !objects.IsEmpty())
            {
                if (targetObj == null || objects.Contains(targetObj))
                {
                    var centroids = new Vector[objects.Count()];
                    for (int i = 0; i < centroids.Length; ++i)
                    {
                        centroids[i] = objects.ElementAt(i).Centroid;
                    }
                    return Vector.CenterOf(centroids);
                }
            }
            return targetObj.Centroid;
        }

        /// <summary>
        /// promptForChanges returns true to abort, so a new level starts only once changes are
        /// saved, discarded or absent.
        /// </summary>
        void onNewClicked(object sender, EventArgs e)
        {
            if (!promptForChanges())
                app.StartEditor();
        }
        void onOpenClicked(object sender, EventArgs e)
        {
            if (!promptForChanges())
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // RestoreWorkingDirectory runs on both dialog outcomes, since a file dialog
                    // can change the process working directory that relative paths depend on.
                    app.RestoreWorkingDirectory();
                    load(new AbsolutePath(ofd.FileName));
                }
                else
                    app.RestoreWorkingDirectory();
            }
        }
        void onSaveClicked(object sender, EventArgs e)
        {
            onSaveClicked();
        }
        /// <summary>
        /// Returns OK after saving; with no file path yet it falls through to Save As and returns
        /// that result, Cancel when the dialog closes without a name.
        /// </summary>
        DialogResult onSaveClicked()
        {
            if (game.Filepath != null)
            {
                save(game.Filepath);
                return DialogResult.OK;
            }
            else
                return onSaveAsClicked();
        }
        void onSaveAsClicked(object sender, EventArgs e)
        {
            onSaveAsClicked();
        }
        /// <summary>
        /// Saves under the chosen name and returns OK, or returns Cancel without saving.
        /// </summary>
        DialogResult onSaveAsClicked()
        {
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                app.RestoreWorkingDirectory();
                save(new AbsolutePath(sfd.FileName));
                return DialogResult.OK;
            }
            else
            {
                app.RestoreWorkingDirectory();
                return DialogResult.Cancel;
            }
        }
        void onOptionsClicked(object sender, EventArgs e)
        {
            app.Controller.PushState(app.Assets.OptionsDialog);
        }
        /// <summary>
        /// Exits through the controller only when promptForChanges allows it.
        /// </summary>
        void onExitClicked(object sender, EventArgs e)
        {
            if (!promptForChanges())
            {
                app.Controller.Exit();
            }
        }
        /// <summary>
        /// Returns true when the caller must abort. Yes saves and aborts only if the save did not
        /// complete; No continues without saving; Cancel aborts; with no changes it continues
        /// without asking.
        /// </summary>
        bool promptForChanges()
        {
            if (changes)
            {
                var result = MessageBox.Show("There are unsaved changes. Do you wish to save them?", "Save Changes?", MessageBoxButtons.YesNoCancel);
                if (result == DialogResult.Yes)
                {
                    return onSaveClicked() != DialogResult.OK;
                }
                else if (result == DialogResult.No)
                    return false;
                else
                    return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Pauses, then replays in two loops. The first runs past markers at the end of game.Vcr
        /// until an action runs that is not a marker; the second keeps replaying until a marker
        /// runs or DoLastAction returns false. With [M1, a, b] on the Vcr, b and a are undone and
        /// M1 is consumed, which puts a marker on the redo side.
        /// </summary>
        void onUndoClicked(object sender, EventArgs e)
        {
            game.Paused = true;
            undone = false;
            while (game.Vcr.DoLastAction() && undone)
                undone = false;
            undone = false;
            while (game.Vcr.DoLastAction() && !undone)
                continue;
            // Refreshes the game without running physics, then clears physics state, and flags the
            // level as changed.
            game.UpdateWithoutPhysics();
            game.ClearPhysics();
            changes = true;
        }
        /// <summary>
        /// Same two-loop replay as undo, on the redo Vcr; it does not pause the game.
        /// </summary>
        void onRedoClicked(object sender, EventArgs e)
        {
            undone = false;
            while (game.Vcr.LinkedVcr.DoLastAction() && undone)
                undone = false;
            undone = false;
            while (game.Vcr.LinkedVcr.DoLastAction() && !undone)
                continue;
            game.UpdateWithoutPhysics();
            game.ClearPhysics();
            changes = true;
        }
        /// <summary>
        /// Replaces the clipboard with clones of every selected object; pins are then pointed at
        /// the cloned polyjects through pjLookup, so a copied pin links to its copied polyjects
        /// rather than the originals.
        /// </summary>
        void onCopyClicked(object sender, EventArgs e)
        {
            if (selectedObjects.Count > 0)
            {
                copiedObjects = new List<IGameObject>(selectedObjects.Count);
                var pjLookup = new Dictionary<Polyject, Polyject>();
                foreach (var obj in selectedObjects)
                {
                    var clone = obj.Clone();
                    copiedObjects.Add(clone);
                    if (obj is Polyject)
                        pjLookup.Add((Polyject)obj, (Polyject)clone);
                }
                foreach (var obj in copiedObjects)
                {
                    if (obj is Pin)
                        ((Pin)obj).UpdateToRenamedPolyjects(pjLookup);
                }
            }
        }
        /// <summary>
        /// Copies then deletes; the delete supplies the undo point.
        /// </summary>
        void onCutClicked(object sender, EventArgs e)
        {
            onCopyClicked(sender, e);
            onDeleteClicked(sender, e);
        }
        /// <summary>
        /// Pastes fresh clones of the clipboard into this game under one undo point, and the pasted
        /// objects become the selection.
        /// </summary>
        void onPasteClicked(object sender, EventArgs e)
        {
            if (copiedObjects.Count > 0)
            {
                addUndoPoint();
                var oldCenter = centerOf(null, copiedObjects);
                // The group is shifted so its centre lands on the view centre; objects centred at
                // (50,20) with the view at (200,100) move by (150,80).
                var delta = game.ViewCenter - oldCenter;
                selectedObjects.Clear();
                var pjLookup = new Dictionary<Polyject, Polyject>();
                foreach (var obj in copiedObjects)
                {
                    // Objects copied from another game bring along any level textures this game
                    // lacks.
                    if (obj.Game != game)
                    {
                        foreach (var texKey in obj.UsedTextures)
                        {
                            if (texKey.Source == TextureSource.Level && !game.Textures.Contains(texKey))
                                game.Textures.ImportLevelTexture(texKey.Name, obj.Game.Textures.GetTexture(texKey));
                        }
                    }
                    var cloned = obj.Clone(game);
                    // The offset move is done with Vcr recording suppressed.
                    using (game.Vcr.SuppressRecording())
                    {
                        cloned.Translate(delta);
                    }
                    // Pins are held back until all polyjects are cloned, then remapped to the new
                    // clones and added in the second loop.
                    if (!(cloned is Pin))
                        game.AddObject(cloned);
                    selectedObjects.Add(cloned);
                    if (obj is Polyject)
                        pjLookup.Add((Polyject)obj, (Polyject)cloned);
                }
                foreach (var obj in selectedObjects)
                {
                    if (obj is Pin)
                    {
                        using (game.Vcr.SuppressRecording())
                        {
                            ((Pin)obj).UpdateToRenamedPolyjects(pjLookup);
                        }
                        game.AddObject(obj);
                    }
                }
            }
        }
        /// <summary>
        /// Selects every object that passes the type filters and leaves the level-properties view.
        /// </summary>
        void onSelectAllClicked(object sender, EventArgs e)
        {
            selectedObjects.Clear();
            selectedGame = null;
            selectedObjects.AddRange(game.AllObjects.Where((obj) => { return checkNotFiltered(obj); }));
        }
        /// <summary>
        /// Clears the object selection; selectedGame is left as it is.
        /// </summary>
        void onSelectNoneClicked(object sender, EventArgs e)
        {
            selectedObjects.Clear();
        }
        /// <summary>
        /// Removes every selected object under one undo point, then empties the selection.
        /// </summary>
        void onDeleteClicked(object sender, EventArgs e)
        {
            if (selectedObjects.Count > 0)
            {
                addUndoPoint();
                foreach (var obj in selectedObjects)
                    game.RemoveObject(obj);
                selectedObjects.Clear();
            }
        }
        /// <summary>
        /// The polyject is created in the dialog's OK callback, not here; it gets the chosen
        /// texture key, is moved by the view centre and becomes the only selection.
        /// </summary>
        void onNewPjClicked(object sender, EventArgs e)
        {
            app.Assets.PjDialog.SetGame(game);
            app.Controller.PushState(app.Assets.PjDialog);
            app.Assets.PjDialog.EnableAreaTolerence = true;
            app.Assets.PjDialog.OkayClickedCallback = (c, p) =>
                {
                    addUndoPoint();
                    var tik = new TextureInfoKey(app.Assets.PjDialog.Texture, 
                        app.Assets.PjDialog.Source, app.Assets.PjDialog.AreaTolerence);
                    var pj = new Polyject(game, tik, null);
                    game.Polyjects.Add(pj);
                    pj.Translate(game.ViewCenter);
                    selectedObjects.Clear();
                    selectedObjects.Add(pj);
                };
        }
        /// <summary>
        /// Characters need no dialog: one is created at once, moved by the view centre and selected
        /// alone.
        /// </summary>
        void onNewCharClicked(object sender, EventArgs e)
        {
            addUndoPoint();
            var c = new Character(game);
            game.Characters.Add(c);
            c.Translate(game.ViewCenter);
            selectedObjects.Clear();
            selectedObjects.Add(c);
        }
        /// <summary>
        /// Like a new polyject, the background is created in the OK callback with the chosen
        /// texture and no area tolerence.
        /// </summary>
        void onNewBgClicked(object sender, EventArgs e)
        {
            app.Assets.PjDialog.SetGame(game);
            app.Controller.PushState(app.Assets.PjDialog);
            app.Assets.PjDialog.EnableAreaTolerence = false;
            app.Assets.PjDialog.OkayClickedCallback = (c, p) =>
                {
                    addUndoPoint();
                    var tk = new TextureKey(app.Assets.PjDialog.Texture, app.Assets.PjDialog.Source);
                    var bg = new Background(game, tk);
                    bg.Translate(game.ViewCenter);
                    game.Backgrounds.Add(bg);
                    selectedObjects.Clear();
                    selectedObjects.Add(bg);
                };
        }
        /// <summary>
        /// The nail is placed at the centroid of the single selected polyject and becomes the only
        /// selection.
        /// </summary>
        void onNewNailClicked(object sender, EventArgs e)
        {
            if (selectedPolyjects.Count() == 1)
            {
                addUndoPoint();
                var nail = new Nail(game, selectedPolyjects.First());
                nail.Translate(selectedPolyjects.First().Polygon.Centroid);
                game.Pins.Add(nail);
                selectedObjects.Clear();
                selectedObjects.Add(nail);
            }
        }
        /// <summary>
        /// The hinge joins the first and last selected polyjects at the midpoint of their
        /// centroids; (0,0) and (10,6) put it at (5,3).
        /// </summary>
        void onNewHingeClicked(object sender, EventArgs e)
        {
            if (selectedPolyjects.Count() == 2)
            {
                addUndoPoint();
                var hinge = new Hinge(game, selectedPolyjects.First(), selectedPolyjects.Last());
                var c1 = selectedPolyjects.First().Polygon.Centroid;
                var c2 = selectedPolyjects.Last().Polygon.Centroid;
                hinge.Translate((c1 + c2) / 2.0);
                game.Pins.Add(hinge);
                selectedObjects.Clear();
                selectedObjects.Add(hinge);
            }
        }
        /// <summary>
        /// Adds an undo point before loading, then moves the loaded objects so their centre lands
        /// on the view centre and selects them.
        /// </summary>
        void onImportClicked(object sender, EventArgs e)
        {
            if (pjofd.ShowDialog() == DialogResult.OK)
            {
                app.RestoreWorkingDirectory();
                addUndoPoint();
                selectedObjects.Clear();
                var objs = loadObjects(new AbsolutePath(pjofd.FileName));
                if (!objs.IsEmpty())
                {
                    var center = centerOf(null, objs);
                    var delta = game.ViewCenter - center;
                    selectedObjects.Clear();
                    foreach (var obj in objs)
                    {
                        obj.Translate(delta);
                        selectedObjects.Add(obj);
                    }
                }
            }
            else
                app.RestoreWorkingDirectory();
        }
        /// <summary>
        /// Does nothing without a selection; otherwise asks for a library file and writes the
        /// selected objects.
        /// </summary>
        void onExportClicked(object sender, EventArgs e)
        {
            if (selectedObjects.Count == 0)
                return;
            if (pjsfd.ShowDialog() == DialogResult.OK)
            {
                app.RestoreWorkingDirectory();
                saveObjects(selectedObjects, new AbsolutePath(pjsfd.FileName));
            }
            else
                app.RestoreWorkingDirectory();
        }
        /// <summary>
        /// Testing needs a saved file; the game is then reloaded from that file, so a test after
        /// choosing No at the prompt runs the last saved version.
        /// </summary>
        void onTestClicked(object sender, EventArgs e)
        {
            if (game.Filepath == null)
                MessageBox.Show("You must save the level before it can be tested.",
                                "Unable to test.", MessageBoxButtons.OK);
            else if (!promptForChanges())
            {
                app.StartGame(Game.Game.LoadFromFile(app, game.Filepath));
            }
        }
        /// <summary>
        /// Shows the level's own properties by making the level the only selection.
        /// </summary>
        void onLevelPropsClicked(object sender, EventArgs e)
        {
            selectedObjects.Clear();
            selectedGame = game;
        }
        /// <summary>
        /// Pausing adds no undo point.
        /// </summary>
        void onPauseClicked(object sender, EventArgs e)
        {
            game.Paused = true;
        }
        /// <summary>
        /// Resuming adds an undo point first, so Undo can step back to where the simulation
        /// resumed.
        /// </summary>
        void onResumeClicked(object sender, EventArgs e)
        {
            addUndoPoint();
            game.Paused = false;
        }
    }
}
