/*
 * Opens a file by its path, shown under a title.
 */
namespace MiriTro.Interfaces
{
    public interface IFileViewer
    {
        void Open(string title, string filePath);
    }
}
