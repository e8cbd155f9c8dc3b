using UnityEngine;

/// <summary>
/// Background music bookkeeping: remembers the track each page asks for (no sound is played here).
/// </summary>
public class AudioManager : SingletonMonoBehaviour<AudioManager>
{
    public string currentTrack = "-";

    public void PlayMusic(string track)
    {
        currentTrack = track;
        Utils.Logger.LogDebug("AudioManager.PlayMusic", track);
    }
}
