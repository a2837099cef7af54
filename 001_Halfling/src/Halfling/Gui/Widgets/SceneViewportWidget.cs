using System;
using System.Linq;
using Halfling.Input;
using Halfling.Input.Mouse;
using Halfling.Graphics;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Views;
using Halfling.Gui.Graphics.Text;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Text;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Geometry.Dim3;
using Halfling.Geometry.Meshing;
using Halfling.Geometry.Meshing.Dim2;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Graphics.Drawing;
using Halfling.Scene.Dim2;
using Halfling.Gui.Components.ShaderParameters;
using Halfling.Gui.Components.Scene;
using Halfling.Serialization;

using Color = Halfling.Graphics.Color;
using Point = Halfling.Geometry.Dim2.Point;
using Rect = Halfling.Geometry.Dim2.Rectangle;

namespace Halfling.Gui
{
    /// <summary>
    /// A widget which displays a scene viewport.
    /// </summary>
    [ReflectiveSerialization(Explicit=true)]
    public partial class SceneViewportWidget : StaticWidget
    {

        /// <summary>
        /// The default SceneViewportWidget settings that new SceneViewportWidget's will **copy** from.
        /// </summary>
        public new static SceneViewportWidget Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new SceneViewportWidget(null,null);
                    p_default.CopySettingsFrom(StaticWidget.Default);
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }
        public SceneViewport Viewport 
        { 
            get { return ViewportController.Viewport; } 
            set { ViewportController.Viewport = value; }
        }

        /// <summary>
        /// Creates a SceneViewportWidget displaying the given viewport, using the given settings.
        /// </summary>
        public SceneViewportWidget(SceneViewport viewport, SceneViewportWidget copySettingsFrom)
        : base(null)
        {
            ViewportController = new WidgetSceneViewportController(viewport, NineSlice);
            Components.Add(ViewportController);

            if (copySettingsFrom != null) { CopySettingsFrom(copySettingsFrom); }
        }
        /// <summary>
        /// Creates a simple SceneViewportWidget with default settings, containing a single scene viewport.
        /// </summary>
        public SceneViewportWidget(SceneViewport viewport)
        :this(viewport, SceneViewportWidget.Default)
        { }
        /// <summary>
        /// Creates a SceneViewportWidget using the given settings, but without specifying any initial viewport to display.<para/>
        /// You can use the Viewport property to assign a new view at a later time.
        /// </summary>
        public SceneViewportWidget(SceneViewportWidget copySettingsFrom)
        :this(null, copySettingsFrom)
        { }
        /// <summary>
        /// Creates a simple SceneViewportWidget using default settings; 
        /// does not specify any SceneViewport.<para/>
        /// You can use the Viewport property to assign a new view at a later time.
        /// </summary>
        public SceneViewportWidget()
        :this(null, SceneViewportWidget.Default)
        { }



        public void CopySettingsFrom(SceneViewportWidget other)
        {
            if (other == null) { throw new ArgumentNullException("other"); }
            DoCopySettingsFrom(base.CopySettingsFrom, 
                other,
                () =>
                {
                    ViewportController.CopySettingsFrom(other.ViewportController);
                }
            );
        }
    }
}
