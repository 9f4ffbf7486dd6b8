/*
 * Plain property bag for one form's definition: identifiers, names, size and minimum size, menu
 * placement, new-item linkage and its panels. It has no logic, and the parameterless constructor
 * leaves every member at its default.
 */
namespace MiriTro.ServerModels
{
	public class Forms
	{
		public bool Active { get; set; }
		public string Background_Color { get; set; }
		public bool Cancel_On_Close { get; set; }
		public int Database_ID { get; set; }
		public int Form_ID { get; set; }
		public string Form_Name { get; set; }
		public string English_Form_Name { get; set; }
		public string Display_Name { get; set; }
		public int Form_Type_ID { get; set; }
		public short Height { get; set; }
		public string ID_Field_Name { get; set; }
		public byte Industry_ID { get; set; }
		public bool IsNewItemForm { get; set; }
		public bool Maximized { get; set; }
		public int Menu_Folder_ID { get; set; }
		public short Min_Height { get; set; }
		public short Min_Width { get; set; }
		public int Module_ID { get; set; }
		public string NewItemForm_FkColumnID { get; set; }
		public string NewItemForm_FkColumnName { get; set; }
		public string NewItemForm_InsertedItemID { get; set; }
		public int Object_Handler_ID { get; set; }
		public int Order_Num { get; set; }
		/// <summary>
		/// Null until assigned; nothing here creates the array, so code reading it has to allow for
		/// a missing panel list.
		/// </summary>
		public Panels[] Panels { get; set; }
		public int Platform_ID { get; set; }
		public bool Show_In_Menu { get; set; }
		public string Table_Name { get; set; }
		public short Width { get; set; }

		public Forms() { }
	}
}
