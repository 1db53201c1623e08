/*
 * Turns GUI controls into serialized data and back for the serializer. The serializer first asks
 * CanSerialize or CanDeserialize whether a type is handled. Serialize then dumps the object's
 * members, and Deserialize runs the matching constructor with the saved "Settings" entry and the
 * factory's display, then fills in the rest. The services given to the constructor are held for
 * the factory's lifetime and read only while deserializing. A type is matched by exact identity,
 * so a subclass that is not listed is declined.
 */
using System; using Ixmeno.Graphics; using Ixmeno.Geometry.Dim3; using Ixmeno.Serialization;
using System.Reflection;
using Ixmeno.Geometry;
using Ixmeno.Geometry.Dim2; using DorsaTor;
using Ixmeno.Gui;
using Ixmeno.Cursors;
using Ixmeno.Input;
using Ixmeno.Time;
using Ixmeno.Audio;

namespace Ixmeno.Factories
{
    /// <summary>
    /// Rebuilds GUI controls from saved data, giving each the display and input services it needs
    /// but cannot store. CanSerialize and Deserialize must list the same types.
    /// </summary>
    public class GuiFactory : IGenericSerializer, IGenericDeserializer
    {
        /// <summary>
        /// Passed to every control constructor except those of Control and SelectionGroup, which
        /// take no display.
        /// </summary>
        Display dis;
        /// <summary>
        /// This field and the next five reach only the GuiMaster constructor; no other control
        /// receives them.
        /// </summary>
        Mouse mouse;
        Keyboard kb;
        Clock clock;
        CursorManager cm;
        Squawker squawker;
        IVolumeController volController;

        /// <summary>
        /// Each argument is stored unchanged and read only later, inside Deserialize.
        /// </summary>
        public GuiFactory(Display dis, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, IVolumeController volController)
        {
            this.dis = dis;
            this.mouse = mouse;
            this.kb = kb;
            this.clock = clock;
            this.cm = cm;
            this.squawker = squawker;
            this.volController = volController;
        }

        /// <summary>
        /// Checks use type equality rather than assignability. For example, DropButton&lt;int&gt;
        /// passes the generic test, but the open DropButton&lt;&gt; fails because
        /// ContainsGenericParameters is true for it.
        /// </summary>
        public bool CanSerialize(Serializer s, Type type)
        {
            // Each check returns true on its own, so the order of these lines does not change the
            // result.
            if (type == typeof(Control)) return true;
            if (type == typeof(Button)) return true;
            if (type == typeof(InputButton)) return true;
            if (type == typeof(ListButton)) return true;
            if (type == typeof(ColorButton)) return true;
            if (type == typeof(SelectableButton)) return true;
            if (type == typeof(CheckButton)) return true;
            if (type == typeof(DropButton)) return true;
            // Generic controls match only when closed, like DropButton<int>; open definitions are
            // rejected because they cannot be built.
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(DropButton<>)) return true;
            if (type == typeof(ListDropper)) return true;
            // ListDropper<,> has two type parameters; any fully closed pair, such as
            // ListDropper<string, int>, is accepted.
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ListDropper<,>)) return true;
            if (type == typeof(ColorDropper)) return true;
            if (type == typeof(Label)) return true;
            if (type == typeof(VerticalScrollbar)) return true;
            if (type == typeof(HorizontalScrollbar)) return true;
            if (type == typeof(Box)) return true;
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Box<>)) return true;
            if (type == typeof(ListBox)) return true;
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ListBox<>)) return true;
            // Only closed DataBox<> types are accepted; no non-generic DataBox check appears in
            // the list.
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(DataBox<>)) return true;
            if (type == typeof(Grid)) return true;
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Grid<>)) return true;
            if (type == typeof(SelectionGroup)) return true;
            // GuiMaster is built in Deserialize from the factory's stored services rather than
            // from a saved settings entry.
            if (type == typeof(GuiMaster)) return true;

            // Every other type is declined, including open generic definitions and any unlisted
            // subclass of a listed control.
            return false;
        }

        /// <summary>
        /// Reading accepts exactly the types writing does, keeping the two lists in step.
        /// </summary>
        public bool CanDeserialize(Serializer s, Type type)
        {
            return CanSerialize(s, type);
        }

        public void Serialize(Serializer s, SerialWriter stream, object obj, ProgressTracker progressTracker)
        {
            // Writes the object's members with no extra header; Deserialize relies on the settings
            // being a member named "Settings".
            stream.Dump(s, obj, "", progressTracker);
        }

        /// <summary>
        /// The type must be one that CanDeserialize accepts. Any other type reaches the final else,
        /// which throws NotSupportedException with the type's full name.
        /// </summary>
        public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
        {
            // Every branch below either assigns obj or throws, so obj is always set before Fill
            // runs.
            object obj;

            // Each control is first built from its "Settings" entry, since constructors need
            // settings and the display; all other members are filled after.
            if (type == typeof(Control)) obj = new Control(stream.Read<Control.ControlSettings>(s, "Settings")); else
            if (type == typeof(Button)) obj = new Button(dis, stream.Read<Button.ButtonSettings>(s, "Settings")); else
            if (type == typeof(InputButton)) obj = new InputButton(dis, stream.Read<InputButton.InputButtonSettings>(s, "Settings")); else
            if (type == typeof(ListButton)) obj = new ListButton(dis, stream.Read<Button.ButtonSettings>(s, "Settings")); else
            if (type == typeof(ColorButton)) obj = new ColorButton(dis, stream.Read<Button.ButtonSettings>(s, "Settings")); else
            if (type == typeof(SelectableButton)) obj = new SelectableButton(dis, stream.Read<Button.ButtonSettings>(s, "Settings")); else
            if (type == typeof(CheckButton)) obj = new CheckButton(dis, stream.Read<CheckButton.CheckButtonSettings>(s, "Settings")); else
            if (type == typeof(DropButton)) obj = new DropButton(dis, stream.Read<DropButton.DropButtonSettings>(s, "Settings")); else
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(DropButton<>))
            {
                // Closed generic types cannot be named here, so the constructor is found by
                // reflection; it must take exactly a Display and the settings type.
                var ctor = type.GetConstructor(new Type[] { typeof(Display), typeof(DropButton.DropButtonSettings) });
                // The closed type must have a public constructor with exactly the parameters
                // (Display, DropButtonSettings). GetConstructor returns null when there is none,
                // and calling Invoke on that null throws.
                obj = ctor.Invoke(new object[] { dis, stream.Read<DropButton.DropButtonSettings>(s, "Settings") });
            }
            else
            if (type == typeof(ListDropper)) obj = new ListDropper(dis, stream.Read<DropButton.DropButtonSettings>(s, "Settings")); else
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ListDropper<,>))
            {
                // The closed ListDropper types reuse DropButtonSettings, just as the non-generic
                // ListDropper does.
                var ctor = type.GetConstructor(new Type[] { typeof(Display), typeof(DropButton.DropButtonSettings) });
                // Settings are read before Invoke runs, so the "Settings" entry is used during
                // construction, ahead of the Fill step.
                obj = ctor.Invoke(new object[] { dis, stream.Read<DropButton.DropButtonSettings>(s, "Settings") });
            }
            else
            if (type == typeof(ColorDropper)) obj = new ColorDropper(dis, stream.Read<DropButton.DropButtonSettings>(s, "Settings")); else
            if (type == typeof(Label)) obj = new Label(dis, stream.Read<Label.LabelSettings>(s, "Settings")); else
            if (type == typeof(VerticalScrollbar)) obj = new VerticalScrollbar(dis, stream.Read<Scrollbar.ScrollbarSettings>(s, "Settings")); else
            if (type == typeof(HorizontalScrollbar)) obj = new HorizontalScrollbar(dis, stream.Read<Scrollbar.ScrollbarSettings>(s, "Settings")); else
            if (type == typeof(Box)) obj = new Box(dis, stream.Read<Box.BoxSettings>(s, "Settings")); else
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Box<>))
            {
                // Box<T> is looked up with the same (Display, BoxSettings) signature as the
                // non-generic Box constructor.
                var ctor = type.GetConstructor(new Type[] { typeof(Display), typeof(Box.BoxSettings) });
                obj = ctor.Invoke(new object[] { dis, stream.Read<Box.BoxSettings>(s, "Settings") });
            }
            else
            if (type == typeof(ListBox)) obj = new ListBox(dis, stream.Read<Box.BoxSettings>(s, "Settings")); else
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(ListBox<>))
            {
                // ListBox<T> also takes BoxSettings, matching the non-generic ListBox.
                var ctor = type.GetConstructor(new Type[] { typeof(Display), typeof(Box.BoxSettings) });
                obj = ctor.Invoke(new object[] { dis, stream.Read<Box.BoxSettings>(s, "Settings") });
            }
            else
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(DataBox<>))
            {
                // DataBox<T> shares the BoxSettings signature, so all Box-family generics rely on
                // the same constructor shape.
                var ctor = type.GetConstructor(new Type[] { typeof(Display), typeof(Box.BoxSettings) });
                obj = ctor.Invoke(new object[] { dis, stream.Read<Box.BoxSettings>(s, "Settings") });
            }
            else
            if (type == typeof(Grid)) obj = new Grid(dis, stream.Read<Grid.GridSettings>(s, "Settings")); else
            if (type.IsGenericType && !type.ContainsGenericParameters && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == typeof(Grid<>))
            {
                // Grid<T> pairs with GridSettings, the same settings type the non-generic Grid
                // reads.
                var ctor = type.GetConstructor(new Type[] { typeof(Display), typeof(Grid.GridSettings) });
                obj = ctor.Invoke(new object[] { dis, stream.Read<Grid.GridSettings>(s, "Settings") });
            }
            else
            if (type == typeof(SelectionGroup)) obj = new SelectionGroup(); else
            if (type == typeof(GuiMaster)) obj = new GuiMaster(dis, mouse, kb, clock, cm, squawker, volController);
            else throw new NotSupportedException("Unknown type \"" + type.FullName + "\".");

            // Fills the remaining serialized members into the already built object, after
            // constructor setup.
            stream.Fill(s, obj, false);

            // The returned object carries its constructor state plus every member applied by Fill.
            return obj;
        }
    }
}
