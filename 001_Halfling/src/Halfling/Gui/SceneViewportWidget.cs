using System;
using System.Linq;
using Halfling.Gui.Components.Scene;
using Halfling.Gui.Components.Rects;
using Halfling.Serialization;
using Halfling.Scene.Dim2;

namespace Halfling.Gui
{
  //	Represents a widget that displays a scene viewport.
  [ReflectiveSerialization( Explicit = true )]
  public partial class SceneViewportWidget
    : StaticWidget
  {
    #region Default

    /// <summary>
    /// Gets or sets the default widget settings.
    /// </summary>
    /// <value>The default.</value>
    public static SceneViewportWidget Default
    {
      get
      {
        if ( p_default == null )
        {
          p_default = new SceneViewportWidget( viewport: null, copySettingsFrom: null );
          p_default.CopySettingsFrom( StaticWidget.Default );
        }
        return p_default;
      }
      set
      {
        p_default = value;
      }
    }

    #endregion
    #region Accessors

    /// <summary>
    /// Gets or sets the scene viewport.
    /// </summary>
    /// <value>The scene viewport.</value>
    public SceneViewport Viewport
    {
      get
      {
        return ViewportController.Viewport;
      }
      set
      {
        ViewportController.Viewport = value;
      }
    }

    #endregion
    #region .ctor

    /// <summary>
    /// Initializes a new instance of the SceneViewportWidget class.
    /// </summary>
    /// <param name="viewport">The scene viewport.</param>
    /// <param name="copySettingsFrom">The widget to copy settings from.</param>
    public SceneViewportWidget( SceneViewport viewport, SceneViewportWidget copySettingsFrom  )
      : base( copySettingsFrom: null )
    {
      ViewportController = new WidgetSceneViewportController( viewport, NineSlice );
      Components.Add( ViewportController );

      if ( copySettingsFrom != null )
        CopySettingsFrom( copySettingsFrom );
    }

    /// <summary>
    /// Initializes a new instance of the SceneViewportWidget class.
    /// </summary>
    /// <param name="viewport">The scene viewport.</param>
    public SceneViewportWidget( SceneViewport viewport )
      : this( viewport: viewport, copySettingsFrom: Default )
    {
    }

    /// <summary>
    /// Initializes a new instance of the SceneViewportWidget class.
    /// </summary>
    /// <param name="copySettingsFrom">The widget to copy settings from.</param>
    public SceneViewportWidget( SceneViewportWidget copySettingsFrom )
      : this( viewport: null, copySettingsFrom: copySettingsFrom )
    {
    }

    /// <summary>
    /// Initializes a new instance of the SceneViewportWidget class.
    /// </summary>
    public SceneViewportWidget()
      : this( viewport: null, copySettingsFrom: Default )
    {
    }

    #endregion
    #region Methods

    /// <summary>
    /// Copies the settings from another scene viewport widget.
    /// </summary>
    /// <param name="other">The other widget.</param>
    public void CopySettingsFrom( SceneViewportWidget other )
    {
      if ( other == null )
        throw new ArgumentNullException( nameof( other ) );

      this.DoCopySettingsFrom(
          desiredCopier: base.CopySettingsFrom,
          other: other,
          myCopier: () =>
          {
            ViewportController.CopySettingsFrom( other.ViewportController );
          }
      );
    }

    #endregion
  }
}
