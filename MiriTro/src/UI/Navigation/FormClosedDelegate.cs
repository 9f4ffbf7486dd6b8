/*
 * Callback told whether a form was cancelled, and given its result object.
 */
namespace MiriTro.UI.Navigation
{
    public delegate void FormClosedDelegate(bool cancelled, object result);
}
