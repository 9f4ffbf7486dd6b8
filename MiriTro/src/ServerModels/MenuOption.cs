/*
 * Describes one menu entry from the server. It raises BadgeValueChanged only when the badge value
 * actually changes and links back to its owning group.
 */
using Newtonsoft.Json;
using System;

namespace MiriTro.ServerModels
{
  public class MenuOption
  {
    private int? _badgeValue;
    public int? BadgeValue
    {
      get { return _badgeValue; }
      set
      {
        if (_badgeValue == value)
          return;

        _badgeValue = value;
        BadgeValueChanged?.Invoke(this, EventArgs.Empty);
      }
    }
    public string FormName { get; set; }
    public string Handler { get; set; }
    public string HandlerArgument { get; set; }
    public string HandlerArgument2 { get; set; }
    public byte[] ImageData { get; set; }
    public string Name { get; set; }
    public string ImageName { get; set; }

    public event EventHandler BadgeValueChanged;

    /// <summary>
    /// Kept out of JSON. The group sets this link when options are assigned to it.
    /// </summary>
    [JsonIgnore]
    public MenuGroup MenuGroup { get; set; }
  }
}
