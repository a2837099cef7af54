/*
 * Holds the menu settings read from rules data: the backgrounds of the main menu and credits
 * screens, the ship shown with the logo and its offset, and the volume-adjust sound.
 */
using Halfling;
using Halfling.Application;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Gui;
 
using Halfling.IO;
 
using Halfling.Scripting;
using Halfling.Serialization;
 
using ZennoVik.Game;

namespace ZennoVik.Menus
{
    [ReflectiveSerializable(Explicit = true)]
    internal class MenuRules
    {
        [Serial]
        public string                   MainMenuBackgroundID;

        [Serial]
        public string                   CreditsBackgroundID;

        [Serial]
        public AbsolutePath             LogoShip;

        [Serial]
        public Vector2D                 LogoShipOffset;

        [Serial]
        public Sound                    VolumeAdjustSound;
    }
}
