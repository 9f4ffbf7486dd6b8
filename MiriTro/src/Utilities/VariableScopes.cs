/*
 * Three variable scopes; Global is zero and the default.
 */
namespace MiriTro.Utilities
{
    public enum VariableScopes
    {
        Global = 0,
        Form = 1,
        Local = 2
    }
}
