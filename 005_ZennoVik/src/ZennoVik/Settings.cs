/*
 * Game settings are stored as typed entries in the app preferences, each under its property's
 * name. The second argument of every Preferences.Get is the value used when nothing is stored for
 * that key. Most properties only read and write their entry. High DPI and the three volumes also
 * push their value into the engine: their setters do this on each change, and ApplySettings does
 * it for all of them at once. Tutorial page states are kept under prefixed keys, and
 * ResetTutorials clears those keys. WriteSettingsToLog finds the settings through reflection, so a
 * new public static property is logged without further changes.
 */
using Halfling;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Timing;
using ZennoVik.Game.Tutorials;
using ZennoVik.Ships;
using System;
using System.Collections.Generic;
using System.Reflection;
using static Halfling.App;

namespace ZennoVik
{
    /// <summary>
    /// Contains customizable settings for the game.
    /// </summary>
    internal static class Settings
    {
        #region Public Fields

        /// <summary>
        /// The minimum auto-save interval.
        /// </summary>
        public static readonly Time MIN_AUTO_SAVE_INTERVAL = Time.FromMinutes(1);

        /// <summary>
        /// The prefix of the key for a <see cref="TutorialPageState"/>.
        /// </summary>
        public const string TUTORIAL_KEY_PREFIX = "Tutorial_";
        #endregion Public Fields

        #region General Settings
        public static bool LockCursor
        {
            // The key comes from nameof, so renaming this property (or any other here) changes the
            // stored key, and values saved under the old name will no longer be read.
            get => Preferences.Get(nameof(LockCursor), true);
            set => Preferences.Set(nameof(LockCursor), value);
        }

        public static EdgePanMode EdgePanMode
        {
            get => Preferences.Get(nameof(EdgePanMode), EdgePanMode.Analog);
            set => Preferences.Set(nameof(EdgePanMode), value);
        }

        public static float EdgePanSpeed
        {
            get => Preferences.Get(nameof(EdgePanSpeed), 15.0f);
            set => Preferences.Set(nameof(EdgePanSpeed), value);
        }

        public static float KeyboardPanSpeed
        {
            get => Preferences.Get(nameof(KeyboardPanSpeed), 15.0f);
            set => Preferences.Set(nameof(KeyboardPanSpeed), value);
        }

        public static float KeyboardZoomSpeed
        {
            get => Preferences.Get(nameof(KeyboardZoomSpeed), 10.0f);
            set => Preferences.Set(nameof(KeyboardZoomSpeed), value);
        }

        public static bool InvertMouseWheelZoom
        {
            get => Preferences.Get(nameof(InvertMouseWheelZoom), false);
            set => Preferences.Set(nameof(InvertMouseWheelZoom), value);
        }

        public static float MouseWheelZoomSpeed
        {
            get => Preferences.Get(nameof(MouseWheelZoomSpeed), 1.12f);
            set => Preferences.Set(nameof(MouseWheelZoomSpeed), value);
        }

        public static bool MouseWheelZoomAtCursor
        {
            get => Preferences.Get(nameof(MouseWheelZoomAtCursor), true);
            set => Preferences.Set(nameof(MouseWheelZoomAtCursor), value);
        }

        public static bool HighDpiMode
        {
            get => Preferences.Get(nameof(HighDpiMode), false);
            // The value is stored before ApplyHighDpiMode runs, because that method reads
            // HighDpiMode back from the preferences. Applying first would push the old value.
            set
            {
                Preferences.Set(nameof(HighDpiMode), value);
                ApplyHighDpiMode();
            }
        }
        #endregion

        #region Input Settings

        public static bool AllowShipDeselection
        {
            get => Preferences.Get(nameof(AllowShipDeselection), false);
            set => Preferences.Set(nameof(AllowShipDeselection), value);
        }

        public static bool RightClickDeselect
        {
            get => Preferences.Get(nameof(RightClickDeselect), false);
            set => Preferences.Set(nameof(RightClickDeselect), value);
        }

        public static bool PreferBlueprintMode
        {
            get => Preferences.Get(nameof(PreferBlueprintMode), false);
            set => Preferences.Set(nameof(PreferBlueprintMode), value);
        }

        public static bool BlueprintAutoPause
        {
            get => Preferences.Get(nameof(BlueprintAutoPause), true);
            set => Preferences.Set(nameof(BlueprintAutoPause), value);
        }

        public static bool BuildAutoFocus
        {
            get => Preferences.Get(nameof(BuildAutoFocus), true);
            set => Preferences.Set(nameof(BuildAutoFocus), value);
        }

        public static bool RepairAutoFocus
        {
            get => Preferences.Get(nameof(RepairAutoFocus), true);
            set => Preferences.Set(nameof(RepairAutoFocus), value);
        }

        public static bool BuildAllowOverwrite
        {
            get => Preferences.Get(nameof(BuildAllowOverwrite), true);
            set => Preferences.Set(nameof(BuildAllowOverwrite), value);
        }

        public static bool BuildAutoDoors
        {
            get => Preferences.Get(nameof(BuildAutoDoors), true);
            set => Preferences.Set(nameof(BuildAutoDoors), value);
        }

        public static bool RepairAutoDoors
        {
            get => Preferences.Get(nameof(RepairAutoDoors), true);
            set => Preferences.Set(nameof(RepairAutoDoors), value);
        }

        public static bool AutoHireCrew
        {
            get => Preferences.Get(nameof(AutoHireCrew), true);
            set => Preferences.Set(nameof(AutoHireCrew), value);
        }
        #endregion Input Settings

        #region Interface Settings

        public static bool PartToolTips
        {
            get => Preferences.Get(nameof(PartToolTips), true);
            set => Preferences.Set(nameof(PartToolTips), value);
        }
        #endregion Interface Settings

        #region Game Settings

        public static bool AutoSave
        {
            get => Preferences.Get(nameof(AutoSave), true);
            set => Preferences.Set(nameof(AutoSave), value);
        }

        public static Time AutoSaveInterval
        {
            get => Preferences.Get(nameof(AutoSaveInterval), Time.FromMinutes(10));
            // Values shorter than MIN_AUTO_SAVE_INTERVAL are raised to it before being stored. For
            // example, assigning Time.FromMinutes(0.5) stores one minute, and a two-minute value
            // is stored unchanged. The getter does no clamping.
            set => Preferences.Set(nameof(AutoSaveInterval), (Time)Math.Max((float)value, (float)MIN_AUTO_SAVE_INTERVAL));
        }

        public static bool ShowOnShipIndicators
        {
            get => Preferences.Get(nameof(ShowOnShipIndicators), true);
            set => Preferences.Set(nameof(ShowOnShipIndicators), value);
        }

        public static bool AutoPauseOnLostFocus
        {
            get => Preferences.Get(nameof(AutoPauseOnLostFocus), true);
            set => Preferences.Set(nameof(AutoPauseOnLostFocus), value);
        }

        public static bool CheckForNewVersion
        {
            get => Preferences.Get(nameof(CheckForNewVersion), true);
            set => Preferences.Set(nameof(CheckForNewVersion), value);
        }

        public static bool EnableMetrics
        {
            // Metrics.Record reads this setting on every event, so a change takes effect from the
            // next recorded event. The only event that bypasses it is the metrics_disabled event.
            get => Preferences.Get(nameof(EnableMetrics), true);
            set => Preferences.Set(nameof(EnableMetrics), value);
        }
        #endregion Game Settings

        #region System Settings

        public static bool PreferBorderlessWindowToggle
        {
            get => Preferences.Get(nameof(PreferBorderlessWindowToggle), false);
            set => Preferences.Set(nameof(PreferBorderlessWindowToggle), value);
        }
        #endregion

        #region Audio Settings

        public static float MasterVolume
        {
            get => Preferences.Get(nameof(MasterVolume), 1.0f);
            // The same store-then-apply order as HighDpiMode: ApplyMasterVolume reads MasterVolume
            // back from the preferences. The value is passed to the audio group without any range
            // check.
            set
            {
                Preferences.Set(nameof(MasterVolume), value);
                ApplyMasterVolume();
            }
        }

        public static float EffectsVolume
        {
            get => Preferences.Get(nameof(EffectsVolume), 1.0f);
            set
            {
                Preferences.Set(nameof(EffectsVolume), value);
                ApplyEffectsVolume();
            }
        }

        public static float InterfaceVolume
        {
            get => Preferences.Get(nameof(InterfaceVolume), 1.0f);
            set
            {
                Preferences.Set(nameof(InterfaceVolume), value);
                ApplyInterfaceVolume();
            }
        }
        #endregion Audio Settings

        #region Tutorial Settings

        public static bool ShowTutorials
        {
            get => Preferences.Get(nameof(ShowTutorials), true);
            set => Preferences.Set(nameof(ShowTutorials), value);
        }

        public static bool ShowHideTutorialMessage
        {
            get => Preferences.Get(nameof(ShowHideTutorialMessage), true);
            set => Preferences.Set(nameof(ShowHideTutorialMessage), value);
        }
        #endregion Tutorial Settings

        #region Public Methods

        /// <summary>
        /// Gets the saved state of the page.
        /// </summary>
        /// <param name="page">
        /// The page to get the state for.
        /// </param>
        /// <returns>
        /// The page state.
        /// </returns>
        public static TutorialPageState GetTutorialPageState(TutorialPageRules page)
        {
            // A null page is rejected here, before its ID is read to build the key.
            if (page is null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            // The key is the prefix followed by the page ID; a page with ID "Build" is stored as
            // "Tutorial_Build". When a page has no entry, the result is NotShown, which is the
            // state ResetTutorials brings pages back to.
            string key = TUTORIAL_KEY_PREFIX + page.ID;
            return Preferences.Get(key, TutorialPageState.NotShown);
        }

        /// <summary>
        /// Saves the state of the page.
        /// </summary>
        /// <param name="page">
        /// The page to set the state for.
        /// </param>
        /// <param name="state">
        /// The state of the page.
        /// </param>
        public static void SetTutorialPageState(TutorialPageRules page, TutorialPageState state)
        {
            if (page is null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            // This must build the same key as GetTutorialPageState, or a saved state would never
            // be read back.
            string key = TUTORIAL_KEY_PREFIX + page.ID;
            Preferences.Set(key, state);
        }

        /// <summary>
        /// Resets all tutorials.
        /// </summary>
        public static void ResetTutorials()
        {
            // The hide-tutorial message is turned back on as part of the reset. ShowTutorials is
            // left as it is.
            ShowHideTutorialMessage = true;
            // The keys are copied into a new list first, so removing entries does not change the
            // collection being enumerated.
            foreach (string key in new List<string>(Preferences.Keys))
            {
                // The match is ordinal and case-sensitive. Any preference key that starts with
                // TUTORIAL_KEY_PREFIX is removed, so other settings must not use that prefix.
                if (key.StartsWith(TUTORIAL_KEY_PREFIX, StringComparison.Ordinal))
                {
                    Preferences.Remove(key);
                }
            }
        }
        
        /// <summary>
        /// Applies the settings that have been currently loaded.
        /// </summary>
        public static void ApplySettings()
        {
            // The getters alone never touch the engine. This call is what makes stored values take
            // effect when no setter has run, for example right after the preferences are loaded.
            ApplyHighDpiMode();
            ApplyMasterVolume();
            ApplyEffectsVolume();
            ApplyInterfaceVolume();
        }

        /// <summary>
        ///     Writes all of the settings expressed as properties on this type
        ///     to the log.
        /// </summary>
        public static void WriteSettingsToLog(string prefix = "")
        {
            // Only public static properties are found. The two constants above are fields and are
            // not logged, and neither are tutorial page states, since they have no properties of
            // their own.
            PropertyInfo[] properties = typeof(Settings).GetProperties(
                BindingFlags.Static | BindingFlags.Public);
            foreach (var info in properties)
            {
                // GetValue(null) works because the properties are static. Each read goes through
                // Preferences.Get, so a setting with no stored entry is logged with its default
                // value.
                if (info.CanRead)
                {
                    Halfling.Logging.Logger.Log($"{prefix}{info.Name}: {info.GetValue(null)}");
                }
            }
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Applies the "High-DPI" setting.
        /// </summary>
        private static void ApplyHighDpiMode()
        {
            // UI and cursor scale use the same factor, 2 when high DPI is on and 1 otherwise, so
            // the interface and the cursor stay the same relative size.
            var scale = HighDpiMode ? 2 : 1;
            Halfling.Gui.GuiRoot.GlobalUIScale = scale;
            App.Window.Cursors.CursorScale = scale;
        }

        /// <summary>
        /// Applies the "Master Volume" setting.
        /// </summary>
        private static void ApplyMasterVolume()
        {
            // This copies the stored volume to the master audio group. The effects and interface
            // groups below are set from their own settings in the same way.
            AudioGroups.Master.Volume = MasterVolume;
        }

        /// <summary>
        /// Applies the "Sound Effects Volume" setting.
        /// </summary>
        private static void ApplyEffectsVolume()
        {
            AudioGroups.Effects.Volume = EffectsVolume;
        }

        /// <summary>
        /// Applies the "Interface Sound Volume" setting.
        /// </summary>
        private static void ApplyInterfaceVolume()
        {
            AudioGroups.Interface.Volume = InterfaceVolume;
        }
        #endregion Private Methods
    }
}
