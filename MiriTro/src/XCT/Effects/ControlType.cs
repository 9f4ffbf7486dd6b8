/*
 * Bit flags that combine; for example, Button | Selected equals 17.
 */
using System;

namespace MiriTro.XCT.Effects
{
    [Flags]
    public enum ControlType
    {
        Default = 0,
        Button = 1,
        ListHeader = 2,
        Tab = 4,
        TabBar = 8,
        Selected = 16
    }
}
