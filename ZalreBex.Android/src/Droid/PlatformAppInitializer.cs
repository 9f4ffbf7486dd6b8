using MiriTro.Alien;
using MiriTro.Zebra;
using ZalreBex.Shared.Services;

namespace ZalreBex.Droid
{
    /// <summary>
    /// After the first login, sets up the scanner manager of the device the app runs on (Alien or
    /// Zebra; other devices have none) for the activity.
    /// </summary>
    public class PlatformAppInitializer : AppInitializer
    {
        private readonly MainActivity _activity;

        public PlatformAppInitializer(MainActivity activity)
        {
            _activity = activity;
        }

        protected override void OnInitializeAfterLogin()
        {
            AlienManager.Instance?.Init(_activity);
            ZebraManager.Instance?.Init(_activity);
        }
    }
}
