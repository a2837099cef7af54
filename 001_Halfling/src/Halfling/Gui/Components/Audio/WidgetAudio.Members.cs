using Halfling.Audio;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Audio
{
	// Sounds and state of the audio components whose members are in
	// Code/Design/HalflingGui/GUI/Component/Audio/WidgetActiveStateAudio.cs.
	// A null sound plays nothing; a null audio group means the GUI root's (or the global) one.

	public partial class WidgetActiveStateAudio
	{
		[Serialize(Optional = true)]
		public Sound ActivatedSound { get; set; }

		[Serialize(Optional = true)]
		public Sound DeactivatedSound { get; set; }

		[Serialize(Optional = true)]
		public AudioGroup AudioGroup { get; set; }
	}

	public partial class WidgetFocusStateAudio
	{
		private Focus.IFocusStateProvider p_focusStateProvider;

		[Serialize(Optional = true)]
		public Sound FocusedSound { get; set; }

		[Serialize(Optional = true)]
		public Sound DefocusedSound { get; set; }

		[Serialize(Optional = true)]
		public AudioGroup AudioGroup { get; set; }
	}

	public partial class WidgetSelectionStateAudio
	{
		private Selection.ISelectionStateProvider p_selectionStateProvider;

		[Serialize(Optional = true)]
		public Sound SelectedSound { get; set; }

		[Serialize(Optional = true)]
		public Sound DeselectedSound { get; set; }

		[Serialize(Optional = true)]
		public AudioGroup AudioGroup { get; set; }
	}

	public partial class WidgetInputStateAudio
	{
		private Input.IInputStateProvider p_inputStateProvider;

		[Serialize(Optional = true)]
		public Sound NormalSound { get; set; }

		[Serialize(Optional = true)]
		public Sound HighlightedSound { get; set; }

		[Serialize(Optional = true)]
		public Sound PressedSound { get; set; }

		[Serialize(Optional = true)]
		public AudioGroup AudioGroup { get; set; }
	}

	public partial class WidgetTriggeredAudio
	{
		private ITrigger p_trigger;

		[Serialize(Optional = true)]
		public Sound Sound { get; set; }

		[Serialize(Optional = true)]
		public AudioGroup AudioGroup { get; set; }
	}
}
