/*
 * Plays music through one AudioSource, reachable from anywhere through the static sound field set
 * in Awake. UpdateSound, run as a coroutine, fades the volume from 1 to 0 over fadeTime, then
 * starts clips[index] at full volume.
 */
using System.Collections;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager sound;
    public int soundIndex;
    public AudioClip[] clips;
    public float fadeTime = 0.5f;

    AudioSource audioSource;

    private void Awake()
    {
        sound = this;
        audioSource = GetComponent<AudioSource>();
    }

    public IEnumerator UpdateSound(int index)
    {
        if (index == soundIndex) yield break;
        // Set before the fade, so a repeat call for the same index during the fade returns at
        // once.
        soundIndex = index;
        for (float t = 1; t > 0; t -= Time.deltaTime / fadeTime)
        {
            audioSource.volume = t;
            yield return null;
        }
        audioSource.clip = clips[index];
        audioSource.Play();
        audioSource.volume = 1;
    }
}
