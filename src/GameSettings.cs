/*
 * Holds the user's display choices (full screen, high quality) and four separate volume levels in
 * one value type, filled in by a single constructor.
 */
namespace Nonsentience
{
    /// <summary>
    /// This structure will contain all of the settings processed by the user.
    /// </summary>
    public struct GameSettings
    {
        public bool IsFullScreenOn;
        public bool IsHighQualityOn;

        public float EffectsVolume;
        public float DialogVolume;
        public float MusicVolume;
        public float VoicesVolume;

        /// <summary>
        /// Assigns every field straight from its argument; nothing checks the range of the volume
        /// values.
        /// </summary>
        public GameSettings(bool isFullScreenOn, bool isHighQualityOn,
            float effectsVolume, float dialogVolume, float musicVolume, float voicesVolume)
        {
            IsFullScreenOn = isFullScreenOn;
            IsHighQualityOn = isHighQualityOn;

            EffectsVolume = effectsVolume;
            DialogVolume = dialogVolume;
            MusicVolume = musicVolume;
            VoicesVolume = voicesVolume;
        }
    }
}
