/*
 * Plays named audio clips through two pools of AudioSources, one for music and one for sound
 * effects. On first use, Setup replaces the child AudioSources with these pools and indexes the
 * inspector's clip and playlist arrays by name. PlayClip then hands a clip's AudioClipDef the next
 * source from the pool its isFX flag picks, and AudioClipDef tracks whether that source still
 * plays its clip. The music and effect switches are static: they are loaded once from PlayerPrefs,
 * written back on change, and applied as volume to the pools of the player found through
 * MainAudio. Stops can be delayed by coroutines, which starting a playlist cancels.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Clip settings set in the inspector, plus the source last given to this clip and whether the clip
/// is believed to still play there.
/// </summary>
[System.Serializable]
public class AudioClipDef
{
    public string name;
    public AudioClip clip;
    public float timeUntilPlay;
    public bool isLoop;
    public bool isFX = true;
    AudioSource source;
    bool isPlaying;

    public void PlayWithSource(AudioSource newSource, bool restart = true)
    {
        // A clip that has ended, or whose pooled source now plays another clip, is no longer playing.
        if (this.source == null || !this.source.isPlaying || this.source.clip != this.clip)
            this.isPlaying = false;

        // With restart false, a clip that is still playing keeps its current source and position,
        // and the new source goes unused.
        if (this.isPlaying && !restart)
            return;

        // A looping clip never ends by itself, so the source it leaves is stopped.
        if (this.isLoop)
            this.Stop();

        this.source = newSource;
        this.Play(false, restart);
    }

    public void Stop()
    {
        this.isPlaying = false;

        // A pooled source handed on to another clip is left playing that clip.
        if (this.source != null && this.source.clip == this.clip)
        {
            this.source.Stop();
        }
    }

    /// <summary>
    /// Unless useClipFromSource is set, the source is stopped and loaded with this clip from its
    /// start, so a pooled source that held another clip drops it.
    /// </summary>
    protected void Play(bool useClipFromSource = false, bool restart = true)
    {
        if (this.isPlaying && !restart)
            return;

        // Without a source nothing plays and isPlaying stays unchanged.
        if (this.source != null)
        {
            this.isPlaying = true;

            if (!useClipFromSource)
            {
                this.source.Stop();
                this.source.clip = this.clip;
                this.source.time = 0;
                this.source.loop = this.isLoop;
            }

            // timeUntilPlay is a delay in seconds; zero or less plays at once.
            if (this.timeUntilPlay > 0)
            {
                this.source.PlayDelayed(this.timeUntilPlay);
            }
            else
            {
                this.source.Play();
            }
        }
    }
}

/// <summary>
/// A fixed set of AudioSources created as children of a parent, handed out one per request and
/// sharing one volume.
/// </summary>
[System.Serializable]
public class AudioSourcePool
{
    public int poolSize;
    AudioSource[] sources;
    private CircularIndex currentSourceIndex;
    private float _volume = 1;

    public AudioSourcePool(Transform parent, int poolSize, float volume = 1)
    {
        this.poolSize = poolSize;
        // The index spans 0 to poolSize - 1. GetNextAvailableSource reads Next on each call and
        // does not check whether that source is busy.
        this.currentSourceIndex = new CircularIndex(0, poolSize - 1);
        this.sources = new AudioSource[poolSize];

        for (var i = 0; i < poolSize; i ++)
        {
            var newGo = new GameObject("AudioSource");
            newGo.transform.parent = parent;

            this.sources[i] = newGo.AddComponent<AudioSource>();
            // Sources must not start by themselves when created; playback begins when a clip asks
            // for it.
            this.sources[i].playOnAwake = false;
        }

        this.Volume = volume;
    }

    public float Volume 
    {
        get
        {
            return this._volume;
        }
        // Setting the volume applies it to every pooled source, which is how the constructor's
        // volume reaches all of them.
        set
        {
            this._volume = value;

            for (var i = 0; i < this.sources.Length; i ++)
            {
                this.sources[i].volume = this._volume;
            }
        }
    }

    public AudioSource GetNextAvailableSource()
    {
        return this.sources[this.currentSourceIndex.Next];
    }
}

public class AudioPlayer : MonoBehaviour
{

    [System.Serializable]
    public class PlayList
    {
        public string name;
        /// <summary>
        /// Names looked up in clipList. PlayPlaylist starts every one of them at once, not one
        /// after another, each on its own pooled source.
        /// </summary>
        public string[] clipsTpPlay;
    }

    private static AudioPlayer generalAudioPlayer;

    public AudioClipDef[] clipList;
    public PlayList[] playLists;

    private AudioSourcePool musicSources;
    private AudioSourcePool fxSources;

    private bool setupMade = false;
    /// <summary>
    /// Null until first read from PlayerPrefs, and shared by every AudioPlayer.
    /// </summary>
    private static float? musicVolume = null;
    private static float? fxVolume = null;

    public float transitionOutTime = 1;
    public float transitionInTime = 0.05f;
    public int fxAudioSourcesPoolSize = 10;
    public int musicAudioSourcesPoolSize = 2;
    private Dictionary<string, AudioClipDef> audioClipsLookup = new Dictionary<string, AudioClipDef>();
    private Dictionary<string, PlayList> playlistLookup = new Dictionary<string, PlayList>();

    [System.Flags]
    private enum Snapshots
    {
        None,
        Music,
        FX,
        All
    }

    /// <summary>
    /// The flag values combine: music on gives 1, effects on gives 2, and both give 1 | 2 = 3,
    /// which is All. This table maps each combination to a name.
    /// </summary>
    private static readonly Dictionary<Snapshots, string> SnapshotLookup = new Dictionary<Snapshots, string>() {
        { Snapshots.All, "Play" },
        { Snapshots.Music, "PlayMusicOnly" },
        { Snapshots.FX, "PlayFXOnly" },
        { Snapshots.None, "Stop" }
        };

    /// <summary>
    /// Found by the GameObject name 'MainAudioPlayer' and cached. When no such object is found, an
    /// error is logged, null is returned and the search runs again on the next read.
    /// </summary>
    public static AudioPlayer MainAudio
    {
        get
        {
            if (generalAudioPlayer == null)
            {
                GameObject audioObject = GameObject.Find("MainAudioPlayer");
                if (audioObject != null)
                {
                    AudioPlayer.generalAudioPlayer = audioObject.GetComponent<AudioPlayer>();
                }

                if (AudioPlayer.generalAudioPlayer == null)
                {
                    ULogger.Error()("Could not find 'MainAudioPlayer'");
                }
            }
            return AudioPlayer.generalAudioPlayer;
        }
    }

    protected virtual void OnAwake()
    {
    }

    protected virtual void OnStart()
    {
    }

    void Awake()
    {
        this.Setup();
        this.OnAwake();
    }

    void Start()
    {
        // Applies the saved switches to the main player's pools, which may belong to another
        // object than this one.
        AudioPlayer.UpdateSoundVolume();
        this.OnStart();
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Returns null for an empty or unknown name, or for a definition with no clip.
    /// </summary>
    public AudioClip GetAudioFileFromClipNamed(string clipName)
    {
        AudioClip clipSearched = null;

        if (string.IsNullOrEmpty(clipName))
        {
            return null;
        }

        AudioClipDef def = null;

        if (this.audioClipsLookup.TryGetValue(clipName, out def))
        {
            if (def.clip != null)
            {
                clipSearched = def.clip;
            }
        }

        return clipSearched;
    }

    /// <summary>
    /// StopAllWhenDone yields only at its end, so its stops run during this call. Destroy takes
    /// effect at the end of the frame.
    /// </summary>
    public void StopAllClips(bool killWhenDone)
    {
        this.StartCoroutine(this.StopAllWhenDone(killWhenDone));
    }

    /// <summary>
    /// Waits transitionOutTime seconds before stopping. killWhenDone destroys the object even when
    /// the name is unknown.
    /// </summary>
    public void StopClip(string clipName, bool killWhenDone = false)
    {
        this.StartCoroutine(this.StopClipWhenDone(clipName, killWhenDone));
    }

    public void PlayPlaylist(string playlistName)
    {
        // Setup runs first so the lookups exist even if Awake has not run. Stopping coroutines
        // then drops any pending delayed stop, so it cannot cut clips of the new playlist.
        this.Setup();

        // trancate current playback
        this.StopAllCoroutines();
        PlayList pl = null;

        if (this.playlistLookup.TryGetValue(playlistName, out pl))
        {
            foreach (var clipName in pl.clipsTpPlay)
            {
                this.PlayClip(clipName, true);
            }
        }
    }

    public void PlayClip(string clipName, bool restart = true)
    {
        this.Setup();

        if (string.IsNullOrEmpty(clipName))
        {
            return;
        }

        AudioClipDef def = null;

        if (this.audioClipsLookup.TryGetValue(clipName, out def))
        {
            // isFX picks the pool, so effects and music never share a source and each group keeps
            // its own volume.
            var pool = def.isFX ? this.fxSources : this.musicSources;
            def.PlayWithSource(pool.GetNextAvailableSource(), restart);
        }
        return;
    }

    public static bool IsMusicOn()
    {
        // An unset preference reads as 0.95, so both switches start on. On means exactly 0.95, the
        // value the switch methods store.
        if (!AudioPlayer.musicVolume.HasValue)
            AudioPlayer.musicVolume = PlayerPrefs.GetFloat(PlayerPreferences.Music.ToString(), 0.95f);

        return AudioPlayer.musicVolume.Value == 0.95f;
    }

    public static bool IsFXOn()
    {
        if (!AudioPlayer.fxVolume.HasValue)
            AudioPlayer.fxVolume = PlayerPrefs.GetFloat(PlayerPreferences.FX.ToString(), 0.95f);

        return AudioPlayer.fxVolume.Value == 0.95f;
    }

    public static void SwitchMusicVolume(bool on)
    {
        // Stores 0.95 or 0, saves at once, then updates the main player's pools.
        AudioPlayer.musicVolume = on ? 0.95f : 0f;
        PlayerPrefs.SetFloat(PlayerPreferences.Music.ToString(), AudioPlayer.musicVolume.Value);
        PlayerPrefs.Save();
        AudioPlayer.UpdateSoundVolume();
    }

    public static void SwitchFXVolume(bool on)
    {
        AudioPlayer.fxVolume = on ? 0.95f : 0f;
        PlayerPrefs.SetFloat(PlayerPreferences.FX.ToString(), AudioPlayer.fxVolume.Value);
        PlayerPrefs.Save();
        AudioPlayer.UpdateSoundVolume();
    }

    private static void UpdateSoundVolume()
    {
        // Setup runs first: through SetupAudioSources it calls IsMusicOn and IsFXOn, which load
        // both volumes, so .Value below has a value.
        AudioPlayer.MainAudio.Setup();
        AudioPlayer.MainAudio.musicSources.Volume = AudioPlayer.musicVolume.Value;
        AudioPlayer.MainAudio.fxSources.Volume = AudioPlayer.fxVolume.Value;
    }

    private void Setup()
    {
        // The body runs once per object. Clip and playlist names must be unique and not null, as
        // Dictionary.Add throws on a duplicate or null key.
        if (this.setupMade)
            return;

        this.setupMade = true;
        this.SetupAudioSources();

        if (this.clipList != null)
        {
            foreach (var clip in this.clipList)
            {
                this.audioClipsLookup.Add(clip.name, clip);
            }
        }

        if (this.playLists != null)
        {
            foreach (var pl in this.playLists)
            {
                this.playlistLookup.Add(pl.name, pl);
            }
        }
    }

    private void SetupAudioSources()
    {
        // AudioSources already under this object are destroyed and replaced by the two pools,
        // which start at volume 1 or 0 from the saved switches.
        var audioSources = this.transform.GetComponentsInChildren<AudioSource>();

        foreach (var src in audioSources)
        {
            Destroy(src.gameObject);
        }

        this.musicSources = new AudioSourcePool(this.transform, this.musicAudioSourcesPoolSize, AudioPlayer.IsMusicOn() ? 1f : 0f);
        this.fxSources = new AudioSourcePool(this.transform, this.fxAudioSourcesPoolSize, AudioPlayer.IsFXOn() ? 1f : 0f);
    }

    private static Snapshots GetCurrentSnapshotType()
    {
        // With music on and effects off this gives 1 | 0 = Music.
        return (Snapshots)((AudioPlayer.IsMusicOn() ? (int)Snapshots.Music : 0) | (AudioPlayer.IsFXOn() ? (int)Snapshots.FX : 0));
    }

    IEnumerator StopAllWhenDone(bool killWhenDone)
    {
        foreach (var audioClip in this.clipList)
        {
            audioClip.Stop();
        }

        if (killWhenDone)
        {
            Destroy(this.gameObject);
        }

        yield break;
    }

    IEnumerator StopClipWhenDone(string clipName, bool killWhenDone)
    {
        yield return new WaitForSeconds(this.transitionOutTime);

        AudioClipDef audioClipDef = null;

        if (this.audioClipsLookup.TryGetValue(clipName, out audioClipDef))
        {
            audioClipDef.Stop();
        }
        if (killWhenDone)
        {
            Destroy(this.gameObject);
        }
    }
}
