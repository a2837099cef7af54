/*
 * Serves as a single shared serializer for a fixed set of GUI control types, including closed
 * constructions of several generic controls. CanRead reuses the CanWrite type test, so reading and
 * writing accept the same types. Write relies entirely on reflective writing. Read first
 * constructs the control from its "Settings" entry, directly for plain types and through a
 * reflected constructor for closed generics. It then lets reflective reading fill the remaining
 * members. Any other type throws NotSupportedException.
 */
#region

using System;
using System.Reflection;
using Halfling.Gui;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

#endregion

namespace Halfling.Factories
{
    public class GuiFactory : IGenericSerializer, IGenericDeserializer
    {
        #region Singleton Instance

        /// <summary>
        /// The private constructor means Instance is the only object of this class.
        /// </summary>
        private GuiFactory()
        {
        }

        public static readonly GuiFactory Instance = new GuiFactory();

        #endregion

        #region Public Methods

        #region Generic (Factory) Methods

        public bool CanWrite(Type type)
        {
            if (type == null)
            {
                // A null type is rejected here and, through CanRead, on the read side as well.
                throw new ArgumentNullException ("type");
            }
			// Each generic test accepts only closed constructed types. For example,
			// ListBox<string> passes, while the definition ListBox<> and an open ListBox<T> fail.
			// DataBox is accepted only in its generic form.
			return type == typeof(Control)
				|| type == typeof(Button)
				|| type == typeof(InputButton)
				|| type == typeof(ListButton)
				|| type == typeof(ColorButton)
				|| type == typeof(SelectableButton)
				|| type == typeof(CheckButton)
				|| type == typeof(DropButton)
				||
				(type.IsGenericType
				&& !type.ContainsGenericParameters
				&& !type.IsGenericTypeDefinition
				&& type.GetGenericTypeDefinition() == typeof(DropButton<>))
				|| type == typeof(ListDropper)
				||
				(type.IsGenericType
				&& !type.ContainsGenericParameters
				&& !type.IsGenericTypeDefinition
				&& type.GetGenericTypeDefinition() == typeof(ListDropper<,>))
				|| type == typeof(ColorDropper)
				|| type == typeof(Label)
				|| type == typeof(VerticalScrollbar)
				|| type == typeof(HorizontalScrollbar)
				|| type == typeof(Box)
				||
				(type.IsGenericType
				&& !type.ContainsGenericParameters
				&& !type.IsGenericTypeDefinition
				&& type.GetGenericTypeDefinition() == typeof(Box<>))
				|| type == typeof(ListBox)
				|| type == typeof(ListBox)
				||
				(type.IsGenericType
				&& !type.ContainsGenericParameters
				&& !type.IsGenericTypeDefinition
				&& type.GetGenericTypeDefinition() == typeof(ListBox<>))
				||
				(type.IsGenericType
				&& !type.ContainsGenericParameters
				&& !type.IsGenericTypeDefinition
				&& type.GetGenericTypeDefinition() == typeof(DataBox<>))
				|| type == typeof(Grid)
				||
				(type.IsGenericType
				&& !type.ContainsGenericParameters
				&& !type.IsGenericTypeDefinition
				&& type.GetGenericTypeDefinition() == typeof(Grid<>))
				|| type == typeof(SelectionGroup)
				|| type == typeof(GuiMaster);
        }

        public bool CanRead(Type type)
        {
            // Any type this accepts also has a branch in Read.
            return CanWrite(type);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            // The type argument is not consulted; every supported control is written reflectively.
            writer.ReflectiveWrite(obj, progressTracker);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            object ret;
            // The branches are tested in order, each reading the settings type its constructor
            // takes. ListButton, ColorButton and SelectableButton all take Button.ButtonSettings.
            if (type == typeof(Control))
            {
                ret = new Control(reader.Read<Control.ControlSettings>("Settings"));
            }
            else if (type == typeof(Button))
            {
                ret = new Button(reader.Read<Button.ButtonSettings>("Settings"));
            }
            else if (type == typeof(InputButton))
            {
                ret = new InputButton(reader.Read<InputButton.InputButtonSettings>("Settings"));
            }
            else if (type == typeof(ListButton))
            {
                ret = new ListButton(reader.Read<Button.ButtonSettings>("Settings"));
            }
            else if (type == typeof(ColorButton))
            {
                ret = new ColorButton(reader.Read<Button.ButtonSettings>("Settings"));
            }
            else if (type == typeof(SelectableButton))
            {
                ret = new SelectableButton(reader.Read<Button.ButtonSettings>("Settings"));
            }
            else if (type == typeof(CheckButton))
            {
                ret = new CheckButton(reader.Read<CheckButton.CheckButtonSettings>("Settings"));
            }
			else if (type == typeof(DropButton))
            {
                ret = new DropButton(reader.Read<DropButton.DropButtonSettings>("Settings"));
            }
			else if (type.IsGenericType
			         && !type.ContainsGenericParameters
			         && !type.IsGenericTypeDefinition
			         && type.GetGenericTypeDefinition() == typeof(DropButton<>))
			{
				// GetConstructor with this array finds a public instance constructor taking
				// exactly one DropButtonSettings argument.
				var constructor = type.GetConstructor(new Type[]{typeof(DropButton.DropButtonSettings)});
				if (constructor == null)
				{
					// This is reached only when a closed DropButton<> construction lacks that
					// constructor; in that case no settings have been read yet.
					throw new Exception("Internal error: Could not find constructor.");
				}
				// Invoke passes the freshly read settings and returns the new control as object.
				ret = constructor.Invoke(new object[]{reader.Read<DropButton.DropButtonSettings>("Settings")});
			}
            else if (type == typeof(ListDropper))
            {
                // ListDropper and ColorDropper reuse DropButton's settings type rather than one of
                // their own.
                ret = new ListDropper(reader.Read<DropButton.DropButtonSettings>("Settings"));
            }
			else if (type.IsGenericType
			         && !type.ContainsGenericParameters
			         && !type.IsGenericTypeDefinition
			         && type.GetGenericTypeDefinition() == typeof(ListDropper<,>))
			{
				// ListDropper<,> is constructed through the same one-argument DropButtonSettings
				// constructor as DropButton<>.
				var constructor = type.GetConstructor(new Type[]{typeof(DropButton.DropButtonSettings)});
				if (constructor == null)
				{
					throw new Exception("Internal error: Could not find constructor.");
				}
				ret = constructor.Invoke(new object[]{reader.Read<DropButton.DropButtonSettings>("Settings")});
			}
            else if (type == typeof(ColorDropper))
            {
                ret = new ColorDropper(reader.Read<DropButton.DropButtonSettings>("Settings"));
            }
            else if (type == typeof(Label))
            {
                ret = new Label(reader.Read<Label.LabelSettings>("Settings"));
            }
            else if (type == typeof(VerticalScrollbar))
            {
                // Both scrollbar orientations share Scrollbar.ScrollbarSettings.
                ret = new VerticalScrollbar(reader.Read<Scrollbar.ScrollbarSettings>("Settings"));
            }
            else if (type == typeof(HorizontalScrollbar))
            {
                ret = new HorizontalScrollbar(reader.Read<Scrollbar.ScrollbarSettings>("Settings"));
            }
            else if (type == typeof(Box))
            {
                ret = new Box(reader.Read<Box.BoxSettings>("Settings"));
            }
			else if (type.IsGenericType
			         && !type.ContainsGenericParameters
			         && !type.IsGenericTypeDefinition
			         && type.GetGenericTypeDefinition() == typeof(Box<>))
			{
				// Box<>, ListBox<> and DataBox<> are all built through a constructor taking
				// Box.BoxSettings.
				var constructor = type.GetConstructor(new Type[]{typeof(Box.BoxSettings)});
				if (constructor == null)
				{
					throw new Exception("Internal error: Could not find constructor.");
				}
				ret = constructor.Invoke(new object[]{reader.Read<Box.BoxSettings>("Settings")});
			}
            else if (type == typeof(ListBox))
            {
                // ListBox is built from the plain Box settings type.
                ret = new ListBox(reader.Read<Box.BoxSettings>("Settings"));
            }
			else if (type.IsGenericType
			         && !type.ContainsGenericParameters
			         && !type.IsGenericTypeDefinition
			         && type.GetGenericTypeDefinition() == typeof(ListBox<>))
			{
				var constructor = type.GetConstructor(new Type[]{typeof(Box.BoxSettings)});
				if (constructor == null)
				{
					throw new Exception("Internal error: Could not find constructor.");
				}
				ret = constructor.Invoke(new object[]{reader.Read<Box.BoxSettings>("Settings")});
			}
			else if (type.IsGenericType
			         && !type.ContainsGenericParameters
			         && !type.IsGenericTypeDefinition
			         && type.GetGenericTypeDefinition() == typeof(DataBox<>))
			{
				var constructor = type.GetConstructor(new Type[]{typeof(Box.BoxSettings)});
				if (constructor == null)
				{
					throw new Exception("Internal error: Could not find constructor.");
				}
				ret = constructor.Invoke(new object[]{reader.Read<Box.BoxSettings>("Settings")});
			}
            else if (type == typeof(Grid))
            {
                ret = new Grid(reader.Read<Grid.GridSettings>("Settings"));
            }
			else if (type.IsGenericType
			         && !type.ContainsGenericParameters
			         && !type.IsGenericTypeDefinition
			         && type.GetGenericTypeDefinition() == typeof(Grid<>))
			{
				// Grid<> needs a constructor taking Grid.GridSettings.
				var constructor = type.GetConstructor(new Type[]{typeof(Grid.GridSettings)});
				if (constructor == null)
				{
					throw new Exception("Internal error: Could not find constructor.");
				}
				ret = constructor.Invoke(new object[]{reader.Read<Grid.GridSettings>("Settings")});
			}
			else if (type == typeof(SelectionGroup))
			{
				// SelectionGroup and GuiMaster read no "Settings" entry and use parameterless
				// constructors.
				ret = new SelectionGroup();
			}
            else if (type == typeof(GuiMaster))
            {
                ret = new GuiMaster();
            }
            else
            {
                // This matches the types CanRead rejects, apart from null, which throws
                // NullReferenceException on an earlier type test here.
                throw new NotSupportedException("Unknown type \"" + type.FullName + "\".");
            }
            // Construction from settings comes first, then reflective reading fills the object's
            // remaining serialized members.
            reader.ReflectiveRead(ret, false, progressTracker);
            return ret;
        }

        #endregion

        #endregion
    }
}
