/*
 * Plays a sound by name; SoundFiles holds the two names defined here.
 */
namespace MiriTro.Interfaces
{
    public static class SoundFiles
    {
        public const string Error = "error";
        public const string Beep = "beep";
    }

    public interface ISoundService
    {
        void Play(string soundFile);
    }
}
