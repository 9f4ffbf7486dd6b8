using MiriTro.Managers;

namespace MiriTro.UI.Objects
{
    public abstract partial class MiriTroInputView<T>
    {
        /// <summary>
        /// Announces the input with its placeholder as the name and its text as the value; an input
        /// that can't be edited is announced as read-only. Does nothing when the view was created
        /// without accessibility updates.
        /// </summary>
        private void UpdateAccessibility()
        {
            if (!_updateAccessibility || _input == null)
                return;

            _accessibilityBoundToInput ??= AccessibilityManager.Accessibility(_input);
            _accessibilityBoundToInput?.Set()
                ?.ControlType(IsReadOnly || !IsEnabled ? AccessibleControlTypes.ReadOnlyEdit : AccessibleControlTypes.Entry)
                ?.Name(Placeholder)
                ?.Value(Text);
        }
    }
}
