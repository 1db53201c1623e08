/*
 * Builds a GUI tree from a serialized node tree. The constructor first fills the master's own
 * settings, then deserializes the node at path Root into the root control and lays it out.
 * deserializeGui reads each node's Type, creates the object and registers it under its Tag.
 * handlePostDeserialization then recurses into a drop button's Target or a box's Children, so the
 * whole tree is built depth-first. Tagged controls and their source nodes stay available through
 * GetTaggedGui and GetTaggedNode, and drop-button targets also join the master's drop targets.
 */
using System;
using System.Collections.Generic;
using Ixmeno.Graphics;
using Ixmeno.Input;
using Ixmeno.Cursors;
using Ixmeno.Time;
using Ixmeno.Application;
using Ixmeno.Serialization;
using Ixmeno.TreeData;
using Ixmeno.Audio;
using Ixmeno.Geometry.Dim2;
using System.Reflection;

namespace Ixmeno.Gui
{
    public class AutoMenu : GuiMaster
    {
        /// <summary>
        /// Pairs a tagged control with the node it was built from; GetTaggedNode returns the node.
        /// </summary>
        private struct TaggedGuiInfo
        {
            public IGui Gui;
            public INode SourceNode;

            public TaggedGuiInfo(IGui gui, INode sourceNode)
            {
                Gui = gui;
                SourceNode = sourceNode;
            }
        }

        private IGuiRenderer guiRenderer;

        public AutoMenu(Serializer ser, INode node, Display dis,
            Mouse mouse, Keyboard kb, Clock clock, CursorManager cm,
            Squawker squawker, IVolumeController volController)
            : this(ser, node, dis, mouse, kb, clock, cm, squawker,
            volController, null)
        {
        }

        /// <summary>
        /// Keyed by tag plus tagAppend. As a field initializer it runs before the constructor body,
        /// so the dictionary exists when deserialization starts.
        /// </summary>
        private Dictionary<string, TaggedGuiInfo> taggedGuis =
            new Dictionary<string, TaggedGuiInfo>();

        public AutoMenu(Serializer ser, INode node, Display dis,
            Mouse mouse, Keyboard kb, Clock clock, CursorManager cm,
            Squawker squawker, IVolumeController volController,
            IGuiRenderer guiRenderer)
            : base(dis, mouse, kb, clock, cm, squawker, volController)
        {
            // Stored before deserialization because handlePostDeserialization reads it for every
            // control it builds.
            this.guiRenderer = guiRenderer;

            // Master settings
            ser.TreeFill(this, node, false);

            // Populate root
            INode rootNode;
            if (node.TryFindAtPath("Root", out rootNode))
            {
                Root = deserializeGui(ser, rootNode, "");
                positionRoot(dis);
                // The root control is given the supplied renderer after deserialization, or the
                // basic renderer when none was given.
                if (Root is Control)
                {
                    ((Control)Root).GuiRenderer = guiRenderer ?? BasicGuiRenderer.Instance;
                }
            }
        }

        public IGui GetTaggedGui(string tag)
        {
            if (!taggedGuis.ContainsKey(tag))
            {
                throw new KeyNotFoundException("Gui with " +
                    "tag '" + tag + "' not found.");
            }

            return taggedGuis[tag].Gui;
        }

        public INode GetTaggedNode(string tag)
        {
            if (!taggedGuis.ContainsKey(tag))
            {
                throw new KeyNotFoundException("Gui with " +
                    "tag '" + tag + "' not found.");
            }

            return taggedGuis[tag].SourceNode;
        }

        /// <summary>
        /// Walks DropTargets from the last added down. It returns false on reaching stop and true
        /// at the first target that reacted. If neither happens, the base check runs, and that
        /// check also consults the root.
        /// </summary>
        protected override bool checkChildReacted(IGui stop)
        {
            for (int i = DropTargets.Count; i-->0; )
            {
                IGui cur = DropTargets[i];

                if (cur == stop)
                {
                    return false;
                }
                if (cur.Reacted)
                {
                    return true;
                }
            }

            return base.checkChildReacted(stop);
        }

        protected IGui deserializeGui(Serializer ser, INode node, string tagAppend)
        {
            string tag = null;
            string typeName = ser.TreeDeserialize<string>(node, "Type");
            IGui gui = deserializeType(ser, node, typeName);
            INode tagNode;

            // Deserialize tag, and place in taggedGuis
            if (node.TryFindAtPath("Tag", out tagNode))
            {
                // Example: Tag "ok" with tagAppend "2" registers the key "ok2". Dictionary.Add
                // throws ArgumentException if that key already exists, so each tag must be unique
                // once the suffix is added.
                tag = ser.TreeDeserialize<string>(tagNode) + tagAppend;
                TaggedGuiInfo info = new TaggedGuiInfo(gui, node);
                taggedGuis.Add(tag, info);
            }

            handlePostDeserialization(ser, node, gui, tag, tagAppend);

            // Return created gui
            return gui;
        }

        protected virtual IGui deserializeType(Serializer ser, INode node, string typeString)
        {
            // Type names resolve in the Ixmeno.Gui namespace, case-insensitively; an unknown
            // name throws.
            object obj = ser.TreeDeserialize(node, Type.GetType(
                "Ixmeno.Gui." + typeString, true, ignoreCase: true));
            if (!(obj is IGui))
            {
                throw new DeserializeException("The specified type is not an IGui.");
            }

            return (IGui)obj;
        }

        protected virtual void handlePostDeserialization(Serializer ser,
            INode node, IGui gui, string tag, string tagAppend)
        {
            Type type = gui.GetType();

            // Handle IDropButtons by checking the target
            if (gui is IDropButton)
            {
                INode targetNode;
                if (node.TryFindAtPath("Target", out targetNode))
                {
                    IGui target = deserializeGui(ser, targetNode, tagAppend);
                    // Target is set through reflection on the runtime type. If that type has no
                    // public Target property, GetProperty returns null and the call throws.
                    type.GetProperty("Target").SetValue(gui, target, null);
                    // The target is kept in the master's drop-target list rather than in the tree,
                    // so GuiMaster draws it above the root and gives it input first.
                    this.AddDropTarget(target);
                }
            }
            // Handle IBoxes by checking Children
            else if (gui is IBox)
            {
                INode childrenNode;
                if (node.TryFindAtPath("Children", out childrenNode) &&
                    childrenNode is Parent)
                {
                    // Children are added in node order. A Children node that is not a Parent is
                    // ignored.
                    Parent childNodes = (Parent)childrenNode;

                    for (int i = 0; i < childNodes.Count; i++)
                    {
                        IGui child = deserializeGui(ser, childNodes[i], tagAppend);
                        type.GetMethod("Add").Invoke(gui, new object[] { child });
                    }
                }
            }

            // When no renderer was given, controls keep their own renderer; the constructor then
            // gives only the root the basic renderer.
            if (gui is Control && guiRenderer != null)
            {
                Control ctrl = (Control)gui;
                ctrl.GuiRenderer = guiRenderer;
            }
        }

    } // class AutoMenu : GuiMaster

} // namespace Ixmeno.Gui
