/*
 * Carries one panel's layout, appearance, loading and data binding settings as received from the
 * server, together with the objects it contains.
 */
namespace MiriTro.ServerModels
{
  public class Panels
  {
    public bool Auto_Load { get; set; }
    public string Background_Color1 { get; set; }
    public string Background_Color2 { get; set; }
    public bool Delete_On_Cancel { get; set; }
    public bool Disable_Auto_Load { get; set; }
    public bool Disable_Auto_Save { get; set; }
    public int Form_ID { get; set; }
    public int Height { get; set; }
    /// <summary>
    /// The icon's image bytes travel with the panel alongside the icon ID and name.
    /// </summary>
    public byte[] Icon_Data { get; set; }
    public int Icon_ID { get; set; }
    public string Icon_Name { get; set; }
    public int Image_ID { get; set; }
    public string Key_Field_Name { get; set; }
    public bool Left_Border { get; set; }
    /// <summary>
    /// Each entry is an Objects record with its own events and properties, and it also carries a
    /// Panel_ID of its own.
    /// </summary>
    public Objects[] Objects { get; set; }
    public int Order_Num { get; set; }
    public int Panel_ID { get; set; }
    public string Panel_Name { get; set; }
    public bool Panel_New_Line { get; set; }
    public bool Panel_New_Section { get; set; }
    public bool Panel_Show_Tab { get; set; }
    public bool Panel_Stretch_Horizontal { get; set; }
    public int Panel_Type_ID { get; set; }
    public bool Preload { get; set; }
    public bool Refresh_On_Focus { get; set; }
    public bool Show_RecordCount { get; set; }
    public string Table_Name { get; set; }
    public string Tag { get; set; }
    public string Tool_Tip_Text { get; set; }
    public bool UnBounded { get; set; }
    public int Width { get; set; }
  }
}
