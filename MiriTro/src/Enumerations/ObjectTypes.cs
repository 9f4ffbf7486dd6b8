/*
 * Object kind codes with gaps between values, for example from 3 to 6 and from 45 to 57, up to 89.
 * No member is zero, so default(ObjectTypes) has no name.
 */
namespace MiriTro.Enumerations
{
    public enum ObjectTypes
    {
        TextBoxBound = 1,

        Label = 2,

        Button = 3,

        GridColumn = 6,

        ComboBoxBounded = 10,

        DatePicker = 15,

        TreeNode = 17,

        CheckBox = 20,

        Grid = 25,

        TextBoxUnbounded = 26,

        TextBoxBoundReadOnly = 27,

        PictureBox = 30,

        NumericEditTextBox = 32,

        TreeView = 35,

        ListView = 36,

        LabelBounded = 38,

        ContextMenuItem = 42,

        ComboBox = 44,

        GroupBox = 45,

        HTMLViewer = 57,

        TimePicker = 65,

        Form = 81,

        GridGrouping = 88,

        NumericEditTextBoxUnbounded = 89
    }
}
