/*
 * Builds the game's audio group tree once at startup: the default group becomes Master, Effects,
 * Interface and Music are created beneath it, and Unscaled is created with no parent. Interface
 * also becomes the default group for the GUI.
 */
using Halfling;
using Halfling.Audio;
using Halfling.Gui;

namespace ZennoVik {
    /// <summary>
    /// Groups of sounds, used for global volume control.
    /// 
    /// Also provides allocation methods for AudioGroupSettings.
    /// </summary>
    internal static class AudioGroups {
        public static AudioGroup Master { get; private set; }
        public static AudioGroup Effects { get; private set; }
        public static AudioGroup Interface { get; private set; }
        public static AudioGroup Music { get; private set; }
        public static AudioGroup Unscaled { get; private set; }

        /// <summary>
        /// Call Init before reading these properties, because until then each one is null.
        /// </summary>
        public static void Init() {
            Master = App.Audio.DefaultAudioGroup;
            Effects = App.Audio.CreateAudioGroup("Effects", Master);
            Interface = App.Audio.CreateAudioGroup("Interface", Master);
            Music = App.Audio.CreateAudioGroup("Music", Master);
            Unscaled = App.Audio.CreateAudioGroup("Unscaled", null);
            GuiRoot.GlobalDefaultAudioGroup = Interface;
        }
    }
}
