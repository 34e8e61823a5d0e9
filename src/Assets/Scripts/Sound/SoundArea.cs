/*
 * Only stores an area's clip index and audio mixer snapshot, and runs no code.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SoundArea : MonoBehaviour
{
    public int clipIndex;
    public AudioMixerSnapshot snapshot;
}
