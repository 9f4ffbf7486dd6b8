/*
 * A variable dictionary whose keys compare case-insensitively under the current culture. Seeding
 * it from a dictionary with keys that differ only in case throws ArgumentException.
 */
using System;
using System.Collections.Generic;

namespace MiriTro.Utilities
{
    public class VariableScope : Dictionary<string, object>
    {
        public VariableScope(Dictionary<string, object> variables = null)
            : base(StringComparer.CurrentCultureIgnoreCase)
        {
            if (variables != null)
            {
                foreach (var variable in variables)
                {
                    Add(variable.Key, variable.Value);
                }
            }
        }
    }
}
