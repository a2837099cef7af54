using System;
using System.Linq;
using System.Threading.Tasks;
using Halfling;
using static Halfling.App;
using Halfling.Geometry;
using Halfling.Gui;

namespace ZennoVik.Menus
{
  /// <summary>
  /// Dialog that lets the user decide between three options
  /// </summary>
  internal class ThreeOptionDialog : PopupDialog
  {
    /// <summary>
    /// The response the user chose from this dialog
    /// </summary>
    public DialogResponse Response { get; private set; }

    #region Events

    /// <summary>
    /// Event raised when the first option is clicked
    /// </summary>
    public event EventHandler<EventArgs> Option1Clicked;
    /// <summary>
    /// Event raised when the second option is clicked
    /// </summary>
    public event EventHandler<EventArgs> Option2Clicked;
    /// <summary>
    /// Event raised when the third option is clicked
    /// </summary>
    public event EventHandler<EventArgs> Option3Clicked;

    #endregion

    public ThreeOptionDialog(string message, string option1Text, string option2Text, string option3Text)
    {
      if (message == null) throw new ArgumentNullException(nameof(message));
      if (option1Text == null) throw new ArgumentNullException(nameof(option1Text));
      if (option2Text == null) throw new ArgumentNullException(nameof(option2Text));
      if (option3Text == null) throw new ArgumentNullException(nameof(option3Text));

      var parentBox = new Box()
      {
        PositionMode = PositionMode.Fixed,
        DrawFlags = DrawFlags.None,
        LayoutMode = LayoutMode.Absolute,
        InputTransparent = true,
      };
      this.Root = parentBox;

      var box = new Box()
      {
        PositionMode = PositionMode.ClampedLeft | PositionMode.ClampedTop,
        Size = new IntVector2D(400, 200),
        UseStencil = true,
      };
      parentBox.Add(box);

      var label = new Label()
      {
        PercentilePosition = new Rect(0, 0, 100, 50),
        Text = message,
      };
      box.Add(label);

      var btn1 = new Button()
      {
        PercentilePosition = new Rect(4, 55, 28, 40),
        Text = option1Text,
      };
      btn1.Clicked += (o, e1) =>
      {
        this.Response = DialogResponse.Option1;
        Halfling.App.Controller.PopState(this);
        this.InvokeOption1Clicked();
      };
      box.Add(btn1);

      var btn2 = new Button()
      {
        PercentilePosition = new Rect(36, 55, 28, 40),
        Text = option2Text,
      };
      btn2.Clicked += (o, e1) =>
      {
        this.Response = DialogResponse.Option2;
        Halfling.App.Controller.PopState(this);
        this.InvokeOption2Clicked();
      };
      box.Add(btn2);

      var btn3 = new Button()
      {
        PercentilePosition = new Rect(68, 55, 28, 40),
        Text = option3Text,
      };
      btn3.Clicked += (o, e1) =>
      {
        this.Response = DialogResponse.Option3;
        Halfling.App.Controller.PopState(this);
        this.InvokeOption3Clicked();
      };
      box.Add(btn3);
    }

    /// <summary>
    /// Shows the dialog, waiting until the player makes a choice
    /// </summary>
    public static async Task<DialogResponse> Show(string message, string option1Text = "Yes", string option2Text = "No", string option3Text = "Cancel")
    {
      var dialog = new ThreeOptionDialog(message, option1Text, option2Text, option3Text);
      await App.Controller.PushState(dialog);
      return dialog.Response;
    }

    private void InvokeOption1Clicked() => this.Option1Clicked?.Invoke(this, EventArgs.Empty);
    private void InvokeOption2Clicked() => this.Option2Clicked?.Invoke(this, EventArgs.Empty);
    private void InvokeOption3Clicked() => this.Option3Clicked?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// The responses that can be chosen in this dialog
    /// </summary>
    public enum DialogResponse
    {
      None = 0,
      Option1,
      Option2,
      Option3,
    }
  }
}
