/*
 * Copies text to the clipboard together with a description string.
 */
namespace MiriTro.Interfaces
{
    public interface IClipboard
    {
        void CopyToClipboard(string desc, string text);
    }
}
