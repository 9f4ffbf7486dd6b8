/*
 * Accessibility vocabulary: control kinds, a settable property set, and a fluent setter whose
 * methods each return the setter so calls can chain. Only None is numbered explicitly and the rest
 * follow as 1, 2 and so on, so inserting a member shifts every later value.
 */
using Xamarin.Forms;

namespace MiriTro.Managers
{
    public enum AccessibleControlTypes
    {
        None = 0,
        Form,
        Button,
        CheckBox,
        Picker,
        Tab,
        TabBar,
        MenuGroup,
        DatePicker,
        TimePicker,
        CollectionHeader,
        ContextStripButton,
        CollectionItem,
        CollectionItemButton,
        Label,
        Entry,
        MenuItem,
        ComboBox,
        Text,
        Spinner,
        ReadOnlyEdit,
        Unknown
    }

    public interface IAccessibilityProperties
    {
        AccessibleControlTypes ControlType { get; set; }
        string Name { get; set; }
        string Value { get; set; }
        string Hint { get; set; }
        /// <summary>
        /// Nullable, so "not set" stays distinct from true and false.
        /// </summary>
        bool? IsIncluded { get; set; }
        bool IsSelected { get; set; }
    }

    public interface IAccessibilityPropertySetter
    {
        IAccessibilityPropertySetter ControlType(AccessibleControlTypes controlType);
        IAccessibilityPropertySetter Name(string name);
        IAccessibilityPropertySetter Value(string value);
        IAccessibilityPropertySetter Hint(string hint);
        IAccessibilityPropertySetter IsSelected(bool isSelected);
    }
}
