/*
 * Three modes, Date, DateTime and Time; Date is zero and the default.
 */
using System;

namespace MiriTro.Enumerations
{
    public enum Modes
    {
        Date = 0,
        DateTime = 1,
        Time = 2
    }
}
