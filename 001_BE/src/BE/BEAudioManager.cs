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

    /// <summary>Plays the slot machines' sound effects (no audio output here: the play is logged).</summary>
    public static class BEAudioManager
    {
        public static void SoundPlay(int clip)
        {
            Utils.Logger.LogDebug("BEAudioManager.SoundPlay", ((AudioClip)clip).ToString());
        }
    }
}
