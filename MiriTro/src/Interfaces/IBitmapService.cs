/*
 * Image service contract covering cache upkeep and an async conversion from an input to an output
 * stream; width, height and quality are each nullable.
 */
using System.IO;
using System.Threading.Tasks;
using MiriTro.ServerModels;
using MiriTro.UI;

namespace MiriTro.Interfaces
{
    public interface IBitmapService
    {
        void Clear();
        long GetTotalDiskSize();
        void ClearEntityPicture(DataID id);
        void PreFetchImage(MiriTroImageSource source);

        Task ConvertImageAsync(Stream inputStream, int? width, int? height, int? quality, Stream outputStream);
    }
}
