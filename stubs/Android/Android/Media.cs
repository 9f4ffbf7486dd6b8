// Stand-in for the called members of android.media: a sound pool that loads the app's raw
// resources and records each sound it plays.
using System.Collections.Generic;
using Android.Content;
using Stubs;

namespace Android.Media
{
    public enum Stream
    {
        Music = 3,
        Notification = 5
    }

    public enum AudioUsageKind
    {
        AssistanceSonification = 13
    }

    public enum AudioContentType
    {
        Sonification = 4
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioUsageKind Usage { get; private set; }
        public AudioContentType ContentType { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly AudioAttributes _attributes = new();

            public Builder SetUsage(AudioUsageKind usage)
            {
                _attributes.Usage = usage;
                return this;
            }

            public Builder SetContentType(AudioContentType contentType)
            {
                _attributes.ContentType = contentType;
                return this;
            }

            public AudioAttributes Build() => _attributes;
        }
    }

    public class SoundPool : Java.Lang.Object
    {
        private readonly List<string> _sounds = new();

        public SoundPool(int maxStreams, Stream streamType, int srcQuality)
        {
        }

        private SoundPool()
        {
        }

        public int Load(Context context, int resId, int priority)
        {
            _sounds.Add(AndroidSystem.ResourceName(resId) ?? throw new Content.Res.Resources.NotFoundException($"Resource ID #0x{resId:x}"));
            return _sounds.Count;
        }

        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            // Volume, loop and rate are ignored, and the sound ID is returned where Android
            // returns a separate stream ID.
            if (soundID < 1 || soundID > _sounds.Count)
                return 0;
            AndroidSystem.Sounds.Enqueue(_sounds[soundID - 1]);
            return soundID;
        }

        public class Builder : Java.Lang.Object
        {
            public Builder SetMaxStreams(int maxStreams) => this;

            public Builder SetAudioAttributes(AudioAttributes attributes) => this;

            public SoundPool Build() => new SoundPool();
        }
    }

    public class AudioManager : Java.Lang.Object
    {
        /// <summary>
        /// Fixed values for every stream, unlike Android, which reports the device's own levels.
        /// </summary>
        public int GetStreamVolume(Stream stream) => 10;

        public int GetStreamMaxVolume(Stream stream) => 15;
    }
}
