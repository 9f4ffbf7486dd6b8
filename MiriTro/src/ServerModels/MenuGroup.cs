/*
 * Groups menu options under a name, points each assigned option back at this group, and releases
 * the options when disposed.
 */
using System;

namespace MiriTro.ServerModels
{
  public class MenuGroup : IDisposable
  {
    private readonly Utilities.Disposer _disposer = new Utilities.Disposer();

    public string Name { get; set; }

    private MenuOption[] _menuOptions;
    public MenuOption[] MenuOptions
    {
      get
      {
        return _menuOptions;
      }
      set
      {
        SetMenuOptions(value);
      }
    }

    private void SetMenuOptions(MenuOption[] value)
    {
      _menuOptions = value;
      // A null or empty array is stored as given, and no option is touched.
      if (value?.Length > 0)
      {
        foreach (var m in value)
        {
          m.MenuGroup = this;
        }
      }
    }

    public void Dispose()
    {
      // The options are released only when the disposer's Dispose returns true for this instance.
      if (!_disposer.Dispose(this))
        return;

      Utilities.Helpers.Release(ref _menuOptions);
    }
  }
}
