/*
 * Widget components that play a sound when a state changes: widget activation, focus, selection,
 * input state, or a generic trigger. Each handler plays only when its sound is set, routing it
 * through the component's AudioGroup, else the root's default group, else the global default. The
 * focus, selection, input and trigger variants hold a provider whose events are subscribed weakly
 * by event name. Their provider setters move subscriptions at once if the component is active, and
 * otherwise leave subscribing to OnComponentActivated.
 */
using System;
using Halfling.Audio;
using Halfling.Events;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Audio;

public partial class WidgetActiveStateAudio : WidgetComponent
{
    /// <summary>
    /// Base settings are copied before the sounds and audio group. Nothing here subscribes or plays
    /// anything.
    /// </summary>
    public void CopySettingsFrom(WidgetActiveStateAudio other)
    {
        if ( other is null )
            throw new ArgumentNullException(nameof(other));

        base.CopySettingsFrom(other);

        ActivatedSound = other.ActivatedSound;
        DeactivatedSound = other.DeactivatedSound;

        AudioGroup = other.AudioGroup;
    }

    /// <summary>
    /// Unlike the other audio components, this one hooks the widget's events when it is attached
    /// rather than when it is activated, and keeps them until it is detached. Each handler then
    /// checks SelfActive before playing.
    /// </summary>
    protected override void OnComponentAttached(Widget widget)
    {
        widget.Activated   += OnWidgetActivated;
        widget.Deactivated += OnWidgetDeactivated;
    }

    /// <summary>
    /// Must remove exactly the handlers added in OnComponentAttached, or the detached widget would
    /// keep calling into this component.
    /// </summary>
    protected override void OnComponentDetached(Widget widget)
    {
        widget.Activated   -= OnWidgetActivated;
        widget.Deactivated -= OnWidgetDeactivated;
    }

    private void OnWidgetActivated(Object? sender, EventArgs e)
    {
        // Plays nothing when SelfActive is false or no activated sound is set. The group falls
        // back from left to right: AudioGroup if set, otherwise Root's DefaultAudioGroup,
        // otherwise GuiRoot.GlobalDefaultAudioGroup. Root is assumed non-null whenever AudioGroup
        // is null.
        if ( SelfActive && ActivatedSound != null )
            App.Audio.Play(ActivatedSound, AudioGroup ?? Root!.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
    }

    private void OnWidgetDeactivated(Object? sender, EventArgs e)
    {
        // Mirror of the activation handler, with the same SelfActive guard and the same audio
        // group fallback.
        if ( SelfActive && DeactivatedSound != null )
            App.Audio.Play(DeactivatedSound, AudioGroup ?? Root!.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
    }
}

[ReflectiveSerialization(Explicit = true)]
public partial class WidgetFocusStateAudio : WidgetComponent
{
    /// <summary>
    /// Setter contract: null is rejected, and assigning the current provider does nothing.
    /// Assigning a new provider while active moves both the Focused and Defocused subscriptions
    /// from the old provider to the new one. While inactive only the field changes, and
    /// OnComponentActivated later subscribes to whichever provider is current.
    /// </summary>
    public Focus.IFocusStateProvider FocusStateProvider
    {
        get => p_focusStateProvider!;
        set
        {
            if ( value is null )
                throw new ArgumentNullException(nameof(value));

            if ( value != p_focusStateProvider )
            {
                // The null check on the old provider covers the first assignment from the
                // constructor, when there is nothing yet to unsubscribe.
                if ( p_focusStateProvider != null && IsActive )
                {
                    WeakEventHandler.Unsubscribe<Focus.IFocusStateProvider, EventArgs>(p_focusStateProvider, "Focused", OnFocused, false);
                    WeakEventHandler.Unsubscribe<Focus.IFocusStateProvider, EventArgs>(p_focusStateProvider, "Defocused", OnDefocused, false);
                }

                p_focusStateProvider = value;

                if ( IsActive )
                {
                    WeakEventHandler.Subscribe<Focus.IFocusStateProvider, EventArgs>(p_focusStateProvider!, "Focused", OnFocused, false);
                    WeakEventHandler.Subscribe<Focus.IFocusStateProvider, EventArgs>(p_focusStateProvider!, "Defocused", OnDefocused, false);
                }
            }
        }
    }


    /// <summary>
    /// Goes through the property setter, so the provider gets the same null check and active-state
    /// subscription handling as any later assignment.
    /// </summary>
    public WidgetFocusStateAudio(Focus.IFocusStateProvider focusStateProvider)
    {
        if ( focusStateProvider is null )
            throw new ArgumentNullException(nameof(focusStateProvider));

        FocusStateProvider = focusStateProvider;
    }

    /// <summary>
    /// Copies the sounds and audio group but not FocusStateProvider, so the copy keeps listening to
    /// its own provider.
    /// </summary>
    public void CopySettingsFrom(WidgetFocusStateAudio other)
    {
        if ( other is null )
            throw new ArgumentNullException(nameof(other));

        base.CopySettingsFrom(other);

        FocusedSound = other.FocusedSound;
        DefocusedSound = other.DefocusedSound;

        AudioGroup = other.AudioGroup;
    }

    protected override void OnComponentActivated()
    {
        // Event names are passed as strings, so they must match the provider's event names
        // exactly. The compiler does not check them.
        WeakEventHandler.Subscribe<Focus.IFocusStateProvider, EventArgs>(FocusStateProvider, "Focused", OnFocused, false);
        WeakEventHandler.Subscribe<Focus.IFocusStateProvider, EventArgs>(FocusStateProvider, "Defocused", OnDefocused, false);
    }

    protected override void OnComponentDeactivated()
    {
        // Must unsubscribe from the same provider that OnComponentActivated subscribed to. The
        // setter keeps this true by moving the subscriptions whenever the provider changes while
        // the component is active.
        WeakEventHandler.Unsubscribe<Focus.IFocusStateProvider, EventArgs>(FocusStateProvider, "Focused", OnFocused, false);
        WeakEventHandler.Unsubscribe<Focus.IFocusStateProvider, EventArgs>(FocusStateProvider, "Defocused", OnDefocused, false);
    }

    private void OnFocused(Object? sender, EventArgs e)
    {
        // There is no active check here because this handler is only subscribed while the
        // component is active.
        if ( FocusedSound != null )
            App.Audio.Play(FocusedSound, AudioGroup ?? Root!.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
    }

    private void OnDefocused(Object? sender, EventArgs e)
    {
        if ( DefocusedSound != null )
            App.Audio.Play(DefocusedSound, AudioGroup ?? Root!.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
    }
}

[ReflectiveSerialization(Explicit = true)]
public partial class WidgetSelectionStateAudio : WidgetComponent
{
    public Selection.ISelectionStateProvider SelectionStateProvider
    {
        // Same contract as FocusStateProvider: null is rejected and the same value is ignored. The
        // Selected and Deselected subscriptions move to the new provider only while the component
        // is active.
        get => p_selectionStateProvider!;
        set
        {
            if ( value is null )
                throw new ArgumentNullException(nameof(value));

            if ( value != p_selectionStateProvider )
            {
                if ( p_selectionStateProvider != null && IsActive )
                {
                    WeakEventHandler.Unsubscribe<Selection.ISelectionStateProvider, EventArgs>(p_selectionStateProvider, "Selected", OnSelected, false);
                    WeakEventHandler.Unsubscribe<Selection.ISelectionStateProvider, EventArgs>(p_selectionStateProvider, "Deselected", OnDeselected, false);
                }

                p_selectionStateProvider = value;

                if ( IsActive )
                {
                    WeakEventHandler.Subscribe<Selection.ISelectionStateProvider, EventArgs>(p_selectionStateProvider!, "Selected", OnSelected, false);
                    WeakEventHandler.Subscribe<Selection.ISelectionStateProvider, EventArgs>(p_selectionStateProvider!, "Deselected", OnDeselected, false);
                }
            }
        }
    }

    public WidgetSelectionStateAudio(Selection.ISelectionStateProvider selectionStateProvider)
    {
        if ( selectionStateProvider is null )
            throw new ArgumentNullException(nameof(selectionStateProvider));

        SelectionStateProvider = selectionStateProvider;
    }

    /// <summary>
    /// The provider is left untouched. Only the sounds and the audio group are copied.
    /// </summary>
    public void CopySettingsFrom(WidgetSelectionStateAudio other)
    {
        if ( other is null )
            throw new ArgumentNullException(nameof(other));

        base.CopySettingsFrom(other);

        SelectedSound = other.SelectedSound;
        DeselectedSound = other.DeselectedSound;

        AudioGroup = other.AudioGroup;
    }

    protected override void OnComponentActivated()
    {
        // Event names are strings that must match the events on the selection state provider.
        WeakEventHandler.Subscribe<Selection.ISelectionStateProvider, EventArgs>(SelectionStateProvider, "Selected", OnSelected, false);
        WeakEventHandler.Subscribe<Selection.ISelectionStateProvider, EventArgs>(SelectionStateProvider, "Deselected", OnDeselected, false);
    }

    protected override void OnComponentDeactivated()
    {
        WeakEventHandler.Unsubscribe<Selection.ISelectionStateProvider, EventArgs>(SelectionStateProvider, "Selected", OnSelected, false);
        WeakEventHandler.Unsubscribe<Selection.ISelectionStateProvider, EventArgs>(SelectionStateProvider, "Deselected", OnDeselected, false);
    }

    private void OnSelected(Object? sender, EventArgs e)
    {
        // As with focus audio, activity is enforced by how long the subscription lasts rather than
        // by a check in the handler.
        if ( SelectedSound != null )
            App.Audio.Play(SelectedSound, AudioGroup ?? Root!.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
    }

    private void OnDeselected(Object? sender, EventArgs e)
    {
        if ( DeselectedSound != null )
            App.Audio.Play(DeselectedSound, AudioGroup ?? Root!.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
    }
}

[ReflectiveSerialization(Explicit = true)]
public partial class WidgetInputStateAudio : WidgetComponent
{
    public Input.IInputStateProvider InputStateProvider
    {
        // Single-event form of the provider contract: only InputStateChanged is moved between
        // providers, and only while the component is active.
        get => p_inputStateProvider!;
        set
        {
            if ( value is null )
                throw new ArgumentNullException(nameof(value));

            if ( value != p_inputStateProvider )
            {
                if ( p_inputStateProvider != null && IsActive )
                    WeakEventHandler.Unsubscribe<Input.IInputStateProvider, ValueChangedEventArgs<Input.InputState>>(p_inputStateProvider, "InputStateChanged", OnInputStateChanged, false);

                p_inputStateProvider = value;

                if ( IsActive )
                    WeakEventHandler.Subscribe<Input.IInputStateProvider, ValueChangedEventArgs<Input.InputState>>(p_inputStateProvider!, "InputStateChanged", OnInputStateChanged, false);
            }
        }
    }

    public WidgetInputStateAudio(Input.IInputStateProvider inputStateProvider)
    {
        if ( inputStateProvider is null )
            throw new ArgumentNullException(nameof(inputStateProvider));

        InputStateProvider = inputStateProvider;
    }

    /// <summary>
    /// All three state sounds are copied along with the audio group. The provider is not copied.
    /// </summary>
    public void CopySettingsFrom(WidgetInputStateAudio other)
    {
        if ( other is null )
            throw new ArgumentNullException(nameof(other));

        base.CopySettingsFrom(other);

        NormalSound = other.NormalSound;
        HighlightedSound = other.HighlightedSound;
        PressedSound = other.PressedSound;

        AudioGroup = other.AudioGroup;
    }

    protected override void OnComponentActivated()
    {
        WeakEventHandler.Subscribe<Input.IInputStateProvider, ValueChangedEventArgs<Input.InputState>>(InputStateProvider, "InputStateChanged", OnInputStateChanged, false);
    }

    protected override void OnComponentDeactivated()
    {
        WeakEventHandler.Unsubscribe<Input.IInputStateProvider, ValueChangedEventArgs<Input.InputState>>(InputStateProvider, "InputStateChanged", OnInputStateChanged, false);
    }

    /// <summary>
    /// Branches are tried in order, and at most one sound plays per change. Normal sounds only when
    /// leaving Highlighted or Pressed, so HotkeyPressed to Normal is silent. Highlighted sounds
    /// only when coming from Normal, so Pressed back to Highlighted is silent. Pressed or
    /// HotkeyPressed plays PressedSound whatever the previous state, e.g. Highlighted to
    /// HotkeyPressed.
    /// </summary>
    private void OnInputStateChanged(Object? sender, ValueChangedEventArgs<Input.InputState> e)
    {
        Input.InputState newState = e.NewValue;
        Input.InputState prevState = e.OldValue;

        if ( newState == Input.InputState.Normal && (prevState == Input.InputState.Highlighted || prevState == Input.InputState.Pressed) )
        {
            if ( NormalSound != null )
                App.Audio.Play(NormalSound, AudioGroup ?? Root!.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
        }
        else if ( newState == Input.InputState.Highlighted && prevState == Input.InputState.Normal )
        {
            if ( HighlightedSound != null )
                App.Audio.Play(HighlightedSound, AudioGroup ?? Root!.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
        }
        else if ( newState == Input.InputState.Pressed || newState == Input.InputState.HotkeyPressed )
        {
            if ( PressedSound != null )
                App.Audio.Play(PressedSound, AudioGroup ?? Root!.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
        }
    }
}

[ReflectiveSerialization(Explicit = true)]
public partial class WidgetTriggeredAudio : WidgetComponent
{
    public ITrigger Trigger
    {
        // Same provider contract for a trigger: null is rejected and the same trigger is ignored.
        // The Triggered subscription moves to the new trigger only while the component is active.
        get => p_trigger!;
        set
        {
            if ( value is null )
                throw new ArgumentNullException(nameof(value));

            if ( value != p_trigger )
            {
                if ( p_trigger != null && IsActive )
                    WeakEventHandler.Unsubscribe<ITrigger, EventArgs>(p_trigger, "Triggered", OnTriggered, false);

                p_trigger = value;

                if ( IsActive )
                    WeakEventHandler.Subscribe<ITrigger, EventArgs>(p_trigger!, "Triggered", OnTriggered, false);
            }
        }
    }

    public WidgetTriggeredAudio(ITrigger trigger)
    {
        if ( trigger is null )
            throw new ArgumentNullException(nameof(trigger));

        Trigger = trigger;
    }

    /// <summary>
    /// Only the sound is copied after the base settings. The trigger and the audio group stay as
    /// they are on this component.
    /// </summary>
    public void CopySettingsFrom(WidgetTriggeredAudio other)
    {
        if ( other is null )
            throw new ArgumentNullException(nameof(other));

        base.CopySettingsFrom(other);

        Sound = other.Sound;
    }

    protected override void OnComponentActivated()
    {
        WeakEventHandler.Subscribe<ITrigger, EventArgs>(Trigger, "Triggered", OnTriggered, false);
    }

    protected override void OnComponentDeactivated()
    {
        WeakEventHandler.Unsubscribe<ITrigger, EventArgs>(Trigger, "Triggered", OnTriggered, false);
    }

    private void OnTriggered(Object? sender, EventArgs e)
    {
        // Plays once per Triggered event, using the usual audio group fallback.
        if ( Sound != null )
            App.Audio.Play(Sound, AudioGroup ?? Root!.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
    }
}
