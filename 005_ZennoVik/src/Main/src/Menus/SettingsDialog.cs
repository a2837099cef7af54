/*
 * Builds a popup for toggling fullscreen and picking a fullscreen resolution, and writes the
 * choices to App.Window only when Okay is clicked. The constructor creates a fixed root with an
 * inner vertical box, then fills it with the button row and then the screen controls. The
 * resolution list comes from the window's available fullscreen modes, reduced to one entry per
 * pixel size and sorted by size. The checkbox enables and disables the resolution dropper, and
 * both buttons close the dialog by popping its state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.App;
using Halfling.Client.Messages;
using Halfling.Geometry;
using Halfling.Gui;

namespace ZennoVik.Menus
{
  /// <summary>
  /// A dialog for setting game settings
  /// </summary>
  internal class SettingsDialog : PopupDialog
  {
    private const int DEFAULT_WIDTH = 300;
    private const int DEFAULT_HEIGHT = 400;

    private CheckButton _fullscreenBtn;
    private ListDropper<DataButton<Halfling.Windows.DisplayMode>, DataBox<Halfling.Windows.DisplayMode>> _fullscreenResolution;

    public SettingsDialog()
    {
      // The root is fixed in place, draws nothing and is marked input-transparent, so only the
      // inner box shows as the dialog.
      var root = new Box()
      {
        PositionMode = PositionMode.Fixed,
        DrawFlags = DrawFlags.None,
        LayoutMode = LayoutMode.Absolute,
        InputTransparent = true,
      };
      this.Root = root;

      var box = new Box()
      {
        PositionMode = PositionMode.ClampedLeft | PositionMode.ClampedTop,
        Size = new IntVector2D(DEFAULT_WIDTH, DEFAULT_HEIGHT),
        BorderPadding = new BorderPadding(10, 10, 10, 10),
        ControlPadding = new ControlPadding(10, 10),
        LayoutMode = LayoutMode.Vertical,
        UseStencil = true,
      };
      root.Add(box);

      this.CreateOkayCancelButtons(box);
      this.CreateGraphicsControls(box);
    }

    private void CreateOkayCancelButtons(Box parent)
    {
      var btnBox = new Box()
      {
        DockMode = DockMode.Bottom,
        Size = new IntVector2D(0, 50),
        ControlPadding = new ControlPadding(10, 10),
        BorderPadding = new BorderPadding(0, 10, 0, 0),
        LayoutMode = LayoutMode.Vertical,
        DrawFlags = DrawFlags.Sunken,
      };
      parent.Add(btnBox);

      // Two 134-wide buttons docked left fit the 300-wide dialog: 300 minus 10 + 10 border padding
      // leaves 280, and 134 + 10 padding + 134 is 278.
      var btn1 = new Button()
      {
        DockMode = DockMode.Left,
        Size = new IntVector2D(134, 50),
        Text = "Okay",
      };
      btn1.Clicked += this.OnOkayClicked;
      btnBox.Add(btn1);

      var btn2 = new Button()
      {
        DockMode = DockMode.Left,
        Size = new IntVector2D(134, 50),
        Text = "Cancel",
      };
      btn2.Clicked += this.OnCancelClicked;
      btnBox.Add(btn2);
    }

    private void CreateGraphicsControls(Box parent)
    {
      // This copies the default label settings and turns on XML formatting, so the heading's
      // markup tags are read as formatting rather than shown as text.
      var labelStyle = new Label.LabelSettings(Label.LabelSettings.Default)
      {
        DefaultTextAppearance =
        {
          XmlFormatting = true,
        },
      };

      var fullscreenLabel = new Label(labelStyle)
      {
        DockMode = DockMode.Top,
        AutoHeight = true,
        Text = "<s20><i><b>Screen</b></i></s20>",
      };
      parent.Add(fullscreenLabel);

      // The checkbox starts with the window's current fullscreen flag.
      _fullscreenBtn = new CheckButton()
      {
        Text = "Full Screen",
        DockMode = DockMode.Top,
        Size = new IntVector2D(0, 32),
        Selected = App.Window.Fullscreen,
      };
      parent.Add(_fullscreenBtn);

      var dataDropTarget = new DataBox<Halfling.Windows.DisplayMode>()
      {
        AutoHeight = true,
        LayoutMode = LayoutMode.Grid,
        LayoutStretchedMode = LayoutStretchedMode.All,
      };
      this.AddDropTarget(dataDropTarget);

      foreach (var m in GetDisplayModes())
      {
        var btn = new DataButton<Halfling.Windows.DisplayMode>(m)
        {
          Size = new IntVector2D(0, 24),
          Text = $"{m.Width} x {m.Height}",
        };
        dataDropTarget.Add(btn);
        
        // The button matching the current fullscreen mode is preselected. If no mode matches,
        // nothing is selected, and Okay then leaves FullscreenMode unchanged.
        if (m == App.Window.FullscreenMode)
          btn.Selected = true;
      }

      _fullscreenResolution = new ListDropper<DataButton<Halfling.Windows.DisplayMode>, DataBox<Halfling.Windows.DisplayMode>>
      {
        Size = new IntVector2D(0, 32),
        DockMode = DockMode.Top,
        Target = dataDropTarget,
        Enabled = _fullscreenBtn.Selected,
      };
      parent.Add(_fullscreenResolution);
      _fullscreenBtn.SelectedChanged += (o1, o2) =>
      {
        _fullscreenResolution.Enabled = _fullscreenBtn.Selected;
      };
    }

    private static IEnumerable<Halfling.Windows.DisplayMode> GetDisplayModes()
    {
      // Modes are keyed by pixel size, so modes that differ only in color depth collapse into one
      // entry. For example, 1920x1080 at 16 and at 32 bits keeps the 32-bit mode. The test is
      // strictly greater, so on equal depth the first mode listed is kept.
      var modeSizes = new Dictionary<IntVector2D, Halfling.Windows.DisplayMode>();
      Halfling.Windows.DisplayMode found;
      foreach (var m in App.Window.AvailableFullscreenModes)
      {
        if (modeSizes.TryGetValue(m.Size, out found))
        {
          if (m.ColorDepth > found.ColorDepth)
            modeSizes[m.Size] = m;
        }
        else
        {
          modeSizes.Add(m.Size, m);
        }
      }

      var list = new List<Halfling.Windows.DisplayMode>(modeSizes.Values);
      // The order comes from IntVector2D's CompareTo on the mode sizes.
      list.Sort((m1, m2) => m1.Size.CompareTo(m2.Size));
      return list;
    }

    #region Event Handlers

    private void OnOkayClicked(object sender, EventArgs e)
    {
      // The fullscreen flag is applied first, then the resolution.
      App.Window.Fullscreen = _fullscreenBtn.Selected;
      var selectedModes = _fullscreenResolution.Target.SelectedChildren;
      // The mode is changed only if some resolution button is selected, and the first selected
      // child wins.
      if (selectedModes.Any())
        App.Window.FullscreenMode = selectedModes[0].Data;

      App.Controller.PopState(this);
    }

    private void OnCancelClicked(object sender, EventArgs e)
    {
      // Cancel only closes the dialog. None of the controls wrote to App.Window, so the choices
      // are dropped.
      App.Controller.PopState(this);
    }

    #endregion
  }
}
