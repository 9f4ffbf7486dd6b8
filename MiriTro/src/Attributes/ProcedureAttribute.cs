/*
 * Class attribute that names a procedure; AllowMultiple lets one class carry several, each read
 * through ProcedureName.
 */
using System;

namespace MiriTro.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ProcedureAttribute : System.Attribute
    {
        public ProcedureAttribute(string procedureName)
        {
            ProcedureName = procedureName;
        }

        public string ProcedureName { get; private set; }
    }
}
