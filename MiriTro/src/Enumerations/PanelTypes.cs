/*
 * Panel kinds; only ContentView, with code 9, is defined.
 */
namespace MiriTro.Enumerations
{
    public enum PanelTypes
    {
        ContentView = 9
    }
}
