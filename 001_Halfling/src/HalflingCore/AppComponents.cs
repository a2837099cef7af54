/*
 * Plain mutable container for the same sixteen service references that App exposes statically.
 * App.GetComponents fills it as a snapshot, and App.SetComponents reads it back through
 * IAppComponents.
 */
using Halfling.Application;
using Halfling.Audio;
using Halfling.Factories;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Localization;
using Halfling.Random;
using Halfling.Scripting;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.SaveSystem;
using Halfling.Timing;
using Halfling.Windows;
using Halfling.Modding;
using Halfling.Collections;
using Halfling.Serialization;

namespace Halfling
{
    /// <summary>
    /// Setters accept anything, including null, with no checks. Whatever is stored here, null
    /// included, is copied onto App as-is when the object is passed to SetComponents.
    /// </summary>
    public class AppComponents :
        IAppComponents
    {
        #region Properties

        public BinarySerializer BinarySerializer { get; set; }

        public ObjectTextSerializer ObjectTextSerializer { get; set; }

        public Window Window { get; set; }

        public Renderer Renderer { get; set; }

        public ICursorFactory CursorFactory { get; set; }

        public ITextureFactory TextureFactory { get; set; }

        public IShaderFactory ShaderFactory { get; set; }

        public Squawker Squawker { get; set; }

        public ISoundFactory SoundFactory { get; set; }

        public Mouse Mouse { get; set; }

        public Keyboard Keyboard { get; set; }

        public TouchSurface TouchSurface { get; set; }

        public HighResClock Clock { get; set; }

        public Director Director { get; set; }

        public IRand Rand { get; set; }

        public AppPreferences Preferences { get; set; }

        #endregion
    }
}
