/*
 * Holds one picker entry: a numeric ID, its shown text and whether it is selected.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace MiriTro.UI.Popups
{
	public class PickerItem
	{
		public int ID { get; set; }
		public string DisplayText { get; set; }
		public bool Selected { get; set; }
	}
}
