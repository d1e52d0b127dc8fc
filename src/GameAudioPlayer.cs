/*
 * An AudioPlayer that registers itself as the static instance on awake, so the static helpers play
 * clips and playlists through whichever instance awoke last and do nothing when there is none.
 * GameDone marks the object done and stops every clip.
 */
using UnityEngine;

public class GameAudioPlayer : AudioPlayer 
{
    #region static

    static GameAudioPlayer instance = null;

    #endregion

    bool objectIsDone = false;
    /// <summary>
    /// Set true and never changed here, so GameDone also destroys the GameObject.
    /// </summary>
    bool killGameObjectWhenDone = true;

    public bool IsGameDone
    {
        get
        {
            return this.objectIsDone;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        instance = this;
    }

    public static void PlayClipByName(string nameOfClip)
    {
        if(instance == null || string.IsNullOrEmpty(nameOfClip))
            return;

        instance.PlayClip(nameOfClip);
    }

    public static void PlayPlayListByName(string playlistName)
    {
        if (instance == null || string.IsNullOrEmpty(playlistName))
            return;

        instance.PlayPlaylist(playlistName);
    }

    public static AudioClip GetAudioClip(string clipName)
    {
        if (instance == null)
            return null;

        return instance.GetAudioFileFromClipNamed(clipName);
    }

    public void GameDone()
    {
        this.objectIsDone = true;
        this.StopAllClips(this.killGameObjectWhenDone);
    }
}
