namespace ZennoVik.Menus
{
    /// <summary>
    /// Dialog mode for Loading and/or Saving games.
    /// </summary>
    enum LoadSaveGameDialogMode
    {
        Load = 0,
        Save = 1,
    }
}
