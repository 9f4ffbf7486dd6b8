/*
 * Lets the user add a picture from the camera, the photo library or both, and returns it as an
 * in-memory re-encoded image. TakePictureAsync offers only the sources that are allowed and, for
 * the camera, supported, and shows an action sheet only when there are two. It then runs the
 * matching MediaPicker call and hands the FileResult to Result.CreateAsync. Result reads the whole
 * file into memory, replaces the bytes with IBitmapService output bounded to 1920x1920 at quality
 * 90, and gives it a timestamped .jpg name. A null return means no source, a dismissed sheet or a
 * cancelled picker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MiriTro.Managers
{
    public class CameraManager
    {
        #region Singleton Implementation

        private static CameraManager _instance;
        private CameraManager() { }

        /// <summary>
        /// The single instance is created on first access and kept for the life of the process.
        /// </summary>
        public static CameraManager Instance => _instance ?? (_instance = new CameraManager());

        #endregion

        public async Task<Result> TakePictureAsync(IMiriTroEntity sender, bool camera, bool gallery)
        {
            // The chosen option is matched by its localized text, so the sheet entries and the
            // comparisons below must both come from these two variables.
            var TAKE_PHOTO = LocalizationManager.t("Take Photo");
            var CHOOSE_FROM_LIBRARY = LocalizationManager.t("Choose from library");

            var result = "";
            var choices = new List<string>();
            if (MediaPicker.IsCaptureSupported && camera)
                choices.Add(TAKE_PHOTO);
            if (gallery)
                choices.Add(CHOOSE_FROM_LIBRARY);

            // Neither source allowed (or camera requested but unsupported and gallery off) gives
            // null without any UI.
            if (choices.Count == 0)
                return null;

            // With one choice the sheet is skipped and that source is opened directly.
            if (choices.Count > 1)
            {
                // The spinner is paused only while the sheet is on screen and resumes when the
                // returned handle is disposed.
                using (sender.MiriTroForm.PauseSpinner())
                    result = await sender.MiriTroForm.ToPage().DisplayActionSheet(
                        LocalizationManager.t("Add Picture"), LocalizationManager.t("Cancel"), null, choices.ToArray());
            }
            else
                result = choices.First();

            // Dismissing the sheet yields the Cancel text or null, which matches neither branch,
            // so null is returned.
            Result retVal = null;
            FileResult fileResult;
            if (result == TAKE_PHOTO)
            {
                fileResult = await MediaPicker.CapturePhotoAsync();
                // CreateAsync returns null when the capture was cancelled and the picker gave no
                // file.
                retVal = await Result.CreateAsync("CameraCapture", fileResult);
            }
            else if (result == CHOOSE_FROM_LIBRARY)
            {
                fileResult = await MediaPicker.PickPhotoAsync();
                retVal = await Result.CreateAsync("GalleryImage", fileResult);
            }
            
            return retVal;
        }

        #region Inner Classes

        /// <summary>
        /// Built only through CreateAsync, so a non-null Result always has FileName and converted
        /// Data set.
        /// </summary>
        public class Result
        {
            private const int MAX_WIDTH = 1920;
            private const int MAX_HEIGHT = 1920;
            private const int QUALITY = 90;

            private readonly IBitmapService _bitmapService;

            public string FileName { get; private set; }
            public byte[] Data { get; private set; }

            private Result()
            {
                // The bitmap service is resolved once per Result from the Xamarin.Forms
                // DependencyService.
                _bitmapService = DependencyService.Get<IBitmapService>();
            }

            public static async Task<Result> CreateAsync(string prefix, FileResult fileResult)
            {
                if (fileResult == null)
                    return null;

                var retVal = new Result();
                await retVal.InitAsync(prefix, fileResult);
                return retVal;
            }

            /// <summary>
            /// LoadFileAsync must run before ConvertImageAsync, which reads Data as its input.
            /// </summary>
            private async Task InitAsync(string prefix, FileResult fileResult)
            {
                FileName = GenerateFileName(prefix);
                await LoadFileAsync(fileResult);
                await ConvertImageAsync();
            }

            private async Task LoadFileAsync(FileResult fileResult)
            {
                using (var stream = await fileResult.OpenReadAsync())
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        // The copy is synchronous even though the stream was opened
                        // asynchronously; the whole file ends up in memory.
                        stream.CopyTo(memoryStream);
                        Data = memoryStream.ToArray();
                    }
                }
            }
            
            private async Task ConvertImageAsync()
            {
                using (var inputStream = new MemoryStream(Data))
                using (var outputStream = new MemoryStream())
                {
                    await _bitmapService.ConvertImageAsync(inputStream, MAX_WIDTH, MAX_HEIGHT, QUALITY, outputStream);
                    // The original bytes are discarded; Data now holds only the converted image.
                    Data = outputStream.ToArray();
                }
            }

            private string GenerateFileName(string prefix)
            {
                // Local time at second resolution, so two pictures with the same prefix taken
                // within one second get the same name; the extension is fixed to .jpg.
                return $"{prefix}_{DateTime.Now:yyyyMMdd_HHmmss}.jpg";
            }
        }

        #endregion
    }
}
