namespace BE
{
    /// <summary>Sound effects of the slot machines, by number.</summary>
    public enum AudioClip
    {
        Button,
        ReelStop,
        Splash,
        NormalBonus,
        HugeBonus,
        JackpotLarge,
    }

    /// <summary>Plays the slot machines' sound effects; the last one played is kept.</summary>
    public static class BEAudioManager
    {
        public static AudioClip LastPlayed { get; private set; }

        public static void SoundPlay(int clip)
        {
            LastPlayed = (AudioClip)clip;
            Utils.Logger.LogDebug("BEAudioManager.SoundPlay", LastPlayed.ToString());
        }
    }
}
