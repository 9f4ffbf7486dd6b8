/*
 * Names of shared variables, where each string equals its constant's identifier; using the
 * constants keeps every lookup spelled the same way.
 */
namespace MiriTro.Utilities
{
    public static class VariableDefinitions
    {
        /// <summary>
        /// Same text as the ResultObject property name on IMiriTroForm.
        /// </summary>
        public const string ResultObject = "ResultObject";
        public const string ItemID = "ItemID";
        public const string FormTitle = "FormTitle";
        public const string EnableAudioNotifications = "EnableAudioNotifications";
        public const string EntryPoint = "EntryPoint";
        public const string IsBackPressed = "IsBackPressed";
        public const string IsCancelled = "IsCancelled";
        public const string CancelClose = "CancelClose";
        public const string IsRefreshed = "IsRefreshed";
        public const string TreeViewObjectID = "TreeViewObjectID";
        public const string ParentNodeItemID = "ParentNodeItemID";
        public const string PickerItemID = "PickerItemID";
        public const string RefreshGridRowItemID = "RefreshGridRowItemID";
        /// <summary>
        /// Matches the name of the PanelLoadingSources enum, without its final s.
        /// </summary>
        public const string PanelLoadingSource = "PanelLoadingSource";
    }
}
