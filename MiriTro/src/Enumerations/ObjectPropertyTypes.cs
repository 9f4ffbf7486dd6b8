/*
 * Codes for object properties. The values are explicit but neither sequential nor sorted: NewLine
 * 7 comes before TableName 4, and Height 64 comes after EnablePaging 68. The code, not the
 * member's position, identifies each entry. Collapsed is -1, below the positive range of the rest.
 */
namespace MiriTro.Enumerations
{
    public enum ObjectPropertyTypes
    {
        /// <summary>
        /// No member is zero, so default(ObjectPropertyTypes) has no name.
        /// </summary>
        Collapsed = -1,

        DisplayText = 1,

        DisplayFieldName = 3,

        NewLine = 7,

        TableName = 4,

        TableName2 = 5,

        MaxLength = 8,

        WHERE = 10,

        EditMask = 11,

        TableName3 = 12,

        HorizontalSizing = 13,

        Handler = 14,

        Width = 15,

        TextAlignment = 17,

        HandlerArguments = 19,

        Image = 21,

        Enabled = 22,

        VerticalSizing = 23,

        Multiline = 24,

        FKFieldName = 25,

        BackgroundColor = 26,

        ForegroundColor = 27,

        Tag = 28,

        Font = 29,

        ReadOnly = 30,

        FROM = 33,

        DefaultValue = 34,

        ToolTipText = 35,

        Format = 41,

        GroupByTableName = 42,

        RepeatingParentChild = 49,

        SQL = 54,

        Icon = 57,

        ResetLeftBorder = 62,

        RowsPerPage = 67,

        EnablePaging = 68,

        Height = 64,

        NotInGroupBox = 66,

        DoNotSave = 72,

        MinRowHeight = 80,

        ShowCheckBox = 81,

        DisableWordWrap = 89,

        MaxRowHeight = 92,

        SetFocus = 110,

        Invisible = 115,

        Disabled = 119,

        HandlerArguments2 = 120,

        EncoderQuality = 122,

        MaxRows = 130,

        ColumnObjectType = 133,

        Visible = 142,

        KeyboardTypes = 159,

        ImageAlignment = 162,

        ColSpan = 176,

        RowSpan = 177,

        RowSkip = 184,

        DataType = 189,

        /// <summary>
        /// Mode through DisplayPlaceholder are above 255, so these codes do not fit in a byte.
        /// </summary>
        Mode = 258,

        ColMerge = 264,

        RowMerge = 265,

        DisplayPlaceholder = 268
    }
}
