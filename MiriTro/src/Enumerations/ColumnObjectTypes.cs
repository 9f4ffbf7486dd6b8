/*
 * Codes for grid column kinds, numbered from None at 0 to Time at 37 with no gaps. Every value is
 * written out, so reordering the members never changes a code.
 */
using System;

namespace MiriTro.Enumerations
{
    public enum ColumnObjectTypes
    {
        /// <summary>
        /// Zero, so default(ColumnObjectTypes) is None.
        /// </summary>
        None = 0,

        Auto = 1,

        Button = 2,

        CheckBox = 3,

        ComboBox = 4,

        Currency = 5,

        DateTime = 6,

        Decimal = 7,

        DecimalReadOnly = 8,

        Double = 9,

        DoubleReadOnly = 10,

        Dynamic = 11,

        Header = 12,

        Hyperlink = 13,

        Image = 14,

        ImageButton = 15,

        Integer = 16,

        IntegerReadOnly = 17,

        Label = 18,

        LinkButton = 19,

        ListBox = 20,

        Long = 21,

        LongReadOnly = 22,

        Masked = 23,

        MultiLineText = 24,

        NumericDouble = 25,

        NumericInteger = 26,

        Percent = 27,

        ProgressBar = 28,

        RadioButton = 29,

        RegularExpression = 30,

        Short = 31,

        ShortReadOnly = 32,

        String = 33,

        StringReadOnly = 34,

        Text = 35,

        RowFormat = 36,

        Time = 37
    }
}
