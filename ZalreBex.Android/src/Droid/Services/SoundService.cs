/*
 * Plays two short bundled sounds, named "error" and "beep", through a single-stream SoundPool
 * built in the constructor. The constructor loads both raw resources and keeps their pool IDs. If
 * setup throws, the error is logged and the pool and IDs stay unset.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using MiriTro.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ZalreBex.Droid.Services.SoundService))]

namespace ZalreBex.Droid.Services
{
    public class SoundService : ISoundService
    {
        private readonly SoundPool _soundPool;
        private readonly int? _errorID;
        private readonly int? _beepID;

        public SoundService()
        {
            //Create SoundPool...
            try
            {
                // Above Lollipop the pool is built with sonification audio attributes; on Lollipop
                // and older, the legacy constructor on the notification stream is used.
                if (Android.OS.Build.VERSION.SdkInt > Android.OS.BuildVersionCodes.Lollipop)
                {
                    _soundPool = new SoundPool
                                    .Builder()
                                    .SetMaxStreams(1)
                                    .SetAudioAttributes(
                                        new AudioAttributes
                                            .Builder()
                                            .SetUsage(AudioUsageKind.AssistanceSonification)
                                            .SetContentType(AudioContentType.Sonification)
                                            .Build())
                                    .Build();
                }
                else
                {
                    _soundPool = new SoundPool(1, Android.Media.Stream.Notification, 0);
                }

                _errorID = _soundPool.Load(Application.Context, Resource.Raw.error, 1);
                _beepID = _soundPool.Load(Application.Context, Resource.Raw.beep, 1);
            }
            catch (Exception ex)
            {
                MiriTro.Managers.LogManager.Error(ex, "Failed to init SoundService", true);
            }
        }

        public void Play(string soundFile)
        {
            var audioManager = ((AudioManager)Application.Context.GetSystemService(Context.AudioService));

            float actualVolume = audioManager.GetStreamVolume(Android.Media.Stream.Music);
            float maxVolume = audioManager.GetStreamMaxVolume(Android.Media.Stream.Music);
            // Volume is the music stream's current level as a fraction of its maximum, used for
            // both channels. Example: 6 of 15 gives 0.4.
            float volume = actualVolume / maxVolume;

            int? soundId = GetSoundID(soundFile);
            // A null ID means loading did not complete in the constructor, so nothing is played.
            if (soundId.HasValue == false)
                return;

            // Priority 1, no looping, normal playback rate.
            _soundPool.Play(soundId.Value, volume, volume, 1, 0, 1f);
        }


        private int? GetSoundID(string soundFile)
        {
            // Matching ignores case and treats null as empty; any name other than the two listed
            // throws ArgumentOutOfRangeException instead of returning null.
            switch ((soundFile ?? "").ToLower())
            {
                case "error":
                    return _errorID;

                case "beep":
                    return _beepID;
            }

            throw new ArgumentOutOfRangeException($"Invalid sound file: {soundFile}");

        }
    }
}
