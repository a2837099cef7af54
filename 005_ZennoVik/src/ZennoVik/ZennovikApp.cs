using System;
using Halfling;
using Halfling.Input;
using Halfling.Application;
using Halfling.Graphics;
using Halfling.Application.Bases;
using Halfling.Developer;
using Halfling.Serialization;
using FarseerPhysics;
using ZennoVik.Ships.Parts;
using Halfling.Serialization.Generic;
using Halfling.ObjectText;
using System.Drawing;
using System.Drawing.Imaging;
using ZennoVik.Menus;
using ZennoVik.Ships;
using System.IO;
using ZennoVik.Ships.Rendering;

namespace ZennoVik
{
    internal class ZennovikApp : GenericAppWithSettings
    {
        public enum InitialState
        {
            MainMenu,
            NewGame,
            NewSandbox,
            LoadTestGame,
            LoadTestSandbox,
        }

        public static ZennovikApp Instance { get; private set; }

        public static Assets Assets { get; private set; }

        public static Rules Rules { get { return Assets.Rules; } }

        public static SavedShipLibrary SavedShipLibrary
        {
            get { return Assets.SavedShipLibrary; }
        }

        public InitialState InitState { get; set; }

        [STAThread]
        static void Main(string[] args)
        {
            InitializePhysicsSettings();
            new ZennovikApp().ApplicationMain(args);
        }

        private static void InitializePhysicsSettings()
        {
            FarseerPhysics.Settings.AllowSleep = false;
        }

        protected override string GetWindowIconFilePath()
        {
            return Paths.DataFolder / "icon.ico";
        }

        protected override void Initialize()
        {
            base.Initialize();

            if (SettingsFile.Contains("InitState"))
            {
                InitState = App.ObjectTextSerializer.Read<InitialState>(SettingsFile["InitState"]);
            }
            else
            {
                InitState = InitialState.MainMenu;
            }

            _controller.InputStarting += OnHandleGlobalHotkeys;

            Instance = this;
        }

        private void OnHandleGlobalHotkeys(object sender, EventArgs e)
        {
            if (_keyboard.KeysWerePressed(Key.F2, Key.F3))
            {
                _window.Fullscreen = !_window.Fullscreen;
            }
            if (App.Keyboard.KeysWerePressed(Key.F1, Key.Slash, Key.Return))
            {
                TakeScreenshot();
            }
        }

        private static async void TakeScreenshot()
        {
            using (Bitmap screenshot = await App.Renderer.GetScreenShot())
            {
                Directory.CreateDirectory(Paths.ScreenshotsFolder);
                string name = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".png";
                AbsolutePath filePath = new AbsolutePath(Paths.ScreenshotsFolder, name);
                screenshot.Save(filePath);
                MessageDialog.Show("Screenshot saved to " + (string)filePath, "Okay");
            }
        }

        protected override void SaveSettings()
        {
            App.ObjectTextSerializer.Write(SettingsFile, "InitState", InitState);
            base.SaveSettings();
        }

        protected override string GetWindowCaption()
        {
            return "Zennovik";
        }

        protected override bool GetWindowResizable()
        {
            return true;
        }

        protected override IState GetInitState()
        {
            Assets = new Assets();
            return Assets;
        }

        protected override IState CreateDeveloperTools()
        {
            var tools = base.CreateDeveloperTools() as DeveloperTools;
            if (tools != null)
            {
                tools.OnRegisterShellVariables += (InteractiveShell shell) =>
                    {
                        shell.SetVariable("swa", this);
                        shell.SetVariable("rules", Rules);
                        shell.SetVariable("assets", Assets);
                        var atlasCommands = new AtlasCommands();
                        atlasCommands.RegisterShellCommands(shell);
                    }
                ;
            }
            return tools;
        }

        protected override Mouse CreateMouse()
        {
            Mouse mouse = base.CreateMouse();

            mouse.EmulateButtonWithKey(
                MouseButton.Right, MouseButton.Left,
                _keyboard,
                false,
                Key.F1
            );
            mouse.EmulateButtonWithKey(
                MouseButton.Middle, MouseButton.Right,
                _keyboard,
                false,
                Key.F1
            );

            _keyboard.ExclusiveModifiers &= ~ModifierMask.Alt;

            return mouse;
        }

        protected override Renderer CreateRenderer()
        {
            Renderer renderer = base.CreateRenderer();
            renderer.OptimizeCustomPrimitive<AtlasVert>();
            renderer.OptimizeCustomPrimitive<AtlasQuad>();
            return renderer;
        }
    }
}
