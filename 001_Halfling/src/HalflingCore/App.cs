/*
 * Holds the program's shared services as process-wide static properties, and moves them in and out
 * of a separate object as one set. GetComponents copies the current references into an
 * AppComponents, and SetComponents copies them back from any IAppComponents. Passing null to
 * SetComponents clears every property instead. All three copy blocks cover the same sixteen
 * properties, so a new service needs a property here, on AppComponents, and a line in each block,
 * or it will be silently left out of snapshots and restores.
 */
using System;
using System.Windows.Forms;
using Halfling.Graphics;
using Halfling.Windows;
using Halfling.Factories;
using Halfling.Input;
using Halfling.Timing;
using Halfling.Application;
using Halfling.Random;
using Halfling.Audio;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.SaveSystem;
using Halfling.Serialization.Compression;
using System.Security.Cryptography;
using Halfling.Serialization;
using Halfling.Collections;
using Halfling.Math;
using Halfling.PortableHashing;
using Halfling.Modding;

namespace Halfling
{
    /// <summary>
    /// The properties are plain auto-properties with public setters and no locking or validation,
    /// so any code may replace a service at any time. Each starts as null until something assigns
    /// it.
    /// </summary>
    public static class App
    {
        #region Fields and properties

        public static BinarySerializer BinarySerializer { get; set; }

        public static ObjectTextSerializer ObjectTextSerializer { get; set; }

        public static Window Window { get; set; }

        public static Renderer Renderer { get; set; }

        public static ICursorFactory CursorFactory { get; set; }

        public static ITextureFactory TextureFactory { get; set; }

        public static IShaderFactory ShaderFactory { get; set; }

        public static Squawker Squawker { get; set; }

        public static ISoundFactory SoundFactory { get; set; }

        public static Mouse Mouse { get; set; }

        public static Keyboard Keyboard { get; set; }

        public static TouchSurface TouchSurface { get; set; }

        public static HighResClock Clock { get; set; }

        public static Director Director { get; set; }

        public static IRand Rand { get; set; }

        public static AppPreferences Preferences { get; set; }

        #endregion

        /// <summary>
        /// Returns a fresh snapshot. Later reassignments of App properties do not change it, but it
        /// still refers to the same service objects, so changes made through those objects are
        /// visible in both places.
        /// </summary>
        public static AppComponents GetComponents()
        {
            AppComponents ac = new AppComponents();

            GetComponents(ac);

            return ac;
        }

        /// <summary>
        /// Fills a caller-supplied object, which lets one AppComponents be reused. It throws on
        /// null rather than allocating a new one.
        /// </summary>
        public static void GetComponents(AppComponents ac)
        {
            if (ac == null)
            {
                throw new ArgumentNullException("ac");
            }

            // Only references are copied, in no required order. A property that is null on App
            // stays null in the snapshot.
            ac.BinarySerializer = Halfling.App.BinarySerializer;
            ac.ObjectTextSerializer = Halfling.App.ObjectTextSerializer;
            ac.Window = Halfling.App.Window;
            ac.Renderer = Halfling.App.Renderer;
            ac.CursorFactory = Halfling.App.CursorFactory;
            ac.TextureFactory = Halfling.App.TextureFactory;
            ac.ShaderFactory = Halfling.App.ShaderFactory;
            ac.Squawker = Halfling.App.Squawker;
            ac.SoundFactory = Halfling.App.SoundFactory;
            ac.Mouse = Halfling.App.Mouse;
            ac.Keyboard = Halfling.App.Keyboard;
            ac.TouchSurface = Halfling.App.TouchSurface;
            ac.Clock = Halfling.App.Clock;
            ac.Director = Halfling.App.Director;
            ac.Rand = Halfling.App.Rand;
            ac.Preferences = Halfling.App.Preferences;
        }

        /// <summary>
        /// Accepts the interface, so any IAppComponents implementation can be restored, not just
        /// the object produced by GetComponents.
        /// </summary>
        public static void SetComponents(IAppComponents ac)
        {
            // A non-null source overwrites all sixteen properties, including with any nulls it
            // holds. There is no merging with the current values.
            if (ac != null)
            {
                Halfling.App.BinarySerializer = ac.BinarySerializer;
                Halfling.App.ObjectTextSerializer = ac.ObjectTextSerializer;
                Halfling.App.Window = ac.Window;
                Halfling.App.Renderer = ac.Renderer;
                Halfling.App.CursorFactory = ac.CursorFactory;
                Halfling.App.TextureFactory = ac.TextureFactory;
                Halfling.App.ShaderFactory = ac.ShaderFactory;
                Halfling.App.Squawker = ac.Squawker;
                Halfling.App.SoundFactory = ac.SoundFactory;
                Halfling.App.Mouse = ac.Mouse;
                Halfling.App.Keyboard = ac.Keyboard;
                Halfling.App.TouchSurface = ac.TouchSurface;
                Halfling.App.Clock = ac.Clock;
                Halfling.App.Director = ac.Director;
                Halfling.App.Rand = ac.Rand;
                Halfling.App.Preferences = ac.Preferences;
            }
            else
            {
                // A null source resets every global to null, leaving App in its unset starting
                // state.
                Halfling.App.BinarySerializer = null;
                Halfling.App.ObjectTextSerializer = null;
                Halfling.App.Window = null;
                Halfling.App.Renderer = null;
                Halfling.App.CursorFactory = null;
                Halfling.App.TextureFactory = null;
                Halfling.App.ShaderFactory = null;
                Halfling.App.Squawker = null;
                Halfling.App.SoundFactory = null;
                Halfling.App.Mouse = null;
                Halfling.App.Keyboard = null;
                Halfling.App.TouchSurface = null;
                Halfling.App.Clock = null;
                Halfling.App.Director = null;
                Halfling.App.Rand = null;
                Halfling.App.Preferences = null;
            }
        }
    }
}
