/*
 * Turns one server object description into a view control. The object type ID picks the control
 * class, and for text boxes the Multiline property chooses an editor over a single-line entry. The
 * control then receives its members and properties. Unknown types, group boxes on servers without
 * that feature, and objects tagged "Exclude" all yield null.
 */
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.UI.Factory
{
	public static class MiriTroViewFactory
	{
		public const int DEFAULT_CONTROL_HEIGHT = 40;

		public static IMiriTroViewObject CreateMiriTroViewObject(IMiriTroPanel miriTroPanel, MiriTro.ServerModels.Objects obj)
		{
			IMiriTroViewObject retVal = CreateMiriTroObject(miriTroPanel, (ObjectTypes)obj.Object_Type_ID, IsMultiline(obj));
			if (retVal == null)
				return null;

			// Members must be assigned before the tag check, because the Exclude test reads them.
			// An excluded control is still built and given its properties before it is dropped.
			retVal.MiriTroObjectMembers = new MiriTroObjectMembers(obj);
			retVal.SetObjectProperties(obj.Object_Properties);
			if (retVal.MiriTroObjectMembers.ContainTag("Exclude"))
				return null;

			return retVal;
		}

		static IMiriTroViewObject CreateMiriTroObject(IMiriTroPanel miriTroPanel, MiriTro.Enumerations.ObjectTypes objectTypes, bool isMultiline)
		{
			// Bound and unbounded variants mostly map to the same class. Read-only text boxes get
			// the read-only editor or entry, and numeric types are entries with IsNumeric set
			// whatever Multiline says.
			switch (objectTypes)
			{
				case ObjectTypes.TextBoxBound:
					if (isMultiline)
						return new MiriTroEditor(miriTroPanel, true);

					return new MiriTroEntry(miriTroPanel, true);

				case ObjectTypes.TextBoxUnbounded:
					if (isMultiline)
						return new MiriTroEditor(miriTroPanel, true);

					return new MiriTroEntry(miriTroPanel, true);

				case ObjectTypes.TextBoxBoundReadOnly:
					if (isMultiline)
						return new MiriTroReadOnlyEditor(miriTroPanel, true);

					return new MiriTroReadOnlyEntry(miriTroPanel, true);

				case ObjectTypes.NumericEditTextBox:
					return new MiriTroEntry(miriTroPanel, true) { IsNumeric = true };

				case ObjectTypes.NumericEditTextBoxUnbounded:
					return new MiriTroEntry(miriTroPanel, true) { IsNumeric = true };

				case ObjectTypes.Label:
					return new MiriTroLabel(miriTroPanel);

				case ObjectTypes.LabelBounded:
					return new MiriTroLabel(miriTroPanel);

				case ObjectTypes.ComboBox:
					return new MiriTroPicker(miriTroPanel);

				case ObjectTypes.GroupBox:
					// GroupBox is the only type that depends on a server feature; on servers
					// without it the object is skipped like an unknown type.
					return ServerFeaturesManager.GROUP_BOXES.Supports() ? new MiriTroGroupBox(miriTroPanel) : null;

				case ObjectTypes.ComboBoxBounded:
					return new MiriTroPicker(miriTroPanel);

				case ObjectTypes.ListView:
					return new MiriTroListView(miriTroPanel);

				case ObjectTypes.Grid:
					return new MiriTroGrid(miriTroPanel);

				case ObjectTypes.Button:
					return new MiriTroButton(miriTroPanel);

				case ObjectTypes.DatePicker:
					return new MiriTroDatePicker(miriTroPanel);

				case ObjectTypes.TimePicker:
					return new MiriTroTimePicker(miriTroPanel);

				case ObjectTypes.PictureBox:
					return new MiriTroImage(miriTroPanel);

				case ObjectTypes.CheckBox:
					return new MiriTroSwitch(miriTroPanel);

				case ObjectTypes.TreeView:
					return new MiriTroTreeView(miriTroPanel);

				case ObjectTypes.HTMLViewer:
					return new MiriTroHTMLViewer(miriTroPanel);
			}

			return null;
		}

		static bool IsMultiline(MiriTro.ServerModels.Objects obj)
		{
			// The non-short-circuit & still yields true only when the property is present and
			// true; a missing property gives false.
			return obj.GetPropertyValue(ObjectPropertyTypes.Multiline, out bool multiline) & multiline;
		}
	}
}
