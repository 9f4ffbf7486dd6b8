/*
 * Shows a text toast with a timeout value.
 */
namespace MiriTro.Interfaces
{
    public interface IToastNotification
    {
        void Show(string text, int timeout);
    }
}
