/*
 * Declares the game's named input bindings as static fields, each created from the preferences
 * returned by SettingsFile.GetPrefs() under a string name, with default keyboard and mouse
 * buttons. Most world-facing bindings carry an enabled-condition lambda that reads the
 * WorldMouseInputEnabled flag and, for right-click roles, Settings.RightClickDeselect. Because the
 * lambdas read these values each time they run, changing them at runtime enables or disables the
 * whole group together. Field initializers run in declaration order, and then the static
 * constructor builds the PlayAs list. Bindings used for panning, selecting and building also pass
 * the ViewController input bucket to AddInputScaling.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Halfling.Collections;
using Halfling.Input;

namespace ZennoVik
{
	static class Inputs
	{

		private static readonly InputButton s_worldMouseInputEnabled = new ConstantInputButton(false);

		/// <summary>
		/// Escape through SuppressSelfDestructConfirmation have no enabled condition, so they
		/// respond whatever WorldMouseInputEnabled holds.
		/// </summary>
		public static readonly InputButton Escape = SettingsFile.GetPrefs().NewButtonBinding("Escape", keyboardButtons: Keyboard.Escape);
		public static readonly InputButton SaveGame = SettingsFile.GetPrefs().NewButtonBinding("SaveGame", keyboardButtons: Keyboard.Semicolon);
		public static readonly InputButton QuickSave = SettingsFile.GetPrefs().NewButtonBinding("QuickSave", keyboardButtons: Keyboard.F5);
		public static readonly InputButton QuickLoad = SettingsFile.GetPrefs().NewButtonBinding("QuickLoad", keyboardButtons: Keyboard.F9);
		public static readonly InputButton ToggleUI = SettingsFile.GetPrefs().NewButtonBinding("ToggleUI", keyboardButtons: Keyboard.P);
		public static readonly InputButton SuppressSelfDestructConfirmation = SettingsFile.GetPrefs().NewButtonBinding("SuppressSelfDestructConfirmation", keyboardButtons: Keyboard.LeftShift, mouseButtons: MouseButtonType.LeftButton);

		/// <summary>
		/// Defaults to Return and the left mouse button with no enabled condition, so it still
		/// responds while world mouse input is off.
		/// </summary>
		public static readonly InputButton ExecuteSelectionState = SettingsFile.GetPrefs().NewButtonBinding("ExecuteSelectionState", keyboardButtons: Keyboard.Return, mouseButtons: MouseButtonType.LeftButton);
		/// <summary>
		/// The right mouse button is split by Settings.RightClickDeselect: when it is true this
		/// binding is enabled and DragView and RotateClick are disabled, and when it is false the
		/// reverse holds. Every one of these also requires WorldMouseInputEnabled.
		/// </summary>
		public static readonly InputButton ClearSelectionState = SettingsFile.GetPrefs().NewButtonBinding("ClearSelectionState", mouseButtons: MouseButtonType.RightButton ).WithEnabledCondition(() => WorldMouseInputEnabled && Settings.RightClickDeselect);
		/// <summary>
		/// The pan and zoom buttons pass the ViewController bucket (1) to AddInputScaling and then
		/// attach the WorldMouseInputEnabled gate to the scaled result.
		/// </summary>
		public static readonly InputButton PanLeft = SettingsFile.GetPrefs().NewButtonBinding("PanLeft", keyboardButtons: Keyboard.Left).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton PanRight = SettingsFile.GetPrefs().NewButtonBinding("PanRight", keyboardButtons: Keyboard.Right).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton PanUp = SettingsFile.GetPrefs().NewButtonBinding("PanUp", keyboardButtons: Keyboard.Up).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton PanDown = SettingsFile.GetPrefs().NewButtonBinding("PanDown", keyboardButtons: Keyboard.Down).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton ZoomIn = SettingsFile.GetPrefs().NewButtonBinding("ZoomIn", keyboardButtons: Keyboard.PageUp).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton ZoomOut = SettingsFile.GetPrefs().NewButtonBinding("ZoomOut", keyboardButtons: Keyboard.PageDown).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		/// <summary>
		/// Built from two delegates: the first reads the mouse wheel's current velocity and the
		/// second reads its PrevValue. Each delegate returns 0 while WorldMouseInputEnabled is
		/// false and negates the value when Settings.InvertMouseWheelZoom is set. Example: a wheel
		/// velocity of 3 with inversion on gives -3, and 0 whenever world input is disabled, so the
		/// current and previous readings always follow the same sign rule.
		/// </summary>
		public static readonly InputAxis WheelZoom = new DelegatedScaledInputAxis(() => WorldMouseInputEnabled ? (Settings.InvertMouseWheelZoom ? -Halfling.App.Mouse.WheelVelocity : Halfling.App.Mouse.WheelVelocity) : 0, () => WorldMouseInputEnabled ? (Settings.InvertMouseWheelZoom ? -Halfling.App.Mouse.WheelVelocity.PrevValue : Halfling.App.Mouse.WheelVelocity.PrevValue) : 0).AddInputScaling(InputBuckets.ViewController);
		/// <summary>
		/// Enabled only when RightClickDeselect is false, so it never shares the right mouse button
		/// with ClearSelectionState.
		/// </summary>
		public static readonly InputButton DragView = SettingsFile.GetPrefs().NewButtonBinding("DragView", mouseButtons: MouseButtonType.RightButton).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled && !Settings.RightClickDeselect);
		/// <summary>
		/// FocusMode and FocusSelected both default to F. FocusSelected also answers the middle
		/// mouse button, which AppendFocus pairs with Left Shift.
		/// </summary>
		public static readonly InputButton FocusMode = SettingsFile.GetPrefs().NewButtonBinding("FocusMode", keyboardButtons: Keyboard.F).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton FocusSelected = SettingsFile.GetPrefs().NewButtonBinding("FocusSelected", keyboardButtons: Keyboard.F, mouseButtons: MouseButtonType.MiddleButton).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton AppendFocus = SettingsFile.GetPrefs().NewButtonBinding("AppendFocus", keyboardButtons: Keyboard.LeftShift, mouseButtons: MouseButtonType.MiddleButton).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		/// <summary>
		/// The pause and speed controls have no enabled condition and keep working while world
		/// mouse input is off.
		/// </summary>
		public static readonly InputButton PauseToggle = SettingsFile.GetPrefs().NewButtonBinding("PauseToggle", keyboardButtons: Keyboard.Space);
		public static readonly InputButton IncreaseSpeed = SettingsFile.GetPrefs().NewButtonBinding("IncreaseSpeed", keyboardButtons: Keyboard.OemPeriod);
		public static readonly InputButton DecreaseSpeed = SettingsFile.GetPrefs().NewButtonBinding("DecreaseSpeed", keyboardButtons: Keyboard.OemComma);

		public static readonly InputButton DragSelectShips = SettingsFile.GetPrefs().NewButtonBinding("DragSelectShips", mouseButtons: MouseButtonType.LeftButton).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton AppendShipSelection = SettingsFile.GetPrefs().NewButtonBinding("AppendShipSelection", keyboardButtons: Keyboard.LeftShift).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		/// <summary>
		/// Unlike the selection bindings above it, this adds no input scaling, only the
		/// WorldMouseInputEnabled gate. Its right mouse default is not tied to RightClickDeselect.
		/// </summary>
		public static readonly InputButton IssueCommand = SettingsFile.GetPrefs().NewButtonBinding("IssueCommand", keyboardButtons: Keyboard.Return, mouseButtons: MouseButtonType.RightButton).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton AdjustCommandWidget = SettingsFile.GetPrefs().NewButtonBinding("AdjustCommandWidget", keyboardButtons: Keyboard.LeftShift, mouseButtons: MouseButtonType.LeftButton).WithEnabledCondition(() => false);
		public static readonly InputButton DeleteCommandWidget = SettingsFile.GetPrefs().NewButtonBinding("DeleteCommandWidget", keyboardButtons: Keyboard.Delete, mouseButtons: MouseButtonType.LeftButton).WithEnabledCondition(() => false);

		/// <summary>
		/// BuildOpen and BuildClose both default to B but are created as separate bindings, each
		/// under its own name.
		/// </summary>
		public static readonly InputButton BuildOpen = SettingsFile.GetPrefs().NewButtonBinding("BuildOpen", keyboardButtons: Keyboard.B).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton BuildClose = SettingsFile.GetPrefs().NewButtonBinding("BuildClose", keyboardButtons: Keyboard.B).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		/// <summary>
		/// PreferBlueprints and EraseMode both default to Left Alt, while GrabPart, GrabDontClear
		/// and FiveAtATime all default to Left Shift.
		/// </summary>
		public static readonly InputButton PreferBlueprints = SettingsFile.GetPrefs().NewButtonBinding("PreferBlueprints", keyboardButtons: Keyboard.LeftAlt).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton ToggleBlueprints = SettingsFile.GetPrefs().NewButtonBinding("ToggleBlueprints", keyboardButtons: Keyboard.Tab).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton Construct = SettingsFile.GetPrefs().NewButtonBinding("Construct", keyboardButtons: Keyboard.Return).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton RotateLeft = SettingsFile.GetPrefs().NewButtonBinding("RotateLeft", keyboardButtons: Keyboard.Z).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton RotateRight = SettingsFile.GetPrefs().NewButtonBinding("RotateRight", keyboardButtons: Keyboard.X).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton GrabPart = SettingsFile.GetPrefs().NewButtonBinding("GrabPart", keyboardButtons: Keyboard.LeftShift).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton DeleteGrabbedPart = SettingsFile.GetPrefs().NewButtonBinding("DeleteGrabbedPart", keyboardButtons: Keyboard.Delete).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		/// <summary>
		/// Uses the right mouse button with only the WorldMouseInputEnabled gate, whereas
		/// RotateClick on the same button also requires RightClickDeselect to be false.
		/// </summary>
		public static readonly InputButton ErasePart = SettingsFile.GetPrefs().NewButtonBinding("ErasePart", mouseButtons: MouseButtonType.RightButton).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(()=> WorldMouseInputEnabled);
		public static readonly InputButton Undo = SettingsFile.GetPrefs().NewButtonBinding("Undo", keyboardButtons: new[] { Keyboard.LeftControl, Keyboard.Z }).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(()=> WorldMouseInputEnabled);
		public static readonly InputButton Redo = SettingsFile.GetPrefs().NewButtonBinding("Redo", keyboardButtons: new[] { Keyboard.LeftControl, Keyboard.Y, Keyboard.LeftControl, Keyboard.LeftShift, Keyboard.Z }).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(()=> WorldMouseInputEnabled);
		public static readonly InputButton EraseMode = SettingsFile.GetPrefs().NewButtonBinding("EraseMode", keyboardButtons: Keyboard.LeftAlt).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(()=> WorldMouseInputEnabled);
		public static readonly InputButton GrabDontDelete = SettingsFile.GetPrefs().NewButtonBinding("GrabDontDelete", keyboardButtons: Keyboard.LeftControl).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton GrabDontClear = SettingsFile.GetPrefs().NewButtonBinding("GrabDontClear", keyboardButtons: Keyboard.LeftShift).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton RotateClick = SettingsFile.GetPrefs().NewButtonBinding("RotateClick", mouseButtons: MouseButtonType.RightButton).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(()=> WorldMouseInputEnabled && !Settings.RightClickDeselect);
		public static readonly InputButton RepairOpenClose = SettingsFile.GetPrefs().NewButtonBinding("RepairOpenClose", keyboardButtons: Keyboard.Q).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton RepairAll = SettingsFile.GetPrefs().NewButtonBinding("RepairAll", keyboardButtons: Keyboard.W).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton CrewOpenClose = SettingsFile.GetPrefs().NewButtonBinding("CrewOpenClose", keyboardButtons: Keyboard.E).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(() => WorldMouseInputEnabled);
		public static readonly InputButton FiveAtATime = SettingsFile.GetPrefs().NewButtonBinding("FiveAtATime", keyboardButtons: Keyboard.LeftShift).AddInputScaling(InputBuckets.ViewController).WithEnabledCondition(()=> WorldMouseInputEnabled);

		/// <summary>
		/// The ship placement bindings from here to Randomize carry neither input scaling nor an
		/// enabled condition.
		/// </summary>
		public static readonly InputButton PlaceShip = SettingsFile.GetPrefs().NewButtonBinding("PlaceShip", keyboardButtons: Keyboard.Return, mouseButtons: MouseButtonType.LeftButton);
		public static readonly InputButton DeleteShip = SettingsFile.GetPrefs().NewButtonBinding("DeleteShip", keyboardButtons: new[] { Keyboard.Delete, Keyboard.LeftShift, Keyboard.Delete });
		public static readonly InputButton SuppressDeleteShipConfirmation = SettingsFile.GetPrefs().NewButtonBinding("SuppressDeleteShipConfirmation", keyboardButtons: Keyboard.LeftShift);
		public static readonly InputButton Randomize = SettingsFile.GetPrefs().NewButtonBinding("Randomize", keyboardButtons: Keyboard.Right);

		/// <summary>
		/// Assigned in the static constructor rather than inline, because the list is built in a
		/// loop over indices.
		/// </summary>
		public static readonly ReadOnlyCollection<InputButton> PlayAs;

		/// <summary>
		/// These two are the only bindings passed through WithPersistence, each with false.
		/// </summary>
		public static readonly InputButton ToggleFullscreen = SettingsFile.GetPrefs().NewButtonBinding("ToggleFullscreen", keyboardButtons: new[] { Keyboard.LeftAlt, Keyboard.Return }).WithPersistence(false);
		public static readonly InputButton TakeScreenshot = SettingsFile.GetPrefs().NewButtonBinding("TakeScreenshot", keyboardButtons: Keyboard.F11).WithPersistence(false);

		/// <summary>
		/// Runs after every field initializer above. Range(0, 5) yields k from 0 to 4, giving five
		/// bindings named PlayAs0 to PlayAs4. For k = 3 the name is "PlayAs3" and the keys are Left
		/// Control, Left Alt and Keyboard.D0 offset by 3.
		/// </summary>
		static Inputs()
		{
			PlayAs = Enumerable.Range(0, 5).Select(k => (InputButton)SettingsFile.GetPrefs().NewButtonBinding("PlayAs" + k, keyboardButtons: new[] { Keyboard.LeftControl, Keyboard.LeftAlt, Keyboard.D0 + k })).ToArray().ToCollection();
			// Marks the first entry, PlayAs0, as the default.
			PlayAs[0].IsDefault = true;
		}

		/// <summary>
		/// A mutable static that holds C#'s default of false until it is assigned. The gate lambdas
		/// read it only when they are evaluated, not during initialization, so declaring it after
		/// them does no harm.
		/// </summary>
		public static bool WorldMouseInputEnabled;

	}

}
