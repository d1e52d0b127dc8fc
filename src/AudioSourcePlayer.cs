/*
 * Plays the AudioSource on its own GameObject, after delay seconds when that is positive, and does
 * so on each enable when playOnEnabled is set. PlayMainClip instead plays a named clip through the
 * shared main AudioPlayer.
 */
using UnityEngine;

public class AudioSourcePlayer : MonoBehaviour 
{
    public float delay;
    public bool playOnEnabled;
    AudioSource audioSource;

    void Awake()
    {
        this.audioSource = this.GetComponent<AudioSource>();
    }

    void OnEnable()
    {
        if (this.playOnEnabled)
        {
            Play();
        }
    }

    public void Play()
    {
        if (this.delay > 0)
        {
            this.audioSource.PlayDelayed(this.delay);
        }
        else
        {
            this.audioSource.Play();
        }
    }

    public void PlayMainClip(string clipName)
    {
        AudioPlayer.MainAudio.PlayClip(clipName, true);
    }
}
