/*
 * Two data kinds; String is zero and thus the default.
 */
using System;

namespace MiriTro.Enumerations
{
    public enum DataTypes
    {
        String = 0,
        DateTime = 1
    }
}
