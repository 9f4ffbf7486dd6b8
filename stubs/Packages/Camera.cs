// Device stand-in for the phone's camera and picture gallery: a request waits until the host
// delivers a picture file (its `camera FILE` command) or cancels (null).
using System.Threading.Tasks;

namespace Stubs.Devices
{
    public static class Camera
    {
        private static TaskCompletionSource<string> _request;

        public static bool IsWaiting => _request != null;

        public static Task<string> TakePictureAsync()
        {
            _request = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            return _request.Task;
        }

        public static bool Deliver(string file)
        {
            var request = _request;
            _request = null;
            return request?.TrySetResult(file) ?? false;
        }
    }
}
