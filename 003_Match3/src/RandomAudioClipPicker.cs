/*
 * Assigns a random clip from the list to the audio source and plays it, either on Start when
 * enabled or whenever Play is called.
 */
using UnityEngine;

public class RandomAudioClipPicker : MonoBehaviour
{
    [SerializeField]
    private bool playOnStart = true;

    [SerializeField]
    private AudioSource source;

    [SerializeField]
    private AudioClip[] clips;

    void Start()
    {
        if (playOnStart)
        {
            Play();
        }
    }

    public void Play()
    {
        // The int overload excludes its upper bound, so any index from 0 to Length - 1 can be
        // chosen.
        source.clip = clips[Random.Range(0, clips.Length)];
        source.Play();
    }
}
